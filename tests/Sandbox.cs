using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a test body in its own application domain, so that the engine stand-in's and the program's static state
/// starts fresh each time, as in a newly started program.
/// </summary>
public static class Sandbox
{
	public static void Run(CrossAppDomainDelegate body)
	{
		var domain = AppDomain.CreateDomain("test", null, AppDomain.CurrentDomain.SetupInformation);
		try
		{
			string failure = null;
			domain.SetData("body", body);
			domain.DoCallBack(() =>
			{
				try { ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))(); }
				catch (Exception e) { AppDomain.CurrentDomain.SetData("failure", e.ToString()); }
			});
			failure = (string)domain.GetData("failure");
			if (failure != null) throw new Exception(failure);
		}
		finally { AppDomain.Unload(domain); }
	}

	/// <summary>Runs a theory's body with its values in its own domain (the body must capture nothing).</summary>
	public static void Run<T>(T[] args, Action<T[]> body) { Run(new With<T> { args = args, body = body }.Go); }

	[Serializable]
	class With<T>
	{
		public T[] args;
		public Action<T[]> body;
		public void Go() { body(args); }
	}

	/// <summary>Runs frames until the condition holds; fails after the given number.</summary>
	public static void FramesUntil(Func<bool> condition, int max = 500)
	{
		for (int i = 0; i < max; i++)
		{
			if (condition()) return;
			Engine.Frame();
		}
		Assert.True(condition(), "condition not met after " + max + " frames");
	}

	public static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }
}

/// <summary>A fresh install folder as the current directory, and the scene of the start built in it.</summary>
public static class Install
{
	public static string Folder;

	public static GameObject Start(Action<string> prepare = null)
	{
		Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "presenter_" + Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(Folder);
		System.IO.Directory.SetCurrentDirectory(Folder);
		foreach (var dir in new[] { "player", "screenshots", "styles", "panos" }) System.IO.Directory.CreateDirectory(System.IO.Path.Combine("OUTPUT", dir)); // as the example's build makes them
		prepare?.Invoke(Folder);
		var main = Scene.Build();
		Engine.Frame();
		return main;
	}
}
