/*
 * Acts as the scene's central behaviour. Start first runs the license check on Ba_Register and
 * uses the result to add either a player menu, which loads a fixed .bin file, or an editor menu
 * together with both player-lib components. Menu selections reach HandleMenueBehaviourOK as an
 * object array and are sent by function code to opening, saving, screenshots, panoramas or the
 * day/night switch. Other code reaches the components through static getters over the instance
 * stored in Start, so those getters are only usable after Start has run. The night, sun, shadow
 * and intensity settings pass through a static Ba_Settings table that getSettings fills and
 * setSettings applies.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using Enums;
using Utils;

/// <summary>
/// Start fetches Ba_Register with GetComponent and calls checkLizense on it, so that component has
/// to be on this object.
/// </summary>
[RequireComponent(typeof(Ba_Register),typeof(Ba_TextFromCSV))]
public class Ba_Zentrale : MonoBehaviour
{
	/*
	 * zentrales behaviour! 
	 */
	public Ba_Register registerBehaviour;		// Lizensverwaltung
	/// <summary>
	/// Not set in the inspector: Start adds a PlayerMenue or an EditorMenue, depending on the
	/// registration result.
	/// </summary>
	public IMenue menueBehaviour;				// Menuesteuerung
	/// <summary>
	/// Start looks this up as any IOpenFile on this object, but openBinFile and UPDATE_SYMBOLS cast
	/// it to Ba_Open_prs, and that cast throws for any other type.
	/// </summary>
	public IOpenFile openFile;					// Dateiverwaltung
	/// <summary>
	/// Start takes this from the "First Person Controller" object. The all-views screenshot and the
	/// panorama cast it to FPSWalker.
	/// </summary>
	public INavigation navigationBehaviour;		// Navigation in der 3D Welt

	/// <summary>
	/// Both player-lib fields are only filled in the editor branch of Start and stay null in player
	/// mode.
	/// </summary>
	public PlayerLib playerLibBehaviour;		// Playerlib Bridge Behavior
	public PlayerLib_osx macplayerLibBehaviour;	// Playerlib_osx Bridge Behavior
	public PresEditmode editBehaviour;			// editing properties

	public GUISkin skin;

	// globale Einstellungen der Szene
	public static Ba_Settings settings = new Ba_Settings();
	
	/// <summary>
	/// Holds PLAYER until Start replaces it with the license result. Start then maps NONE to WEB.
	/// </summary>
	public static Ba_Register.RegisterResult registerType = Ba_Register.RegisterResult.PLAYER;
	public static bool isPirated = false;

	/// <summary>
	/// Set in Start and returned by all of the static getters below.
	/// </summary>
	private static Ba_Zentrale INSTANCE;

	/// <summary>
	/// Start assigns this from the "Sun" object after waiting one frame. getSettings, setSettings
	/// and reset all dereference it.
	/// </summary>
	public static Light Sunlight;

	/* Settingen speichern/lesen */
	public static Ba_Settings getSettings()
	{
		/* die aktuellen Settingen holen */
		settings.settingsTable = new object[][] 
		{ 
			new object[2]{"isNight", isNight},
			new object[2]{"sun", Sunlight.enabled},
			new object[2]{"shadow", !(Sunlight.shadows==LightShadows.None)},
			new object[2]{"sunIntensity", Sunlight.intensity}
		};
		// The table is rebuilt from live values on each call. Shadow is reduced to a bool, which
		// is true for any shadow type other than None.
		return settings;
	}

	/// <summary>
	/// Reads the table from the stream and then applies each known key. Null entries are skipped
	/// and unknown keys are ignored. Values are cast directly, so "sunIntensity" must hold a float
	/// and the other three keys must hold bools. A true shadow value is always applied as Soft.
	/// </summary>
	public static void setSettings(BinaryReader br)
	{
		/* Settingen aus BInary File und setzen */
		settings.readFromStream(br);
		
		/* Materialien bzw gameObjecte den entsprechenden Settings übergeben */
		for(int i=0;i<settings.settingsTable.Length;i++)
		{
			if(settings.settingsTable[i]!=null)
			{
				switch((string) settings.settingsTable[i][0])
				{
					case "isNight":
					// set_Night also clears ApplicationStatus.isSaved, so loading any settings
					// that contain isNight marks the scene as changed.
					set_Night((bool)settings.settingsTable[i][1]);
					break;
					
					case "sun":
					Sunlight.enabled = (bool)settings.settingsTable[i][1];
					break;
					
					case "shadow":
					Sunlight.shadows =(bool) settings.settingsTable[i][1]?LightShadows.Soft:LightShadows.None;
					break;
					
					case "sunIntensity":
					Sunlight.intensity = (float)settings.settingsTable[i][1];
					break;
				}
			}
		}
		
	}

	public static Ba_Zentrale getInstance()
	{
		return INSTANCE;
	}
	
	/// <summary>
	/// Update raises this every frame with this component as sender, so subscribers get a per-frame
	/// call without needing their own Update.
	/// </summary>
	public static event EventHandler mainloop;

	public static Ba_Register getRegisterBeh()
	{
		return INSTANCE.registerBehaviour;
	}

	public static IMenue getMenueBeh()
	{
		return INSTANCE.menueBehaviour;
	}
	
	public static IOpenFile getopenFileBeh()
	{
		return INSTANCE.openFile;
	}
	
	public static INavigation getNavBeh()
	{
		return INSTANCE.navigationBehaviour;
	}
	
	public static PlayerLib getplayerLibBeh()
	{
		return INSTANCE.playerLibBehaviour;
	}

	public static PlayerLib_osx getmacplayerLibBeh()
	{
		return INSTANCE.macplayerLibBehaviour;
	}
	
	/// <summary>
	/// The setter writes the global shader float before storing the value, so the shaders and the
	/// backing field stay in step. set_Night uses 0.7 for night and 0 for day.
	/// </summary>
	public static float GlobalAmbient
	{
		get{
			return globalAmbient;
		}
		set{
			Shader.SetGlobalFloat("_PRES_AMBIENT_GLOBAL",value);
			globalAmbient = value;
		}
		
	}

	/// <summary>
	/// Awake runs before Start. It puts the global shader values into their starting state and
	/// keeps running in the background only for the web player, until openBinFile sets
	/// runInBackground to true.
	/// </summary>
	void Awake()
	{
		Ba_Debug.Log("********************** AWAKE "+File.GetLastWriteTime(Application.dataPath+"/Managed/Assembly-CSharp.dll"));
		Application.runInBackground = Application.isWebPlayer;
		Shader.SetGlobalFloat("_PRES_AMBIENT_GLOBAL",0);
		Shader.SetGlobalFloat("_PRES_SHOW_HIDDEN_SYNBOLS",0);
		Shader.SetGlobalTexture("_PRES_HIDDEN_TEX",Resources.Load("checker_alpha") as Texture );

		GameObject.Find("Ground").transform.position = new Vector3(120,-0.001f,120);
	}

	/// <summary>
	/// Start runs as a coroutine. It waits one frame before looking up the sun and the controller,
	/// then suspends until the license check coroutine ends. The menu only exists after that point.
	/// </summary>
	public IEnumerator Start()
	{
		QualitySettings.SetQualityLevel(3);
		Ba_Debug.Log("START ");
		// From here on the static getters resolve, because INSTANCE is this same component.
		INSTANCE = gameObject.GetComponent(typeof(Ba_Zentrale)) as Ba_Zentrale;
		ApplicationStatus.skin = skin;
		gameObject.AddComponent<ColorTable>();
		
		yield return 0;

		Sunlight = GameObject.Find("Sun").light;
		Sunlight.shadows = LightShadows.None;

		navigationBehaviour = GameObject.Find("First Person Controller").GetComponent(typeof(INavigation)) as INavigation;
		editBehaviour = gameObject.GetComponent<PresEditmode>();
		Textout.ModeChanged += 	HandleTextoutModeChanged;

		registerBehaviour = gameObject.GetComponent<Ba_Register>();
		// Start pauses here until checkLizense has completed, so getResult below reads the
		// finished result.
		yield return StartCoroutine(registerBehaviour.checkLizense());
		
		registerType =  registerBehaviour.getResult();

		// ApplicationStatus receives the raw result before the mapping below, so it can still hold
		// NONE.
		ApplicationStatus.registerType = registerType;

		Ba_Debug.Log("registerType "+registerType);


		// After this mapping, an unregistered run takes the same path as WEB, which gets the
		// player menu and the larger background plane.
		if(registerType == Ba_Register.RegisterResult.NONE) registerType = Ba_Register.RegisterResult.WEB;

		openFile =  gameObject.GetComponent(typeof(IOpenFile)) as IOpenFile;

		// This relies on the enum order: every value below DEMO gets the player menu, DEMO and
		// above get the editor menu.
		if(registerType < Ba_Register.RegisterResult.DEMO)
		{
			menueBehaviour = gameObject.AddComponent<PlayerMenue>() ;
			menueBehaviour.MenueSelectionEvt += 	HandleMenueBehaviourOK;
			if(registerType == Ba_Register.RegisterResult.WEB)
			{
				GameObject.Find("BgrPlane").transform.localScale = new Vector3(450,150,150);
			}
			// On the macOS player the file name is joined to Application.dataPath. On other
			// platforms the bare name is resolved against the working directory.
			if(Application.platform != RuntimePlatform.OSXPlayer)
				openBinFile("presenterplayer.bin");
			else
				openBinFile(Application.dataPath+"/presenterplayer.bin");
		}
		else
		{
			menueBehaviour = gameObject.AddComponent<EditorMenue>() ;
			menueBehaviour.MenueSelectionEvt += 	HandleMenueBehaviourOK;
			playerLibBehaviour =  gameObject.AddComponent<PlayerLib>();
			macplayerLibBehaviour =  gameObject.AddComponent<PlayerLib_osx>();								

			// These handlers are attached only in the editor branch. They switch off navigation
			// while the pointer is over a menu or a drag or value edit is active.
			MenueWindow_abstract.MouseOverMenue += 	HandleMouseOverMenue;
			PresEditmode.DragActive+=	HandleEditActive;
			PRES_Material.MouseValuesActive +=	HandleEditActive;
			
		}
		menueBehaviour.setSkin(skin);
		InputHelper.forceVirtClick();
	}

	/// <summary>
	/// This test is not the same as the DEMO comparison in Start. It checks DEMO and EDITOR by
	/// name, and it returns true on every macOS player whatever the registration, including a run
	/// that got the player menu.
	/// </summary>
	public static bool isEditor()
	{
		return registerType == Ba_Register.RegisterResult.DEMO || registerType == Ba_Register.RegisterResult.EDITOR || Application.platform == RuntimePlatform.OSXPlayer;
	}

	/* mouseOverMenu aktualisieren */
	public void HandleMouseOverMenue(object sender, MsgArgs1 e)
	{
		// ret[0] is a bool. Navigation and editing are both disabled while the pointer is over a
		// menu and enabled again when it leaves.
		mouseOverMenu = (bool)e.ret[0];
		navigationBehaviour.disable(mouseOverMenu);
		editBehaviour.disable(mouseOverMenu);
	}

	/* edit bar ist aktiv
	 * fps muss gestoppt werden 
	 */
	public void HandleEditActive(object sender, MsgArgs1 e)
	{
		// ret[0] disables or enables navigation. The billboard global is set to 0 whenever ret[0]
		// is false, but it is set to 1 only when a second element is also true. For example,
		// {true} leaves the shader value alone, {true,true} sets 1 and {false} sets 0.
		bool b = (bool)e.ret[0];

		navigationBehaviour.disable(b);

		// onClick oder Mouse values -> Radius um Mimfield
		if(!b || (e.ret.Length>1 && (bool)e.ret[1]))
			Shader.SetGlobalFloat("_HIDE_BILLBOARD_GLOBAL", b?1:0);

	}

	/* bei aktiven Text die Navigation sperren */
	void HandleTextoutModeChanged (object sender, MsgArgs1 e)
	{
		// READY clears the navigation data, re-enables the main camera and shows the menu again.
		// Every other mode only hides the menu.
		Textout.Modes mode = (Textout.Modes)e.ret[0];
		switch(mode)
		{
			case Textout.Modes.READY:
			navigationBehaviour.setData(null);
			FPSWalker.mainCam.enabled = true;
			menueBehaviour.setInvisible(false);
			break;
			
			default:
			menueBehaviour.setInvisible(true);
			break;
		}

	}

	#region Bin öffnen
	/* Bin oeffnen mit filename */
	public void openBinFile(string filename)
	{
		// With this set, loading keeps going when the window loses focus. The previous scene is
		// cleared, then openBin runs as a coroutine, so this method returns before the file has
		// loaded.
		Application.runInBackground = true;
		((Ba_Open_prs)getopenFileBeh()).clear();
		StartCoroutine(((Ba_Open_prs)getopenFileBeh()).openBin(filename,true));
	}
	#endregion
	
	#region angefordertes Menue verarbeiten
	/* angefordertes Menue verarbeiten */
	public void HandleMenueBehaviourOK(object sender, MsgArgs1 e)
	{
		// A null ret is ignored. Otherwise four elements are expected: the int function code, the
		// directory, the file name and the toggle bool.
		if(e.ret == null) return;
		int i = (int)e.ret[0];
		string path = (string)e.ret[1];
		string filename = (string)e.ret[2];
		bool toggle = (bool)e.ret[3];
		
		// For example, path "C:\proj" with filename "a.bin" gives "C:/proj/a.bin". Every case
		// except IMAGE_EDITCODE uses this combined path.
		string p = path.Replace("\\", "/")+"/"+filename;

	   switch(i)
		{
		case Functioncall.OPEN:
			openFile.openFile(p);
			Ba_Debug.Log(p+" Errorcode: "+openFile.getErrorCode());
			break;

		case Functioncall.SAVE_AS:
			Ba_Save_scene.saveAs(p);
			break;
		
		case Functioncall.PLAYERLIB:
		{
			getplayerLibBeh().init(p,toggle);
		}
			break;

		
		case Functioncall.PLAYERLIB_OSX:
		{
			getmacplayerLibBeh().init(p,toggle);
		}
			break;
		
		case Functioncall.IMAGE:
		{
			// Here toggle means the finished image is opened afterwards.
			screenshot(p,toggle);
		}
			break;
			
		case Functioncall.UPDATE_SYMBOLS:
			// Materials are reset before the symbol properties are reloaded from the file in a
			// coroutine.
			ColorTable.resetMaterials();
			StartCoroutine(((Ba_Open_prs)getopenFileBeh()).updateSymboleProps(p));
			break;
			
		case Functioncall.SAVE_BIN://speichern
			Ba_Save_scene.writeBin(p);
			break;
			
			
		case Functioncall.PANO:
		{
			pano(p,toggle);
		}
			break;
			
		case Functioncall.IMAGE_EDITCODE:
			// This case passes the unconverted directory, not the combined path p.
			editBehaviour.setImgageRow(0,path, false, Functions.SET_TEXTURE);
			break;
			
		case Functioncall.NEXT:
			navigationBehaviour.setData(new object[]{"next"});
			break;
			
		case Functioncall.EDIT:
			editBehaviour.enable(toggle);
			break;
		
		case Functioncall.DAY_NIGHT:
			// After switching night on or off, passing {false} re-enables navigation and sets the
			// billboard global to 0.
			set_Night(!isNight);
			HandleEditActive(null,new MsgArgs1(new object[]{false}));
			break;
		}
	}
	#endregion

	//------------------------
	public static void reset()
	{
		// Returns the scene to an empty state. It destroys the color-table materials, resets
		// navigation, removes bin textures, turns off the sun and its shadows, and marks the scene
		// unsaved.
		ColorTable.instance.destroyMaterials();
		getNavBeh().setData(new object[]{"reset"});
		getInstance().editBehaviour.removeTexturesFromBin();
		Sunlight.enabled = false;
		Sunlight.shadows = LightShadows.None;
		ApplicationStatus.isSaved = false;
		
		// All subscribers are dropped before switching to day, so that switch is not announced.
		// Listeners have to subscribe again after a reset.
		setNightEvent = null;
		set_Night(false);

		GameObject.Find("BgrPlane").GetComponent<PresenterObject_Bground>().reset();
	}

	#region Day Night
	/// <summary>
	/// Raised at the end of set_Night with a null sender and the new isNight value in ret[0].
	/// </summary>
	public static event EventHandler<MsgArgs1> setNightEvent;

	public static bool isNight = false;
	
	/// <summary>
	/// Marks the scene unsaved. It sets the shader ambient to 0.7 at night or 0 by day, and the
	/// render ambient to 0.1 or 0.2 of white.
	/// </summary>
	public static void set_Night(bool b)
	{
		ApplicationStatus.isSaved = false;
		isNight  = b;
		
		GlobalAmbient = isNight?0.7f:0;

		GameObject lightsDay  = GameObject.Find("Lights_day");
		// SetActiveRecursively also deactivates the root object, so the root is switched back on.
		// The group stays active and GameObject.Find, which returns only active objects, can still
		// find it next time.
		lightsDay.SetActiveRecursively(!isNight);
		lightsDay.active = true;


		GameObject lightsNight  = GameObject.Find("Lights_night");
		lightsNight.SetActiveRecursively(isNight);
		lightsNight.active = true;
		
		RenderSettings.ambientLight  = isNight?Color.white*0.1f:Color.white*0.2f;

		if(setNightEvent!=null) setNightEvent(null,new MsgArgs1(new object[]{isNight}));

	}
	#endregion


	/// <summary>
	/// Gives every mainloop subscriber one call per frame.
	/// </summary>
	void Update()
	{
		if(mainloop!=null) mainloop(this,new EventArgs());
	}

	#region Beenden die letzte Projektdatei speichern

	
	
	/// <summary>
	/// Only the GlobalAmbient setter should write this field, so that it stays equal to the shader
	/// global.
	/// </summary>
	private static float globalAmbient = 0;

	private bool mouseOverMenu = false;

	public	float nightVal;

	/// <summary>
	/// Set once the save prompt has been answered, so the next Application.Quit passes through
	/// OnApplicationQuit without asking again.
	/// </summary>
	private bool ignoreCheckSaved = false;
	
	/// <summary>
	/// Only registrations above WEB are asked. If the scene is unsaved, a yes/no prompt is shown
	/// and the quit is cancelled. The answer handler quits again.
	/// </summary>
	void OnApplicationQuit()
	{
		if(registerType > Ba_Register.RegisterResult.WEB)
		{
			string msg = "";
			if(!ApplicationStatus.isSaved && !ignoreCheckSaved)
			{
				msg = Ba_TextFromCSV.getMsgText("msg_saveChanged");
				Ba_Message.show_YES_NO(msg).MessageReturn += HandleMessageReturn_save;
				Application.CancelQuit();
		
			
			}
		}
		
	}
	
	/// <summary>
	/// YES saves and then quits, and NO quits without saving. Any other answer leaves the
	/// application running, and the prompt shows again on the next quit.
	/// </summary>
	internal void HandleMessageReturn_save(object sender, MsgArgs e)
	{

		if(e.ret == MsgReturns.YES)
		{
			Ba_Save_scene.save();
			ignoreCheckSaved = true;
			Application.Quit();
		}
		else
		if(e.ret == MsgReturns.NO)
		{
			ignoreCheckSaved = true;
			Application.Quit();
		}
		
	}
	#endregion
	
	/// <summary>
	/// The LOD camera script runs only for level 1. The quality level is i+1, so i=1 gives 2 and
	/// i=2 gives 3.
	/// </summary>
	public static void setPerformance(int i)
	{
		FPSWalker.mainCam.GetComponent<MB_CAM_LOD_1>().enabled = i == 1;
		if(i==1) FPSWalker.mainCam.GetComponent<MB_CAM_LOD_1>().setPerformance(i);
		QualitySettings.SetQualityLevel(i+1);
	}

	#region make Screenshots and Pano ----------------------

	/* erstmal das menue ausblenden 
	 */
	internal  void screenshot(string p,bool toggle)
	{
		// The .png extension is added when missing, so "shot" becomes "shot.png" and "shot.jpg"
		// becomes "shot.jpg.png". The modifier keys are read at the moment the menu event arrives:
		// left Alt gives a transparent high-quality shot and left Control gives one shot per
		// viewpoint.
		if(Path.GetExtension(p)!=".png") p+=".png";
		menueBehaviour.setInvisible(true);
		if(Input.GetKey(KeyCode.LeftAlt))
		{
			// high res anw. effect bou cam stört ??
			StartCoroutine(co_screenshot_high(p,toggle));
			
		}
		else
			if(Input.GetKey(KeyCode.LeftControl))
		{
			// Screenshots von allen Sichtpunkten
			StartCoroutine(co_ScreenshotAllViews(p));
			
		}
		else
			StartCoroutine(co_screenshot(p,toggle));
	}

	/* normaler screenshot */
	private System.Collections.IEnumerator co_screenshot(string p, bool toggle)
	{
		// The path is made absolute so that OpenURL receives a full path. The one-frame wait lets
		// the hidden menu leave the picture before the capture.
		p = System.IO.Path.GetFullPath(p);
		yield return 0;
		Application.CaptureScreenshot(p);
		// The half-second pause comes before the file is opened and the menu is shown again.
		yield return new WaitForSeconds(0.5f);
		if(toggle)
			Application.OpenURL(p);
		
		menueBehaviour.setInvisible(false);

	}

	internal  void pano(string p, bool toggle)
	{
		// Only the file name goes through clearString. The directory is kept as it is.
		p = Path.Combine(Path.GetDirectoryName(p), Ba_StringUtils.clearString(Path.GetFileName(p)));
		if(Path.GetExtension(p)!=".png") p+=".png";
		menueBehaviour.setInvisible(true);
		StartCoroutine(co_pano(p,toggle));
	}
	
	/* Auf die einzelnen Sichtpunkte gehen und einen screenshot machen */
	private System.Collections.IEnumerator co_ScreenshotAllViews(string p)
	{
		// The far plane and the LOD state are saved here so that both can be restored after the
		// loop.
		FPSWalker fps = (FPSWalker)navigationBehaviour;
		float far = fps.getCamera().farClipPlane;
		bool lod = fps.getCamera().GetComponent<MB_CAM_LOD_1>().enabled;
		
		fps.getCamera().GetComponent<MB_CAM_LOD_1>().enabled = false;
		// The far plane is cut to 10 for these shots; it and the LOD script are set back afterwards.
		fps.getCamera().farClipPlane = 10;
		
		fps.setFirstViewPoint();
		yield return 0;
		// Takes one high-quality shot per viewpoint, then moves on to the next viewpoint.
		for(int i=0;i<fps.getViepoints().Length;i++)
		{
			yield return 0;
			// Each file gets the view index, e.g. "a.png" becomes "a_view_0.png".
			yield return StartCoroutine(co_screenshot_high(p.Replace(".png","_view_"+i+".png"),false));
			yield return new WaitForSeconds(0.5f);
			fps.setNextViewPoint();
			yield return 0;
		}
		
		fps.getCamera().GetComponent<MB_CAM_LOD_1>().enabled = lod;
		fps.getCamera().farClipPlane = far;
		
	}
	
	
	
	/* einen Bildschirmfoto in hoher Qualität machen */
	private System.Collections.IEnumerator co_screenshot_high(string p, bool toggle)
	{
		// Hides the background plane, cube and ground. The main camera then renders once into a
		// temporary 32-bit texture cleared to white with zero alpha, so empty areas come out
		// transparent in the PNG.
		yield return 0;
		GameObject bgrPlane 	= GameObject.Find("BgrPlane");
		GameObject bgrCube 		= GameObject.Find("BgrCube");
		GameObject ground 		= GameObject.Find("Ground");

		bgrPlane.renderer.enabled = false;
		bgrCube.renderer.enabled = false;
		ground.renderer.enabled = false;
		
		RenderTexture rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 32, RenderTextureFormat.ARGB32);

		Camera cam = Camera.mainCamera;
		cam.targetTexture = rt;
		RenderTexture.active = cam.targetTexture;
		// The camera is disabled so it renders only through the explicit Render call below.
		cam.enabled = false;
		cam.backgroundColor = new Color(1, 1, 1, 0.0f);
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.DoClear();
		
		
		cam.Render();
		
		// ReadPixels copies from RenderTexture.active, which is the temporary target set above.
		Texture2D tex = new Texture2D(RenderTexture.active.width,RenderTexture.active.height);
		
		tex.ReadPixels(new Rect(0,0,RenderTexture.active.width,RenderTexture.active.height),0,0,false);
		
		tex.Apply();

		yield return 0;
		
	    byte[] bytes = tex.EncodeToPNG();
		DestroyObject(tex);
		File.WriteAllBytes(p, bytes);
		
		// Unbinds and releases the temporary texture and gives the camera back to the screen. The
		// clear flags are set to Depth, not restored to their earlier value.
		RenderTexture.active = null;
		RenderTexture .ReleaseTemporary(rt);
		cam.targetTexture = null;
		cam.enabled = true;
		cam.clearFlags = CameraClearFlags.Depth;	
		if(toggle)
			Application.OpenURL(p);
		
		menueBehaviour.setInvisible(false);
		
		// The three hidden renderers are only switched back on after the file has been written.
		bgrPlane.renderer.enabled = true;
		bgrCube.renderer.enabled = true;
		ground.renderer.enabled = true;	
	}
	
	/* Panorama aus schmalen Streifen in alle Richtungen */
	public IEnumerator co_pano(string p, bool toggle)
	{
		// Navigation is locked. The camera is narrowed to a centred 640x480 viewport and turned in
		// small steps, and a central column 6 pixels wide is copied from each frame into the next
		// slot of a wide strip.
		p = System.IO.Path.GetFullPath(p);
		yield return 0;
		
		navigationBehaviour.disable(true);
		
		Camera cam = Camera.main;
		Vector2 panoSize = new Vector2(640,480);

		cam.pixelRect = new Rect((Screen.width/2 - panoSize.x/2),(Screen.height/2 - panoSize.y/2),panoSize.x,panoSize.y);

		cam.transform.localEulerAngles =  Vector3.zero ;
        (navigationBehaviour as FPSWalker).rotationY = 0;
        (navigationBehaviour as FPSWalker).rotationX = 180;
		
		int width = (int)cam.pixelWidth;
		int height = (int)cam.pixelHeight;
		
		// For example, a field of view of 60 gives 45/60*8=6, so imgWidth=480*6=2880, steps=480
		// and stepAngle=0.75 degrees. The int cast truncates, so 50 degrees gives 7.2, which
		// becomes 7.
		int imgWidthFac = (int)(45/cam.fieldOfView*8);
		int imgWidth = height * imgWidthFac;
		
		int column = 6 ;
        int steps =  imgWidth /column;
		float stepAngle = 360.0f / steps;

        // On a 1280x720 screen the viewport starts at x=320, so the column starts at 320-3+320=637
        // and covers the screen centre.
        float readPixLeft =  width/2 - column/2 + cam.pixelRect.x; 
        float readPixTop = cam.pixelRect.yMin;


        Texture2D tex = new Texture2D(imgWidth, height, TextureFormat.RGB24, false);
		
		yield return  0;
		
		for(int i = 0;i<steps;i++)
		{
			(navigationBehaviour as FPSWalker).rotationX = stepAngle * i+180;
			yield return new WaitForEndOfFrame(); 
			tex.ReadPixels(new Rect(readPixLeft,readPixTop,column,height),column * i,0);	
		}
		tex.Apply();
		
		cam.rect = new Rect(0,0,1,1);
		byte[] bytes = tex.EncodeToPNG();
		DestroyObject(tex);
		File.WriteAllBytes(p, bytes);	
		
		// Copies the viewer jar and fills the HTML template from the panosource folder next to the
		// PNG. __pano__ becomes the PNG's file name and __size__ becomes the 640x480 attributes.
		File.Copy(Application.dataPath+"\\panosource\\ptviewer.jar",Path.GetDirectoryName(p)+"\\ptviewer.jar",true);

		string html = File.ReadAllText(Application.dataPath+"\\panosource\\default.html");
		html = html.Replace("__pano__",Path.GetFileName(p));
		html = html.Replace("__size__","width=\""+panoSize.x+"\" height=\""+panoSize.y+"\"");
		
		string htmlName = p.Replace(".png",".htm");
		File.WriteAllText(htmlName,html);
		menueBehaviour.setInvisible(false);
		navigationBehaviour.disable(false);
		
		yield return new WaitForSeconds(0.5f);
		if(toggle)
			Application.OpenURL("file://"+htmlName);
		
	}
	#endregion
}
