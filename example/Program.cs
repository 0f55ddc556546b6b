// The start: does the host's part that Unity's scene and player did. It sets up the objects the code finds by
// name, puts the central scripts on one object, runs frames and reads typed commands (see README).
using System;
using System.Globalization;
using UnityEngine;

public static class Scene
{
	/// <summary>
	/// Makes an empty named object and hangs it under parent before setting localPosition, so the
	/// offset counts from that parent. A null parent leaves it a root object. The components are
	/// added last, in the given order.
	/// </summary>
	static GameObject Go(string name, Transform parent, Vector3 localPos, params Type[] types)
	{
		var g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.localPosition = localPos;
		foreach (var t in types) g.AddComponent(t);
		return g;
	}

	/// <summary>
	/// Sets the world pose and scale directly. The renderer gets its own new Material from the
	/// named shader before the extra components are added.
	/// </summary>
	static GameObject Prim(PrimitiveType p, string name, int layer, Vector3 pos, Quaternion rot, Vector3 scale, string shader, params Type[] types)
	{
		var g = GameObject.CreatePrimitive(p);
		g.name = name;
		g.layer = layer;
		g.transform.position = pos;
		g.transform.rotation = rot;
		g.transform.localScale = scale;
		g.renderer.sharedMaterial = new Material(Shader.Find(shader));
		foreach (var t in types) g.AddComponent(t);
		return g;
	}

	// A plane of the preview panel facing PreviewCamera (orthographic, size 1: a plane of scale 1 is 3840 px),
	// centred on screen pixel (x, y), w x h pixels, d in front of the camera.
	static GameObject Panel(Camera cam, string name, int layer, float x, float y, float w, float h, float d)
	{
		// Example: PreviewBlende_symb is 1024 x 154 px, so it gets scale (1024/3840, 1, 154/3840),
		// about (0.267, 1, 0.040), placed at the world point of pixel (512, 691), 8 units from the
		// camera.
		return Prim(PrimitiveType.Plane, name, layer, cam.ScreenToWorldPoint(new Vector3(x, y, d)), Quaternion.Euler(90, 180, 0), new Vector3(w / 3840, 1, h / 3840), "Preview");
	}

	/// <summary>Builds the scene and the main object with the central scripts, and returns that object.</summary>
	public static GameObject Build()
	{
		Prim(PrimitiveType.Plane, "Ground", 0, Vector3.zero, Quaternion.identity, new Vector3(100, 1, 100), "Presenter/FX/Mirror_Ground", typeof(PresenterObject_Geometry), typeof(MirrorReflection));
		Prim(PrimitiveType.Plane, "BgrPlane", 0, new Vector3(120, 500, 620), Quaternion.Euler(90, 180, 0), new Vector3(300, 1, 100), "Presenter/Skybox", typeof(PresenterObject_Bground));
		Prim(PrimitiveType.Cube, "BgrCube", 0, new Vector3(120, 0, 120), Quaternion.identity, Vector3.one * 1200, "Presenter/Skybox", typeof(PresenterObject_Geometry));
		Go("Sun", null, Vector3.zero, typeof(Light)).transform.rotation = Quaternion.Euler(50, 330, 0);
		// The inner Go runs first and makes the group Lights_day; Light_day then sits 100 units
		// above that group's origin.
		Go("Light_day", Go("Lights_day", null, Vector3.zero).transform, new Vector3(0, 100, 0), typeof(Light));
		// Light_night starts inactive, and Unity's GameObject.Find skips inactive objects, so it
		// can't be found by its own name until it is switched on.
		Go("Light_night", Go("Lights_night", null, Vector3.zero).transform, new Vector3(0, 20, 0), typeof(Light)).active = false;

		var fpc = Go("First Person Controller", null, new Vector3(0, 15, 5), typeof(CharacterController));
		var cam = Go("Main Camera", Go("Pivot", fpc.transform, Vector3.zero).transform, Vector3.zero, typeof(Camera), typeof(CamScreenFlash), typeof(MB_CAM_LOD_1));
		cam.tag = "MainCamera";
		cam.GetComponent<CamScreenFlash>().shader = Shader.Find("Presenter/FX/ScreenFlash");
		// By the time FPSWalker's Awake runs, Pivot and Main Camera already hang under fpc.
		fpc.AddComponent<FPSWalker>();

		// The preview panel, far below the scene so that no scene ray reaches it.
		var pc = Go("PreviewCamera", null, new Vector3(0, -5000, 0), typeof(Camera)).camera;
		pc.orthographic = true;
		// Size 1 makes the 768 px screen 2 units high, which is 384 px per unit, so a 10-unit
		// plane of scale 1 covers 3840 px.
		pc.orthographicSize = 1;
		pc.enabled = false;
		// The distance d orders the panels from back to front: backgrounds at 9 and 8, buttons at
		// 5, imgPreview at 2 and DragCubePlane at 1, nearest the camera.
		Panel(pc, "PreviewBlende_bgr", 20, 512, 384, 1024, 768, 9).renderer.enabled = false;
		Panel(pc, "PreviewBlende_symb", 20, 512, 691, 1024, 154, 8);
		Panel(pc, "imgPreview", 2, 512, 384, 768, 768, 2).renderer.enabled = false;
		Go("ImgScale", null, pc.ScreenToWorldPoint(new Vector3(8, 691, 5)));
		Panel(pc, "ColorPlane", 9, 138, 570, 256, 64, 5);
		Panel(pc, "ColorTable", 9, 310, 570, 64, 64, 5);
		for (int i = 0; i < 3; i++)
		{
			Panel(pc, "EditPlane_" + i, 9, 390 + 80 * i, 570, 64, 64, 5);
			Panel(pc, "ResetPlane_" + i, 9, 630 + 80 * i, 570, 64, 64, 5);
		}
		var dc = Go("DragCube", null, pc.ScreenToWorldPoint(new Vector3(512, 384, 1)));
		dc.layer = 10;
		var dcp = Panel(pc, "DragCubePlane", 10, 512, 384, 384, 384, 1);
		// Setting parent keeps the world pose, so the plane stays at the cube's point (local
		// position zero) and moves with DragCube from then on.
		dcp.transform.parent = dc.transform;
		dcp.renderer.enabled = false;
		Go("SymbolCollection", null, new Vector3(0, -10000, 0));

		var main = new GameObject("Presenter");
		// skin is assigned only after AddComponent returns, so Ba_Zentrale's Awake still sees no
		// skin; Start and later calls see it.
		main.AddComponent<Ba_Zentrale>().skin = new GUISkin();
		main.AddComponent<Ba_Register>();
		main.AddComponent<Ba_TextFromCSV>();
		main.AddComponent<Ba_Open_prs>();
		main.AddComponent<PresEditmode>();
		return main;
	}
}

