/*
 * A window with one slider per material property. For each entry of props that the material has,
 * OpenFileWindow draws a label and a slider, writes any moved value back and marks both the
 * material and the application as unsaved. run must set material before the window draws.
 */
using UnityEngine;
using Utils;

/// <summary>
/// Fenster mit einem Regler je Materialeigenschaft, geöffnet über Utils.Material_Options.show.
/// </summary>
public class Pres_materialPropsMenue : MenueWindow_abstract
{
	private PRES_Material material;
	// Eigenschaft, Text, Bereich wie auf den Optionsseiten von EditorMenue
	private static readonly object[][] props = {
		new object[] {"_Opacity", "transparenz", 0.99f, 0f},
		new object[] {"_Bumpness", "bumpness", 0f, 1f},
		new object[] {"_Lighting", "brightness", 0f, 2f},
		new object[] {"_SelfIllum", "selfIllum", 0f, 1f},
		new object[] {"_Reflection", "reflectionStrength", 0f, 1f}};

	internal void run(PRES_Material _material, bool show, int mode, string _titel)
	{
		material = _material;
		winID = 4;
		run(show, _titel);
	}

	internal override void OpenFileWindow()
	{
		foreach (object[] p in props)
		{
			string prop = (string)p[0];
			if (!material.HasProperty(prop)) continue;
			GUILayout.Label(Ba_TextFromCSV.getMsgText((string)p[1]));
			float v = material.GetFloat(prop);
			float f = GUILayout.HorizontalSlider(v, (float)p[2], (float)p[3]);
			// Only a moved slider marks anything as changed.
			if (f != v)
			{
				material.SetFloat(prop, f);
				material.isChanged = true;
				ApplicationStatus.isSaved = false;
			}
		}
		if (GUILayout.Button(Ba_TextFromCSV.getMsgText("ok")))
			close();
	}
}
