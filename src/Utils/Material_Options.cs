/*
 * Keeps one material options menu from show at a time: show removes the previous one, builds a new
 * menu and runs it. Its closed event destroys the GameObject after 0.1 s.
 */
using System;
using UnityEngine;

namespace Utils
{
	public static class Material_Options
	{
		public static Pres_materialPropsMenue menue;
		private static GameObject go;
	
		public static Pres_materialPropsMenue show (PRES_Material material,string titel,int mode)
		{ 
			if (go != null) {
				//remove old
				closed (null, null);
			}
			go = new GameObject ("materialoptions");
			menue = go.AddComponent<Pres_materialPropsMenue> ();
			menue.closed+=new EventHandler(closed);
			menue.run (material, true, mode, titel);
			return menue;
		}
	
		private static void closed (object sender, EventArgs  a)
		{
			UnityEngine.Object.Destroy (go, 0.1f);
			go = null;
		}
	}

}
