/*
 * Runs a file dialog window shared by several modes, such as opening or saving scenes, exporting
 * players, styles and panoramas, and picking image folders. Each mode is a row of a settings table
 * whose columns are: button text key, optional toggle default, toggle text key, extension(s),
 * folder and file name. run() loads a row and either confirms at once or shows the window and sets
 * up the file browser. Selections pass through HandleFilebrowserSelectionChanged, and setOK
 * validates the choice, writes it back into the table, saves the settings, raises OK and closes.
 */
using System;
using System.Linq;
using System.Collections;
using System.IO;
using UnityEngine;


using Utils;
using Enums;


public class FilesMenue : MenueWindow_abstract
{

	/// <summary>
	/// Shared by all instances and rebuilt from the application skin on every Start.
	/// </summary>
	public static GUIStyle fileStyle = new GUIStyle();
	public static GUIStyle dirStyle = new GUIStyle();
	public static Texture2D fileTexture;      //static texture to not load it more than necessary times !
	public static Texture2D dirTexture;      //static texture to not load it more than necessary times !
	public static Texture2D dirTexture_special;      //static texture to not load it more than necessary times !
	
	/// <summary>
	/// Folder of the current target, without a trailing separator.
	/// </summary>
	internal string path;
	/// <summary>
	/// Set only by the selection handler and still null when the window first opens; since null
	/// differs from "", the dialog body still draws.
	/// </summary>
	internal string fullpath;
	
	internal string ext;
	
	/// <summary>
	/// File name without extension, as edited in the text field.
	/// </summary>
	internal string stringToEdit = "";
	internal FileSystemBrowser filebrowser;

	internal int lastMode = -1;
	internal static bool showRecOF = true;

	/// <summary>
	/// True while a message box awaits an answer; setOK does nothing meanwhile.
	/// </summary>
	internal bool isBlocked = false;

	/// <summary>
	/// The same array as settings.settingsTable, so changes made in setOK are what settings.Save()
	/// writes.
	/// </summary>
	internal object[][] modesTable;
	
	public class FileMenueSettings :  Ba_Settings
	{
		protected static int VERSION = 33;
		
		/// <summary>
		/// The last row holds the recent-files list itself, so that list is saved together with the
		/// mode rows.
		/// </summary>
		public object[][] settingsTable = new object[][] { 
			new object[] {"open"			, null,"",".prs"			,"scenes","scenes"},
			new object[] {"save"			, null,"",".prs"			,"scenes","newProject"},
			new object[] {"player"			, false, "email", ".exe"			, "OUTPUT/player", "newPlayer"},
			new object[] {"screenshot"		, true, "open", ".png"		, "OUTPUT/screenshots", "image"},
			new object[] {"importStyle"		, null,"",".bin"				,"OUTPUT/styles" ,""},
			new object[] {"exportStyle"		, null, "",".bin"				,"OUTPUT/styles", "newStyle"},
			new object[] {"pano"			, true,"open",".png"			,"OUTPUT/panos", "newPano"},
			new object[] {"macplayer"		,false,"create_zip",".app"	, "OUTPUT/player", "newMacPlayer"},
			new object[] {"show"			, null,"", ".png,.jpg"		,Utils.ApplicationStatus.userPaths[0], "textures"},
			new object[] {"show"			, null, "", ".unity3d"	,Utils.ApplicationStatus.userPaths[4], "geometrie"},
			new object[] {"recentlyOpenFiles",recentlyOpenFiles}};
			
		public FileMenueSettings()
		{
		}
		public FileMenueSettings(string _filename) : base(_filename,VERSION)
		{
		}
		
		
		/// <summary>
		/// Moves s to the front and drops its earlier copy; for example [a, b] with b gives [b, a].
		/// Null or blank input is ignored.
		/// </summary>
		public void setRecentlyOpenFile(string s)
		{
			if(s==null || s.Trim()=="") return;
			if(recentlyOpenFiles.Contains(s))
			{
				recentlyOpenFiles.RemoveAt(recentlyOpenFiles.LastIndexOf(s));
			}
			recentlyOpenFiles.Insert(0,s);
		}
		/// <summary>
		/// Keeps files that exist for OPEN and directories that exist for every other mode. Because
		/// the check runs after the add, up to six entries are returned.
		/// </summary>
		public ArrayList getRecentlyOpenFiles(int mode)
		{
			ArrayList ret = new ArrayList();
			foreach(string f in recentlyOpenFiles)
			{
				if( (mode == Functioncall.OPEN && File.Exists(f)) 
						|| (mode != Functioncall.OPEN && Directory.Exists(f)) )
					ret.Add(f);
				if(ret.Count > 5)
					break;
			}
			return ret;
		}
		
