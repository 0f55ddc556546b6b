using UnityEngine;
using Utils;

/// <summary>
/// Contract for loaders that open a file by name and then report an integer error code.
/// </summary>
public interface IOpenFile {
	void openFile(string filename);
	int getErrorCode();
}
