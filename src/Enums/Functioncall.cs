namespace Enums{
	//mode numbers sent by FilesMenue rows and the buttons of EditorMenue/PlayerMenue
	public static class Functioncall{
		public const int OPEN = 0, SAVE_AS = 1, PLAYERLIB = 2, IMAGE = 3, UPDATE_SYMBOLS = 4, SAVE_BIN = 5, PANO = 6,
			PLAYERLIB_OSX = 7, IMAGE_EDITCODE = 8, NEXT = 10, EDIT = 11, DAY_NIGHT = 12;
	}
}
