/*
 * Draws the editor's immediate-mode GUI. A top toolbar offers a file menu, night/day and viewpoint
 * actions and an edit-mode switch. In edit mode a sliding side panel adds draggable tool rows and
 * option controls for the selected material and the scene environment. Each OnGUI pass clears
 * args1.ret, lets a toolbar button fill it, and then forwards it through HandleFmOK to
 * MenueSelectionEvt subscribers; the FilesMenue created in Start reports its results through the
 * same handler. The nested GUIRect and GUIDragButton keep static row-layout and drag state, so
 * GUIDragButton.run() must open each panel pass before any rows are requested, and end() closes
 * it. setEditMaterial copies a material's shader properties into static fields, which optionsSub
 * then edits and writes back.
 */
using UnityEngine;
using Enums;
using Utils;
using MB_DragNDrop;
using System;

public class EditorMenue : MonoBehaviour, IMenue {

	/// <summary>
	/// -1 shows no drop-down, 0 the full file menu, 1 the publish list, 2 the open-only menu, and
	/// 10 only the option and exit buttons; subMenue() switches on it.
	/// </summary>
	private int subMenueIndex = -1;
	/// <summary>
	/// When true, OnGUI still sets the skin and clears the pending action, but draws nothing.
	/// </summary>
	public bool invisible;
	public FilesMenue fm;
	public OptionsMenue om;
	public GUISkin skin;
	/// <summary>
	/// Carries the toolbar action chosen during one OnGUI pass; ret is reset to null at the start
	/// of each pass and forwarded only if a button filled it.
	/// </summary>
	private MsgArgs1 args1 = new MsgArgs1();
	private bool editMode = false;
	public static string status ="";			// Meldungen aus anderen Skripten

	/// <summary>
	/// Logo options mirrored from the selected material by setEditMaterial; being static, they are
	/// shared by every instance.
	/// </summary>
	private static bool repeatLogo=false, logoAlpha=true, animLogo=false;
	/// <summary>
	/// Logo scroll speeds in slider units and logo gaps in whole steps; the material stores speeds
	/// squared and gaps halved.
	/// </summary>
	private static float xAnimLogo=0, yAnimLogo=0, xLogoGap=0, yLogoGap=0;
	/// <summary>
	/// Stays negative until edit mode is first switched on, which triggers one silent default load.
	/// </summary>
	private int buttonClick = -1;
	private int toolbarInd;
	internal int selected;
	internal string[] bs;
	/*
	 * Layout
	 */
	public class GUIRect {
		/// <summary>
		/// Top-left of row 0, shared by every GUIRect; each constructor overwrites it, and
		/// GUIDragButton.run slides its x in and out.
		/// </summary>
		public static Vector2 BasisPos = Vector2.zero;
		/// <summary>
		/// Next row index handed out by getRect(); GUIDragButton.run rewinds it to 0.
		/// </summary>
		internal static int refInd = 0;
		/// <summary>
		/// Vertical shift added to every following row; getRect(int) accumulates into it until
		/// run() zeroes it.
		/// </summary>
		internal static int refYOffset = 0;
		/// <summary>
		/// Row currently being dragged, which is drawn at the mouse instead of in its slot; -1 or
		/// -2 means none.
		/// </summary>
		internal static int activeInd = -1;

		internal float width = 100;	// if changed, change it in richting GUIDragButton as well!!
		internal float heigth = 33;

		public GUIRect(Vector2 basisPos, float heigth, float width) {
			this.width = width;
			this.heigth = heigth;
			EditorMenue.GUIRect.BasisPos = basisPos;
		}

		public Rect getRect() {
			return getRect(ref refInd);
		}

		public Rect getRect(int offsetY) {
			refYOffset += offsetY;
			return getRect(ref refInd);
		}

