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
		/// Arrays of different lengths differ. Equals treats NaN as equal to NaN.
		/// </summary>
		public static bool compare(float[] f1,float[] f2) {
			if (f1.Length != f2.Length)
				return false;
			for (int i=0;i<f1.Length;i++) {
				if (!f1[i].Equals(f2[i]))
				    return false;
			}
			return true;
		}
	}
}
