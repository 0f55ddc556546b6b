/*
 * Checks components that a scene or symbol carries, each test in a fresh application domain
 * through Sandbox.Run. Tests that need the main camera, FPSWalker or the player menu call
 * Install.Start first, or SceneShown, which builds that scene, waits for the PlayerMenue, sets
 * Textout to READY and disables the navigation behaviour. FadeFrames and ClickMouse step Engine
 * frames directly, so their results count single frames. InFrontOfCamera puts an object on
 * Camera.main's forward line, so a mouse at the screen centre lies over it.
 */
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Job 24: the parts a scene or a symbol carries, each attached as the host would.
public class SymbolPartsTests
{
	/// <summary>
	/// Starts a full flash (alpha 1) and counts the frames until blend drops to 0.001 or less; a
	/// longer length should take more frames.
	/// </summary>
	static int FadeFrames(CamScreenFlash f, float length)
	{
		f.flash(1, length);
		int n = 0;
		// The 1000-frame cap ends the loop even if blend never falls; the count is then 1000.
		for (; f.blend > 0.001f && n < 1000; n++) Engine.Frame();
		return n;
	}

	static void ClickMouse()
	{
		Input.PressMouse(0);
		Engine.Frame();
		Input.ReleaseMouse(0);
		Engine.Frame();
	}

	// The player with a scene shown (the main camera on), the walker held still as while editing: it would turn the
	// view on clicks and set the far plane back to 500 each frame.
	static void SceneShown()
	{
		Install.Start();
		// FramesUntil fails the test if no PlayerMenue exists within 10 frames.
		Sandbox.FramesUntil(() => Object.FindSceneObjectsOfType(typeof(PlayerMenue)).Length > 0, 10);
		Textout.setMode(Textout.Modes.READY);
		Ba_Zentrale.getNavBeh().disable(true);
	}

	static GameObject InFrontOfCamera(GameObject go, float distance)
	{
		var cam = Camera.main.transform;
		go.transform.position = cam.position + cam.forward * distance;
		return go;
	}

	[Fact]
	public void ScreenFlashFadesOverItsLength() => Sandbox.Run(() =>
	{
		Install.Start();
		var f = FPSWalker.mainCam.GetComponent<CamScreenFlash>();
		f.flash(0.8f, 0.5f);
		Engine.Frame();
		Assert.Equal(0.8f, f.flashColor.a);
		// Both calls reuse one component, each restarting the flash and waiting until it has
		// faded, so 0.1 s must give fewer frames than 1 s.
		Assert.True(FadeFrames(f, 0.1f) < FadeFrames(f, 1f));
		Assert.False(f.inWork);
	});

	// Issue 10.11: flash(colour, length) is a flash of that colour from alpha 1, fading over length, as flash(1, length).
	[Fact]
	public void CamFlashWithColourFadesLikeAFullFlash() => Sandbox.Run(() =>
	{
		Install.Start();
		var a = FPSWalker.mainCam.gameObject.AddComponent<CamFlash>();
		var b = new GameObject("flash").AddComponent<CamFlash>();
		a.flash(Color.red, 0.3f);
		b.flash(1f, 0.3f);
		Assert.Equal(1f, a.blend);
		Sandbox.Frames(5);
		Assert.Equal(b.blend, a.blend);
		Assert.True(a.inWork);
		Assert.Equal(new Color(1, 0, 0, a.flashColor.a), a.flashColor);
	});

	[Fact]
	public void CamImagePlacesTheScaledOverlay() => Sandbox.Run(() =>
	{
		Install.Start();
		var ci = FPSWalker.mainCam.gameObject.AddComponent<CamImage>();
		ci.dir = CamImage.Direction.BottonRight;
		ci.Offset = new Vector2(10, 5);
		ci.OverlayImage = new Texture2D(100, 50) { name = "logo" };
		ci.Scale = 2;
		ci.ready = true;
		Sandbox.Frames(3);
		// With a 1024 by 768 screen the expected rectangle is 1024 - 200 + 10*2 = 844 across and
		// 768 - 100 + 5*2 = 678 down, size 100x50 times 2.
		Assert.Contains("DrawTexture \"logo\" (844, 678, 200, 100)", GUIHost.Controls);
		// Issue 22.22: a new scale places the image anew, its offset scaled with it
		ci.Scale = 1;
		Engine.Frame();
		// At scale 1: 1024 - 100 + 10 = 934 and 768 - 50 + 5 = 723.
		Assert.Contains("DrawTexture \"logo\" (934, 723, 100, 50)", GUIHost.Controls);
	});

	[Fact]
	public void LodCameraWidensTheFarPlaneWhileMoving() => Sandbox.Run(() =>
	{
		SceneShown();
		var cam = FPSWalker.mainCam;
		float far = cam.farClipPlane;
		Input.PressKey(KeyCode.UpArrow);
		Sandbox.Frames(10);
		Input.ReleaseKey(KeyCode.UpArrow);
		Assert.True(cam.farClipPlane > far);
		var lod = GameObject.Find("LOD Camera").camera;
		// The LOD camera starts 2 units before the main far plane, so the two views overlap.
		Assert.Equal(cam.farClipPlane - 2, lod.nearClipPlane);
		// Issue 22.6: past 650 the LOD camera ends at the main far plane, behind where it begins
		Assert.True(cam.farClipPlane > 650);
		Assert.Equal(cam.farClipPlane, lod.farClipPlane);
		far = cam.farClipPlane;
		Sandbox.Frames(3);
		Assert.Equal(far, cam.farClipPlane);
		cam.GetComponent<MB_CAM_LOD_1>().enabled = false;
		// Disabling the LOD script sets the far plane to 650 and removes the LOD camera.
		Assert.Equal(650f, cam.farClipPlane);
		Assert.Null(GameObject.Find("LOD Camera"));
	});