		protected override object getSettings ()
		{
			return settingsTable;
		}
		/// <summary>
		/// Rebinds the static list to the loaded last row, so later setRecentlyOpenFile calls
		/// change the table that gets saved.
		/// </summary>
		protected override void setSettings (object o)
		{
			settingsTable = (object[][])o;
			recentlyOpenFiles = (ArrayList)settingsTable[settingsTable.Length - 1][1];
		}
		
		/// <summary>
		/// Static, so every dialog shares it; the capacity of 4 does not limit its length.
		/// </summary>
		private static ArrayList recentlyOpenFiles = new ArrayList (4);
		
	}
	
	public FileMenueSettings settings;
	
	//external events:
	public event EventHandler<MsgArgs1> OK
	{
		add { okHandlers += value; }
		remove { okHandlers -= value; }
	}
	private EventHandler<MsgArgs1> okHandlers;

	internal bool toggle;
	internal int mode;
	
	/// <summary>
	/// One-shot flag set after the user confirms a message box, so the repeated setOK call passes
	/// checkFile once.
	/// </summary>
	bool ignoreCheckFile=false;

	
	/// <summary>
	/// Textures are loaded only when still null. The settings are read from menueSettings.dat in
	/// the data folder.
	/// </summary>
	internal void Start ()
	{
		base.Start ();
		winID = 2;
	
		if (fileTexture == null)
			fileTexture = new Texture2D (4, 4);
		if (dirTexture == null)
			dirTexture = Resources.Load ("Icons/folder") as Texture2D;
		if (dirTexture_special == null)
			dirTexture_special = Resources.Load ("Icons/folder_special") as Texture2D;

		fileStyle = new GUIStyle (ApplicationStatus.skin.GetStyle ("Label"));
		fileStyle.margin = new RectOffset (10, 2, 0, 1);
		dirStyle = new GUIStyle (ApplicationStatus.skin.GetStyle ("Label"));
		dirStyle.margin = new RectOffset (4, 2, 1, 1);
		dirStyle.stretchWidth = false;
		
		filebrowser = new FileSystemBrowser ();
		
		settings = new FileMenueSettings (Application.dataPath+"/menueSettings.dat");
		
		modesTable = settings.settingsTable;
		
	}

	/// <summary>
	/// A path with an extension counts as a file. For example, C:\scenes\a.prs gives path
	/// C:\scenes, name a and extension .prs. Without an extension the path is a folder, and the
	/// name and extension stay as they were. Double-clicking a file confirms the dialog.
	/// </summary>
	internal void HandleFilebrowserSelectionChanged (object sender, MsgArgs1 e)
	{
		fullpath =  (string)e.ret[0];
		if (System.IO.Path.HasExtension (fullpath))
		{
			stringToEdit = System.IO.Path.GetFileNameWithoutExtension (fullpath);
			ext = System.IO.Path.GetExtension (fullpath);
		}
		
		path = System.IO.Path.HasExtension (fullpath) ? System.IO.Path.GetDirectoryName (fullpath) : Path.GetFullPath(fullpath);

		if (System.IO.Path.HasExtension (fullpath) && InputHelper.isDblClick ())
		{
			setOK ();
		}

	}

	/// <summary>
	/// Removes the handler added in setFileBrowser before notifying listeners.
	/// </summary>
	internal override void close ()
	{
		filebrowser.SelectionChanged -= HandleFilebrowserSelectionChanged;
		if (okHandlers != null)
			okHandlers (this, null);		
		
		base.close ();	
	}
	/// <summary>
	/// mode is the table row. The title "_silentMode_" skips the window and confirms with the
	/// stored folder, name and toggle.
	/// </summary>
	internal void run(bool show, /* filemode*/ int mode, string _titel)
	{

		path = modesTable[mode][4] as string;

		// Strips any extension that is stored with the default name.
		stringToEdit = Path.GetFileNameWithoutExtension(modesTable[mode][5] as string);
		ext = modesTable[mode][3] as string;

		this.mode = mode;

		if(_titel == "_silentMode_")
		{
			if (modesTable[mode][1] != null) 
				toggle = (bool)modesTable[mode][1];
			else
				toggle = false;
				
			lastMode = mode;
			
			setOK();
		}
		else
		{
			run(show,_titel);
					
			setFileBrowser();
		}
	
	}
	
