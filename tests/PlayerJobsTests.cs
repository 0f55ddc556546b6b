using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Player jobs 1-5 of JOBS.md, Textout's loading modes (issue 5), FPSWalker's viewpoints (issue 6), the start as a process (issue 9).</summary>
public class PlayerJobsTests
{
	// The same path in every application domain: beside the test output.
	static string Bin { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tap_player", "presenterplayer.bin"); } }
	static bool made;
	static readonly Color Blue = new Color(0.2f, 0.4f, 0.6f, 1);
	// The viewpoint lines below as the loader places them: (-x, z, -y), yaw = -angle.
	static readonly Vector3[] Vps = { new Vector3(20, 2, 20), new Vector3(-20, 2, -20), new Vector3(0, 2, -20) };
	static readonly float[] Yaws = { 270, 180, 0 };

	// An editor loads a small scene (two boxes, three viewpoints); a material gets a picture and a colour, night and sun
	// are set; the program's own save writes presenterplayer.bin. The picture is deleted, so only the bin holds it.
	static void MakeBin()
	{
		if (made) return;
		Sandbox.Run(() =>
		{
			Editor.Start();
			Fixture.Symbol("tap_box", Fixture.Cube("body", "tap_red"));
			Fixture.MaterialBundle("tap_red");
			string prs = Fixture.Scene("tap.prs", Fixture.Line("tap_box", 0, 0, 0), Fixture.Line("tap_box", 5, 0, 0),
				Fixture.Line("viewpoint", -20, -20, 2, 1, 90), Fixture.Line("viewpoint", 20, 20, 2, 1, 180), Fixture.Line("viewpoint", 0, 20, 2));
			Load(prs);
			var mat = ColorTable.materials["tap_red&tap_box7"];
			string png = Path.Combine(Install.Folder, "tap_tex.png");
			File.WriteAllBytes(png, Fixture.Png(8, 8, Color.green));
			mat.setDnDTexture(0, new PRES_Texture2D(png, 512, PRES_Texture2D.ImageType.TEXTURE));
			mat.SetColor("_Color", Blue);
			mat.isChanged = true;
			Ba_Zentrale.set_Night(true);
			Ba_Zentrale.Sunlight.enabled = true;
			Ba_Zentrale.Sunlight.intensity = 0.6f;
			Directory.CreateDirectory(Path.GetDirectoryName(Bin));
			Ba_Save_scene.writeBin(Path.Combine(Path.GetDirectoryName(Bin), "presenterplayer"));
			File.Delete(png);
		});
		made = true;
	}


	static void Load(string prs)
	{
		((Ba_Open_prs)Ba_Zentrale.getopenFileBeh()).openFile(prs);
		Sandbox.FramesUntil(() => Textout.currentMode == Textout.Modes.READY);
	}

	static void CopyBin(string folder) { File.Copy(Bin, Path.Combine(folder, "presenterplayer.bin")); }

	// A new program started as the player in a folder holding the bin, run until the scene is shown.
	static FPSWalker Player()
	{
		Install.Start(CopyBin);
		Sandbox.FramesUntil(() => Textout.currentMode == Textout.Modes.READY);
		return GameObject.Find("First Person Controller").GetComponent<FPSWalker>();
	}

	static void Click(string key) { GUIHost.Click(Ba_TextFromCSV.getMsgText(key)); Sandbox.Frames(1); }

	static bool Shows(string key) { return GUIHost.Controls.Any(c => c.Contains("\"" + Ba_TextFromCSV.getMsgText(key) + "\"")); }

	static bool Near(Color a, Color b) { return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) + Mathf.Abs(a.a - b.a) < 0.02f; }

	static void Near(Vector3 a, Vector3 b, float d = 0.01f) { Assert.True((a - b).magnitude < d, a + " != " + b); }

	static float[][] Viewpoints(FPSWalker w) { return (float[][])typeof(FPSWalker).GetMethod("getViepoints", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, null); }

	// Theory values reach the sandbox through the process environment (its body may capture nothing).

