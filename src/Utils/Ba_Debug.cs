using UnityEngine;

namespace Utils{
	/*
	 * Debugging utils
	 */
	public static class Ba_Debug {
		
		private static int count=0;
		public static void Log(object o) {
			Ba_Debug.Log (0, o, null);
		}
		/// <summary>
		/// Level 0 logs with a running count, 1 logs a warning, 2 logs an error.
		/// Other values log nothing but still raise the count.
		/// </summary>
		public static void Log(int level,object descr,Object o) {
			count++;
			if (level == 0) {
				Debug.Log (count.ToString ()+"   "+descr, o);
			} else if (level == 1) {
				Debug.LogWarning (descr, o);
			} else if (level == 2) {
				Debug.LogError (descr, o);
			}
		}
	}
}