	internal override void OpenFileWindow ()
	{
		if(!isBlocked)
			if(mode != lastMode)
			{
				lastMode = mode;	
			}
			

		GUILayout.BeginVertical ();

			// Recent entries list files for OPEN and folders for IMAGE_EDITCODE. A click only
			// navigates the browser; a double-click also selects and confirms.
			if((mode == Functioncall.OPEN || mode ==Functioncall.IMAGE_EDITCODE)  )
			{

				showRecOF =  GUILayout.Toggle (showRecOF ,Ba_TextFromCSV.getMsgText("recentlyFiles") , skin.textField );
				if(showRecOF )
				{
					ArrayList recentlyOpenFiles = settings.getRecentlyOpenFiles(mode);
					foreach(string recentlyOpenFile in recentlyOpenFiles)
					{
						GUIContent recGui = new GUIContent(Path.GetFileNameWithoutExtension(recentlyOpenFile),(mode==Functioncall.OPEN?fileTexture:dirTexture));
						
						if(GUILayout.Button(recGui,(mode==Functioncall.OPEN?fileStyle:dirStyle)))
						{
							filebrowser.setCurrentDirectory(recentlyOpenFile);
							if(InputHelper.isDblClick())
							{																						
								HandleFilebrowserSelectionChanged(null,new MsgArgs1(recentlyOpenFile));
								setOK();
							}
							// Returning early leaves the dialog body undrawn this frame.
							GUILayout.EndVertical();
							return;
						}
					}
					GUILayout.Space(5);
				}
				GUILayout.Space(5);
			}
			if(mode ==Functioncall.IMAGE_EDITCODE )
			{
				GUIContent leo = new GUIContent(Ba_TextFromCSV.getMsgText("home") , dirTexture_special);
				if(GUILayout.Button(leo , dirStyle))
				{
					filebrowser.setCurrentDirectory(ApplicationStatus.userPaths[0]);
				}
				
				leo = new GUIContent(Ba_TextFromCSV.getMsgText("usedImages") , dirTexture_special);
				if(GUILayout.Button(leo, dirStyle))
				{
					// Sends a marker in place of a path and closes without setOK, so nothing is
					// saved.
					if(okHandlers != null)
						okHandlers(this, new MsgArgs1(mode,"_show_used_images","",false));
					close();	
					GUILayout.EndVertical();
					return;
				}
				GUILayout.Space(5);
				
			}

			if (fullpath != "")
			{
				filebrowser.run (skin, 260, 300);

				// The name field is hidden when only folders are listed.
				if(filebrowser.mode!=FileSystemBrowser.modes.DIRECTORIES_ONLY)
					stringToEdit = GUILayout.TextField (stringToEdit);
				
				GUILayout.Space (5);
				GUILayout.BeginHorizontal ();

				if (GUILayout.Button (Ba_TextFromCSV.getMsgText((string)modesTable[mode][0])))
				{
					// Builds the target from the current folder, the typed name and the mode's
					// extension (the last one of a list such as ".png,.jpg"). It is routed through the
					// selection handler so path, stringToEdit and ext stay consistent.
					HandleFilebrowserSelectionChanged(null, new MsgArgs1(path +"\\" + stringToEdit + Path.GetExtension((string)modesTable[mode][3])));			
						
					setOK ();
				}
				if (GUILayout.Button (Ba_TextFromCSV.getMsgText ("cancel")))
				{
					close ();
				}

				GUILayout.EndHorizontal ();
				// The toggle appears only when column 1 is non-null. Otherwise it is forced to
				// false.
				string toggleMsg = modesTable[mode][1] != null? Ba_TextFromCSV.getMsgText ((string)modesTable[mode][2]) : "";			
				if(toggleMsg.Length > 0)
					toggle = GUILayout.Toggle (toggle, toggleMsg);
				else
					toggle = false;
			}

		GUILayout.EndVertical ();

	}

	/// <summary>
	/// Folders-only mode applies to modes from IMAGE_EDITCODE upward. The name is taken verbatim
	/// here, while run() strips its extension.
	/// </summary>
	private void setFileBrowser()
	{
		filebrowser.filePattern = modesTable[mode][3] as string;
		filebrowser.mode = mode < Functioncall.IMAGE_EDITCODE? FileSystemBrowser.modes.FILES_AND_DIRECTORIES : FileSystemBrowser.modes.DIRECTORIES_ONLY;
		filebrowser.SelectionChanged += HandleFilebrowserSelectionChanged;
		filebrowser.setEnv (mode);

		filebrowser.setCurrentDirectory (modesTable[mode][4] as string);
		
		stringToEdit = modesTable[mode][5] as string;
	}

