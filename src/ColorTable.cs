/*
 * Keeps a shared registry of scene materials keyed by a lowercased material-and-object string,
 * downloads the asset bundle each key names, and applies the loaded materials back onto the
 * registry entries. Start creates the two static dictionaries, so getSceneMaterial and
 * loadMatRes_c depend on it having run first. getSceneMaterial fills the materials registry while
 * the scene is scanned. loadMatRes_c then starts one _loadMatRes_c coroutine per entry, waits
 * until each has counted itself in matCounter, and resets entries to the material from their
 * bundle. getColorObj turns a 1-based palette index into a Color for entries carrying a block
 * color, and destroyMaterials destroys the materials and unloads the bundles.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class ColorTable : MonoBehaviour {
	/// <summary>
	/// Number of _loadMatRes_c runs finished in the current load pass, including those that skipped
	/// a download; loadMatRes_c waits until it reaches materials.Count.
	/// </summary>
	static int matCounter= 0;
	/// <summary>
	/// Maps the part of a key before '&amp;' to its bundle; a null value marks a download in
	/// progress, and a missing key means none was requested or the last request failed.
	/// </summary>
	public static Dictionary<string, AssetBundle> matAssets;
	public static Dictionary<string, PRES_Material> materials;
    public static Dictionary<string, PRES_Texture2D> internTextures = new Dictionary<string, PRES_Texture2D>();
	public static ColorTable instance;
	/// <summary>
	/// Outstanding download coroutines, incremented when one is started and decremented when it
	/// finishes; used to throttle how many start per frame.
	/// </summary>
	int threadCounter=0;
	/// <summary>
	/// The dictionaries are created here rather than in field initializers, so each Start replaces
	/// any earlier contents; the Ground collider is made solid one frame later.
	/// </summary>
	public IEnumerator Start() {
		Debug.Log("-------------colorTable start");
		materials= new Dictionary<string, PRES_Material>();
		matAssets= new Dictionary<string,AssetBundle>();
		instance= this;
		yield return 0;
		GameObject.Find("Ground").collider.isTrigger= false;
	}

	static string[] colors= new string[] {
		"255,	0,	0", "255,	255,	0", "0,	255,	0", "0,	255,	255", "0,	0,	255", "255,	0,	255", "255,	255,	255", "128,	128,	128", "192,	192,	192",
		"255,	0,	0", "255,	127,	127", "204,	0,	0", "204,	102,	102", "153,	0,	0", " 153,	76,	76", "127,	0,	0", "127,	63,	63", "76,	0,	0", "76,	38,	38", 
		"255,	63,	0", "255,	159,	127", "204,	51,	0", "204,	127,	102", "153,	38,	0", "153,	95,	76", "127,	31,	0", "127,	79,	63", "76,	19,	0", "76,	47,	38", 
		"255,	127,	0", "255,	191,	127", "204,	102,	0", "204,	153,	102", "153,	76,	0", "153,	114,	76", "127,	63,	0", "127,	95,	63", "76,	38,	0", "76,	57,	38", 
		"255,	191,	0", "255,	223,	127", "204,	153,	0", "204,	178,	102", "153,	114,	0", "153,	133,	76", "127,	95,	0", "127,	111,	63", "76,	57,	0", "76,	66,	38", 
		"255,	255,	0", "255,	255,	127", "204,	204,	0", "204,	204,	102", "153,	153,	0", "153,	153,	76", "127,	127,	0", "127,	127,	63", "76,	76,	0", "76,	76,	38", 
		"191,	255,	0", "223,	255,	127", "153,	204,	0", "178,	204,	102", "114,	153,	0", "133,	153,	76", "95,	127,	0", "111,	127,	63", "57,	76,	0", "66,	76,	38", 
		"127,	255,	0", "191,	255,	127", "102,	204,	0", "153,	204,	102", "76,	153,	0", "114,	153,	76", "63,	127,	0", "95,	127,	63", "38,	76,	0", "57,	76,	38", 
		"63,	255,	0", "159,	255,	127", "51,	204,	0", "127,	204,	102", "38,	153,	0", "95,	153,	76", "31,	127,	0", "79,	127,	63", "19,	76,	0", "47,	76,	38", 
		"0,	255,	0", "127,	255,	127", "0,	204,	0", "102,	204,	102", "0,	153,	0", "76,	153,	76", "0,	127,	0", "63,	127,	63", "0,	76,	0", "38,	76,	38", 
		"0,	255,	63", "127,	255,	159", "0,	204,	51", "102,	204,	127", "0,	153,	38", "76,	153,	95", "0,	127,	31", "63,	127,	79", "0,	76,	19", "38,	76,	47", 
		"0,	255,	127", "127,	255,	191", "0,	204,	102", "102,	204,	153", "0,	153,	76", "76,	153,	114", "0,	127,	63", "63,	127,	95", "0,	76,	38", "38,	76,	57", 
		"0,	255,	191", "127,	255,	223", "0,	204,	153", "102,	204,	178", "0,	153,	114", "76,	153,	133", "0,	127,	95", "63,	127,	111", "0,	76,	57", "38,	76,	66", 
		"0,	255,	255", "127,	255,	255", "0,	204,	204", "102,	204,	204", "0,	153,	153", "76,	153,	153", "0,	127,	127", "63,	127,	127", "0,	76,	76", "38,	76,	76", 
		"0,	191,	255", "127,	223,	255", "0,	153,	204", "102,	178,	204", "0,	114,	153", "76,	133,	153", "0,	95,	127", "63,	111,	127", "0,	57,	76", "38,	66,	76", 
		"0,	127,	255", "127,	191,	255", "0,	102,	204", "102,	153,	204", "0,	76,	153", "76,	114,	153", "0,	63,	127", "63,	95,	127", "0,	38,	76", "38,	57,	76", 
		"0,	63,	255", "127,	159,	255", "0,	51,	204", "102,	127,	204", "0,	38,	153", "76,	95,	153", "0,	31,	127", "63,	79,	127", "0,	19,	76", "38,	47,	76", 
		"0,	0,	255", "127,	127,	255", "0,	0,	204", "102,	102,	204", "0,	0,	153", "76,	76,	153", "0,	0,	127", "63,	63,	127", "0,	0,	76", "38,	38,	76", 
		"63,	0,	255", "159,	127,	255", "51,	0,	204", "127,	102,	204", "38,	0,	153", "95,	76,	153", "31,	0,	127", "79,	63,	127", "19,	0,	76", "47,	38,	76", 
		"127,	0,	255", "191,	127,	255", "102,	0,	204", "153,	102,	204", "76,	0,	153", "114,	76,	153", "63,	0,	127", "95,	63,	127", "38,	0,	76", "57,	38,	76", 
		"191,	0,	255", "223,	127,	255", "153,	0,	204", "178,	102,	204", "114,	0,	153", "133,	76,	153", "95,	0,	127", "111,	63,	127", "57,	0,	76", "66,	38,	76", 
		"255,	0,	255", "255,	127,	255", "204,	0,	204", "204,	102,	204", "153,	0,	153", "153,	76,	153", "127,	0,	127", "127,	63,	127", "76,	0,	76", "76,	38,	76", 
		"255,	0,	191", "255,	127,	223", "204,	0,	153", "204,	102,	178", "153,	0,	114", "153,	76,	133", "127,	0,	95", "127,	63,	111", "76,	0,	57", "76,	38,	66", 
		"255,	0,	127", "255,	127,	191", "204,	0,	102", "204,	102,	153", "153,	0,	76", "153,	76,	114", "127,	0,	63", "127,	63,	95", "76,	0,	38", "76,	38,	57", 
		"255,	0,	63", "255,	127,	159", "204,	0,	51", "204,	102,	127", "153,	0,	38", "153,	76,	95", "127,	0,	31", "127,	63,	79", "76,	0,	19", "76,	38,	47", 
		"11,	11,	11", "91,	91,	91", "132,	132,	132", "173,	173,	173","214,	214,	214", "255,	255,	255"
	};
	/// <summary>
	/// Index is 1-based, so index 1 reads colors[0]. Each entry is split on commas, its parts
	/// parsed as floats with the surrounding tabs and spaces accepted as whitespace, then divided
	/// by 255 to fall in 0..1. Alpha is forced back to 1 because the division scaled it too. Index
	/// 0, negatives and indices from colors.Length up return white.
	/// </summary>
	public static Color getColorObj(int index) {
		if (index > 0 && index < colors.Length) {
			string[] rgbs= colors[index - 1].Split(',');
			Color tempColor= new Color(
				float.Parse(rgbs[0]),
				float.Parse(rgbs[1]), 
				float.Parse(rgbs[2]),
				1.0f
			);
			tempColor = tempColor / 255.0f;
			tempColor.a = 1;
			return tempColor;
		}
		return Color.white;
	}

	/// <summary>
	/// Returns the registry entry for one material slot of a mesh, creating it on first sight;
	/// returns null for a filter without a mesh. name must contain '&amp;', since its second part
	/// is always read.
	/// </summary>
	public PRES_Material getSceneMaterial(MeshFilter mf, string name, int matInd) {
		if (mf.sharedMesh == null) {
			return null;
		}
		Renderer meshRenderer= mf.renderer;
		Material sharedMat= meshRenderer.sharedMaterials[matInd];
		string[] nameParts= name.Split('&');
		string[] matParts= sharedMat.name.Split('-');
		if (matParts.Length < 2) {
			matParts= new string[] {"", sharedMat.name};
		}
		// Example: material 'x-Wood' and name 'Obj&7' give 'Wood&Obj7', lowercased to 'wood&obj7'.
		// A material name without '-' is used whole as the first part, and a third '-' part
		// replaces the object part.
		string key= matParts[1]+"&"+(matParts.Length > 2 ? matParts[2] : nameParts[0])+nameParts[1];
		key= key.ToLower();
		int blockColor= -1;
		// Only _CVB materials or meshes take a block color from the text after '&'; if it does not
		// parse, TryParse leaves 0, which getColorObj turns into white.
		if (sharedMat.name.Contains("_CVB") || mf.sharedMesh.name.Contains("_CVB")) {
			int.TryParse(nameParts[1], out blockColor);
		}
		string[] keyParts= key.Split('&');
		PRES_Material found= null;
		PRES_Material result;
		if (materials.TryGetValue(key, out found)) {
			result= found;
		} else {
			PRES_Material created;
			// A new key copies the Base_Material of an entry registered under just the material
			// part, if one exists, so variants of one material share its base; otherwise it wraps
			// the scene's shared material.
			if (materials.TryGetValue(keyParts[0], out found)) {
				created= new PRES_Material(found.Base_Material);
			} else {
				created= new PRES_Material(sharedMat);
			}
			created.name= key;
			materials.Add(created.name, created);
			result= created;
		}
		// Applied to existing entries too, so the last slot seen with a block color sets it.
		if (blockColor > -1) {
			result.colorFromBlock= blockColor;
		}
		result.name= key;
		return result;
	}

	/// <summary>
	/// With isUpdate false, the sky and ground entries are added and later assigned to the
	/// background objects; Add throws if those keys already exist, so that path runs once per
	/// registry.
	/// </summary>
	public IEnumerator loadMatRes_c(bool isUpdate) {
		matCounter=0;
		if (!isUpdate) {
			materials.Add("_sky_env", new PRES_Material());
			materials["_sky_env"].setUsed(true);
			materials.Add("_ground_env", new PRES_Material());
			materials["_ground_env"].setUsed(true);
		}
		foreach (var item in materials) {
			// When more than 99 downloads are outstanding, waits one frame before starting the
			// next; this is a single pause per entry, not a wait until the count drops.
			if (threadCounter>99) yield return 0;
			StartCoroutine(_loadMatRes_c(item, isUpdate));
			threadCounter++;
		}
		// Each coroutine increments matCounter once whatever its outcome, so this loop ends when
		// every entry present at the start has been processed.
		while (matCounter<materials.Count) {
			Textout.SetProgress("Load Materials...", (float)matCounter/materials.Count);
			yield return 0;
		}
		Textout.SetProgress("Set Materials...", 0.5f);
		yield return 0;
		foreach (var item in materials) {
			string matName= item.Key.Split('&')[0];
			// matName missing from matAssets means its download failed. A null value means the
			// bundle is still unassigned, and the entry is marked updated without a material
			// reset.
			if (!item.Value.isUpdatet && matAssets.ContainsKey(matName)) {
				item.Value.isUpdatet= true;
				if (matAssets[matName] != null) {
					Material material= (Material)matAssets[matName].Load(matName, typeof(Material));
					item.Value.resetTo(new PRES_Material(material), false, true);
				}
				// Set after any reset, so the palette color is the last value written to _Color in
				// this pass.
				if (item.Value.colorFromBlock > -1) {
					item.Value.SetColor("_Color", getColorObj(item.Value.colorFromBlock));
				}
			}
		}

		if (!isUpdate) {
			GameObject.Find("BgrCube").GetComponent<PresenterObject_Geometry>().P_Material = materials["_sky_env"];
			GameObject.Find("BgrPlane").GetComponent<PresenterObject_Geometry>().P_Material = materials["_sky_env"];
			GameObject.Find("Ground").GetComponent<PresenterObject_Geometry>().P_Material = materials["_ground_env"];
			Debug.Log("ready TextureResores");
		}

		Textout.SetProgress("Set Materials...", 1f);
	}

	IEnumerator _loadMatRes_c(KeyValuePair<string, PRES_Material> item, bool isUpdate) {
		string name= item.Key.Split('&')[0];
		// The null placeholder is added before yielding so entries sharing a material part start
		// only one download. The download is disposed once its bundle is taken.
		if (!matAssets.ContainsKey(name)) {
			matAssets.Add(name, null);
			// Example: a name 'wood(Instance) ' requests DataPath plus 'Materials/wood.unity3d',
			// passed through getURL.
			var url_p= Utils.ApplicationStatus.DataPath+"Materials/"+name.Replace("(Instance)","").Trim()+".unity3d";
			WWW www_out= new WWW(Utils.ApplicationStatus.getURL(url_p));
			www_out.threadPriority = ThreadPriority.High;
			yield return www_out;
			if (www_out.error==null) {
				try {
					var asbundle= www_out.assetBundle;
					// A failed load, or a response that is not a bundle or cannot be read, removes
					// the key so later passes may request it again.
					if (asbundle!=null) matAssets[name]= asbundle;
					else matAssets.Remove(name);
				} catch { matAssets.Remove(name); }
			} else {
				matAssets.Remove(name);
			}
			www_out.Dispose();
		}
		// Counted even when the name was already requested, keeping matCounter in step with the
		// number of entries.
		matCounter++;
		threadCounter--;
	}

	/// <summary>
	/// Calls reset on every registry entry; requires Start to have created materials.
	/// </summary>
	public static void resetMaterials() {
		foreach (PRES_Material material in materials.Values) {
			material.reset();
        }
    }

	/// <summary>
	/// Returns early if Start has not run. Bundles are unloaded with true, so objects loaded from
	/// them are unloaded too. Both registries are then emptied, which lets a later loadMatRes_c
	/// request the bundles again.
	/// </summary>
	public void destroyMaterials() {
		if (materials == null)
			return;
		print("materials.Count  "+materials.Count);
		foreach (PRES_Material material in materials.Values) {
			material.destroy();
		}
		foreach (KeyValuePair<string, AssetBundle> item in matAssets) {
			if (item.Value != null) {
				item.Value.Unload(true);
			}
		}
		materials.Clear();
		matAssets.Clear();
	}
}
public class DontDestroyOnLoad : MonoBehaviour {
	void Awake () {
	}
}
