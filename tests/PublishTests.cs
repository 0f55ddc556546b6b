using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Publish > player, mac player, screenshot and pano (JOBS 11-14), driven through the file menu and the file dialog.
public class PublishTests
{
	static string T(string key) { return Ba_TextFromCSV.getMsgText(key); }

	// The editor with scene s<id>.prs (a symbol with its material bundle, two viewpoints) opened through the dialog.
	static string Begin()
	{
		Editor.Start();
		string id = Guid.NewGuid().ToString("N").Substring(0, 8);
		Fixture.Symbol("pubs_" + id, Fixture.Cube("body", "pubm" + id));
		Fixture.MaterialBundle("pubm" + id);
		Directory.CreateDirectory("scenes");
		Fixture.Scene("scenes/s" + id + ".prs", Fixture.Line("pubs_" + id, 1, 0, 1),
			Fixture.Line("viewpoint", -20, -20, 2, 1, 90), Fixture.Line("viewpoint", 20, 20, 2, 1, 180));
		GUIHost.Click(T("file")); Sandbox.Frames(1);
		GUIHost.Click(T("open")); Sandbox.Frames(2);
		GUIHost.Type("s" + id);
		GUIHost.Click(T("open"), 2); Sandbox.Frames(2);
		GUIHost.Click(T("no"));		// "save changes?"
		Sandbox.FramesUntil(() => Textout.currentMode == Textout.Modes.READY);
		return id;
	}

	// File > publish > item: in the dialog optionally a folder clicked, the name typed, the box ticked, then OK.
	static void Publish(string item, string name, string tick = null, string folder = null)
	{
		GUIHost.Click(T("file")); Sandbox.Frames(1);
		GUIHost.Click(T("publish")); Sandbox.Frames(1);
		GUIHost.Click(T(item)); Sandbox.Frames(2);
		if (folder != null) { GUIHost.Click(folder); Sandbox.Frames(2); }
		GUIHost.Type(name);
		if (tick != null) { GUIHost.Click(T(tick)); Sandbox.Frames(1); }
		GUIHost.Click(T(item), 2); Sandbox.Frames(2);
	}

	static string Out(string dir) { return Path.Combine(Install.Folder, "OUTPUT", dir); }

	static bool Shows(string text) { return GUIHost.Controls.Any(c => c.Contains("\"" + text + "\"")); }