public static class Program
{
	public static void Main()
	{
		// This first frame runs every Start before the first command is read.
		Scene.Build();
		Engine.Frame();
		string line;
		while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
		{
			// For "click  Save as 2", cmd is "click" and rest is "Save as 2".
			string cmd = line.Trim().Split(' ')[0], rest = line.Trim().Substring(cmd.Length).Trim();
			string[] w = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int frames = 1;
			try
			{
				switch (cmd)
				{
					case "click":
						int n;
						// A trailing number counts as a click count only after at least one other
						// word: "click OK 2" clicks OK twice, while "click 2" clicks a control
						// labelled 2 once.
						if (w.Length > 1 && int.TryParse(w[w.Length - 1], out n)) rest = rest.Substring(0, rest.LastIndexOf(' ')).TrimEnd();
						else n = 1;
						GUIHost.Click(rest, n);
						break;
					case "type": GUIHost.Type(rest); break;
					case "key":
						var k = Key(w[0]);
						Input.PressKey(k);
						// The key is down for this one frame; the loop's next frame sees its
						// release, so key-down and key-up land in separate frames.
						Engine.Frame();
						Input.ReleaseKey(k);
						break;
					case "hold": Input.PressKey(Key(w[0])); break;
					case "release": Input.ReleaseKey(Key(w[0])); break;
					case "mouse": Input.MoveMouse(F(w[0]), F(w[1])); break;
					case "down": Input.PressMouse(w.Length > 0 ? int.Parse(w[0]) : 0); break;
					case "up": Input.ReleaseMouse(w.Length > 0 ? int.Parse(w[0]) : 0); break;
					case "scroll": Input.Scroll(F(w[0])); break;
					// wait n runs n frames instead of one; 0 or a negative number runs none.
					case "wait": frames = int.Parse(w[0]); break;
					case "screen": foreach (var c in GUIHost.Controls) Console.WriteLine(c); break;
					case "quit": Application.Quit(); break;
					case "": break;
					default: Console.WriteLine("unknown command: " + line); break;
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("bad command: " + line);
			}
			for (int i = 0; i < frames && !Engine.HasQuit; i++) Engine.Frame();
		}
		// At end of input, quit is asked for once; if a script cancels it, the program says so and
		// stops anyway.
		if (!Engine.HasQuit) Application.Quit();
		if (!Engine.HasQuit) Console.WriteLine("end of input: quit was cancelled, stopping anyway");
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
	/// <summary>
	/// Case does not matter: "escape" gives KeyCode.Escape.
	/// </summary>
	static KeyCode Key(string s) { return (KeyCode)Enum.Parse(typeof(KeyCode), s, true); }
}
