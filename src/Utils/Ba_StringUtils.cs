/*
 * Cuts a path back to a marker and spells out ß, umlauts and spaces.
 */
using UnityEngine;

namespace Utils{
	/* 
	 * class for some string helpers
	 */
	public static class Ba_StringUtils{
		public static string getRelativePath(string p,string o) {
			// "a/b/c/b/x" with "b" gives "b/x".
			return p.Substring (p.LastIndexOf (o));
		}
		public static string clearString(this string p){
			p=p.Replace ("ß","sz").Replace ("ü","ue").Replace ("ö","oe").Replace ("ä","ae").Replace(" ","_");
			return p;
		}
	}
}
