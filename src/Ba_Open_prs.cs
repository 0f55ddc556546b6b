/*
 * Loads a semicolon-separated scene description and builds one presenter object per distinct name
 * and type pair, then keeps watching the file and reloads only what changed. openFile parses the
 * rows into float arrays keyed "name&type&" in the static sdic, shifts X and Y so the bounding-box
 * centre becomes the origin, and starts loadSymbols. loadSymbols fetches an asset bundle for each
 * key through loadSymbol, then applies material, texture and settings data from a companion ".bin"
 * file. loadERROR counts down from 4 as each stage finishes, and checkUpdate uses it to choose
 * between waiting for a file change and retrying after two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using System;
using System.Globalization;
using Utils;
using System.Text;
using System.Text.RegularExpressions;

public class Ba_Open_prs : MonoBehaviour, IOpenFile
{
	/// <summary>
	/// Collects the materials of every loaded symbol plus the materials of the "BgrCube" and
	/// "Ground" scene objects, which are not in presenterObjectList.
	/// </summary>
	public static List<PRES_Material> getUsedMaterials()
	{
		List<PRES_Material> usedMaterials = new List<PRES_Material>();
		foreach (APresenterSymbolObject po in presenterObjectList.Values)
		{
			if (po.getSymbol() != null)
			{
				usedMaterials.AddRange(po.getSymbol().getPresMaterials());
			}
		}
		usedMaterials.Add(GameObject.Find("BgrCube").GetComponent<PresenterObject_Geometry>().P_Material);
		usedMaterials.Add(GameObject.Find("Ground").GetComponent<PresenterObject_Geometry>().P_Material);
		return usedMaterials;
	}
	
	public static SortedDictionary<string, float[][]> getObjectsList()
	{
		return Ba_Open_prs.sdic;
	}
	
	/// <summary>
	/// Invariant culture makes "12.5" parse as twelve and a half whatever the machine's locale is.
	/// </summary>
	public System.IFormatProvider nfi = System.Globalization.CultureInfo.InvariantCulture;
	
	public const string doNotDeletePrefix = "$$_";
	
	/// <summary>
	/// Keyed by the same "name&amp;type&amp;" keys as sdic, so an update can match new rows against
	/// objects already in the scene.
	/// </summary>
	static SortedList<string, APresenterSymbolObject> presenterObjectList;
	
	static SortedDictionary<string, float[][]> sdic;
	
	public static SortedDictionary<string, AssetBundle> assetBundles;
	
	int loadERROR;
	
	int symbCount;
	
	public string currentOpenFilename = "";
	
	Vector3 lastBBox = Vector3.zero;
	
	APresenterSymbolObject lastLoadedObject;
	
	MemoryStream binStream;
	
	/// <summary>
	/// Both static collections are created here, so Start must run before any file is opened.
	/// </summary>
	void Start()
	{
		presenterObjectList = new SortedList<string, APresenterSymbolObject>();
		assetBundles = new SortedDictionary<string, AssetBundle>();
	}
	
	/// <summary>
	/// Orders keys by a group digit placed in front of known prefixes. For example, "SC_A" becomes
	/// "0SC_A" and "M_X" becomes "4M_X", while "ABC" is unchanged, so the order is SC_A, M_X, ABC.
	/// An "SO" key gets "5" only if it contains "TZFL"; otherwise it sorts as plain text.
	/// </summary>
	public class PO_compare1 : IComparer<string>
	{
		
		bool reverse;
		
		public PO_compare1()
		{
		}
		
		public PO_compare1(bool reverse)
		{
			this.reverse = reverse;
		}
		
		int IComparer<string>.Compare(string a, string b)
		{
			prepareStr(ref a);
			prepareStr(ref b);
			if (!this.reverse)
			{
				return new CaseInsensitiveComparer().Compare(a, b);
			}
			return new CaseInsensitiveComparer().Compare(b, a);
		}
		
		void prepareStr(ref string s)
		{
			// Strings of two characters or fewer are only logged and compared as they are.
			if (s.Length > 2)
			{
				string prefix = s.Substring(0, 2);
				switch (prefix)
				{
				case "SC":
					s = "0" + s;
					break;
				case "Z_":
					s = "1" + s;
					break;
				case "ME":
					s = "2" + s;
					break;
				case "G_":
					s = "3" + s;
					break;
				case "M_":
					s = "4" + s;
					break;
				case "SO":
					if (s.Contains("TZFL"))
					{
						s = "5" + s;
					}
					break;
				default:
					return;
				}
			}
			else
			{
				Debug.Log("string in PO_compare <2 " + s);
				return;
			}
		}
	}
	
	public int getErrorCode()
	{
		return this.loadERROR;
	}
	
	/// <summary>
	/// Stops every coroutine on this component, including the file watcher, before destroying
	/// objects. Unload(true) also frees the assets taken from each bundle. Textures whose names
	/// start with doNotDeletePrefix survive; every render texture is destroyed.
	/// </summary>
	public void clear()
	{
		base.StopAllCoroutines();
		ColorTable.instance.StopAllCoroutines();
		Ba_Zentrale.reset();
		foreach (APresenterSymbolObject po in presenterObjectList.Values)
		{
			po.destroyPO();
		}
		presenterObjectList.Clear();
		foreach (AssetBundle ab in assetBundles.Values)
		{
			ab.Unload(true);
		}
		assetBundles.Clear();
		object[] objArray = FindSceneObjectsOfType(typeof(Material));
		Debug.Log("-----Material-------------------- " + objArray.Length);
		for (int i = 0; i < objArray.Length; i++)
		{
			Material t = (Material)objArray[i];
			if (t.shader.name.ToLower().Contains("presenter"))
			{
				UnityEngine.Object.Destroy(t, 0f);
			}
		}
		objArray = FindSceneObjectsOfType(typeof(Texture2D));
		Debug.Log("-----Texture2D-------------------- " + objArray.Length);
		for (int i = 0; i < objArray.Length; i++)
		{
			Texture2D t = (Texture2D)objArray[i];
			if (!t.name.ToLower().StartsWith(doNotDeletePrefix))
			{
				UnityEngine.Object.Destroy(t, 0f);
			}
		}
		objArray = FindSceneObjectsOfType(typeof(RenderTexture));
		Debug.Log("-----RenderTexture-------------------- " + objArray.Length);
		for (int i = 0; i < objArray.Length; i++)
		{
			RenderTexture rt = (RenderTexture)objArray[i];
			UnityEngine.Object.Destroy(rt, 0f);
		}
		System.GC.Collect();
	}
	
	
	/// <summary>
	/// A fresh open: clears the scene, loads with isUpdate false so the stored centre is reset,
	/// then starts polling the file.
	/// </summary>
	public void openFile(string filename)
	{
		this.clear();
		ApplicationStatus.LoadedFilename = filename;
		this.openFile(filename, false);
		this.startCheckUpdate(filename);
	}
	
	public void startCheckUpdate(string filename)
	{
		this.currentOpenFilename = filename;
		// The coroutine is started by name so that this StopCoroutine call can cancel a watcher
		// that is already running.
		base.StopCoroutine("checkUpdate");
		base.StartCoroutine("checkUpdate");
	}
	
	/// <summary>
	/// Once parsing has got far (loadERROR 1 or 0), this polls every 1.1 seconds until the file's
	/// write time changes. After an earlier failure it simply waits two seconds. Either way it
	/// restarts itself and reloads as an update.
	/// </summary>
	IEnumerator checkUpdate()
	{
		yield return new WaitForSeconds(0.5f);
		if (this.getErrorCode() <= 1)
		{
			FileInfo fi = new FileInfo(this.currentOpenFilename);
			var dt = fi.LastWriteTime;
			while (dt == fi.LastWriteTime)
			{
				try
				{
					// The write time is only refreshed after the file can be opened for reading. A
					// file that is still locked by a writer keeps the old time, so reading does
					// not start halfway through a write.
					File.OpenRead(this.currentOpenFilename).Close();
					fi = new FileInfo(this.currentOpenFilename);
				}
				catch (Exception)
				{
				}
				yield return new WaitForSeconds(1.1f);
			}
		}
		else
		{
			yield return new WaitForSeconds(2f);
		}
		base.StartCoroutine("checkUpdate");
		this.updateFile();
	}
	
	public void updateFile()
	{
		this.openFile(this.currentOpenFilename, true);
	}
	
	/// <summary>
	/// loadERROR is 4 on a missing file, 3 if reading fails, 1 once the data is grouped, and
	/// loadSymbols brings it to 0.
	/// </summary>
	void openFile(string filename, bool isUpdate)
	{
		Application.runInBackground = true;
		this.loadERROR = 4;
		if (!File.Exists(filename))
		{
			return;
		}
		this.loadERROR--;
		Debug.Log("openFile " + Time.timeSinceLevelLoad);
		Textout.setMode(Textout.Modes.TEXTONLY);
		Textout.setText("\nimport " + filename + "...\n");
		string[] lines = new string[0];
		try
		{
			lines = File.ReadAllLines(filename, Encoding.UTF8);
		}
		catch
		{
			return;
		}
		this.loadERROR--;
		Dictionary<string, ArrayList> dict = new Dictionary<string, ArrayList>();
		sdic = new SortedDictionary<string, float[][]>();
		Bounds bbox;
		bbox = default(Bounds);
		if (!isUpdate)
		{
			lastBBox = Vector3.zero;
		}
		bool bberHidden = true;
		int indie = 0;
		foreach (string line in lines)
		{
			// Doubled minus signs collapse to one before splitting. Only rows with at least 18
			// fields are used; resizing to 20 lets indices 18 and 19 exist.
			var items = line.Replace("--", "-").Split(';');
			if (items.Length >= 18)
			{
				Array.Resize(ref items, 20);
				if ((items[0].StartsWith("SP_SIL") || items[0].StartsWith("SP_BB")))
				{
					items[16] = "0.00";
				}
				else if (items[0].EndsWith("_INDIE"))
				{
					// Each "_INDIE" row gets a running number in the type column, so each one gets
					// its own key and object.
					items[17] = indie.ToString();
					indie++;
				}
				else if (items[0].StartsWith("TER_"))
				{
					bberHidden = false;
				}
				else if (items[0].StartsWith("Z_"))
				{
					// Z_ rows with type 7, 41 or a negative type are regrouped under type 248,
					// except for Z_MT and Z_XX rows.
					if ((items[17] == "7" || items[17] == "41" || items[17].StartsWith("-")))
					{
						if (!items[0].StartsWith("Z_MT") && !items[0].StartsWith("Z_XX"))
						{
							items[17] = "248";
						}
					}
				}
				var key = items[0] + "&" + items[17] + "&";
				if (!dict.ContainsKey(key))
				{
					var li = new ArrayList();
					li.Add(items);
					dict.Add(key, li);
				}
				else
				{
					dict[key].Add(items);
				}
				// The first row seeds the bounds at its point; later rows enlarge them.
				if (bbox.Equals(default(Bounds)))
				{
					bbox = new Bounds(new Vector3(float.Parse(items[10], nfi), float.Parse(items[11], nfi), float.Parse(items[12], nfi)), Vector3.zero);
				}
				else
				{
					bbox.Encapsulate(new Bounds(new Vector3(float.Parse(items[10], nfi), float.Parse(items[11], nfi), float.Parse(items[12], nfi)), Vector3.zero));
				}
			}
		}
		// With any TER_ row present, the bounds are reset to zero, so the terrain coordinates are
		// kept unshifted.
		if (!bberHidden)
		{
			bbox = default(Bounds);
		}
		// Builds 18 floats per row. Slots 0 to 2 come from columns 10 to 12, slots 3 to 7 from
		// columns 13 to 17, and slots 9 to 17 from columns 1 to 9. Slot 8 stays 0. For example,
		// with column 10 = "105.5" and a bounding-box centre x of 100, slot 0 becomes 5.5.
		foreach (var item in dict)
		{
			ArrayList r = item.Value;
			r.TrimToSize();
			float[][] li = new float[r.Count][];
			int line = 0;
			foreach (string[] c in r)
			{
				li[line] = new float[18];
				li[line][9] = float.Parse(c[1], nfi);
				li[line][10] = float.Parse(c[2], nfi);
				li[line][11] = float.Parse(c[3], nfi);
				li[line][12] = float.Parse(c[4], nfi);
				li[line][13] = float.Parse(c[5], nfi);
				li[line][14] = float.Parse(c[6], nfi);
				li[line][15] = float.Parse(c[7], nfi);
				li[line][16] = float.Parse(c[8], nfi);
				li[line][17] = float.Parse(c[9], nfi);
				li[line][0] = float.Parse(c[10], nfi) - bbox.center.x;
				li[line][1] = float.Parse(c[11], nfi) - bbox.center.y;
				li[line][2] = float.Parse(c[12], nfi);
				li[line][3] = float.Parse(c[13], nfi);
				li[line][4] = float.Parse(c[14], nfi);
				li[line][5] = float.Parse(c[15], nfi);
				li[line][6] = float.Parse(c[16], nfi);
				li[line][7] = float.Parse(c[17], nfi);
				line++;
			}
			sdic.Add(item.Key, li);
		}
		dict.Clear();
		loadERROR--;
		var ofpc = GameObject.Find("First Person Controller");
		// Removes the previous centre and adds the new one on world X and Z (the data's X and Y).
		// On an update this keeps the controller in the same place relative to the objects when
		// the centre moves.
		ofpc.transform.position = ofpc.transform.position - new Vector3(lastBBox.x, 0f, lastBBox.y) + new Vector3(bbox.center.x, 0f, bbox.center.y);
		lastBBox = bbox.center;
		FPSWalker.camPosition = ofpc.transform.position;
		StartCoroutine(this.loadSymbols(sdic, filename, isUpdate));
	}
	
	/// <summary>
	/// Returns false when the text holds "Z_", one word character, then "D_GS" (for example
	/// "Z_AD_GS"); otherwise it returns true.
	/// </summary>
	static bool isZeltboden(string s)
	{
		Regex gsOben = new Regex(@"Z_(\wD_GS)");
		if (gsOben.IsMatch(s))
		{
			return false;
		}
		return true;
	}
	
	IEnumerator loadSymbols(SortedDictionary<string, float[][]> _sdic, string filename, bool isUpdate)
	{
		PRES_Texture2D.memSize = 0;
		// This copy uses the prefix comparer, so groups load in SC, Z_, ME, G_, M_ order.
		var sdicload = new SortedDictionary<string, float[][]>(_sdic, new PO_compare1());
		yield return 0;
		Debug.Log("loadSymbols " + isUpdate + "  " + Time.timeSinceLevelLoad);
		Textout.setMode(Textout.Modes.TEXTONLY);
		var candidates = new Dictionary<string, APresenterSymbolObject>();
		if (isUpdate)
		{
			foreach (string key in presenterObjectList.Keys)
			{
				var po = presenterObjectList[key];
				// Mirror values are stripped before comparing objects with centredXPivot. Keys
				// whose data is unchanged are dropped from the load set. Changed or vanished keys
				// get their meshes cleared and are remembered as candidates.
				if (!sdicload.ContainsKey(key) || !DataComparer.compare((po.centredXPivot ? APresenterSymbolObject.RemoveMirrorValue(sdicload[key]) : sdicload[key]), presenterObjectList[key].getFloatArray()))
				{
					po.updateMeshes(null);
					candidates.Add(key, po);
				}
				else
				{
					sdicload.Remove(key);
				}
			}
		}
		this.symbCount = 0;
		GameObject.Find("Ground").renderer.enabled = true;
		// Ground is shown unless any TER_ key is present.
		foreach (var kvp in sdicload)
		{
			if (kvp.Key.StartsWith("TER_"))
			{
				GameObject.Find("Ground").renderer.enabled = false;
			}
			yield return StartCoroutine(this.loadSymbol(kvp, isUpdate));
			Textout.SetProgress("Load Symbols...", (float)this.symbCount / (float)sdicload.Count);
		}
		// Candidates still without a float array after the load pass had no matching key this
		// time, so they are destroyed and removed from the list.
		foreach (var kvp in candidates)
		{
			if (kvp.Value.getFloatArray() == null)
			{
				if (kvp.Value.getSymbol() != null)
				{
					kvp.Value.getSymbol().destroy();
				}
				DestroyImmediate(kvp.Value.gameObject, true);
				DestroyImmediate(kvp.Value, true);
				presenterObjectList.Remove(kvp.Key);
			}
		}
		sdicload.Clear();
		yield return StartCoroutine(ColorTable.instance.loadMatRes_c(isUpdate));
		// Settings from ".bin" are applied on the web player, or on a fresh open when the file
		// exists locally.
		if (Application.isWebPlayer || (!isUpdate && File.Exists(filename + ".bin")))
		{
			yield return StartCoroutine(this.updateSymboleProps(filename + ".bin"));
			yield return 0;
		}
		this.loadERROR--;
		Debug.Log("end load symbols");
		if (!isUpdate)
		{
			Ba_Zentrale.getNavBeh().setData(new object[]{"firstViewpoint"});
		}
		Textout.setMode(Textout.Modes.PLAY);
		yield return 0;
		Application.runInBackground = false;
		Debug.Log("grahicsMemory: " + SystemInfo.graphicsMemorySize + "   texturesize: " + PRES_Texture2D.memSize / 1024 / 1024 * 0.2f);
	}
	
	/// <summary>
	/// New keys get their asset bundle downloaded once per path and cached, so keys that differ
	/// only in type share it. If no bundle is obtained, no object is created, but symbCount still
	/// advances so the progress bar completes.
	/// </summary>
	IEnumerator loadSymbol(KeyValuePair<string, float[][]> kvp, bool isUpdate)
	{
		var line = kvp.Value;
		string symbPath = "";
		if (!presenterObjectList.ContainsKey(kvp.Key))
		{
			getSymbolPath(kvp.Key, out symbPath);
			APresenterSymbolObject po = null;
			if (Utils.WebIO.Path.GetFileNameWithoutExtension(symbPath).ToLower() == "viewpoint")
			{
				// Viewpoint symbols need no asset and are built straight from the row data.
				po = new GameObject().AddComponent<PresenterVPObject>().Init(null, line);
				presenterObjectList.Add(kvp.Key, po);
				this.symbCount++;
			}
			else
			{
				if (!assetBundles.ContainsKey(symbPath))
				{
					var www = new WWW(ApplicationStatus.getURL(ApplicationStatus.DataPath + symbPath));
					www.threadPriority = ThreadPriority.High;
					yield return www;
					if (www.error != null)
					{
						Debug.Log("www.error: " + www.error);
						www.Dispose();
					}
					try
					{
						AssetBundle assetBundle = www.assetBundle;
						if (assetBundle != null)
						{
							assetBundles.Add(symbPath, assetBundle);
						}
						www.Dispose();
					}
					catch
					{
					}
				}
				this.symbCount++;
				if (assetBundles.ContainsKey(symbPath))
				{
					var newObj = Instantiate(assetBundles[symbPath].mainAsset as GameObject) as GameObject;
					newObj.name = kvp.Key;
					// SC_ and TER_ keys, and SP_ keys whose prefab holds a Water component, become
					// scene objects. Other SP_ keys become special objects; everything else
					// becomes a symbol object.
					if (kvp.Key.StartsWith("SC_"))
					{
						po = new GameObject(newObj.name).AddComponent<PresenterSceneObject>().Init(newObj, line);
					}
					else if (kvp.Key.StartsWith("TER_"))
					{
						po = new GameObject(newObj.name).AddComponent<PresenterSceneObject>().Init(newObj, line);
					}
					else if (kvp.Key.StartsWith("SP_"))
					{
						if (newObj.GetComponentInChildren<Water>() != null)
						{
							po = new GameObject(newObj.name).AddComponent<PresenterSceneObject>().Init(newObj, line);
						}
						else
						{
						po = new GameObject(newObj.name).AddComponent<PresenterSpecialObject>();
						((PresenterSpecialObject)po).Init(newObj, line);
						}
					}
					else
					{
						po = new GameObject(newObj.name).AddComponent<PresenterSymbolObject>();
						((PresenterSymbolObject)po).Init(newObj, line);
					}
					presenterObjectList.Add(kvp.Key, po);
				}
			}
		}
		// symbol is already loaded
		else
		{
			// An existing key is only touched during an update, when its meshes are rebuilt from
			// the new rows.
			if (isUpdate)
			{
				this.symbCount++;
				presenterObjectList[kvp.Key].updateMeshes(line);
			}
		}
		yield break;
	}
	
	public void openBin(string filename)
	{
		StartCoroutine(openBin(filename, false));
	}
	
	/// <summary>
	/// Reads a marker string, a "label:version" string, one skipped string, a section count and one
	/// 64-bit offset per section. A wrong marker returns -1 with no offsets. An unparsable version
	/// returns 0, since TryParse sets the result to 0 on failure.
	/// </summary>
	public static float readHeader(BinaryReader binR, out long[] sectionOffsets)
	{
		binR.BaseStream.Seek(0, SeekOrigin.Begin);
		sectionOffsets = new long[]{};
		if (!binR.ReadString().Contains("pepPRESENTER binFile"))
		{
			return -1f;
		}
		string versionText = binR.ReadString().Split(':')[1];
		binR.ReadString();
		int sections = binR.ReadInt32();
		sectionOffsets = new long[sections];
		for (int i = 0; i < sections; i++)
		{
			sectionOffsets[i] = binR.ReadInt64();
		}
		float version = -1f;
		float.TryParse(versionText, out version);
		return version;
	}
	
	/// <summary>
	/// For version 3.1 or higher, section 0 holds a key array and a parallel array of row blocks,
	/// which are paired by index. The symbols are loaded as a fresh open, and then the text file is
	/// reread as an update.
	/// </summary>
	public IEnumerator openBin(string filename, bool web)
	{
		Textout.setMode(Textout.Modes.TEXTONLY);
		if (Utils.WebIO.File.Exists(filename))
		{
			yield return StartCoroutine(setBinStream(filename));
			yield return 0;
			BinaryReader binR = new BinaryReader(binStream);
			long[] sectionOffsets;
			float version = readHeader(binR, out sectionOffsets);
			if (version >= 3.1f)
			{
				binR.BaseStream.Seek(sectionOffsets[0], SeekOrigin.Begin);
				binR.ReadString();
				IFormatter formatter = new BinaryFormatter();
				formatter.Binder = new Ba_Settings.SettingsBinder(); // only simple values and the program's own types, as in the settings
				string[] klist = (string[])formatter.Deserialize(binR.BaseStream);
				float[][][] pos_linesNew = (float[][][])formatter.Deserialize(binR.BaseStream);
				SortedDictionary<string, float[][]> sd = new SortedDictionary<string, float[][]>(new PO_compare1());
				for (int i = 0; i < klist.Length; i++)
				{
					sd.Add(klist[i], pos_linesNew[i]);
				}
				yield return StartCoroutine(this.loadSymbols(sd, filename.Replace(".bin", ""), false));
				yield return 0;
				this.updateFile();
			}
		}
		yield break;
	}

	/// <summary>
	/// The downloaded bytes are kept in binStream, so updateSymboleProps can reuse them instead of
	/// downloading again. The "unity3d/" folder is prepended only for one particular host address.
	/// </summary>
	IEnumerator setBinStream(string filename)
	{
		string openFile = ApplicationStatus.getURL((Application.absoluteURL.ToLower().Contains("eventsite.example") ? "unity3d/" : "") + filename);
		var openWWW = new WWW(openFile);
		openWWW.threadPriority = ThreadPriority.High;
		yield return StartCoroutine(Textout.downloadState(openWWW));
		this.binStream = new MemoryStream(openWWW.bytes);
	}
	
	public IEnumerator updateSymboleProps(string filename)
	{
		UnityEngine.Debug.Log("updateSymbols " + Time.timeSinceLevelLoad + " " + filename);
		yield return 0;
		if (binStream == null)
		{
			yield return StartCoroutine(setBinStream(filename));
		}
		yield return 0;
		BinaryReader binR = new BinaryReader(binStream);
		long[] sectionOffsets;
		float version = readHeader(binR, out sectionOffsets);
		// An older file is renamed, for example "name.bin" to "name.bin_vers_3", so it is not read
		// again, and the stream is discarded.
		if (version < 3.1f)
		{
			File.Move(filename, filename + "_vers_" + version);
			Debug.Log("oldVersion " + version + " renamed");
			binStream.Close();
			binStream = null;
			yield break;
		}
		// Sections are read as settings (3), then textures (2), then materials (1). Each section
		// begins with a label string that is skipped.
		binR.BaseStream.Seek(sectionOffsets[3], SeekOrigin.Begin);
		binR.ReadString();
		Ba_Zentrale.setSettings(binR);
		binR.BaseStream.Seek(sectionOffsets[2], SeekOrigin.Begin);
		binR.ReadString();
		int texCount = binR.ReadInt32();
		for (int i = 0; i < texCount; i++)
		{
			binR.ReadString();
			// Dividing by texCount minus 1 makes the last texture report 1. Max avoids dividing by
			// zero when there is one texture or none.
			Textout.SetProgress("Load Textures...", (float)i / (float)Mathf.Max(1, texCount - 1));
			yield return 0;
			var newPt = new PRES_Texture2D();
			newPt.setSettings(binR);
			Ba_Zentrale.getInstance().editBehaviour.addTextureFromBin(newPt);
		}
		binR.BaseStream.Seek(sectionOffsets[1], SeekOrigin.Begin);
		binR.ReadString();
		int targetCount = binR.ReadInt32();
		for (int i = 0; i < targetCount; i++)
		{
			string matHash = binR.ReadString().ToLower();
			// A "not_changed" entry carries no settings. An unknown hash still reads its settings
			// into a new material, so the stream stays aligned for the next entry.
			if (!(matHash == "not_changed"))
			{
				if (ColorTable.materials.ContainsKey(matHash))
				{
					ColorTable.materials[matHash].setSettings(binR);
				}
				else
				{
					var newPrm = new PRES_Material();
					newPrm.setSettings(binR);
				}
			}
		}
		// The stream is cleared so the next call downloads the file again.
		this.binStream.Close();
		this.binStream = null;
		foreach (APresenterSymbolObject apso in presenterObjectList.Values)
		{
			if (apso.getSymbol() != null)
			{
				apso.getSymbol().updRenderTex();
			}
		}
		GameObject.Find("BgrPlane").GetComponent<PresenterObject_Bground>().checkBGround();
		ApplicationStatus.isSaved = true;
		yield return 0;
		Ba_Zentrale.getInstance().editBehaviour.updateCurrImageRow();
	}
	
	/// <summary>
	/// The folder is the key's name up to its first underscore. "G_TREE&amp;248&amp;" gives
	/// "symbole/G/G_TREE.unity3d". Without an underscore, or with one at the start, the first
	/// character is used: "ABC&amp;0&amp;" gives "symbole/A/ABC.unity3d".
	/// </summary>
	public static void getSymbolPath(string key, out string _symbPath)
	{
		string symbPath = key.Split('&')[0] + ".unity3d";
		_symbPath = "symbole/" + symbPath.Substring(0, System.Math.Max(symbPath.IndexOf("_"), 1)) + "/";
		_symbPath += symbPath;
	}
}