		/// <summary>
		/// Returns the rectangle for row index and advances the index. With BasisPos.y 150, heigth
		/// 25 and refYOffset -20, row 3 sits at y 150 + 75 - 20 = 205; the dragged row starts at
		/// the mouse position instead.
		/// </summary>
		public Rect getRect(ref int index) {
			Rect r;
			if (index == activeInd) {
				r = new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y, width, heigth);
			} else {
				r = new Rect(BasisPos.x, BasisPos.y + heigth * index + refYOffset, width, heigth);
			}
			index++;
			return r;
		}
	}

	/// <summary>
	/// Sliding panel of rows that can be dragged out onto the scene; a row that was dragged and
	/// released becomes activeButton, and run(string, DnDObject) reports this so the caller can
	/// open that row's options.
	/// </summary>
	public class GUIDragButton : GUIRect {
		private GUIStyle dragButtenStyle;

		/// <summary>
		/// Row selected by the last finished drag, or -1; a mouse press outside the panel clears it
		/// unless the alternate navigation key is held.
		/// </summary>
		internal int activeButton = -1;
		private Rect rAll = new Rect();
		private bool show = false;
		/// <summary>
		/// True from the first MouseDrag event until the next MouseUp; a row can only start a drag
		/// while it is set.
		/// </summary>
		private static bool isDrag;
		private float width;

		Texture hideIcon = Resources.Load("Icons/arrowRight") as Texture;
		Texture showIcon = Resources.Load("Icons/arrowLeft") as Texture;

		public GUIDragButton(Vector2 basisPos, float heigth, float _width) : base(basisPos, heigth, _width) {
			width = _width;
			dragButtenStyle = new GUIStyle(ApplicationStatus.skin.GetStyle("Toggle"));
			dragButtenStyle.normal.background = Resources.Load("Icons/Optionen") as Texture2D;
			dragButtenStyle.hover.background = Resources.Load("Icons/Optionen") as Texture2D;
			dragButtenStyle.active.background = Resources.Load("Icons/Optionen") as Texture2D;
			// Every state uses the same icon. With fixedWidth 200, the right overflow of -180
			// shrinks the background to a 20-pixel square at the left, and the left padding of 34
			// keeps the text beside it.
			dragButtenStyle.overflow = new RectOffset(0, -180, 0, 0);
			dragButtenStyle.border = new RectOffset(-1, 0, 0, 0);
			dragButtenStyle.padding = new RectOffset(34, 0, 0, 3);
			dragButtenStyle.fixedWidth = 200;
			dragButtenStyle.fixedHeight = 20;
		}

		/// <summary>
		/// Same panel area as run() computes; like any getRect() call, it consumes a row index.
		/// </summary>
		public Rect getRectAll() {
			Rect r = getRect();
			return new Rect(BasisPos.x-15, BasisPos.y-heigth, r.xMax, Screen.height);
		}
	
		/// <summary>
		/// Opens a layout pass: resets the row offset, updates drag state from the current event,
		/// draws the panel background and show/hide toggle, slides the panel, and rewinds refInd so
		/// the following rows start at the top. Returns the row being dragged.
		/// </summary>
		public int run() {
			refYOffset = 0;
			isDrag |= (Event.current.type == EventType.MouseDrag);
			Rect r = getRect();
			rAll = new Rect(BasisPos.x-15, BasisPos.y-heigth, r.xMax, Screen.height);
			// On release, a row that was being dragged becomes the selected one. activeInd -2 then
			// matches no row, navigation is unblocked, and the hidden-symbol flag set at drag
			// start is cleared.
			if (Event.current.type == EventType.MouseUp) {
				isDrag = false;
				if (activeInd > -1)
					activeButton = activeInd;
				activeInd = -2;
				blockNavi(false);
				Shader.SetGlobalFloat ("_PRES_SHOW_HIDDEN_SYNBOLS", 0f);
			} else if (Event.current.type == EventType.MouseDown && !Input.GetKey(ApplicationStatus.altNaviKC) && !rAll.Contains(Event.current.mousePosition)) {
				activeButton = -1;
			}
			GUI.Box(rAll, "");

			// The toggle sits one row above BasisPos, at the panel's top-left corner.
			show = GUI.Toggle(new Rect(BasisPos.x-15, BasisPos.y-heigth,r.width,r.height-5), show, show? hideIcon : showIcon, GUI.skin.label);
			// Moves toward x = Screen.width - width when shown and toward Screen.width (off
			// screen) when hidden, by ceil(width * smoothDeltaTime) per call; width 180 at 0.016 s
			// gives ceil(2.88) = 3 pixels.
			if (show) {
				if (BasisPos.x > Screen.width - width) {
					BasisPos.x -= Mathf.CeilToInt(width * Time.smoothDeltaTime);
				} else if (BasisPos.x < Screen.width - width) {
					BasisPos.x += Mathf.CeilToInt(width * Time.smoothDeltaTime);
				}
			} else if (BasisPos.x < Screen.width) {
				BasisPos.x += Mathf.CeilToInt(width * Time.smoothDeltaTime);
			} else if (BasisPos.x > Screen.width) {
				BasisPos.x -= Mathf.CeilToInt(width * Time.smoothDeltaTime);
			}

			refInd = 0;
			return activeInd;
		}

		/// <summary>
		/// Draws the tooltip of the hovered row (its _help text) in a text area 20 pixels above the
		/// screen bottom; the next row slot supplies only the x position.
		/// </summary>
		public void end() {
			Rect r = getRect();
			float h = GUI.skin.GetStyle("TextArea").CalcHeight(new GUIContent(GUI.tooltip), r.width);
			r = new Rect(r.x, Screen.height-h-20, width, h+500);
			GUI.TextArea(r, GUI.tooltip);
		}

		/// <summary>
		/// Draws a row that carries no function when dropped; its selection result is ignored.
		/// </summary>
		public void run (string s) {
			run (s, new DnDObject(Functions.NONE, ContentTypes.NONE));
		}
		
		/// <summary>
		/// Draws one draggable row. While the button is held during a drag, the row becomes
		/// activeInd (refInd - 1 is the index getRect() just used), navigation is blocked, and
		/// PresEditmode receives the object to drop. While the row stays active, the drop object is
		/// null whenever the mouse is over the panel, so releasing there drops nothing. Returns
		/// true when this row is the selected one.
		/// </summary>
		public bool run (string s, DnDObject dnd) {
			if (GUI.RepeatButton(getRect(), new GUIContent (Ba_TextFromCSV.getMsgText(s), Ba_TextFromCSV.getMsgText(s+"_help")), dragButtenStyle) && isDrag && activeInd != refInd-1) {
				activeInd = refInd-1;
				blockNavi(true);
				PresEditmode.drag = true;
				PresEditmode.dragObject = dnd;
				// Hidden symbols are shown during a hide-material drag; run() resets the flag on
				// MouseUp.
				if (dnd.Function == Functions.HIDE_MATERIAL)
					Shader.SetGlobalFloat ("_PRES_SHOW_HIDDEN_SYNBOLS", 1f);
			} else if (activeInd == refInd-1) {
				PresEditmode.dragObject = rAll.Contains(Event.current.mousePosition)? null : dnd;
			}
			return activeButton == refInd-1;
		}
		
		
		/// <summary>
		/// Tells Ba_Zentrale whether editing is active so it can block or release scene navigation;
		/// the arguments are {b, true}.
		/// </summary>
		public void blockNavi(bool b) {
			Ba_Zentrale.getInstance().HandleEditActive(this, new MsgArgs1(new object[]{b, true}));
		}
	}

	/// <summary>
	/// Starts at x = Screen.width, off screen to the right, 150 pixels from the top, with 25-pixel
	/// rows 180 wide.
	/// </summary>
	GUIDragButton db = new GUIDragButton(new Vector2(Screen.width, 150), 25, 180);

	MB_DragNDrop.DnDObject dragHideShadow = new MB_DragNDrop.DnDObject(Functions.HIDE_SHADOW, ContentTypes.P3_FUNCTION);
	MB_DragNDrop.DnDObject dragHideMaterial = new MB_DragNDrop.DnDObject(Functions.HIDE_MATERIAL, ContentTypes.P3_FUNCTION);
	/// <summary>
	/// The logo, transparency and material-property rows share this object with Functions.NONE;
	/// dragging them only selects them.
	/// </summary>
	MB_DragNDrop.DnDObject dragSetOption = new MB_DragNDrop.DnDObject(Functions.NONE, ContentTypes.P3_FUNCTION);
	MB_DragNDrop.DnDObject dragAnimColors = new MB_DragNDrop.DnDObject(Functions.SET_ANIMCOLORS, ContentTypes.P3_FUNCTION);

	int optionSubInd = -1;
	private Light sunLight;
	/// <summary>
	/// Last reflection strength read in optionsSub case 2; case 0 uses it to keep the reflective
	/// shader variant.
	/// </summary>
	private float refl = 0F;
		
	// Use this for initialization
	public void Start () {
		/*
		 * Submenüs erzeugen und Events bestücken
		 */
		fm = gameObject.AddComponent<FilesMenue>();
		fm.skin = skin;
		// File dialog results go through the same handler as toolbar actions.
		fm.OK += new EventHandler<MsgArgs1>(HandleFmOK);
		om = gameObject.AddComponent<OptionsMenue>();
		om.skin = skin;
		// Expects a GameObject named Sun with a Light, which the environment options edit.
		sunLight =  GameObject.Find("Sun").light;
	}

	void Update() {
		if (Input.GetMouseButtonDown (0)) {
			// Input.mousePosition has its origin at the bottom-left and GUI rectangles at the
			// top-left, so y is flipped: on a 1080-pixel screen, mouse y 1000 becomes GUI y 80. A
			// press inside the panel in edit mode blocks navigation before the GUI handles it.
			if (db.getRectAll().Contains(new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y)) && editMode) {
				db.blockNavi(true);
			}
		}
	}
	/*
	 * Auswahl vom Submenu gelangt ins Scene justificateion.. .File, Options ... menu
	 */
	private void HandleFmOK(object sender, MsgArgs1 e) {
		// Forwarded only when someone listens and an argument exists; the drop-down is closed in
		// every case.
		if (MenueSelectionEvt != null && e != null) {
			MenueSelectionEvt (sender, e);	// Weiterleiten
		}
		hideSubmenue();
	}

	public void OnGUI () {
		GUI.depth = 0;	// EditorMenü davor
			// Cleared each pass so an action fires only in the pass whose button set it.
			args1.ret = null;
			GUI.skin = skin;

		if (invisible) {
			return;
		}

		GUILayout.BeginHorizontal();
		if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("file"))) {
			// Index 0 is the full file menu once a scene is shown, and 2 is the open-only menu
			// otherwise. A second click closes either one.
			if (Textout.currentMode == Textout.Modes.READY)
				subMenueIndex = subMenueIndex == -1? 0 : -1;
			else
				subMenueIndex = subMenueIndex == -1? 2 : -1;
		}
		// Scene controls appear only once Textout reports READY.
		if (Textout.currentMode == Textout.Modes.READY) {

			/*
			 * Navi-Menu rechts
			 */
			GUILayout.BeginArea(new Rect(Screen.width-200,0,300,40f));
			GUILayout.BeginHorizontal();
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("Night/Day"))) {
				args1.ret = new object[]{Functioncall.DAY_NIGHT,"night/day","", false};	// Reihenfolge und Inhalt nicht verändern!!
				// Switching day and night also closes any open row options.
				db.activeButton = -1;
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("viewpoints"))) {
				args1.ret = new object[]{Functioncall.NEXT, "viewpoints", "", false};
			}
			GUILayout.EndHorizontal();
			GUILayout.EndArea();



			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("editmode"))) {
				editMode = !editMode;
				db.activeButton = -1;
				args1.ret = new object[]{Functioncall.EDIT, "editmode", "", editMode};	// Reihenfolge und Inhalt nicht verändern!!
				subMenueIndex = -1;
				// The first switch into edit mode also opens the default image-edit content
				// silently, once per component.
				if (buttonClick < 0) {
					fm.run(true, Functioncall.IMAGE_EDITCODE, "_silentMode_");				// Default öffnen
					buttonClick = 1;
				}
			}
			if (editMode) {
				if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("showPictures"))) {
					fm.run (true, Functioncall.IMAGE_EDITCODE, Ba_TextFromCSV.getMsgText ("loadPictures"));
				}
				GUILayout.Space(20);
				// Other scripts set status; while it is empty, the loaded scene name is shown
				// instead.
				if (status != "") {
					GUILayout.Box (status, skin.textField);
				} else {
					GUILayout.Box ("Szene: " + Ba_TextFromCSV.getMsgText ("_loadedFile"), skin.textField);				
				}
				actionMenue();
			}
		}

		GUILayout.EndHorizontal ();
		subMenue();		// ab in die Unterverzeichnisse.
		// Toolbar actions are sent after the drop-down is drawn, through the same path as file
		// dialog results.
		if (args1.ret != null)
			HandleFmOK(this, args1);
}

	private void subMenue() {
		// Cases that break (0, 2, 10) end with the shared option and exit buttons. Case 1 returns
		// after its own list, and any other index draws nothing.
		switch (subMenueIndex) {
		case 0:
			GUILayout.BeginVertical();
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("open"))) {
				fm.run(true, Functioncall.OPEN, "open");
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("save"))) {
				// Save writes directly and closes the menu; the other entries open the file dialog
				// with a Functioncall and a text key.
				Ba_Save_scene.save();
				subMenueIndex  = -1;
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("saveAs"))) {
				fm.run(true, Functioncall.SAVE_AS, "save");
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("importStyle"))) {
				fm.run(true, Functioncall.UPDATE_SYMBOLS, "importStyle");
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("exportStyle"))) {
				fm.run(true, Functioncall.SAVE_BIN, "exportStyle");
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("publish"))) {
				// Switches the drop-down to the publish list; back returns to 0.
				subMenueIndex = 1;
			}
			break;
		case 1:
			GUILayout.BeginVertical();
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("player"))) {
				fm.run(true, Functioncall.PLAYERLIB, "player");
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("macplayer"))) {
				fm.run(true, Functioncall.PLAYERLIB_OSX, "macplayer");
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("screenshot"))) {
				fm.run(true, Functioncall.IMAGE, "screenshot");
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("pano"))) {
				fm.run(true, Functioncall.PANO, "pano");
			}
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("back"))) {
				subMenueIndex = 0;
			}
			GUILayout.EndVertical();
			return;
		case 2:											// Menu im Textmodus
			GUILayout.BeginVertical();
			if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("open"))) {
				fm.run(true, Functioncall.OPEN, "open");
			}
			break;
		case 10:
			break;
		default:
			return;
		}

		GUILayout.Space(10);
		if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("option"))) {
			om.run(true, 0, "options");
		}
		if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("exit"))) {
			Application.Quit();
		}
		GUILayout.EndVertical();
	}

	public void hideSubmenue() {
		subMenueIndex = -1;
	}
	
	/*
	 * Naviagation im Editiermodus
	 */
	
	private void actionMenue() {
		// The global button width is raised for the panel and restored to 100 at the end, so later
		// buttons keep their width.
		GUI.skin.button.fixedWidth = 150F;
		// Recomputed each pass: environment sets 10, and a selected row, tested later, overrides
		// it with 1, 0 or 2.
		optionSubInd = -1;

		// Must precede every db.getRect() call of the pass, because it resets the row index and
		// offset.
		db.run();
		showEnvOptions = GUI.Toggle(db.getRect(), showEnvOptions, new GUIContent(Ba_TextFromCSV.getMsgText("environment"),Ba_TextFromCSV.getMsgText("environment_help")), GUI.skin.button);
				// An empty label takes one row slot as a spacer.
				GUI.Label(db.getRect(), "");
				if (showEnvOptions) {
					optionSubInd = 10;
				}
		// With the toggle at row 0 and the spacer at row 1, these rows are 2 to 6; only the row
		// equal to activeButton returns true.
		db.run("switchShadow", dragHideShadow);
		db.run ("switchVisibility", dragHideMaterial);
		if (db.run ("setLogoProps", dragSetOption)) {
			optionSubInd = 1;
		}
		if (db.run ("setTransparenz", dragSetOption)) {
			optionSubInd = 0;
		}
		if (db.run ("setMaterialProps", dragSetOption)) {
			optionSubInd = 2;
		}
		// Pulls this spacer and every later row up 20 pixels for the rest of the pass.
		GUI.Label(db.getRect(-20), "");
		if (optionSubInd > -1) {
			GUI.Label (db.getRect(), Ba_TextFromCSV.getMsgText("option"));
		} else {
			// With no option panel open, isInLoop of the selected material is cleared.
			if (dropMaterial != null)
				dropMaterial.isInLoop = false;
		}
		optionsSub(optionSubInd);
		db.end();
		
		GUI.skin.button.fixedWidth = 100F;
	}

	public void setInvisible(bool b) {
		invisible = b;
	}
	
	public void setSkin(GUISkin _skin) {
		skin = _skin;
	}
	
	public event EventHandler<MsgArgs1> MenueSelectionEvt;		// EventHandler mit Medieninhalt

	#region IMenue implementation
	/// <summary>
	/// The interface event forwards to the public one, so subscribers from either side share one
	/// invocation list.
	/// </summary>
	event System.EventHandler<MsgArgs1> IMenue.MenueSelectionEvt {
		add { MenueSelectionEvt += value; }
		remove { MenueSelectionEvt -= value; }
	}
	#endregion

	/*
	 * Optionen im Editiermodus
	 */
	static PRES_Material dropMaterial = null;
	private bool showEnvOptions=false;
	private static bool isTransparent=false;
	/// <summary>
	/// Kept at most 0.99 while transparent, so setEditMaterial can detect transparency as opacity
	/// != 1.
	/// </summary>
	private static float opacity = 0.99F;
	/// <summary>
	/// Render-layer offset -2..3 for the layered transparent shader, parsed from the last two
	/// characters of its name.
	/// </summary>
	private static int layer = 0;
	/// <summary>
	/// Set when the layer slider moves, so the next pass rebuilds the shader even if the
	/// transparency toggle did not change.
	/// </summary>
	private bool layerChanged = false;
	internal FileSystemBrowser filebrowser;
	private static PresenterObject_Geometry geom;
		
	/// <summary>
	/// Draws the controls for mode (0 transparency, 1 logo, 2 material properties, 10 environment)
	/// below the panel rows and writes changes straight to the material, light or ground; any
	/// change marks the scene unsaved.
	/// </summary>
	private void optionsSub (int mode) {
		bool changed = false;
		switch(mode) {
		case 0:			// Transparenz
			// Transparency is offered only when the material has no WrapTex tag value.
			if (dropMaterial != null && dropMaterial.GetTag("WrapTex", false) == "") {
				bool newTransp = GUI.Toggle (db.getRect(), isTransparent, Ba_TextFromCSV.getMsgText ("Transparent"));
				if (isTransparent != newTransp || layerChanged) {
					isTransparent = newTransp;

					// The shader is rebuilt from the original name each time. It keeps the
					// animated variant when the logo animates, and the reflective variant when
					// reflection is above 0.1.
					dropMaterial.shader = Shader.Find (animLogo? dropMaterial.origShadername.Replace("_noAUTO_ANIM", "") : dropMaterial.origShadername);
					if (refl > .1F && dropMaterial.shader.name.Contains ("_noREFLECT")) {
						dropMaterial.shader = Shader.Find (dropMaterial.shader.name.Replace("_noREFLECT", ""));
					}
					if (isTransparent) {
						if (layer != 0) {
							// Layer 2 gives Layered_Transparent_+2 and layer -1 gives
							// Layered_Transparent_-1.
							string s = layer < 0? layer.ToString() : "+" + layer.ToString();
							dropMaterial.shader = Shader.Find("Presenter_3/Special/Layered_Transparent_" + s);
						} else if (!dropMaterial.shader.name.Contains("/Transparent")) {
							dropMaterial.shader = Shader.Find (dropMaterial.shader.name.Replace("/Diffuse", "/Transparent/Diffuse"));
						}
						layerChanged = false;
						// Capped at 0.99 so the material still reads as transparent.
						dropMaterial.SetFloat("_Opacity", Math.Min(opacity, 0.99F));
					} else {
						if (dropMaterial.shader.name.Contains("/Transparent/Diffuse")) {
							dropMaterial.shader = Shader.Find(dropMaterial.shader.name.Replace("/Transparent/Diffuse", "/Diffuse"));
						}
						dropMaterial.SetFloat ("_Opacity", 1F);
					}
					changed = true;
				}
				if (isTransparent) {
					GUI.Label (db.getRect(), Ba_TextFromCSV.getMsgText ("transparenz"));
					// The range is reversed: moving right lowers opacity from 0.99 to 0.
					float f = GUI.HorizontalSlider (db.getRect(), opacity, 0.99f, 0.0f);
					if (opacity != f) {
						opacity = f;
						// Navigation stays blocked only while the left button is held on a slider;
						// the other sliders do the same.
						db.blockNavi(Input.GetMouseButton(0));
						dropMaterial.SetFloat ("_Opacity", opacity);
						changed = true;
					}
					GUI.Label (db.getRect(), Ba_TextFromCSV.getMsgText ("layer") + " " + layer.ToString());
					// The cast truncates toward zero, so -1.7 becomes -1 and 2.9 becomes 2;
					// through layerChanged, the shader changes on the next pass.
					f = GUI.HorizontalSlider (db.getRect(), layer, -2f, 3f);
					if (layer != f) {
						layer = (int) f;
						db.blockNavi(Input.GetMouseButton(0));
						layerChanged = true;
					}
				}
			}
			break;
		case 1:			// Logo
			if (dropMaterial != null && dropMaterial.Base_Material.GetTexture ("_LogoTex") != null) {
				// Drawn as always off, so a click acts as a one-shot remove button.
				bool b = GUI.Toggle (db.getRect(), false, Ba_TextFromCSV.getMsgText ("removeLogo"));
				if (b) {
					dropMaterial.setDnDTexture(1, null);
					changed = true;
				}
	
				b = GUI.Toggle (db.getRect(), repeatLogo, Ba_TextFromCSV.getMsgText ("repeatLogo"));
				// An animated logo forces repeat on.
				if (animLogo && !repeatLogo)
					b = true;
				if (repeatLogo != b) {	// == true, wenn wechseln von nicht wiederholend auf wiederholend 
					repeatLogo = b;
					if (repeatLogo) {
						// Unbounded wrap limits let the logo tile; setEditMaterial reads repeat
						// back as _WrapLogo.x > 1. Turning repeat off restores limits 0..1 and
						// sets both gaps to 0.5, which means gap 1.
						dropMaterial.SetVector("_WrapLogo", new Vector4(float.MaxValue, float.MinValue, float.MaxValue, float.MinValue ));
					} else {
						dropMaterial.SetVector ("_WrapLogo", new Vector4(1f, 0F, 1f, 0F));
						dropMaterial.SetVector ("_AnimLogo", new Vector4(dropMaterial.GetVector("_AnimLogo").x, dropMaterial.GetVector("_AnimLogo").y, 0.5f, 0.5f));
					}
					changed = true;
				}
				// A graphicsShaderLevel above 20 means better than shader model 2.0.
				if (repeatLogo && SystemInfo.graphicsShaderLevel > 20) {	// Shader-Version von anim; 
					GUI.Label(db.getRect(-7), new GUIContent(Ba_TextFromCSV.getMsgText("xLogoGap"), Ba_TextFromCSV.getMsgText("LogoGap_help")));
					// Gaps are whole steps (x 1..20, y 1..15) stored halved in z and w, so gap 4
					// is stored as 2.0. The negative getRect offsets add up for all following
					// rows.
					float f = (int) GUI.HorizontalSlider (db.getRect(), xLogoGap, 1, 20);
					if (xLogoGap != f) {
						xLogoGap = f;
						db.blockNavi(Input.GetMouseButton(0));
						changed = true;
					}
					GUI.Label(db.getRect(-12), new GUIContent(Ba_TextFromCSV.getMsgText("yLogoGap"), Ba_TextFromCSV.getMsgText("LogoGap_help")));
					f = (int) GUI.HorizontalSlider (db.getRect(), yLogoGap, 1, 15);
					if (yLogoGap != f) {
						yLogoGap = f;
						db.blockNavi(Input.GetMouseButton(0));
						changed = true;
					}
					
					dropMaterial.SetVector ("_AnimLogo", new Vector4(dropMaterial.GetVector("_AnimLogo").x, dropMaterial.GetVector("_AnimLogo").y, xLogoGap*.5f, yLogoGap*.5f));
				}
				b = GUI.Toggle (db.getRect(), logoAlpha, Ba_TextFromCSV.getMsgText ("alphaLogo"));
				if (logoAlpha != b) {
					logoAlpha = b;
					// The stored value is inverted: alpha on writes 0, and alpha off writes 1.
					if (logoAlpha) {
						dropMaterial.SetFloat ("_LogoAlpha", 0f);
					} else {
						dropMaterial.SetFloat ("_LogoAlpha", 1f);
					}
					changed = true;
				}
				b = GUI.Toggle (db.getRect(), animLogo, Ba_TextFromCSV.getMsgText ("animLogo"));
				if (animLogo != b) {
					animLogo = b;
					if (animLogo) {
						// Turning animation on switches to the shader without _noAUTO_ANIM.
						// Turning it off zeroes the motion and uses the _noAUTO_ANIM variant only
						// if such a shader exists.
						dropMaterial.shader = Shader.Find (dropMaterial.shader.name.Replace("_noAUTO_ANIM", ""));
						dropMaterial.SetVector ("_AnimLogo", new Vector4(xAnimLogo, yAnimLogo, 0f, 0f));
					} else {
						dropMaterial.SetVector ("_AnimLogo", Vector4.zero);
						Shader s = Shader.Find(dropMaterial.shader.name + "_noAUTO_ANIM");
						if (s != null)
							dropMaterial.shader = s;
					}
					changed = true;
				}
				if (animLogo) {
					GUI.Label(db.getRect(-7), Ba_TextFromCSV.getMsgText ("xAnimLogo"));
					float f = GUI.HorizontalSlider (db.getRect(), xAnimLogo, -10f , 10f);
					// Values within ±0.66 snap to 0 without marking a change.
					if (xAnimLogo != f && Mathf.Abs(f) > .66f) {
						xAnimLogo = f;
						db.blockNavi(Input.GetMouseButton(0));
						changed = true;
					} else if (Mathf.Abs (f) <= .66f) {
						xAnimLogo = 0;
					}
					GUI.Label(db.getRect(-12), Ba_TextFromCSV.getMsgText ("yAnimLogo"));
					f = GUI.HorizontalSlider (db.getRect(), yAnimLogo, -10f , 10f);
					if (yAnimLogo != f && Mathf.Abs(f) > .66f) {
						yAnimLogo = f;
						db.blockNavi(Input.GetMouseButton(0));
						changed = true;
					} else if (Mathf.Abs (f) <= .66f) {
						yAnimLogo = 0;
					}
					// Speeds are stored squared with flipped sign and scaled by the logo tiling: x
					// 2 at scale 1 gives -4, and x -3 gives 9.
					dropMaterial.SetVector ("_AnimLogo", new Vector4(xAnimLogo*xAnimLogo*Mathf.Sign(-xAnimLogo) * dropMaterial.GetTextureScale("_LogoTex").x, yAnimLogo*yAnimLogo*Mathf.Sign(-yAnimLogo) * dropMaterial.GetTextureScale("_LogoTex").y, dropMaterial.GetVector("_AnimLogo").z, dropMaterial.GetVector("_AnimLogo").w));
				}
			}
			break;
		case 2:			// Material Properties
			if (dropMaterial != null) {
				bool nothing = true;
				// Bumpiness is offered only for Presenter_System shaders without the _noBUMP
				// variant.
				if (dropMaterial.shader.name.Contains("Presenter_System") && !dropMaterial.shader.name.Contains("_noBUMP")) {
					float def = dropMaterial.GetFloat("_Bumpness");
					GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("bumpness"));
					float f = GUI.HorizontalSlider(db.getRect(), def, 0, 1f);
					if (def != f) {
						db.blockNavi(Input.GetMouseButton(0));
						dropMaterial.SetFloat("_Bumpness", f);
						changed = true;
					}
					nothing = false;
				}
				if (dropMaterial.HasProperty("_Lighting")) {
					float def = dropMaterial.GetFloat("_Lighting");
					GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("brightness"));
					float f = GUI.HorizontalSlider(db.getRect(), def, 0, 2f);
					if (def != f) {
						db.blockNavi(Input.GetMouseButton(0));
						dropMaterial.SetFloat("_Lighting", f);
						changed = true;
					}
					nothing = false;
				}
				if (dropMaterial.HasProperty("_SelfIllum")) {
					float def = dropMaterial.GetFloat("_SelfIllum");
					GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("selfIllum"));
					float f = GUI.HorizontalSlider(db.getRect(), def, 0, 1f);
					if (def != f) {
						db.blockNavi(Input.GetMouseButton(0));
						dropMaterial.SetFloat("_SelfIllum", f);
						changed = true;
					}
					nothing = false;
				}
				// Each anim-color set gets a button labelled by its key; these buttons leave
				// nothing unchanged, so noEntries can still appear beside them.
				if (geom.animColorDic != null) {
					foreach (string s in geom.animColorDic.Keys) {
						if (GUI.Button (db.getRect(), Ba_TextFromCSV.getMsgText(s))) {
							geom.setAnimColors(geom.animColorDic[s]);
						}
					}
				}
				if (dropMaterial.HasProperty("_Reflection")) {
					// The value is also kept in refl for the transparency rebuild in case 0.
					refl = dropMaterial.GetFloat("_Reflection");
					GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("reflectionStrength"));
					float f = GUI.HorizontalSlider(db.getRect(), refl, 0, 1f);
					if (refl != f) {
						// Raising reflection above 0.1 swaps a _noREFLECT shader for its
						// reflective variant; lowering it does not swap back.
						if (f > .1F && dropMaterial.shader.name.Contains ("_noREFLECT")) {
							dropMaterial.shader = Shader.Find (dropMaterial.shader.name.Replace("_noREFLECT", ""));
						}
						db.blockNavi(Input.GetMouseButton(0));
						dropMaterial.SetFloat("_Reflection", f);
						changed = true;
					}
					nothing = false;
				}
				if (nothing) {
					GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("noEntries"));
				}
			}
			break;
		case 10:		// Environment
			PRES_Material pm = ColorTable.materials["_ground_env"];
			// Mirroring counts as on whenever the ground shader is not the built-in Diffuse.
			bool use = pm.shader != Shader.Find("Diffuse");
			bool newuse  = GUI.Toggle(db.getRect(), use, Ba_TextFromCSV.getMsgText("mirror"));
			if (use != newuse) {
				use = newuse;
				pm = ColorTable.materials["_ground_env"];
				if (!use) {
					pm.shader = Shader.Find("Diffuse");
				} else {
					pm.shader = Shader.Find("Presenter/FX/Mirror_Ground");
				}
				changed = true;
			}
			bool sunOn = sunLight.enabled;
			newuse = GUI.Toggle(db.getRect(), sunOn, Ba_TextFromCSV.getMsgText("sun"));
			if (sunOn != newuse) {
				sunOn = newuse;
				sunLight.enabled = sunOn;
				changed = true;
			}
			if (sunOn) {
				float intens = sunLight.intensity;
				GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("intensity"));
				float new_intens = GUI.HorizontalSlider(db.getRect(), intens, 0f, 1f);
				if (intens != new_intens) {
					intens = new_intens;
					sunLight.intensity = intens;
					changed = true;
					db.blockNavi(Input.GetMouseButton(0));
				}
				bool shadow = sunLight.shadows != LightShadows.None;
				newuse = GUI.Toggle(db.getRect(), shadow, Ba_TextFromCSV.getMsgText("shadow"));
				if (shadow != newuse) {
					shadow = newuse;
					// Enabling shadows always chooses soft shadows.
					sunLight.shadows = shadow? LightShadows.Soft : LightShadows.None; 
					changed = true;
				}

			}
			break;
		}

		// Environment changes also flag the selected material, when one is set.
		if (changed) {
			ApplicationStatus.isSaved = false;
			if (dropMaterial != null)
				dropMaterial.isChanged = true;
		}
	}

	/*
	 * Wenn ein PRES_Material selektiert wird
	 */
	public static void setEditMaterial(PRES_Material mat, PresenterObject_Geometry pog) {
		// Copies the selected material's state into the static option fields so the controls start
		// from it; with a null material, those fields keep their previous values.
		dropMaterial = mat;
		geom = pog;
		if (dropMaterial != null) {
			string shaderName = dropMaterial.shader.name;

			repeatLogo = dropMaterial.GetVector("_WrapLogo").x > 1;
			logoAlpha = Mathf.Approximately(dropMaterial.GetFloat("_LogoAlpha"), 0);
			// Inverts the encoding in optionsSub: a stored x of -4 at scale 1 gives sqrt(4) *
			// sign(4) = 2.
			float f = dropMaterial.GetVector("_AnimLogo").x / dropMaterial.GetTextureScale("_LogoTex").x;
			xAnimLogo = Mathf.Sqrt (Mathf.Abs (f)) * Mathf.Sign(-f);
			f = dropMaterial.GetVector("_AnimLogo").y / dropMaterial.GetTextureScale("_LogoTex").y;
			yAnimLogo = Mathf.Sqrt (Mathf.Abs (f)) * Mathf.Sign(-f);
			// Any nonzero speed counts as animated.
			animLogo = xAnimLogo != 0 || yAnimLogo != 0;
			f = dropMaterial.GetVector("_AnimLogo").z;
			// Gaps are stored halved, so a z of 2.0 gives gap 4.
			xLogoGap = f * 2;
			f = dropMaterial.GetVector("_AnimLogo").w;
			yLogoGap = f * 2;
			
			opacity = dropMaterial.GetFloat ("_Opacity");
			// Any opacity other than 1 counts as transparent.
			isTransparent = opacity != 1f;
			layer = 0;
			// A name ending in _+2 parses as 2, and _-1 as -1; other endings fail TryParse, which
			// leaves layer at 0.
			int.TryParse(shaderName.Substring(shaderName.Length-2, 2), out layer);
		}
	}
}
