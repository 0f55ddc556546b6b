using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

public class OptionsLicenceTests
{
	static bool Shows(string text) { return GUIHost.Controls.Any(c => c.Contains(text)); }

	static MessageWindow[] Messages() { return Object.FindSceneObjectsOfType(typeof(MessageWindow)).Cast<MessageWindow>().ToArray(); }

	static void OpenOptions()
	{
		GUIHost.Click(Ba_TextFromCSV.getMsgText("file"));
		Sandbox.Frames(2);
		GUIHost.Click(Ba_TextFromCSV.getMsgText("option"));
		Sandbox.FramesUntil(() => Shows("\"VOM\""), 10);
	}

	// The machine-wide registration file the check writes; kept as it was around the test.
	static void KeepRegistration(Action body)
	{
		string dat = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "presenter.dat");
		byte[] saved = File.Exists(dat) ? File.ReadAllBytes(dat) : null;
		File.Delete(dat);
		try { body(); }
		finally { if (saved != null) File.WriteAllBytes(dat, saved); else File.Delete(dat); }
	}

	static void StartWithLicence(string licence)
	{
		Install.Start(f => File.WriteAllText(Path.Combine(f, "presenter.license"), licence));
	}

	// Job 15 and issue 8: the options from the file menu; a language button switches the texts; level 1 runs the LOD camera script.
	[Fact]
	public void OptionsSetLanguageAndPerformance() => Sandbox.Run(() =>
	{
		Editor.Start();
		OpenOptions();
		Assert.True(Shows("\"VOK\"") && Shows("\"VOF\""));
		Assert.Equal("Ja", Ba_TextFromCSV.getMsgText("yes"));
		GUIHost.Click("VOM");
		Sandbox.Frames(2);
		Assert.Equal("Yes", Ba_TextFromCSV.getMsgText("yes"));
		Assert.True(Shows("\"Options\""));

		var lod = FPSWalker.mainCam.GetComponent<MB_CAM_LOD_1>();
		GUIHost.Click("1");
		Sandbox.Frames(2);
		Assert.True(lod.enabled);
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		Assert.Equal(60f, typeof(MB_CAM_LOD_1).GetField("minLodDist", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lod));
		GUIHost.Click("0");
		Sandbox.Frames(2);
		Assert.False(lod.enabled);
		Assert.Equal(1, QualitySettings.GetQualityLevel());
	});

	// Job 15: releasing the licence asks the server for each network card; it refuses, the program goes on.
	[Fact]
	public void ReleasingTheLicenceIsRefused() => Sandbox.Run(() =>
	{
		Editor.Start();
		OpenOptions();
		GUIHost.Click(Ba_TextFromCSV.getMsgText("clearLicense"));
		Sandbox.FramesUntil(() => Shows("clearLicense failed"), 20);
		Assert.True(Shows("Internetconnection failure"));
		Assert.False(Engine.HasQuit);
	});

	// Job 22: each licence file ends in the player with its message.
	[Theory]
	[InlineData("installation", "Kopieren Sie bitte Ihre gültige Lizenzdatei")]
	[InlineData("evaluation\n2099-12-31\n0123456789abcdef", "Ungültiger Lizenzschlüssel")]
	[InlineData("ABCD-1234", "Registration_FAILED")]
	public void LicenceCheckEndsInThePlayer(string licence, string message) => Sandbox.Run(new[] { licence, message }, a =>
	{
		KeepRegistration(() =>
		{
			StartWithLicence(a[0]);
			Sandbox.FramesUntil(() => Object.FindSceneObjectsOfType(typeof(PlayerMenue)).Length > 0, 20);
			Assert.True(Ba_Zentrale.registerType < Ba_Register.RegisterResult.DEMO);
			Assert.False(Ba_Zentrale.isEditor());
			Assert.True(Shows(a[1]));
			Assert.Single(Messages());
		});
	});

	// Job 22: a registration file marked wrong gives "wrong_licenseFile"; each network card is then refused.
	[Fact]
	public void WrongRegistrationFileAsksForEachCard() => Sandbox.Run(() =>
	{
		KeepRegistration(() =>
		{
			using (var w = new BinaryWriter(File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "presenter.dat"))))
			{
				w.Write((byte)2);
				w.Write(DateTime.Now.Ticks);
				w.Write((byte)20);
			}
			StartWithLicence("ABCD-1234");
			Sandbox.FramesUntil(() => Object.FindSceneObjectsOfType(typeof(PlayerMenue)).Length > 0, 30);
			Assert.True(Shows(Ba_TextFromCSV.getMsgText("wrong_licenseFile")));
			Assert.Equal(4, Messages().Length);
			Assert.Equal(3, GUIHost.Controls.Count(c => c.Contains("Registration_FAILED")));
		});
	});

	// Issue 10.1: a DEMO result (an evaluation licence still running) gets the editor menu. No key can be made: the
	// result is set once the check has ended in the server's refusal, before Start branches on it.
	[Fact]
	public void DemoResultGetsTheEditorMenu() => Sandbox.Run(() =>
	{
		KeepRegistration(() =>
		{
			StartWithLicence("ABCD-1234");
			Sandbox.FramesUntil(() => Shows("Registration_FAILED"), 10);
			typeof(Ba_Register).GetField("ok", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Ba_Register.RegisterResult.DEMO);
			Sandbox.FramesUntil(() => Ba_Zentrale.getMenueBeh() != null, 10);
			Assert.IsType<EditorMenue>(Ba_Zentrale.getMenueBeh());
			Assert.True(Ba_Zentrale.isEditor());
		});
	});

	// Job 21: a message in the chosen language; its button closes it and gives the answer.
	[Theory]
	[InlineData("0", "Ja", MsgReturns.YES)]
	[InlineData("1", "No", MsgReturns.NO)]
	[InlineData("0", "Abbrechen", MsgReturns.CANCEL)]
	[InlineData("1", "OK", MsgReturns.OK)]
	public void MessageAnswers(string language, string button, MsgReturns answer) => Sandbox.Run(new[] { language, button, answer.ToString() }, a =>
	{
		Install.Start();
		Sandbox.Frames(2);
		Ba_TextFromCSV.setLanguage(int.Parse(a[0]));
		var ret = (MsgReturns)Enum.Parse(typeof(MsgReturns), a[2]);
		var w = ret == MsgReturns.OK ? Ba_Message.show_OK("msg_saveChanged") : Ba_Message.show_YES_NO("msg_saveChanged");
		MsgReturns? got = null;
		w.MessageReturn += (s, e) => got = e.ret;
		Engine.Frame();
		Assert.True(Shows(a[0] == "0" ? "\"Änderungen speichern?\"" : "\"Save changes?\""));
		GUIHost.Click(a[1]);
		Sandbox.Frames(2);
		Assert.Equal(ret, got);
		Assert.Empty(Messages());
	});

}
