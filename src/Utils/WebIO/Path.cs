/*
 * Forwards to System.IO.Path, e.g. "a/b.txt" gives "b".
 */
namespace Utils.WebIO
{
	public static class Path
	{
		public static string GetFileNameWithoutExtension (string path)
		{
			return System.IO.Path.GetFileNameWithoutExtension (path);
		}
	}
}
