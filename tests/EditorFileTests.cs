using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

// The editor's file jobs: open, reload, save, save as, styles, dialog settings; and the rules they rest on.
public class EditorFileTests
{
	static string T(string k) => Ba_TextFromCSV.getMsgText(k);
	static bool Shows(string text) => GUIHost.Controls.Any(c => c.Contains("\"" + text + "\""));
	static string Settings => Path.Combine(Application.dataPath, "menueSettings.dat");

	// The editor behind the check (without dialog settings of other tests unless kept), the body, then the
	// settings removed unless kept for a next run.
	static void Go(System.Action body, bool fresh = true, bool keep = false)
	{
		Editor.Start(keepSettings: !fresh);
		Directory.CreateDirectory("scenes");
		try { body(); }
		finally { if (!keep) File.Delete(Settings); }
	}

	// clicks the last control showing the text (a dialog's button comes after the menu's of the same text)
	static void Press(string text, int frames = 2)
	{
		int n = GUIHost.Controls.Count(c => c.Contains("\"" + text + "\""));
		Assert.True(n > 0, text + " not shown");
		GUIHost.Click(text, n);
		Sandbox.Frames(frames);
	}

	static void Menu(string key) { if (!Shows(T(key))) Press(T("file")); Press(T(key)); }

	static void Dialog(string menuKey, string name, string button)
	{
		Menu(menuKey);
		GUIHost.Type(name);
		Sandbox.Frames(1);
		Press(T(button));
	}

	static void Loaded() => Sandbox.FramesUntil(() => Textout.currentMode == Textout.Modes.READY, 1500);

	static bool Near(Vector3 a, Vector3 b, float d) => (a - b).magnitude < d;
	static Vector3 Mean(Vector3[] v, int from, int n) { var s = Vector3.zero; for (int i = from; i < from + n; i++) s += v[i]; return s / n; }
	static Mesh Part(string po) => GameObject.Find(po).GetComponentsInChildren<MeshFilter>().Single().sharedMesh;

	// a scene line at (x, y, z) lands at (-x, z, -y); the cube's 16 vertices average near there
	static bool CopyAt(Mesh m, int copy, float x, float y) => Near(Mean(m.vertices, copy * 16, 16), new Vector3(-x, 0, -y), 0.6f);

	static void CtrlS()
	{
		Input.PressKey(KeyCode.LeftControl); Input.PressKey(KeyCode.S);
		Sandbox.Frames(1);
		Input.ReleaseKey(KeyCode.S); Input.ReleaseKey(KeyCode.LeftControl);
		Sandbox.Frames(1);
	}

	// the .bin's header version, symbol keys, names of the materials written and of the textures; every section at its offset
	static (float version, string[] symbols, string[] materials, string[] textures) ReadBin(string file)
	{
		using (var r = new BinaryReader(File.OpenRead(file)))
		{
			float v = Ba_Open_prs.readHeader(r, out long[] s);
			void Sec(int i, string name) { r.BaseStream.Seek(s[i], SeekOrigin.Begin); Assert.Equal(name, r.ReadString()); }
			Sec(0, "[SYMBOLE_DATA_DICTIONARY]");
			var sym = (string[])new BinaryFormatter().Deserialize(r.BaseStream);
			Sec(1, "[MATERIAL]");
			var mats = Enumerable.Range(0, r.ReadInt32()).Select(i => { string n = r.ReadString(); if (n != "not_changed") r.ReadBytes(r.ReadInt32()); return n; }).Where(n => n != "not_changed").ToArray();
			Sec(2, "[USED_TEXTURES]");
			var tex = Enumerable.Range(0, r.ReadInt32()).Select(i => { string n = r.ReadString(); r.ReadBytes(r.ReadInt32()); return n; }).ToArray();
			Sec(3, "[SCENE_PROPS]"); Sec(4, "[FOR_LATER_USE_1]"); Sec(5, "[FOR_LATER_USE_2]");
			return (v, sym, mats, tex);
		}
	}

