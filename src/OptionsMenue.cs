/*
 * An options window. Start reads the language names from the header row of menuetexte.csv, and
 * OpenFileWindow draws the performance, language, license and close buttons on each GUI pass.
 * Update compares the screen size with the last one seen and raises the static screenChanged event
 * when it differs.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Optionen aus dem Dateimenü: Leistungsstufe, Sprache der Texte, Lizenz freigeben. Meldet
/// außerdem, wenn sich die Bildschirmgröße ändert.
/// </summary>
public class OptionsMenue : MenueWindow_abstract
{
	public static event EventHandler screenChanged;
	private string[] columns;
	private int lastWidth, lastHeight;

	internal override void Start()
	{
		base.Start();
		winID = 3;
		// Kopfzeile von menuetexte.csv: PIN;LocKey;dann eine Spalte je Sprache
		columns = File.ReadAllLines(Application.dataPath + "/menuetexte.csv")[0].Split(';');
		// Recording the starting size keeps the first Update from reporting a change.
		lastWidth = Screen.width;
		lastHeight = Screen.height;
	}

	void Update()
	{
		if (Screen.width != lastWidth || Screen.height != lastHeight)
		{
			lastWidth = Screen.width;
			lastHeight = Screen.height;
			if (screenChanged != null)
				screenChanged(this, EventArgs.Empty);
		}
	}

	internal void run(bool show, int mode, string _titel)
	{
		// mode is ignored; the title is used as a text key.
		run(show, Ba_TextFromCSV.getMsgText(_titel));
	}

	internal override void OpenFileWindow()
	{
		GUILayout.Label(Ba_TextFromCSV.getMsgText("performance"));
		GUILayout.BeginHorizontal();
		for (int i = 0; i < 3; i++)
		{
			if (GUILayout.Button(i.ToString()))
			{
				Ba_Zentrale.setPerformance(i);
				((FPSWalker)Ba_Zentrale.getNavBeh()).setPerformance(i);
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.Label(Ba_TextFromCSV.getMsgText("language"));
		GUILayout.BeginHorizontal();
		// Columns 0 and 1 are skipped, so a header "PIN;LocKey;de;en" gives button de for language
		// 0 and en for language 1.
		for (int i = 2; i < columns.Length; i++)
		{
			if (GUILayout.Button(columns[i].Trim()))
				Ba_TextFromCSV.setLanguage(i - 2);
		}
		GUILayout.EndHorizontal();
		if (GUILayout.Button(Ba_TextFromCSV.getMsgText("clearLicense")))
			StartCoroutine(Ba_Zentrale.getRegisterBeh().clearLicense());
		if (GUILayout.Button(Ba_TextFromCSV.getMsgText("close")))
			close();
	}
}