	[Fact]
	public void StartOpensTheSavedSceneAsPlayer()
	{
		MakeBin();
		Sandbox.Run(() =>
		{
			var modes = new List<Textout.Modes>();
			bool progress = false, camOff = false;
			Install.Start(f => { CopyBin(f); Textout.ModeChanged += (s, e) => modes.Add((Textout.Modes)e.ret[0]); });
			Sandbox.FramesUntil(() =>
			{
				progress |= GUIHost.Controls.Any(c => c.StartsWith("Label \"Load ") && c.Contains("%\""));
				camOff |= !FPSWalker.mainCam.enabled;
				return Textout.currentMode == Textout.Modes.READY;
			});
			Assert.Equal("TEXTONLY PLAY READY", string.Join(" ", modes.Distinct()));
			Assert.True(progress && camOff && FPSWalker.mainCam.enabled);
			Sandbox.Frames(1);
			Assert.Equal(Ba_Register.RegisterResult.PLAYER, Ba_Zentrale.registerType);
			Assert.True(Shows("viewpoints") && Shows("Night/Day"));
			Assert.Equal(2, GameObject.Find("PO_tap_box&7&").GetComponent<PresenterSymbolObject>().getFloatArray().Length);
			var w = GameObject.Find("First Person Controller").GetComponent<FPSWalker>();
			var vps = Viewpoints(w);
			Assert.Equal(3, vps.Length);
			for (int i = 0; i < 3; i++) Near(Vps[i], new Vector3(vps[i][0], vps[i][1], vps[i][2]));
			Near(Vps[0], w.transform.position);
			var mat = ColorTable.materials["tap_red&tap_box7"];
			Assert.True(Near(Blue, mat.color));
			Assert.True(mat.DnDTexture.fromBinfile);
			Assert.Equal(Color.green, ((Texture2D)mat.GetTexture("_MainTex")).GetPixel(0, 0));
			Assert.True(Ba_Zentrale.isNight && Ba_Zentrale.Sunlight.enabled);
			Assert.Equal(0.6f, Ba_Zentrale.Sunlight.intensity);
			Assert.Equal("file:///tmp/a.bin", Utils.ApplicationStatus.getURL("/tmp/a.bin")); // Issue 20.15: a Linux player's file URL keeps its slashes
		});
	}

	[Serializable]
	public class Foreign { public static bool made; [System.Runtime.Serialization.OnDeserialized] void Made(System.Runtime.Serialization.StreamingContext c) { made = true; } }

	// Issue 20.1: the symbol section of the player's .bin is read as the types written there; an object of another type is never made
	[Fact]
	public void BinWithAnotherTypeInItsSymbolSectionMakesNothingOfIt() => Sandbox.Run(() =>
	{
		Install.Start(f =>
		{
			using (var w = new BinaryWriter(File.Create(Path.Combine(f, "presenterplayer.bin"))))
			{
				w.Write("pepPRESENTER binFile"); w.Write("version:3.1"); w.Write("lic"); w.Write(1); w.Write(w.BaseStream.Position + 8);
				w.Write("[SYMBOLE_DATA_DICTIONARY]");
				new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(w.BaseStream, new Foreign());
			}
		});
		Sandbox.Frames(100);
		Assert.False(Foreign.made);
	});

	[Fact]
	public void ViewpointsButtonGoesToTheNextViewpointWithFlashAndWraps()
	{
		MakeBin();
		Sandbox.Run(() =>
		{
			var w = Player();
			var flash = FPSWalker.mainCam.GetComponent<CamScreenFlash>();
			for (int i = 1; i <= 4; i++)
			{
				Click("viewpoints");
				Assert.True(flash.blend > 0.9f);
				var v = Vps[i % 3];
				Sandbox.FramesUntil(() => (w.transform.position - v).sqrMagnitude <= 0.1f);
				Sandbox.Frames(2);
				Assert.Equal(Yaws[i % 3], w.transform.eulerAngles.y, 1);
			}
			// Issue 22.23: going to an object at once keeps the pitch, 15 degrees up (the camera parent's euler x is 345)
			Input.PressMouse(0); Sandbox.Frames(1);
			Input.MoveMouse(0, 50); Sandbox.Frames(1);
			Input.ReleaseMouse(0); Sandbox.Frames(1);
			Assert.Equal(15, w.rotationY, 2);
			w.setViewpointTo(GameObject.Find("PO_tap_box&7&").transform, false);
			Sandbox.Frames(3);
			Assert.Equal(15, w.rotationY, 2);
		});
	}

