/*
 * Builds a single mesh from many CombineInstances. It appends each one's transformed vertices,
 * normals, UVs and colours, and offsets its triangle indices past the vertices already added.
 * rotateCombinesInMesh later rewrites such a mesh in place, copy by copy, using the reference
 * mesh's vertex count.
 */
using System.Collections.Generic;
using UnityEngine;

// joins the copies of a symbol into one mesh and turns them towards the camera
public static class PresSymbolCombineUtility
{
	// use32bit: big indices, changes nothing here
	public static Mesh Combine(CombineInstance[] combine, bool use32bit)
	{
		List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>(), uv2 = new List<Vector2>();
		List<Color> c = new List<Color>();
		List<int> t = new List<int>();
		bool hasColors = false;
		foreach (CombineInstance ci in combine)
		{
			Mesh m = ci.mesh;
			// o shifts the indices: after a first mesh of 4 vertices, index 0 of the second mesh
			// becomes 4.
			int o = v.Count, k = m.vertexCount;
			// Normals go through the inverse transpose so they stay perpendicular under
			// non-uniform scale.
			Matrix4x4 nm = ci.transform.inverse.transpose;
			foreach (Vector3 p in m.vertices) v.Add(ci.transform.MultiplyPoint3x4(p));
			Vector3[] mn = m.normals;
			for (int i = 0; i < k; i++) n.Add(i < mn.Length ? nm.MultiplyVector(mn[i]).normalized : Vector3.zero);
			// Missing UVs become zero and missing colours white, so every list keeps one entry per
			// vertex.
			add(uv, m.uv, k, Vector2.zero);
			add(uv2, m.uv2, k, Vector2.zero);
			Color[] mc = m.colors;
			hasColors |= mc.Length > 0;
			add(c, mc, k, Color.white);
			// A subMeshIndex past the last submesh falls back to all triangles.
			foreach (int i in ci.subMeshIndex < m.subMeshCount ? m.GetTriangles(ci.subMeshIndex) : m.triangles) t.Add(i + o);
		}
		Mesh r = new Mesh();
		r.vertices = v.ToArray();
		r.normals = n.ToArray();
		r.uv = uv.ToArray();
		r.uv2 = uv2.ToArray();
		if (hasColors) r.colors = c.ToArray();
		r.triangles = t.ToArray();
		r.RecalculateBounds();
		return r;
	}

	static void add<T>(List<T> l, T[] a, int k, T d) { for (int i = 0; i < k; i++) l.Add(i < a.Length ? a[i] : d); }

	// combined holds consecutive copies of refMesh: copy k is refMesh turned by rotation at transforms[k]'s position
	public static void rotateCombinesInMesh(Mesh combined, Matrix4x4[] transforms, Mesh refMesh, Matrix4x4 rotation)
	{
		Vector3[] rv = refMesh.vertices, rn = refMesh.normals, v = combined.vertices, n = combined.normals;
		int k = rv.Length;
		// Stops when the transforms run out or no full copy fits: with k = 4 and 10 vertices, only
		// copies 0 and 1 are rewritten.
		for (int c = 0; c < transforms.Length && (c + 1) * k <= v.Length; c++)
		{
			// Only the translation column is used; the transform's own rotation and scale are
			// replaced by rotation.
			Vector3 pos = transforms[c].GetColumn(3);
			for (int i = 0; i < k; i++)
			{
				v[c * k + i] = rotation.MultiplyPoint3x4(rv[i]) + pos;
				if (i < rn.Length && c * k + i < n.Length) n[c * k + i] = rotation.MultiplyVector(rn[i]);
			}
		}
		combined.vertices = v;
		combined.normals = n;
		combined.RecalculateBounds();
	}
}