	// The names in an archive, as Debian's 7z lists them.
	static string[] List(string archive)
	{
		var p = Process.Start(new ProcessStartInfo("7z", "l -slt \"" + archive + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
		string s = p.StandardOutput.ReadToEnd();
		p.WaitForExit();
		return s.Split('\n').Where(l => l.StartsWith("Path = ")).Select(l => l.Substring(7).Trim()).ToArray();
	}

	static int[] Size(string png)
	{
		var t = new Texture2D(1, 1);
		t.LoadImage(File.ReadAllBytes(png));
		return new[] { t.width, t.height };
	}

	static bool Logged(string s) { return File.ReadAllText(Path.Combine(Application.dataPath, "output_log.txt")).Contains(s); }

	[Theory]
	[InlineData("pl{0}", "pl{0}", false)]
	[InlineData("pl {0} ä", "pl_{0}_ae", true)]
	public void PlayerIsASelfExtractingExeWithSceneSymbolsAndMaterials(string typed, string file, bool zip) => Sandbox.Run(new object[] { typed, file, zip }, a =>
	{
		string id = Begin(), typed = (string)a[0], file = (string)a[1];
		bool zip = (bool)a[2];
		string other = Path.Combine(Install.Folder, string.Format(file, id) + "x");
		File.Copy("/bin/sleep", other);
		var running = Process.Start(other, "60");
		Publish("player", string.Format(typed, id), zip ? "email" : null);
		Sandbox.FramesUntil(() => Shows(T("startPlayer")));
		Assert.False(running.HasExited); // Issue 20.19: a program whose name only holds the player's name runs on
		running.Kill();
		string exe = Path.Combine(Out("player"), string.Format(file, id) + ".exe");
		byte[] sfx = File.ReadAllBytes(Path.Combine(Application.dataPath, "zipsource", "7zS.sfx")), bytes = File.ReadAllBytes(exe);
		Assert.Equal(sfx, bytes.Take(sfx.Length));
		Assert.StartsWith(";!@Install@!UTF-8!\nExecuteFile=\"presenterplayer.exe\"", System.Text.Encoding.ASCII.GetString(bytes, sfx.Length, 60));
		Assert.Subset(List(exe).ToHashSet(), new[] { "Data/Symbole_3/symbole/pubs/pubs_" + id + ".unity3d",
			"Data/Symbole_3/Materials/pubm" + id + ".unity3d", "s" + id + ".prs", "presenterplayer.bin", "playerSplash.jpg" }.ToHashSet());
		string zipFile = Path.ChangeExtension(exe, ".zip");
		if (zip) Sandbox.FramesUntil(() => { System.Threading.Thread.Sleep(10); return List(zipFile).Contains(Path.GetFileName(exe)); });
		else Assert.False(File.Exists(zipFile));
		GUIHost.Click(T("no"));
		Sandbox.Frames(2);
		Assert.False(Shows(T("startPlayer")));
		Assert.Empty(Directory.GetFiles(Path.Combine(Application.dataPath, "zipsource", "temp")));
	});

	[Fact]
	public void MacPlayerIsAnAppWithSceneSymbolsAndMaterials() => Sandbox.Run(() =>
	{
		string id = Begin();
		Publish("macplayer", "mac" + id, "create_zip");
		string app = Path.Combine(Out("player"), "mac" + id + ".app"), zip = app + ".zip";
		Sandbox.FramesUntil(() => File.Exists(zip));
		string[] files = { "Info.plist", "Symbole_3/symbole/pubs/pubs_" + id + ".unity3d", "Symbole_3/Materials/pubm" + id + ".unity3d",
			"s" + id + ".prs", "presenterplayer.bin", "playerSplash.jpg" };
		Assert.All(files, f => Assert.True(File.Exists(Path.Combine(app, "Contents", f)), f));
		Assert.Subset(List(zip).ToHashSet(), files.Select(f => "mac" + id + ".app/Contents/" + f).ToHashSet());
		Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Application.dataPath, "zipsource", "temp")));
	});

	// Ctrl takes one shot per viewpoint and opens none; the other two open theirs when "open" is ticked.
	[Theory]
	[InlineData(KeyCode.None, 0)]
	[InlineData(KeyCode.LeftAlt, 0)]
	[InlineData(KeyCode.LeftControl, 2)]
	public void ScreenshotWritesPngsAndOpensThem(KeyCode key, int views) => Sandbox.Run(new object[] { key, views }, a =>
	{
		string id = Begin();
		// Issue 22.17: the shots leave the LOD script (off at performance 2) and the far plane as they were
		Ba_Zentrale.setPerformance(2);
		Sandbox.Frames(1);
		float far = FPSWalker.mainCam.farClipPlane;
		Input.PressKey((KeyCode)a[0]);
		Publish("screenshot", "shot" + id, "open");
		Input.ReleaseKey((KeyCode)a[0]);
		string png = Path.Combine(Out("screenshots"), "shot" + id + ".png");
		var files = (int)a[1] == 0 ? new[] { png } : Enumerable.Range(0, (int)a[1]).Select(i => png.Replace(".png", "_view_" + i + ".png")).ToArray();
		Sandbox.FramesUntil(() => files.All(File.Exists) && Shows(T("file")));
		Assert.Equal(files.OrderBy(f => f), Directory.GetFiles(Out("screenshots")).OrderBy(f => f));
		Assert.All(files, f =>
		{
			Assert.Equal(new[] { Screen.width, Screen.height }, Size(f));
			Assert.Equal((int)a[1] == 0, Logged("OpenURL " + f));
		});
		Sandbox.Frames(30); // the shots from all viewpoints end after a last wait
		Assert.Equal(far, FPSWalker.mainCam.farClipPlane);
		Assert.False(FPSWalker.mainCam.GetComponent<MB_CAM_LOD_1>().enabled);
	});

	// Issue 10.7: only the file name is cleaned, so a folder whose name holds a space or an umlaut is found.
	[Fact]
	public void PanoWritesPanoramaViewerPageAndViewerIntoAFolderWithSpaceAndUmlaut() => Sandbox.Run(() =>
	{
		string id = Begin();
		string dir = Path.Combine(Out("panos"), "Pano Ordner ü" + id);
		Directory.CreateDirectory(dir);
		Publish("pano", "rund blick ü" + id, "open", "Pano Ordner ü" + id);
		string png = Path.Combine(dir, "rund_blick_ue" + id + ".png"), htm = Path.ChangeExtension(png, ".htm");
		Sandbox.FramesUntil(() => File.Exists(htm), 1000);
		Sandbox.FramesUntil(() => Logged("OpenURL file://" + htm));
		Assert.Equal(new[] { 2880, 480 }, Size(png));
		string page = File.ReadAllText(htm);
		Assert.Contains("value=\"" + Path.GetFileName(png) + "\"", page);
		Assert.Contains("width=\"640\" height=\"480\"", page);
		Assert.Equal(File.ReadAllBytes(Path.Combine(Application.dataPath, "panosource", "ptviewer.jar")), File.ReadAllBytes(Path.Combine(dir, "ptviewer.jar")));
		Assert.True(Shows(T("file")));
	});
}