	[Fact]
	public void NightDayButtonSwitchesLightsAmbientAndShaderGlobal()
	{
		MakeBin();
		Sandbox.Run(() =>
		{
			Player();
			var heard = new List<bool>();
			Ba_Zentrale.setNightEvent += (s, e) => heard.Add((bool)e.ret[0]);
			GameObject day = GameObject.Find("Lights_day").transform.GetChild(0).gameObject, night = GameObject.Find("Lights_night").transform.GetChild(0).gameObject;
			foreach (bool isNight in new[] { false, true })
			{
				Click("Night/Day");
				Assert.Equal(isNight, Ba_Zentrale.isNight);
				Assert.True(day.active == !isNight && night.active == isNight && GameObject.Find("Lights_day") != null && GameObject.Find("Lights_night") != null);
				Assert.Equal(isNight ? 0.7f : 0, Shader.GetGlobalFloat("_PRES_AMBIENT_GLOBAL"));
				Assert.True(Near(Color.white * (isNight ? 0.1f : 0.2f), RenderSettings.ambientLight));
			}
			Assert.Equal(new[] { false, true }, heard);
		});
	}

	[Fact]
	public void WalkingWithKeysMouseWheelAndAutoRotation()
	{
		MakeBin();
		Sandbox.Run(() =>
		{
			var w = Player();
			var t = w.transform;
			Vector3 p = t.position, fwd = t.forward, right = t.right;
			// Held for 10 frames of 0.02 s at 6 units a second; then a pause so that the next press is no double tap.
			Action<KeyCode[]> hold = keys =>
			{
				p = t.position;
				foreach (var k in keys) Input.PressKey(k);
				Sandbox.Frames(10);
				foreach (var k in keys) Input.ReleaseKey(k);
				Sandbox.Frames(30);
			};
			hold(new[] { KeyCode.UpArrow });
			Near(p + fwd * 1.2f, t.position);
			hold(new[] { KeyCode.UpArrow, KeyCode.LeftShift });
			Near(p + fwd * 3.6f, t.position);
			hold(new[] { KeyCode.LeftArrow, KeyCode.LeftControl });
			Near(p - right * 1.2f, t.position);
			Near(fwd, t.forward);
			hold(new[] { KeyCode.LeftArrow });
			Near(p, t.position);
			Assert.Equal(Yaws[0] - 10, t.eulerAngles.y, 1);
			hold(new[] { KeyCode.PageUp });
			Near(p + Vector3.up * 0.4f, t.position);
			hold(new[] { KeyCode.PageDown });
			Near(p, t.position + Vector3.up * 0.4f);
			// Double tap: the second press goes twice as fast.
			Input.PressKey(KeyCode.UpArrow); Sandbox.Frames(1); Input.ReleaseKey(KeyCode.UpArrow); Sandbox.Frames(3);
			fwd = t.forward;
			hold(new[] { KeyCode.UpArrow });
			Near(p + fwd * 2.4f, t.position);

			// Left button: turn; right button: pan; wheel: zoom the camera back.
			float yaw = t.eulerAngles.y;
			Input.PressMouse(0); Sandbox.Frames(1);
			Input.MoveMouse(100, 0); Sandbox.Frames(1);
			Input.ReleaseMouse(0); Sandbox.Frames(1);
			Assert.Equal(yaw + 50, t.eulerAngles.y, 1);
			p = t.position;
			Input.PressMouse(1); Sandbox.Frames(1);
			Input.MoveMouse(110, 0); Sandbox.Frames(1);
			Input.ReleaseMouse(1); Sandbox.Frames(1);
			Assert.True((t.position - p).magnitude > 0.2f && Mathf.Abs(t.position.y - p.y) < 0.01f);
			Input.Scroll(-0.1f); Sandbox.Frames(1);
			Assert.Equal(-3, FPSWalker.mainCam.transform.localPosition.z, 2);

			// Pause: the view turns by itself until Pause again.
			Input.PressKey(KeyCode.Pause); Sandbox.Frames(1); Input.ReleaseKey(KeyCode.Pause);
			yaw = t.eulerAngles.y;
			Sandbox.Frames(10);
			Assert.True(FPSWalker.doAutoRotate);
			Assert.Equal(yaw + 1.2f, t.eulerAngles.y, 1);
			Input.PressKey(KeyCode.Pause); Sandbox.Frames(1); Input.ReleaseKey(KeyCode.Pause);
			yaw = t.eulerAngles.y;
			Sandbox.Frames(10);
			Assert.Equal(yaw, t.eulerAngles.y, 2);
		});
	}

	[Fact]
	public void PlayerQuitsAtOnceEvenWithChanges()
	{
		MakeBin();
		Sandbox.Run(() =>
		{
			Player();
			Click("Night/Day");
			Assert.False(Utils.ApplicationStatus.isSaved);
			Application.Quit();
			Assert.True(Engine.HasQuit);
			Assert.Empty(UnityEngine.Object.FindSceneObjectsOfType(typeof(MessageWindow)));
		});
	}

