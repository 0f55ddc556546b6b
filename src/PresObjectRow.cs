using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enums;

/// <summary>
/// Bildleiste im Editor: ihre IPresRowables liegen von links nach rechts unter der Leiste. Die
/// Einträge aus einer .bin bleiben stehen, wenn ein anderer Ordner gezeigt wird.
/// </summary>
public class PresObjectRow : MonoBehaviour {
	private ContentTypes contentType;
	private string folder;
	private List<IPresRowable> items = new List<IPresRowable>(), binItems = new List<IPresRowable>();

	public PresObjectRow INIT(ContentTypes type, string _folder, GameObject parent) {
		contentType = type;
		folder = _folder;
		transform.parent = parent.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		return this;
	}

	public IEnumerator createImgPlanes(string _folder, bool subdir, Functions fkt) {
		// FilesMenue's "used images" zeigt nur die Bilder, deren Textur benutzt wird.
		bool usedOnly = _folder == "_show_used_images";
		if (!usedOnly) {
			foreach (IPresRowable it in items) it.destroy();
			items.Clear();
		}
		foreach (IPresRowable it in items.Concat(binItems)) it.visible = !usedOnly || it.getUsed();
		layout();
		if (usedOnly || !Directory.Exists(_folder)) yield break;
		var files = Directory.GetFiles(_folder, "*.*", subdir ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
			.Where(f => f.ToLower().EndsWith(".png") || f.ToLower().EndsWith(".jpg")).OrderBy(f => f);
		foreach (string f in files) {
			IPresRowable it = newPlane(f);
			it.getTransform().GetComponent<MB_DragNDrop.MB_DragNDrop>().INIT(fkt);
			items.Add(it);
			layout();
			yield return 0;
		}
	}

	public void translateX(float dx) {
		transform.position += new Vector3(dx, 0f, 0f);
	}

	public void updateRow() {
		foreach (PresImagePlane p in items.Concat(binItems)) {
			if (File.Exists(p.name) && File.GetLastWriteTime(p.name) != p.imgLastWriteTime) {
				p.reloadImg();
				p.imgLastWriteTime = File.GetLastWriteTime(p.name);
			}
		}
		layout();
	}

	public object addItem(object tex) {
		IPresRowable it = newPlane(tex);
		binItems.Add(it);
		return it;
	}

	public void removeInterntextures() {
		foreach (IPresRowable it in binItems) it.destroy();
		binItems.Clear();
	}

	public PRES_Texture2D getTextureFromItem(string uniqueId) {
		foreach (IPresRowable it in items.Concat(binItems))
			if (it.getName() == uniqueId) return (PRES_Texture2D)it.getContent();
		return null;
	}

	// PresImagePlane liest in Awake und INIT MeshFilter, MeshRenderer und MeshCollider.
	IPresRowable newPlane(object content) {
		GameObject go = new GameObject();
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		go.AddComponent<MeshCollider>();
		PresImagePlane p = go.AddComponent<PresImagePlane>().INIT(this, content);
		p.transform.localPosition = Vector3.zero;
		return p;
	}

	// Eine Plane ist 10 Einheiten breit, mal XSize; 1 Einheit Abstand.
	void layout() {
		float x = 0f;
		foreach (IPresRowable it in items.Concat(binItems)) {
			if (!it.visible) continue;
			it.XPosition = x + it.XSize * 5f;
			x += it.XSize * 10f + 1f;
		}
	}
}