	// The frame rate is shown in Unity's editor only, never in the player.
	[Fact]
	public void FpsCounterShowsNothingInThePlayer() => Sandbox.Run(() =>
	{
		var go = new GameObject("fps");
		var text = go.AddComponent<GUIText>();
		go.AddComponent<fpsCounter>();
		Sandbox.Frames(3);
		Assert.Null(text.text);
	});

	[Fact]
	public void BillboardBakesPositionsIntoColours() => Sandbox.Run(() =>
	{
		SceneShown();
		var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.transform.position = new Vector3(3, 0, 0);
		go.transform.localScale = new Vector3(2, 3, 4);
		var v = go.GetComponent<MeshFilter>().mesh.vertices;
		var b = go.AddComponent<Billboard1>();
		b.initialize();
		var m = go.GetComponent<MeshFilter>().mesh;
		var mat = go.renderer.sharedMaterial;
		// initialize moves the object's scale into the material's _Scale and sets the transform
		// scale to one.
		Assert.Equal(Vector3.one, go.transform.localScale);
		Assert.Equal(new Vector4(2, 3, 4, 1), mat.GetVector("_Scale"));
		for (int i = 0; i < v.Length; i++)
		{
			// Colour is vertex + 0.5, so a unit cube's corner (0.5, -0.5, 0.5) gives colour (1, 0,
			// 1, 1); its new vertex swaps y and z to (0.5, 0.5, -0.5).
			Assert.Equal(new Color(v[i].x + 0.5f, v[i].y + 0.5f, v[i].z + 0.5f, 1), m.colors[i]);
			Assert.Equal(new Vector3(v[i].x, v[i].z, v[i].y), m.vertices[i]);
		}
		Engine.Frame();
		// After a frame _Distance holds the camera position minus the object position.
		Assert.Equal((Vector4)(Camera.main.transform.position - go.transform.position), mat.GetVector("_Distance"));
		b.enabled = false;
		Assert.Equal(Vector4.one, mat.GetVector("_Scale"));
	});

	[Fact]
	public void SymbolPropertiesSetTheGeometryFlags() => Sandbox.Run(() =>
	{
		Install.Start();
		var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		var psg = go.AddComponent<PresenterSymbol_Geometry>();
		var s = go.AddComponent<SymbolGeometrieProperties>();
		s.hasCollision = s.isShadow = s.forceMirror = true;
		psg.isSingle = true;
		s.initialize();
		// initialize copies the three flags from the properties and clears isSingle.
		Assert.True(psg.hasCollision && psg.isShadow && psg.forceMirror);
		Assert.False(psg.isSingle || psg.hasConstZ);
	});

	[Fact]
	public void MouseEventsGiveClicksAndDoubleClicks() => Sandbox.Run(() =>
	{
		SceneShown();
		var go = InFrontOfCamera(GameObject.CreatePrimitive(PrimitiveType.Cube), 5);
		var mb = go.AddComponent<Bba_MouseEventBehaviour>().INIT("sym");
		int clicks = 0, dbl = 0, over = 0;
		object sender = null;
		mb.clicked += (s, e) => { sender = s; clicks++; };
		mb.dblClicked += (s, e) => dbl++;
		mb.onOver += (s, e) => over++;
		// The screen centre, where the cube stands 5 units in front of the camera.
		Input.MoveMouse(512, 384);
		Engine.Frame();
		Assert.True(go.collider.isTrigger);
		Assert.True(over > 0);
		ClickMouse();
		Assert.Equal((1, 0), (clicks, dbl));
		Assert.Equal("sym", sender);
		ClickMouse();
		// A second click soon after the first counts as both a click and a double click.
		Assert.Equal((2, 1), (clicks, dbl));
		Sandbox.Frames(60);
		ClickMouse();
		// After 60 frames the next click is single again.
		Assert.Equal((3, 1), (clicks, dbl));
		Input.MoveMouse(5, 5);
		ClickMouse();
		// With the mouse off the cube, a click reaches no handler.
		Assert.Equal(3, clicks);
	});

	[Theory]
	[InlineData("Fassade rot", "Fassade rot")]
	[InlineData("logo&12§internal§", "logo -internal only")]
	public void PictureNameShowsInTheStatusLine(string file, string status) => Sandbox.Run(new[] { file, status }, a =>
	{
		SceneShown();
		string png = Path.Combine(Install.Folder, a[0] + ".png");
		File.WriteAllBytes(png, Fixture.Png(4, 4, Color.red));
		var row = InFrontOfCamera(new GameObject("row"), 20).AddComponent<PresObjectRow>();
		row.addItem(png);
		Input.MoveMouse(512, 384);
		Engine.Frame();
		Assert.Equal(a[1], EditorMenue.status);
		Input.MoveMouse(5, 5);
		Engine.Frame();
		// Moving off the picture empties the status line.
		Assert.Equal("", EditorMenue.status);
	});
}
