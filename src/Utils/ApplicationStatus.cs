using UnityEngine;

namespace Utils{
	/*
	 * This class is to hold some global variables and functions
	 * 
	 */
	public static class ApplicationStatus {
		//data path - in unityeditor different to released version
		public static UnityEngine.GUISkin skin;
		public static INavigation currNav = null;

		public static string DataPath {
			//basic path
			get {
				// In the editor the path is relative to the project folder. In a build it lies
				// under the application's data folder.
				if (Application.isEditor) {
					return "published/Data/Symbole_3/";
				} else // programm is released
						return Application.dataPath + "/Symbole_3/";
			}
		}
		/// <summary>
		/// The web player uses the path unchanged. On the Windows player slashes become backslashes;
		/// on other platforms backslashes become slashes.
		/// </summary>
		public static string getURL(string s) {
			if (Application.isWebPlayer) {
				return s;
			}
			if (Application.platform != RuntimePlatform.WindowsPlayer) {
				return "file://" + s.Trim().Replace("\\", "/");
			} else {
				return "file://" + s.Trim().Replace("/", "\\");
			}

		}
		//all Data path relative to ApplicationStatus.DataPath

		//common Versionnumbers
		public static int appVersion = 3;
		public static int symbolVersion = 1;

		//Flags
		public static Ba_Register.RegisterResult registerType=Ba_Register.RegisterResult.PLAYER;
		public static bool isSaved = true;


		//use ApplicationStatus.LoadedFilename as variable only
		private static string loadedFilename = "";
		
		public static string LoadedFilename {
			get {
				return loadedFilename;
			}
			// Also publishes the file name without its extension as the "_loadedFile" message
			// text.
			set {
				Ba_TextFromCSV.setMsgText("_loadedFile",System.IO.Path.GetFileNameWithoutExtension(value));
				loadedFilename = value;
			}
		}
		

		//Lastpaths
		public static string[] userPaths= { "Pictures","LOGOS","SPECIALS\\SKYBOXES","SPECIALS\\PANOS","SYMBOLS"};
		/// <summary>
		/// Set once during static initialisation from DataPath.
		/// </summary>
		public static string lastP3matPath = ApplicationStatus.DataPath+"p3mat";

		public static KeyCode altNaviKC = KeyCode.Space;
	}
}