	[Theory, InlineData("yes"), InlineData("no"), InlineData("cancel")]
	public void EditorWithChangesAsksBeforeQuitting(string answer)
	{
		Sandbox.Run(new[] { answer }, a =>
		{
			string Arg = a[0];
			Editor.Start();
			Fixture.Symbol("tap_box", Fixture.Cube("body", "tap_red"));
			string prs = Fixture.Scene("tap_quit.prs", Fixture.Line("tap_box", 0, 0, 0));
			Load(prs);
			Click("Night/Day");
			Application.Quit();
			Sandbox.Frames(1);
			Assert.False(Engine.HasQuit);
			Assert.True(Shows("msg_saveChanged"));
			Click(Arg);
			Assert.Equal(Arg != "cancel", Engine.HasQuit);
			Assert.Equal(Arg == "yes", File.Exists(prs + ".bin"));
			Sandbox.Frames(1);
			Assert.False(Shows("msg_saveChanged"));
		});
	}

	// A scene with one viewpoint: "next" stays on it; with none, the walker's two start viewpoints take turns.
	[Theory, InlineData(1), InlineData(0)]
	public void FewViewpointsWrapRound(int count)
	{
		Sandbox.Run(new[] { count.ToString() }, a =>
		{
			string Arg = a[0];
			Editor.Start();
			Fixture.Symbol("tap_box", Fixture.Cube("body", "tap_red"));
			var lines = new List<string> { Fixture.Line("tap_box", 0, 0, 0) };
			if (Arg == "1") lines.Add(Fixture.Line("viewpoint", 0, 0, 3));
			Load(Fixture.Scene("tap_vp" + Arg + ".prs", lines.ToArray()));
			var w = GameObject.Find("First Person Controller").GetComponent<FPSWalker>();
			var vps = Viewpoints(w).Select(v => new Vector3(v[0], v[1], v[2])).ToArray();
			Assert.Equal(Arg == "1" ? 1 : 2, vps.Length);
			Near(vps[0], w.transform.position);
			for (int i = 1; i <= 2; i++)
			{
				Click("viewpoints");
				Assert.True(FPSWalker.mainCam.GetComponent<CamScreenFlash>().blend > 0.9f);
				var v = vps[i % vps.Length];
				Sandbox.FramesUntil(() => (w.transform.position - v).sqrMagnitude <= 0.1f);
				Sandbox.Frames(2);
			}
		});
	}

	static string Run(string folder, string commands)
	{
		var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\"")
		{
			WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
		};
		psi.EnvironmentVariables["MONO_IOMAP"] = "all";
		using (var p = Process.Start(psi))
		{
			p.StandardInput.Write(commands);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(60000));
			return output;
		}
	}

	// The README's start command as a real process: with the bin it shows the scene and the player menu, and both buttons
	// work; without it, the player's loading screen stays.
	[Fact]
	public void StartAsProcessWithAndWithoutBin()
	{
		MakeBin();
		Sandbox.Run(() =>
		{
			Install.Start(); // for the menu texts
			Sandbox.FramesUntil(() => Ba_TextFromCSV.getMsgText("viewpoints") != "viewpoints");
			string with = Path.Combine(Path.GetTempPath(), "tap_start_" + Guid.NewGuid().ToString("N")), without = with + "_none";
			Directory.CreateDirectory(with);
			Directory.CreateDirectory(without);
			CopyBin(with);
			string v = Ba_TextFromCSV.getMsgText("viewpoints"), n = Ba_TextFromCSV.getMsgText("Night/Day");
			string output = Run(with, "wait 100\nscreen\nclick " + v + "\nwait 150\nquit\n");
			Assert.Contains("registerType PLAYER", output);
			Assert.Contains("Button \"" + v + "\"", output);
			Assert.Contains("Button \"" + n + "\"", output);
			Assert.Contains("isUp True orig (20.0, 2.0, 20.0)", output);
			Assert.Contains("isUp True orig (-19.8, 2.0, -19.8)", output);
			output = Run(without, "wait 20\nscreen\n");
			Assert.Contains("registerType PLAYER", output);
			Assert.Contains("Label \"\" (20, 20, 984, 688)", output);
			Assert.DoesNotContain("Button \"" + v + "\"", output);
			Directory.Delete(with, true);
			Directory.Delete(without, true);
		});
	}
}
