/*
 * Loads a semicolon-separated text table in a coroutine and keeps one language column as a static
 * key-to-text map. setLanguage rebuilds that map from the stored lines, which discards any
 * setMsgText changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Ba_TextFromCSV : MonoBehaviour
{
	public static int currentLanguage = 0;
	public string[] sources;
	private static SortedList<string,string> loc_Texte;
	private static string[] menueTextArray;

	public static string getMsgText(string s)
	{
		// Missing or empty entries return the given string unchanged, and so does any lookup made
		// before loading finishes.
		if (loc_Texte!=null && loc_Texte.ContainsKey(s.Trim()) && !string.IsNullOrEmpty(loc_Texte[s.Trim()]))
		{
			return loc_Texte[s.Trim()].Replace("<br>","\n");
		}
		else
		{ 
			return s;
		}
	}
	public static void setMsgText(string msg, string text)
	{
		if (loc_Texte!=null && loc_Texte.ContainsKey(msg.Trim()))
		{
			loc_Texte[msg.Trim()]=text;
		}
	}
	
	IEnumerator Start()
	{
		WWW textload = new WWW (Utils.ApplicationStatus.getURL(Application.dataPath+"/menuetexte.csv"));
		yield return textload;

		menueTextArray =textload.text.Split('\n');		
		setLanguage(currentLanguage);
		yield return 0;
	}

	public static void setLanguage(int lang)
	{
		currentLanguage=lang;

		loc_Texte=new SortedList<string, string>();
		if (menueTextArray != null)
		{
			foreach (string line in menueTextArray) 
			{
				//PIN;LocKey;VOK;VOM;VOF
				
				string[] fields=line.Split(';');
				// Only lines with as many fields as the header line are read, and the header
				// itself counts. With lang 0 the text comes from the third column.
				if (fields.Length==menueTextArray[0].Split(';').Length)
				{
					string key=fields[1].Trim();
					if (!loc_Texte.ContainsKey(key))
					{
						loc_Texte.Add(key,fields[2+lang].Trim());
					}
					else
					{
						Utils.Ba_Debug.Log (1, "doppelter loc Key "+key, null);
					}
				}
			}
		}
	}

}
