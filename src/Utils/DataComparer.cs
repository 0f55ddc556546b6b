using UnityEngine;

namespace Utils{
	public static class DataComparer {

		public static bool compare(float[][] f1,float[][] f2) {
			if (f1.Length != f2.Length)
				return false;
			for (int i=0;i<f1.Length;i++) {
				if (!compare(f1[i],f2[i]))
					return false;
			}
			return true;
		}
		/// <summary>
		/// Only f1's length is checked, so a longer f2 can still compare equal. Equals treats NaN
		/// as equal to NaN.
		/// </summary>
		public static bool compare(float[] f1,float[] f2) {
			for (int i=0;i<f1.Length;i++) {
				if (!f1[i].Equals(f2[i]))
				    return false;
			}
			return true;
		}
	}
}
