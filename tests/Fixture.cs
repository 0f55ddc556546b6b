using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>Inputs the tests make: placeholder bundles (OBJ), scenes (.prs) and pictures.</summary>
public static class Fixture
{
	public static string Symbols { get { return Path.Combine(Application.dataPath, "Symbole_3"); } }

	/// <summary>An OBJ unit cube: one object (named <paramref name="obj"/>) using material <paramref name="mtl"/>.</summary>
	public static string Cube(string obj = "body", string mtl = "white")
	{
		return "o " + obj + "\nusemtl " + mtl + "\n" +
			"v -0.5 0 -0.5\nv 0.5 0 -0.5\nv 0.5 1 -0.5\nv -0.5 1 -0.5\nv -0.5 0 0.5\nv 0.5 0 0.5\nv 0.5 1 0.5\nv -0.5 1 0.5\n" +
			"vt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n" +
			"f 1/1 4/4 3/3\nf 1/1 3/3 2/2\nf 5/1 6/2 7/3\nf 5/1 7/3 8/4\nf 1/1 5/2 8/3\nf 1/1 8/3 4/4\n" +
			"f 2/1 3/4 7/3\nf 2/1 7/3 6/2\nf 4/1 8/2 7/3\nf 4/1 7/3 3/4\nf 1/1 2/2 6/3\nf 1/1 6/3 5/4\n";
	}

	/// <summary>Writes a symbol bundle where the loader looks for it: symbole/&lt;prefix&gt;/&lt;name&gt;.unity3d.</summary>
	public static void Symbol(string name, string obj = null)
	{
		string dir = Path.Combine(Symbols, "symbole", name.Substring(0, System.Math.Max(name.IndexOf('_'), 1)));
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, name + ".unity3d"), obj ?? Cube());
	}

	/// <summary>Writes a material bundle: Materials/&lt;name&gt;.unity3d holding a material of that name.</summary>
	public static void MaterialBundle(string name)
	{
		Directory.CreateDirectory(Path.Combine(Symbols, "Materials"));
		File.WriteAllText(Path.Combine(Symbols, "Materials", name + ".unity3d"), Cube("m", name));
	}

	/// <summary>A .prs line: name, nine axis values, position, scale, angle, block colour.</summary>
	public static string Line(string name, float x, float y, float z, float scale = 1, float angle = 0, int colour = 7)
	{
		string F(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);
		return string.Join(";", new[] { name, "1.00", "0.00", "0.00", "0.00", "1.00", "0.00", "0.00", "0.00", "1.00",
			F(x), F(y), F(z), F(scale), F(scale), F(scale), F(angle), colour.ToString() });
	}

	public static string Scene(string file, params string[] lines)
	{
		string path = Path.Combine(Install.Folder, file);
		File.WriteAllLines(path, lines);
		return path;
	}

	public static byte[] Png(int w, int h, Color c)
	{
		var t = new Texture2D(w, h);
		t.SetPixels(Enumerable.Repeat(c, w * h).ToArray());
		return t.EncodeToPNG();
	}
}

/// <summary>
/// The editor, begun behind the licence check: the program has started (the check has run and ended in the
/// player); the test then sets the check's result and builds the editor's parts as Ba_Zentrale does for an editor.
/// </summary>
public static class Editor
{
	public static Ba_Zentrale Start(Ba_Register.RegisterResult result = Ba_Register.RegisterResult.EDITOR, bool keepSettings = false)
	{
		// a fresh program's dialog settings, unless a test keeps those of its earlier run
		if (!keepSettings) File.Delete(Path.Combine(Application.dataPath, "menueSettings.dat"));
		var main = Install.Start();
		Sandbox.FramesUntil(() => Object.FindSceneObjectsOfType(typeof(PlayerMenue)).Length > 0);
		typeof(Ba_Register).GetField("ok", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, result);
		Ba_Zentrale.registerType = Utils.ApplicationStatus.registerType = result;
		var z = main.GetComponent<Ba_Zentrale>();
		Object.DestroyImmediate(main.GetComponent<PlayerMenue>());
		z.menueBehaviour = main.AddComponent<EditorMenue>();
		z.menueBehaviour.MenueSelectionEvt += z.HandleMenueBehaviourOK;
		z.playerLibBehaviour = main.AddComponent<PlayerLib>();
		z.macplayerLibBehaviour = main.AddComponent<PlayerLib_osx>();
		MenueWindow_abstract.MouseOverMenue += z.HandleMouseOverMenue;
		PresEditmode.DragActive += z.HandleEditActive;
		PRES_Material.MouseValuesActive += z.HandleEditActive;
		z.menueBehaviour.setSkin(z.skin);
		// Saving puts the licence file's first line into the .bin header: the installer's placeholder, which passes no check.
		File.WriteAllText("presenter.license", "installation");
		Utils.ApplicationStatus.isSaved = true; // an editor's start opens no player .bin, which leaves it unsaved
		Sandbox.Frames(3);
		return z;
	}
}
