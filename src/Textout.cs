using UnityEngine;
using System;
using System.Collections;
using Utils;

/// <summary>
/// Lade- und Meldungsbildschirm. Legt sich wie InputHelper sein eigenes GameObject an und zeigt
/// Text und Fortschritt, solange die Szene nicht READY ist.
/// </summary>
public class Textout : MonoBehaviour {
	public enum Modes { READY, TEXTONLY, PLAY }
	// Bis die erste Szene geladen ist, gilt der Textmodus (EditorMenue zeigt dann nur "open").
	public static Modes currentMode = Modes.TEXTONLY;
	public static event EventHandler<MsgArgs1> ModeChanged;
	private static string text = "", progressLabel = "";
	private static float progress, alpha = 1f;
	private static Mesh[] lines = new Mesh[0];
	private static Material lineMat = new Material(Shader.Find("Diffuse"));

	static Textout() {
		new GameObject("Textout").AddComponent<Textout>();
	}

	public static void setMode(Modes m) {
		currentMode = m;
		alpha = 1f;
		// Beim Laden ist nur der Text zu sehen; Ba_Zentrale schaltet die Kamera bei READY wieder ein.
		if (m == Modes.TEXTONLY) FPSWalker.mainCam.enabled = false;
		if (ModeChanged != null) ModeChanged(null, new MsgArgs1(m));
	}

	public static void setText(string s) {
		text += s;
	}

	public static void clearText() {
		text = "";
	}

	public static void SetProgress(string label, float fraction) {
		progressLabel = label;
		progress = fraction;
	}

	public static IEnumerator downloadState(WWW www) {
		while (!www.isDone) {
			SetProgress("Download...", www.progress);
			yield return 0;
		}
		SetProgress("Download...", 1f);
	}

	public static void SetMeshesAsLines(Mesh[] meshes) {
		lines = meshes;
	}

	public static void SetMeshesAsLines(int n) {
		if (lines.Length > n) Array.Resize(ref lines, n);
	}

	void Update() {
		if (currentMode == Modes.READY) return;
		foreach (Mesh m in lines) Graphics.DrawMesh(m, Matrix4x4.identity, lineMat, 0);
		// Nach dem Laden blendet der Text in etwa einer Sekunde aus, dann ist die Szene bereit.
		if (currentMode == Modes.PLAY && (alpha -= Time.deltaTime) <= 0f) {
			text = progressLabel = "";
			lines = new Mesh[0];
			setMode(Modes.READY);
		}
	}

	void OnGUI() {
		if (currentMode == Modes.READY) return;
		GUI.color = new Color(1f, 1f, 1f, alpha);
		GUI.Label(new Rect(20, 20, Screen.width - 40, Screen.height - 80), text);
		if (progressLabel != "") GUI.Label(new Rect(20, Screen.height - 50, Screen.width - 40, 30), progressLabel + " " + (int)(progress * 100) + "%");
		GUI.color = Color.white;
	}
}