	[Fact]
	public void OpenBuildsTheScene() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Symbol("TBA_box", Fixture.Cube("body_CVB", "tbwood"));
		Fixture.MaterialBundle("tbwood");
		foreach (var s in new[] { "SC_tbfloor", "TER_tbland", "SP_BB_tbtree", "SP_AREA_tb", "SP_SIL_tb" }) Fixture.Symbol(s);
		Fixture.Scene("scenes/one.prs", Fixture.Line("TBA_box", 10, 20, 0, colour: 1), Fixture.Line("TBA_box", 30, 40, 0, colour: 1),
			Fixture.Line("SC_tbfloor", 0, 0, 0), Fixture.Line("TER_tbland", 0, 0, 0), Fixture.Line("SP_BB_tbtree", 5, 5, 0), Fixture.Line("SP_BB_tbtree", 8, 5, 0),
			Fixture.Line("SP_AREA_tb", 0, 10, 0), Fixture.Line("SP_SIL_tb", 3, 3, 0), Fixture.Line("viewpoint", 1, 2, 1.7f), Fixture.Line("viewpoint", 4, 2, 1.7f));
		Dialog("open", "one", "open");
		Loaded();
		// issue 4: the symbol's lines combined into one mesh, one copy of the symbol's mesh at each line's position
		var box = Part("PO_TBA_box&1&");
		Assert.Equal(2 * 16, box.vertexCount);
		Assert.True(CopyAt(box, 0, 10, 20) && CopyAt(box, 1, 30, 40));
		Assert.Equal(Color.red, ColorTable.materials["tbwood&tba_box1"].color); // the bundle's material in block colour 1
		Assert.NotNull(ColorTable.matAssets["tbwood"]);
		Assert.Equal(2, Object.FindSceneObjectsOfType(typeof(PresenterSceneObject)).Length); // SC_ and TER_
		Assert.False(GameObject.Find("Ground").renderer.enabled); // a terrain hides the ground
		var bb = GameObject.Find("SP_BB_tbtree&7&/_combined").GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(32, bb.colors.Length); // two billboards, their vertices as colours
		// Issue 23.26: a billboard's turn read back just below a multiple of 90 degrees snaps to that multiple
		Assert.Equal(new Vector3(270, 90, 0), PresenterSpecialObject.roundEuler(new Vector3(269.99998f, 89.99999f, 0)));
		Assert.Equal(10, GameObject.Find("PO_SP_AREA_tb&7&").transform.localScale.y);
		Assert.NotNull(GameObject.Find("PO_SP_SIL_tb&7&").GetComponent<PresenterSpecialObject>());
		Assert.True(Near(GameObject.Find("First Person Controller").transform.position, new Vector3(-1, 1.7f, -2), 0.01f)); // at the first viewpoint
	}));

	[Fact]
	public void OpenDialogBrowsesAndConfirms() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Symbol("TBB_box");
		Directory.CreateDirectory("scenes/sub");
		string scene = Fixture.Scene("scenes/sub/deep.prs", Fixture.Line("TBB_box", 1, 1, 0));
		Dialog("open", "deep", "open"); // typed, but not in the dialog's folder
		Assert.True(Shows(T("msg_fileNotExist") + " deep.prs"));
		Press(T("ok"));
		Press("sub"); // into the folder, then the file picked from its list
		Press("deep");
		Press(T("open"));
		Loaded();
		Assert.Equal(Path.GetFullPath(scene), Path.GetFullPath(Utils.ApplicationStatus.LoadedFilename));
		Press(T("Night/Day"));
		Menu("open");
		GUIHost.Click("deep"); // the recent file
		Sandbox.Frames(2);
		Press(T("open"));
		Press(T("cancel")); // save changes? cancel: the dialog closes, the scene stays
		Assert.False(Shows("open"));
		Assert.True(Ba_Zentrale.isNight);
		Menu("open");
		Press(T("open"));
		Press(T("no")); // opened again, unsaved
		Loaded();
		Assert.False(Ba_Zentrale.isNight || File.Exists(scene + ".bin"));
		Press(T("Night/Day"));
		Menu("open");
		Press(T("open"));
		Press(T("yes")); // saved, then opened with its .bin
		Loaded();
		Assert.True(Ba_Zentrale.isNight && File.Exists(scene + ".bin"));
	}));

	[Fact]
	public void ChangedSceneFileRebuildsOnlyChangedSymbols() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Symbol("TBC_keep");
		Fixture.Symbol("TBC_move");
		Fixture.Symbol("TBC_gone");
		// a terrain line keeps positions as they are (no centring), so one line's change moves no other symbol
		string scene = Fixture.Scene("scenes/Live.prs", Fixture.Line("TBC_keep", 1, 1, 0), Fixture.Line("TBC_move", 5, 5, 0), Fixture.Line("TBC_gone", 9, 9, 0), Fixture.Line("TER_x", 0, 0, 0));
		Dialog("open", "Live", "open"); // a capital letter, which the watch must keep
		Loaded();
		MeshFilter keep = GameObject.Find("PO_TBC_keep&7&").GetComponentInChildren<MeshFilter>(), move = GameObject.Find("PO_TBC_move&7&").GetComponentInChildren<MeshFilter>();
		// impostors, as a symbol of many copies gets them
		var impostors = GameObject.Find("PO_TBC_gone&7&").GetComponent<PresenterSymbolObject>().getSymbol().getLoDMeshes().Values.Select(m => m.mainTexture).ToList();
		File.WriteAllLines(scene, new[] { Fixture.Line("TBC_keep", 1, 1, 0), Fixture.Line("TBC_move", 9, 5, 0), Fixture.Line("TER_x", 0, 0, 0) });
		File.SetLastWriteTime(scene, System.DateTime.Now.AddSeconds(10));
		Sandbox.FramesUntil(() => !move, 300); // the changed symbol's part is rebuilt
		Sandbox.Frames(5);
		Assert.Same(keep, GameObject.Find("PO_TBC_keep&7&").GetComponentInChildren<MeshFilter>()); // the other left as it was
		Assert.True(CopyAt(Part("PO_TBC_move&7&"), 0, 9, 5));
		// Issue 23.20: a symbol whose line is gone releases its impostors' render textures
		Assert.Null(GameObject.Find("PO_TBC_gone&7&"));
		Assert.True(impostors.Count > 0 && impostors.All(t => t == null));
	}));

	[Fact]
	public void SaveWritesTheBinAndOpenAppliesIt() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Symbol("TBD_box", Fixture.Cube("body", "tbstone"));
		Fixture.MaterialBundle("tbstone");
		File.WriteAllBytes("scenes/pic.png", Fixture.Png(8, 8, Color.green));
		string scene = Fixture.Scene("scenes/saved.prs", Fixture.Line("TBD_box", 1, 1, 0), Fixture.Line("TBD_box", 4, 1, 0));
		Dialog("open", "saved", "open");
		Loaded();
		var mat = ColorTable.materials["tbstone&tbd_box7"];
		mat.setDnDTexture(0, new PRES_Texture2D(Path.GetFullPath("scenes/pic.png"), 64, PRES_Texture2D.ImageType.TEXTURE));
		mat.SetFloat("_SelfIllum", 0.6f);
		mat.isChanged = true;
		Press(T("Night/Day"));
		Assert.False(Utils.ApplicationStatus.isSaved);
		CtrlS();
		Assert.True(Utils.ApplicationStatus.isSaved);
		var bin = ReadBin(scene + ".bin");
		Assert.Equal(3.1f, bin.version);
		Assert.Equal(new[] { "TBD_box&7&" }, bin.symbols);
		Assert.Equal(new[] { "tbstone&tbd_box7" }, bin.materials); // only the changed one
		Assert.Single(bin.textures);
		Press(T("Night/Day"));
		Press(T("Night/Day"));
		Menu("save");
		Assert.True(Utils.ApplicationStatus.isSaved);
		// opened again: night, the material's picture and its self-illumination (issue 10, 2) as saved
		Dialog("open", "saved", "open");
		Loaded();
		Assert.True(Ba_Zentrale.isNight);
		mat = ColorTable.materials["tbstone&tbd_box7"];
		Assert.Equal(0.6f, mat.GetFloat("_SelfIllum"));
		Assert.Equal(Color.green, ((Texture2D)mat.mainTexture).GetPixel(0, 0));
	}));

	[Fact]
	public void SaveAsCopiesTheSceneAndWatchesTheCopy() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Symbol("TBE_box");
		string scene = Fixture.Scene("scenes/orig.prs", Fixture.Line("TBE_box", 1, 1, 0), Fixture.Line("TER_x", 0, 0, 0));
		Dialog("open", "orig", "open");
		Loaded();
		Press(T("Night/Day"));
		Dialog("saveAs", "Copy", "save");
		string copy = Path.Combine(Install.Folder, "scenes", "Copy.prs");
		Assert.Equal(File.ReadAllText(scene), File.ReadAllText(copy));
		Assert.Equal(new[] { "TBE_box&7&", "TER_x&7&" }, ReadBin(copy + ".bin").symbols);
		Assert.False(File.Exists(scene + ".bin"));
		Assert.EndsWith("Copy.prs", Utils.ApplicationStatus.LoadedFilename);
		Assert.True(Utils.ApplicationStatus.isSaved); // issue 10, 8
		Sandbox.Frames(30); // the watch takes the copy's time after half a second
		File.WriteAllLines(copy, new[] { Fixture.Line("TBE_box", 7, 1, 0), Fixture.Line("TER_x", 0, 0, 0) });
		File.SetLastWriteTime(copy, System.DateTime.Now.AddSeconds(10));
		Sandbox.FramesUntil(() => CopyAt(Part("PO_TBE_box&7&"), 0, 7, 1), 300);
	}));

	[Fact]
	public void SaveAsAsksBeforeOverwriting() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Symbol("TBF_box");
		Fixture.Scene("scenes/first.prs", Fixture.Line("TBF_box", 1, 1, 0));
		string other = Fixture.Scene("scenes/other.prs", "old");
		Dialog("open", "first", "open");
		Loaded();
		string ask = T("msg_fileOverride") + " other.prs";
		Dialog("saveAs", "other", "save");
		Assert.True(Shows(ask));
		Press(T("cancel")); // closes the dialog, which opens again (issue 4, 4)
		Assert.False(Shows("save"));
		Assert.Equal("old", File.ReadAllText(other).Trim());
		Dialog("saveAs", "other", "save");
		Press(T("no")); // back to the dialog
		Assert.False(Shows(ask));
		Assert.True(Shows("save"));
		Press(T("save"));
		Press(T("yes"));
		Assert.False(Shows("save"));
		Assert.Contains("TBF_box", File.ReadAllText(other));
		Assert.True(File.Exists(other + ".bin"));
	}));

	[Fact]
	public void ExportedStyleImportsBack() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Symbol("TBG_box", Fixture.Cube("body", "tbclay"));
		Fixture.Scene("scenes/styled.prs", Fixture.Line("TBG_box", 1, 1, 0));
		Dialog("open", "styled", "open");
		Loaded();
		var mat = ColorTable.materials["tbclay&tbg_box7"];
		mat.SetColor("_Color", Color.blue);
		mat.isChanged = true;
		Press(T("Night/Day"));
		Dialog("exportStyle", "look", "exportStyle");
		Assert.Equal(new[] { "tbclay&tbg_box7" }, ReadBin(Path.Combine(Install.Folder, "OUTPUT", "styles", "look.bin")).materials);
		mat.SetColor("_Color", Color.white);
		Press(T("Night/Day"));
		Dialog("importStyle", "look", "importStyle");
		Sandbox.Frames(10);
		Assert.Equal(Color.blue, mat.color);
		Assert.True(Ba_Zentrale.isNight);
	}));

	[Fact]
	public void DialogSettingsAreKeptBetweenRuns()
	{
		Sandbox.Run(() => Go(() =>
		{
			Fixture.Symbol("TBH_box");
			Fixture.Scene("scenes/kept_tb.prs", Fixture.Line("TBH_box", 1, 1, 0));
			Dialog("open", "kept_tb", "open");
			Loaded();
		}, keep: true));
		Sandbox.Run(() => Go(() => // the next run, in another folder
		{
			Menu("open");
			Assert.Equal(2, GUIHost.Controls.Count(c => c == "Button \"kept_tb\"")); // a recent file, and in the kept folder's list
			Assert.Contains("TextField \"kept_tb\"", GUIHost.Controls); // the kept name
			Press(T("open"));
			Loaded();
			Assert.EndsWith("kept_tb.prs", Utils.ApplicationStatus.LoadedFilename);
			Assert.DoesNotContain(Install.Folder, Utils.ApplicationStatus.LoadedFilename);
		}, fresh: false));
	}

	static void Open(string scene) { ((Ba_Open_prs)Ba_Zentrale.getopenFileBeh()).openFile(Path.GetFullPath(scene)); Loaded(); }

	[Fact]
	public void SceneParserSpecialNames() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Scene("scenes/names.prs", Fixture.Line("SP_SIL_tb", 0, 4, 0, angle: 45), Fixture.Line("SP_BB_tb", 10, 0, 0, angle: 30),
			Fixture.Line("TBK_plain", 2, 2, 0, angle: 45), Fixture.Line("TBK_INDIE", 1, 1, 0), Fixture.Line("TBK_INDIE", 2, 1, 0),
			Fixture.Line("Z_tbwall", 1, 1, 0, colour: 7), Fixture.Line("Z_tbneg", 1, 1, 0, colour: -3), Fixture.Line("Z_tbf", 1, 1, 0, colour: 41),
			Fixture.Line("Z_tbred", 1, 1, 0, colour: 1), Fixture.Line("Z_MT_tb", 1, 1, 0, colour: 7), Fixture.Line("Z_XX_tb", 1, 1, 0, colour: 41));
		Open("scenes/names.prs");
		var d = Ba_Open_prs.getObjectsList();
		Assert.Equal(new[] { "SP_BB_tb&7&", "SP_SIL_tb&7&", "TBK_INDIE&0&", "TBK_INDIE&1&", "TBK_plain&7&", "Z_MT_tb&7&", "Z_XX_tb&41&", "Z_tbf&248&", "Z_tbneg&248&", "Z_tbred&1&", "Z_tbwall&248&" },
			d.Keys.OrderBy(k => k, System.StringComparer.Ordinal).ToArray()); // each _INDIE line its own; Z_ in default colours -> 248
		Assert.Equal(new[] { 0f, 0f, 45f }, new[] { d["SP_SIL_tb&7&"][0][6], d["SP_BB_tb&7&"][0][6], d["TBK_plain&7&"][0][6] }); // silhouettes, billboards: no angle
		Assert.Equal(new[] { -5f, 2f }, d["SP_SIL_tb&7&"][0].Take(2)); // centred on the lines' middle (5, 2)
		Assert.True(GameObject.Find("Ground").renderer.enabled);
		Fixture.Scene("scenes/terrain.prs", Fixture.Line("TBK_plain", 10, 4, 0), Fixture.Line("TER_tb", 0, 0, 0));
		Open("scenes/terrain.prs");
		Assert.Equal(new[] { 10f, 4f }, Ba_Open_prs.getObjectsList()["TBK_plain&7&"][0].Take(2)); // a terrain: not centred, no ground
		Assert.False(GameObject.Find("Ground").renderer.enabled);
	}));

	[Fact]
	public void OldOrForeignBinBesideTheSceneIsSetAside() => Sandbox.Run(() => Go(() =>
	{
		Fixture.Symbol("TBL_box");
		foreach (var c in new[] { ("pepPRESENTER binFile copyright:welbenia.de", "_vers_3"), ("another file", "_vers_-1") })
		{
			string scene = Fixture.Scene("scenes/aside.prs", Fixture.Line("TBL_box", 1, 1, 0));
			using (var w = new BinaryWriter(File.Create(scene + ".bin")))
			{
				w.Write(c.Item1); w.Write("version:3.0"); w.Write("lic");
				w.Write(6);
				for (int i = 0; i < 6; i++) w.Write(0L);
			}
			Open(scene);
			Assert.False(File.Exists(scene + ".bin"));
			Assert.True(File.Exists(scene + ".bin" + c.Item2));
			Assert.NotNull(GameObject.Find("PO_TBL_box&7&")); // the scene opens all the same
		}
	}));

	[Fact]
	public void SettingsReadBackOnlyAllowedTypesOfTheirVersion() => Sandbox.Run(() =>
	{
		string file = Path.Combine(Application.dataPath, "tb_binder.dat");
		object Read(object value, int version)
		{
			new Ba_Settings { settingsTable = new[] { new object[] { "v", value } } }.saveAs("tb_binder"); // version 0
			return new Ba_Settings(file, version).settingsTable?[0][1];
		}
		Assert.Equal(new ArrayList { "a" }, Read(new ArrayList { "a" }, 0));
		Assert.Equal(new List<float> { 0.5f }, Read(new List<float> { 0.5f }, 0));
		Assert.Equal(new[] { new[] { 1, 2 } }, Read(new[] { new[] { 1, 2 } }, 0));
		Assert.Null(Read(new Hashtable(), 0)); // a type not allowed: nothing is read
		Assert.Null(Read(0.5f, 1)); // another version: dropped
		File.Delete(file);
		// Issue 20.21: a block that cannot be written still takes its place in the stream, so what follows it reads back
		var s = new MemoryStream();
		var bw = new BinaryWriter(s);
		new Ba_Settings { settingsTable = new[] { new object[] { "v", new EditorFileTests() } } }.writeInStream(bw);
		bw.Write(7);
		s.Position = 0;
		var br = new BinaryReader(s);
		new Ba_Settings().readFromStream(br);
		Assert.Equal(7, br.ReadInt32());
	});
}