	/// <summary>
	/// If checkFile raises a message box, this returns and the message handler calls it again. On
	/// confirmation, SAVE_AS and OPEN copy the name into the rows for scenes, player, screenshot,
	/// exported styles, panoramas and mac player, so later dialogs suggest it. OPEN also points the
	/// save row's folder at the opened file's folder.
	/// </summary>
	private void setOK ()
	{
		if(isBlocked)	return ;
		
		switch(mode)
		{
			// lastSettings-Behavoir:
		case Functioncall.SAVE_AS: /*save as*/ 
			if(!checkFile("saveAs"))	return;
			settings.setRecentlyOpenFile(fullpath);
			
			modesTable[0][5] = stringToEdit;//scenes
			modesTable[2][5] = stringToEdit;//player
			modesTable[3][5] = stringToEdit;//screenshot
			modesTable[5][5] = stringToEdit;//styles
			modesTable[6][5] = stringToEdit;//panos
			modesTable[7][5] = stringToEdit;//macplayer
			break;
		case Functioncall.OPEN: /*open*/
			if(!checkFile("open"))	return;
			settings.setRecentlyOpenFile(fullpath);

			modesTable[1][5] = stringToEdit;//scenes
			modesTable[1][4] = path;
			
			modesTable[2][5] = stringToEdit;//player
			modesTable[3][5] = stringToEdit;//screenshot
			modesTable[5][5] = stringToEdit;//styles
			modesTable[6][5] = stringToEdit;//panos
			modesTable[7][5] = stringToEdit;//macplayer
			break;
	
		case Functioncall.IMAGE_EDITCODE:
			settings.setRecentlyOpenFile(path);
			break;	
		}
		
		// The current row remembers its name, folder and toggle for the next time it opens.
		modesTable[mode][5] = stringToEdit;
		modesTable[mode][4] = path;		
		modesTable[mode][1] = toggle;
		
		settings.Save();	
		
		if (okHandlers != null)
			okHandlers (this, new MsgArgs1(mode,path,stringToEdit + ext,toggle));
	
		close ();
	}
	/// <summary>
	/// Sets isBlocked first and clears it only when no question is needed. When a message is shown
	/// it returns false, and the answer handler decides what happens next.
	/// </summary>
	private bool checkFile(string s)
	{
		if(ignoreCheckFile){
			ignoreCheckFile=false;return true;
			}
			
		string msg ="";
		
		isBlocked = true;
		
		switch(s)
		{
			case "open":				
				if(!File.Exists(path +"/"+ stringToEdit + ext))
				{
					msg = Ba_TextFromCSV.getMsgText ("msg_fileNotExist") +" " + stringToEdit + ext;
					Ba_Message.show_OK(msg).MessageReturn += HandleMessageReturn;
				}
				else
					if(!ApplicationStatus.isSaved)
					{
						msg = Ba_TextFromCSV.getMsgText ("msg_saveChanged");
						Ba_Message.show_YES_NO(msg).MessageReturn += HandleMessageReturn_save;
					}
					else
						isBlocked = false;
				break;
		
			case "saveAs":
				if(File.Exists(path+"/"+stringToEdit+ext))
				{
					msg = Ba_TextFromCSV.getMsgText ("msg_fileOverride") +" " + stringToEdit + ext;
					Ba_Message.show_YES_NO(msg).MessageReturn += HandleMessageReturn;
				}
				else
					isBlocked = false;
				break;
			}
			return !isBlocked;
	}

	/// <summary>
	/// Cancel closes the dialog. No or OK keeps it open so another name can be chosen. Yes commits,
	/// skipping the check once.
	/// </summary>
	internal void HandleMessageReturn (object sender, MsgArgs e)
	{
		if(e.ret == Utils.MsgReturns.CANCEL) //cancel button
		{			
			isBlocked = false;
			close();
			return;
		}
		if(e.ret == Utils.MsgReturns.NO || e.ret == Utils.MsgReturns.OK)
		{
			isBlocked = false;
			return;
		}
			
		if(e.ret == Utils.MsgReturns.YES) 
		{
			isBlocked = false;	//da setOK sonst nochmal eine Kontrolle
			ignoreCheckFile = true;
			
			setOK();
		}
	}

	/// <summary>
	/// Handles the unsaved-changes prompt: Yes saves the current scene and then opens, No opens
	/// without saving, and Cancel closes.
	/// </summary>
	internal void HandleMessageReturn_save (object sender, MsgArgs e)
	{
		if(e.ret == Utils.MsgReturns.CANCEL) //cancel button
		{			
			isBlocked = false;
			close();
			return;
		}
			
			if(e.ret == Utils.MsgReturns.YES) 
			{
				Ba_Save_scene.save();
				
			isBlocked = false;
			ignoreCheckFile = true;
			setOK();
		}
		if(e.ret == Utils.MsgReturns.NO) 
		{	
			
			isBlocked = false;
			ignoreCheckFile = true;
			setOK();
		}
	}
	
	/// <summary>
	/// Built from the open row's folder and name; for example, scenes and a give scenes\a.prs.
	/// </summary>
	internal string getLastOpen()
	{
		return (string)modesTable[0][4] +"\\"+ (string)modesTable[0][5] +".prs";
	}
	
}
