/*
 * The tests drive the running editor inside Sandbox.Run with simulated mouse, keys and GUI clicks,
 * stepping frames between actions and then checking scene objects, materials and the GUI controls
 * shown. Most tests begin with EditScene, which writes a box symbol, two pictures and a one-line
 * scene, opens that scene through the file menu and switches edit mode on. Panel planes and
 * buttons are reached at fixed screen pixels, while OnBox finds a point over the box by casting
 * rays. Drag and DragTool model press, move, a still hold past the hover delay, and release, and
 * Near compares floats and colours with a tolerance.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Edit mode (jobs 16-20): the preview panel's planes as example/Program.cs lays them out (screen pixels),
// drags from a plane or a menu tool onto the box symbol of an opened scene.
public class EditModeTests
{
	/// <summary>
	/// Fixed pixel positions of the two picture planes, the first edit plane and the reset, undo
	/// and redo planes. These positions hold only for the panel layout the editor builds in these
	/// tests.
	/// </summary>
	static readonly Vector3 PicA = new Vector3(136, 691), PicB = new Vector3(332, 691), Edit0 = new Vector3(390, 570),
		Reset = new Vector3(630, 570), Undo = new Vector3(710, 570), Redo = new Vector3(790, 570);

	/// <summary>
	/// Looks up the message text for a key, so clicks and checks use the same labels the GUI shows.
	/// </summary>
	static string T(string k) { return Ba_TextFromCSV.getMsgText(k); }
	/// <summary>
	/// Each entry of GUIHost.Controls starts with the control kind and its quoted text. Shows
	/// matches on that prefix.
	/// </summary>
	static bool Shows(string kind, string text) { return GUIHost.Controls.Any(c => c.StartsWith(kind + " \"" + text + "\"")); }
	/// <summary>
	/// Returns the text after the last '=' of the first matching control. First throws when no
	/// control matches.
	/// </summary>
	static string Val(string kind, string text) { return GUIHost.Controls.First(c => c.StartsWith(kind + " \"" + text + "\"")).Split('=').Last().Trim(); }
	/// <summary>
	/// Absolute tolerance of 0.01, and the message shows both values.
	/// </summary>
	static void Near(float a, float b) { Assert.True(Mathf.Abs(a - b) < .01f, a + " != " + b); }
	/// <summary>
	/// Compares only r, g and b. Alpha is ignored.
	/// </summary>
	static void Near(Color a, Color b) { Near(a.r, b.r); Near(a.g, b.g); Near(a.b, b.b); }


	static void Open(string scene)
	{
		// Menu steps need frames in between, because each menu row is drawn in a later OnGUI pass.
		GUIHost.Click(T("file")); Sandbox.Frames(1);
		GUIHost.Click(T("open")); Sandbox.Frames(2);
		GUIHost.Type(scene); Sandbox.Frames(1);
		// Clicks the open control again, with a second argument of 2 passed to GUIHost.Click.
		GUIHost.Click(T("open"), 2); Sandbox.Frames(2);
		// If a button with the "no" text is shown, it is answered so loading is not held up.
		if (Shows("Button", T("no"))) { GUIHost.Click(T("no")); Sandbox.Frames(2); }
		// Textout only reaches READY once PLAY's text has faded, with alpha falling by the frame
		// time, so this waits for both loading and the fade.
		Sandbox.FramesUntil(() => Textout.currentMode == Textout.Modes.READY);
		Sandbox.Frames(2);
	}

	// The editor with scenes/tde.prs (one box symbol, scaled 4) opened and edit mode on; Pictures holds b.png and the wide a.png.
	static PRES_Material EditScene(string obj = null)
	{
		Fixture.Symbol("TDE_box", obj);
		Editor.Start();
		// a.png is 8×4 and b.png 4×4. PresObjectRow sorts paths, so a.png lies left of b.png.
		string pics = Directory.CreateDirectory(Path.Combine(Install.Folder, "Pictures")).FullName;
		File.WriteAllBytes(Path.Combine(pics, "b.png"), Fixture.Png(4, 4, Color.green));
		File.WriteAllBytes(Path.Combine(pics, "a.png"), Fixture.Png(8, 4, Color.red));
		Directory.CreateDirectory(Path.Combine(Install.Folder, "scenes"));
		// One box line scaled 4 at the origin.
		Fixture.Scene("scenes/tde.prs", Fixture.Line("TDE_box", 0, 0, 0, 4));
		Open("tde");
		GUIHost.Click(T("editmode"));
		// Five frames let createImgPlanes add its planes, one file per frame.
		Sandbox.Frames(5);
		return Box().P_Material;
	}

	static PresenterObject_Geometry Box()
	{
		// Picks the scene's geometry that has a symbol object and a collider but is not a symbol
		// geometry itself. First throws if there is none.
		return Object.FindSceneObjectsOfType(typeof(PresenterObject_Geometry)).Cast<PresenterObject_Geometry>().First(g => g.symbolObject != null && !(g is PresenterSymbol_Geometry) && g.collider != null);
	}

	static PresImagePlane[] Row()
	{
		// Active planes only, ordered by world x, so index 0 is the leftmost plane layout placed.
		return Object.FindSceneObjectsOfType(typeof(PresImagePlane)).Cast<PresImagePlane>().Where(p => p.gameObject.active).OrderBy(p => p.transform.position.x).ToArray();
	}

	static Texture Tex(PresImagePlane p) { return ((PRES_Texture2D)p.getContent()).Base_Texture2D; }

	// A screen point whose scene ray meets the box first, and that hit.
	static Vector3 OnBox(out RaycastHit hit)
	{
		// Scans a 10-pixel grid from (100,100) up to (890,590), row by row. It returns the first
		// point whose ray, within 3000 units on layer mask 1, hits the box's collider before
		// anything else.
		for (int y = 100; y < 600; y += 10)
			for (int x = 100; x < 900; x += 10)
				if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(x, y)), out hit, 3000, 1) && hit.collider == Box().collider)
					return new Vector3(x, y);
		// Throws when the view shows no part of the box.
		throw new System.Exception("box not on screen");
	}

	static Vector3 OnBox() { RaycastHit h; return OnBox(out h); }

	// Mouse down on a panel plane, moved onto the scene point, held still past the hover delay, released (back on the plane: nothing dropped).
	static void Drag(Vector3 from, Vector3 to, bool back = false)
	{
		Input.MoveMouse(from.x, from.y); Sandbox.Frames(1);
		Input.PressMouse(0); Sandbox.Frames(1);
		// Thirty frames of holding still cover the hover delay before a drop counts.
		Input.MoveMouse(to.x, to.y); Sandbox.Frames(30);
		// Moving back onto the source before release tests a drag that ends where it began.
		if (back) { Input.MoveMouse(from.x, from.y); Sandbox.Frames(2); }
		Input.ReleaseMouse(0); Sandbox.Frames(3);
	}

	// A tool of the edit bar (a RepeatButton at the right edge) dragged onto the scene point.
	static void DragTool(string key, Vector3 to)
	{
		// Presses beside the edit bar's right edge and moves 2 pixels, so the tool's button is
		// clicked with the left button already down.
		Input.MoveMouse(1020, 560); Sandbox.Frames(1);
		Input.PressMouse(0); Sandbox.Frames(1);
		Input.MoveMouse(1018, 558); GUIHost.Click(T(key)); Sandbox.Frames(1);
		Input.MoveMouse(to.x, to.y); Sandbox.Frames(30);
		Input.ReleaseMouse(0); Sandbox.Frames(3);
	}

	static void Click() { Input.PressMouse(0); Sandbox.Frames(1); Input.ReleaseMouse(0); Sandbox.Frames(1); }

	[Fact]
	public void EditModeShowsPicturesWithPreviewAndScrolling() => Sandbox.Run(() =>
	{
		EditScene();
		var row = Row();
		// Only .png and .jpg files, in path order.
		Assert.Equal(new[] { "a.png", "b.png" }, row.Select(p => Path.GetFileName(p.name)));
		// The 8×4 picture is twice as wide as it is tall, so its plane's XSize is 2.
		Assert.Equal(2f, row[0].XSize);
		var prev = GameObject.Find("imgPreview").renderer;
		Input.MoveMouse(PicB.x, PicB.y);
		Sandbox.Frames(10);
		// Ten frames of hovering is still inside the delay. After 35 the preview shows b.png's
		// texture.
		Assert.False(prev.enabled);
		Sandbox.Frames(25);
		Assert.True(prev.enabled);
		Assert.Same(Tex(row[1]), prev.sharedMaterial.mainTexture);
		Input.MoveMouse(332, 560); // onto the colour table: the preview hides
		Sandbox.Frames(20);
		Assert.False(prev.enabled);

		float x = row[0].transform.position.x;
		Input.MoveMouse(700, 691); Sandbox.Frames(1);
		Input.PressMouse(0); Sandbox.Frames(1);
		Input.MoveMouse(800, 691); Sandbox.Frames(1);
		Input.ReleaseMouse(0); Sandbox.Frames(1);
		// Dragging the panel 100 pixels to the right moves the row by 100 × 0.1 ×
		// screenSizeFactor.
		Near(x + 100 * .1f * PresEditmode.screenSizeFactor, row[0].transform.position.x);

		// Issue 21.13: content replaced from another file takes that file's id and name
		var t = (PRES_Texture2D)row[1].getContent();
		// Content replaced from another file takes that file's unique id and file name.
		t.replaceContent(row[0].name);
		Assert.Equal(PRES_Texture2D.getUniqueID(row[0].name), t.UniqueId);
		Assert.Equal(row[0].name, t.fileName);
		// Issue 21.8: a file that is gone leaves the texture as it was
		t.replaceContent(Path.Combine(Install.Folder, "gone.png"));
		Assert.Equal(row[0].name, t.fileName);
	});

	[Fact]
	public void ShowPicturesLoadsTheChosenFolderInOrder() => Sandbox.Run(() =>
	{
		var m = EditScene();
		// Puts b.png on the box and clicks to end placement, so a texture is in use before the
		// folder changes.
		Drag(PicB, OnBox());
		Click();
		string more = Directory.CreateDirectory(Path.Combine(Install.Folder, "Pictures", "more")).FullName;
		File.WriteAllBytes(Path.Combine(more, "d.PNG"), Fixture.Png(4, 8, Color.blue));
		File.WriteAllBytes(Path.Combine(more, "c.png"), Fixture.Png(4, 4, Color.white));
		File.WriteAllText(Path.Combine(more, "e.txt"), "");
		GUIHost.Click(T("showPictures")); Sandbox.Frames(2);
		GUIHost.Click("more"); Sandbox.Frames(2);
		GUIHost.Click(T("show")); Sandbox.Frames(5);
		var row = Row();
		// d.PNG is kept because the extension check lowercases the path, e.txt is dropped, and
		// c.png sorts before d.PNG.
		Assert.Equal(new[] { "c.png", "d.PNG" }, row.Select(p => Path.GetFileName(p.name)));
		// 4×8 gives an XSize of 0.5.
		Assert.Equal(.5f, row[1].XSize);
		// Issue 21: the picture in use on the box keeps its texture when the row shows another folder
		Assert.True(m.GetTexture("_MainTex") != null);
	});

	[Fact]
	public void UsedImagesShowsOnlyPicturesInUse() => Sandbox.Run(() =>
	{
		EditScene();
		Drag(PicA, OnBox());
		Click();
		// Issue 21.12: the reset plane's preview, taken off the box again, leaves a.png's use as it was; b.png replaces it
		Drag(Reset, OnBox(), true);
		Drag(PicB, OnBox());
		Click();
		GUIHost.Click(T("showPictures")); Sandbox.Frames(2);
		GUIHost.Click(T("usedImages")); Sandbox.Frames(3);
		// The "used images" entry hides unused planes rather than loading a folder, so only b.png
		// stays visible.
		Assert.Equal(new[] { "b.png" }, Row().Select(p => Path.GetFileName(p.name)));
		Assert.False(Shows("Window", T("loadPictures")));
	});

	[Fact]
	public void SavedPictureComesBackFromTheBinByItsId() => Sandbox.Run(() =>
	{
		var m = EditScene();
		Drag(PicA, OnBox());
		Click();
		// The id of a.png's texture, read while it is on the box.
		string id = m.DnDTexture.UniqueId, b = Path.Combine(Install.Folder, "Pictures", "b.png");
		GUIHost.Click(T("file")); Sandbox.Frames(1);
		GUIHost.Click(T("save")); Sandbox.Frames(2);
		Assert.True(File.Exists(Path.Combine(Install.Folder, "scenes", "tde.prs.bin")));
		File.WriteAllBytes(b, Fixture.Png(8, 4, Color.green));
		// The later write time differs from the plane's stored one, so updateRow reloads b.png.
		File.SetLastWriteTime(b, System.DateTime.Now.AddMinutes(1));
		Open("tde");
		Sandbox.FramesUntil(() => Box().P_Material.DnDTexture != null);
		Assert.Equal(id, Box().P_Material.DnDTexture.UniqueId);
		// a plane for the texture read from the .bin beside the file's own; the changed b.png read again
		Assert.Equal(2, Row().Count(p => p.getName() == id));
		// The rewritten b.png is 8×4, so its XSize becomes 2.
		Assert.Equal(2f, Row().Single(p => p.name.EndsWith("b.png")).XSize);
	});

	[Fact]
	public void ColourDragsThenResetUndoAndRedoPlanes() => Sandbox.Run(() =>
	{
		var m = EditScene();
		var box = OnBox();
		Color white = m.GetColor("_Color");
		// cell 1 of the colour table (uv 0.375, 0.125): 3/8 of the way from red to yellow
		Drag(new Vector3(318, 594), box);
		Near(new Color(1, .375f, 0), m.GetColor("_Color"));
		// the colour plane's row 3 (uv 0.05, 0.875) begins black
		Drag(new Vector3(253, 546), box);
		Near(Color.black, m.GetColor("_Color"));
		Drag(Undo, box);
		Near(new Color(1, .375f, 0), m.GetColor("_Color"));
		Drag(Redo, box);
		Near(Color.black, m.GetColor("_Color"));
		// Reset returns the material to its colour before any drag.
		Drag(Reset, box);
		Near(white, m.GetColor("_Color"));
	});

	[Fact]
	public void PictureDropIsPlacedUntilAClickAndEditPlanesPlaceAgain() => Sandbox.Run(() =>
	{
		var m = EditScene();
		RaycastHit hit;
		var box = OnBox(out hit);
		var row = Row();
		// Alt: the logo slot, centred on the hit, on a material without a main texture
		Input.PressKey(KeyCode.LeftAlt);
		Drag(PicB, box);
		Input.ReleaseKey(KeyCode.LeftAlt);
		Assert.Same(Tex(row[1]), m.GetTexture("_LogoTex"));
		Assert.Null(m.GetTexture("_MainTex"));
		Assert.Equal(Vector2.one / 2 - hit.textureCoord2, m.GetTextureOffset("_LogoTex"));
		// isInLoop stays true while the dropped picture is being placed, and a click ends it.
		Assert.True(m.isInLoop);
		Click();
		Assert.False(m.isInLoop);

		Drag(PicA, box);
		Assert.Same(Tex(row[0]), m.GetTexture("_MainTex"));
		Assert.True(m.isInLoop);
		Vector2 s = m.GetTextureScale("_MainTex"), o = m.GetTextureOffset("_MainTex");
		Input.Scroll(1); Sandbox.Frames(1);
		// While placing, each wheel notch scales the texture by 0.97.
		Near(s.x * .97f, m.GetTextureScale("_MainTex").x);
		// A right-button drag moves the texture offset.
		Input.PressMouse(1); Sandbox.Frames(1);
		Input.MoveMouse(box.x + 5, box.y + 5); Sandbox.Frames(1);
		Input.ReleaseMouse(1); Sandbox.Frames(1);
		Assert.NotEqual(o, m.GetTextureOffset("_MainTex"));
		Click();
		Assert.False(m.isInLoop);
		// the wheel zooms the view again, not the texture
		s = m.GetTextureScale("_MainTex");
		Vector3 cam = Camera.main.transform.position;
		Input.Scroll(1); Sandbox.Frames(1);
		Assert.Equal(s, m.GetTextureScale("_MainTex"));
		Assert.NotEqual(cam, Camera.main.transform.position);
		// Scrolls the view back.
		Input.Scroll(-1); Sandbox.Frames(1);

		// Dragging the first edit plane onto the box starts placement again, and the wheel once
		// more scales the texture.
		Drag(Edit0, OnBox());
		Assert.True(m.isInLoop);
		Input.Scroll(1); Sandbox.Frames(1);
		Near(s.x * .97f, m.GetTextureScale("_MainTex").x);
	});

	[Fact]
	public void TransparencyAndMaterialPagesForTheMaterialDroppedOn() => Sandbox.Run(() =>
	{
		var m = EditScene();
		// Opacity starts at 1, so a change from the transparency page can be seen.
		m.SetFloat("_Opacity", 1); // opaque, as its shader would give
		var box = OnBox();
		DragTool("setMaterialProps", box);
		Assert.True(Shows("Label", T("brightness")));
		// Slider indexes count the controls shown on the page.
		GUIHost.SetSlider(2, 1.5f); Sandbox.Frames(1);
		GUIHost.SetSlider(4, .5f); Sandbox.Frames(1);
		Assert.Equal(1.5f, m.GetFloat("_Lighting"));
		Assert.Equal(.5f, m.GetFloat("_Reflection"));
		Assert.True(m.isChanged);
		Assert.False(Utils.ApplicationStatus.isSaved);

		DragTool("setTransparenz", box);
		GUIHost.Click(T("Transparent")); Sandbox.Frames(1);
		Assert.Equal("Presenter_System/Transparent/Diffuse", m.shader.name);
		GUIHost.SetSlider(1, .4f); Sandbox.Frames(1);
		Assert.Equal(.4f, m.GetFloat("_Opacity"));
		GUIHost.SetSlider(2, 2); Sandbox.Frames(2);
		// Setting the second slider to 2 switches to the layered transparent shader.
		Assert.Equal("Presenter_3/Special/Layered_Transparent_+2", m.shader.name);
	});

	[Fact]
	public void HideMaterialAndHideShadowDrags() => Sandbox.Run(() =>
	{
		// Adds a shadow part to the cube, and the test expects exactly one shadow geometry.
		var m = EditScene(Fixture.Cube() + "o shd_floor\nusemtl s-shd_1\nf 1/1 2/2 6/3\nf 1/1 6/3 5/4\n");
		var box = OnBox();
		string shader = m.shader.name;
		// Each switch toggles: the first drag sets the clear shader and the second restores the
		// one before.
		DragTool("switchVisibility", box);
		Assert.Equal("Presenter/Clear", m.shader.name);
		DragTool("switchVisibility", box);
		Assert.Equal(shader, m.shader.name);
		var shd = Object.FindSceneObjectsOfType(typeof(PresenterSymbol_Geometry)).Cast<PresenterSymbol_Geometry>().Single(g => g.isShadow).P_Material;
		Assert.Contains("Shadow", shd.shader.name);
		DragTool("switchShadow", box);
		Assert.Equal("Presenter/Clear", shd.shader.name);
		DragTool("switchShadow", box);
		Assert.Equal("Presenter/Shadow", shd.shader.name);
		// looking up, the tool let go over the sky ends the drag, and a later click on the symbol changes nothing
		Drag(new Vector3(500, 100), new Vector3(500, 400));
		box = OnBox();
		// Released over the sky, the tool is dropped and a later click on the box must leave its
		// shader as it was.
		DragTool("switchVisibility", new Vector3(100, 300));
		Input.MoveMouse(box.x, box.y); Sandbox.Frames(5); Click();
		Assert.Equal(shader, m.shader.name);
	});

	[Fact]
	public void LogoPageRepeatsGapsAlphaAnimatesAndRemoves() => Sandbox.Run(() =>
	{
		var m = EditScene();
		var box = OnBox();
		Input.PressKey(KeyCode.LeftAlt);
		Drag(PicB, box);
		Input.ReleaseKey(KeyCode.LeftAlt);
		Click();
		DragTool("setLogoProps", box);
		GUIHost.Click(T("repeatLogo")); Sandbox.Frames(1);
		// Repeat sets the logo wrap's x to float.MaxValue.
		Assert.Equal(float.MaxValue, m.GetVector("_WrapLogo").x);
		GUIHost.SetSlider(1, 4); Sandbox.Frames(1);
		Assert.Equal(2f, m.GetVector("_AnimLogo").z);
		GUIHost.Click(T("alphaLogo")); Sandbox.Frames(1);
		Assert.Equal(1f, m.GetFloat("_LogoAlpha"));
		GUIHost.Click(T("animLogo")); Sandbox.Frames(1);
		float sx = m.GetTextureScale("_LogoTex").x, sy = m.GetTextureScale("_LogoTex").y;
		GUIHost.SetSlider(3, 2); Sandbox.Frames(1);
		GUIHost.SetSlider(4, -2); Sandbox.Frames(1);
		// Animation sliders of 2 and -2 give x = -4 times the logo's x scale and y = 4 times its y
		// scale.
		Assert.Equal(new Vector2(-4 * sx, 4 * sy), (Vector2)m.GetVector("_AnimLogo"));
		// dropped on again: a logo moving with x = -y still counts as animated
		DragTool("setLogoProps", box);
		// A logo moving with x = -y still shows as animated when the page opens again.
		Assert.Equal("True", Val("Toggle", T("animLogo")));
		GUIHost.Click(T("removeLogo")); Sandbox.Frames(1);
		Assert.Null(m.GetTexture("_LogoTex"));
	});

	[Fact]
	public void EnvironmentPageMirrorSunIntensityShadow() => Sandbox.Run(() =>
	{
		EditScene();
		var sun = GameObject.Find("Sun").light;
		GUIHost.Click(T("environment")); Sandbox.Frames(1);
		GUIHost.Click(T("mirror")); Sandbox.Frames(1);
		// The mirror switch gives the ground environment material the Diffuse shader.
		Assert.Equal("Diffuse", global::ColorTable.materials["_ground_env"].shader.name);
		Assert.False(sun.enabled);
		GUIHost.Click(T("sun")); Sandbox.Frames(1);
		Assert.True(sun.enabled);
		GUIHost.SetSlider(1, .4f); Sandbox.Frames(1);
		Assert.Equal(.4f, sun.intensity);
		GUIHost.Click(T("shadow")); Sandbox.Frames(1);
		Assert.Equal(LightShadows.Soft, sun.shadows);
		GUIHost.Click(T("sun")); Sandbox.Frames(1);
		Assert.False(sun.enabled);
		// Environment changes mark the application as unsaved.
		Assert.False(Utils.ApplicationStatus.isSaved);
	});

	[Fact]
	public void BlockColour154IsTheTablesBlue() => Sandbox.Run(() =>
	{
		Fixture.Symbol("TDE_cvb", Fixture.Cube("body", "tde_CVB"));
		Fixture.MaterialBundle("tde_cvb");
		Editor.Start();
		Directory.CreateDirectory(Path.Combine(Install.Folder, "scenes"));
		// The scene line gives the block colour 154.
		Fixture.Scene("scenes/tdc.prs", Fixture.Line("TDE_cvb", 0, 0, 0, 1, 0, 154));
		Open("tdc");
		// Colour 154 yields red 0, green 76/255 and blue 153/255.
		Near(new Color(0, 76 / 255f, 153 / 255f), Box().P_Material.GetColor("_Color"));
	});

	[Fact]
	public void MaterialOptionsPopupSliderSetsTheValue() => Sandbox.Run(() =>
	{
		Editor.Start();
		var m = GameObject.Find("Ground").GetComponent<PresenterObject_Geometry>().P_Material;
		// Opens the options window titled "tD" for the ground material.
		Utils.Material_Options.show(m, "tD", 0);
		Sandbox.Frames(1);
		Assert.True(Shows("Window", "tD"));
		// The window shows five horizontal sliders, and the one at index 3 sets _Lighting.
		Assert.Equal(5, GUIHost.Controls.Count(c => c.StartsWith("HorizontalSlider")));
		GUIHost.SetSlider(3, 1.5f); Sandbox.Frames(1);
		Assert.Equal(1.5f, m.GetFloat("_Lighting"));
		Assert.True(m.isChanged);
		GUIHost.Click(T("ok")); Sandbox.Frames(10);
		Assert.False(Shows("Window", "tD"));
		// OK closes the window and removes its "materialoptions" object.
		Assert.Null(GameObject.Find("materialoptions"));
	});
}
