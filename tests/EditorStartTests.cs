using UnityEngine;
using Xunit;

public class EditorStartTests
{
	[Fact]
	public void EditorMenuShowsBehindTheCheck() => Sandbox.Run(() =>
	{
		Editor.Start();
		Sandbox.Frames(5);
		Assert.Contains(GUIHost.Controls, c => c.Contains("\"" + Ba_TextFromCSV.getMsgText("file") + "\""));
	});
}
