/*
 * Forwards existence checks to System.IO.File.Exists.
 */
namespace Utils.WebIO
{
	public static class File
	{
		public static bool Exists(string filename)
		{
			return System.IO.File.Exists(filename);
		}
	}
}
