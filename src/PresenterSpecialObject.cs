/*
 * Renders special presenter symbols, mainly billboards whose copies are merged into one mesh at
 * positions read from the data rows, plus area symbols whose height follows their texture aspect.
 * For a billboard, Init prepares the source mesh and material through setVertColor and then builds
 * the merged mesh. Each frame, Update updates the shader distance after camera rotation and starts
 * a coroutine after camera movement. The coroutine reorders the merged triangles so that farther
 * copies come first. iArray, built with the merged mesh, links each copy to its position and
 * triangle indices for that reordering.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PresenterSpecialObject : PresenterSymbolObject {
	
	/// <summary>
	/// True until the first texture change after Init or a reset has set the area height; later
	/// texture changes are ignored.
	/// </summary>
	private bool first      = true;
	
	private Mesh combinedBbMesh;
	private Mesh combinedBbColliderMesh;
	private Mesh billboardMesh;
	
	private bool isBillboard;
	
	private IntArrayComparer    iSort = new IntArrayComparer();
	
	/// <summary>
	/// One row per copy: index, an unused 0, position times 10 truncated to int for x, y and z, the
	/// source vertex count, then the source triangle indices.
	/// </summary>
	private int[][] iArray;
	
	private bool optimize    = true;
	/// <summary>
	/// Sets about how many times one sort yields; a larger value spreads the work over more frames.
	/// </summary>
	private int optimizeval  = 4;
	
	private Material material_bb; 
	
	/// <summary>
	/// Set while the sort coroutine runs, so camera moves do not start a second sort.
	/// </summary>
	private bool isSorting;
	
	private Quaternion origRot;
	
	/**********************
	 * 
	 * INIT
	 * 
	 */
	
	public void Init(GameObject go, float[][] data) {

		floatArray = data;

		// The billboard branch returns early, so the base setup and the area and silhouette checks
		// below do not run for it.
		if(go.name.StartsWith("SP_BB")) {
			// load parts of billboard
			isBillboard    = true;
			
			//billboard 
			billboardMesh = setVertColor(go.transform.GetChild(0).gameObject);	
			
			createCombinedMeshes(billboardMesh);
			
			// The source object is only needed for its mesh and material, which setVertColor has
			// already taken, so it is removed shortly after.
			Destroy(go, 0.1f);
	
			transforms = new Matrix4x4[data.Length];
			for (int i=0; i<data.Length; i++) {
				// Every copy gets the same scale, which setVertColor stored in the material.
				transforms[i] = Matrix4x4.TRS(getPositionFromData(i),
			                              Quaternion.identity,
			                              material_bb.GetVector("_Scale"));
			}
			return;
		} else {
			base.Init(go, data);
		}
		

		// set different initscale for area symbol
		if(presenterSymbol.name.StartsWith("SP_AREA")) {

			PRES_Material mat = presenterSymbol.GeomList[0].P_Material;
			mat.matChangedEvent += Area_materialChanged;

			transform.localScale = new Vector3(1f, 10f, 1f);

		} else if(presenterSymbol.name.StartsWith("SP_SIL")) {
			isBillboard = true;
		}
	}
	
	public void Area_materialChanged(PRES_Material material, string fkt) {

		if(fkt == "reset") {
			transform.localScale = new Vector3(transform.localScale.x, 10f, transform.localScale.z);

			first = true;
		} else if(fkt == "textureChanged") {
			if(!first)
				return;

			// aspect
			float aspect = material.DnDTexture.ImgAspectRatio;

			// scale height component
			float height_y = (1f / aspect) * Mathf.PI * getScaleFromData(0).x / getScaleFromData(0).z; 

			transform.localScale = new Vector3(1, height_y, 1);

			first = false;
		} 
	}
	
	public override void updateMeshes(float[][] data) {
		if(billboardMesh != null) {
			// A sort still running works on the combined mesh and the entries that change here.
			StopAllCoroutines();
			isSorting = false;

			// Null data clears the symbol by destroying every child mesh and its object.
			if(data == null) {

				foreach(MeshFilter mf in GetComponentsInChildren(typeof(MeshFilter))) {
					DestroyImmediate(mf.sharedMesh, true);
					DestroyImmediate(mf.mesh, true);
					DestroyImmediate(mf.gameObject, true);
				}

				return;
			}
			this.floatArray = data;

			// Adds a new "_combined" child built from the new rows.
			createCombinedMeshes(billboardMesh);

		} else {
			base.updateMeshes(data);
		}
	}
	
	public override void createCombinedMeshes(PresenterSymbol ps, bool isUpdate) {
		// overwrite method because we don't use the presenterSymbol mesh
		if(billboardMesh != null) {
			return;
		}
		
		base.createCombinedMeshes(ps, isUpdate);
	}
	
	private void createCombinedMeshes(Mesh m) {
		
		List<GameObject>         localMeshList = new List<GameObject>();
		// count always equals i, so each data row gives one copy and one iArray row.
		CombineInstance[] combine              = new CombineInstance[floatArray.Length];
		
		iArray = new int[combine.Length][];
		int count = 0;
		for (int i = 0; i < floatArray.Length; i++)
		{		
			combine[count] = new CombineInstance ();
			Vector3 trans = getPositionFromData(count);
			combine[count].transform = Matrix4x4.TRS (trans, Quaternion.identity, Vector3.one);
			combine[count].mesh = m;
			iArray[count] = new int[] {count, 
										0, 
										(int) (trans.x * 10),
										(int) (trans.y * 10), 
										(int) (trans.z * 10), 
										m.vertices.Length};
			int headerLength = iArray[count].Length;
			// The triangle indices follow the six header values, which sort skips by starting at
			// index 6.
			System.Array.Resize(ref iArray[count], headerLength + m.triangles.Length);
			for (int i2 = 0, i3 = headerLength; i3 < iArray[count].Length; i2++, i3++) {
				iArray[count][i3] = m.triangles[i2];
			}
			count++;
		}
		
		GameObject          combinedPart = new GameObject();
		combinedPart.name              = "_combined";
		combinedPart.transform.parent  = gameObject.transform;
		combinedPart.transform.localPosition = Vector3.zero;
		combinedPart.transform.localEulerAngles = Vector3.zero;
		combinedPart.transform.localScale    = Vector3.one;
		
		MeshFilter          filter     = combinedPart.AddComponent<MeshFilter>();
		combinedBbMesh 		   = PresSymbolCombineUtility.Combine(combine, false);
		filter.sharedMesh  = combinedBbMesh;
		
		MeshRenderer        renderer   = combinedPart.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = material_bb;
		
		localMeshList.Add(combinedPart);
		
	}
	
	void Update() {
		
		if(!isBillboard)
			return;

		// Camera rotation comes first because it disables the colliders, and a left click in the
		// same frame then enables them again.
		if(!Mathf.Approximately(FPSWalker.sqEuler, 0f)) camRotChanged();
		if(!Mathf.Approximately(FPSWalker.sqDist, 0f)) camPosChanged();

		if (Input.GetMouseButtonDown(0)) {
			foreach (MeshCollider mc in GetComponentsInChildren<MeshCollider>()) {
				mc.enabled=true;
			}
		}

	}
	
	private void camPosChanged() {

		// Only a transparent material needs back-to-front order, so opaque billboards are never
		// sorted.
		if(combinedBbMesh != null && 
		   material_bb.GetTag("RenderType",false) == "Transparent" &&
		   !isSorting)
			StartCoroutine(sort());
		
	}
	
	private void camRotChanged() {

		if(billboardMesh != null) {
			material_bb.SetVector("_Distance", FPSWalker.camPosition - transform.position);
		} else {
			for (int i=0; i<MeshList.Count; i++) {
				// Turns every merged mesh to face the camera, using the camera yaw plus 180° about
				// the z axis.
				PresSymbolCombineUtility.rotateCombinesInMesh(MeshList[i][0], 
				                                              transforms, 
				                                              MeshList[i][1],
				                                              Matrix4x4.TRS(Vector3.zero, 
				                                              			Quaternion.Euler(0, 0, FPSWalker.mainCam.transform.eulerAngles.y+180), 
				                                              			Vector3.one));
			}
		}
		
		foreach (MeshCollider mc in GetComponentsInChildren<MeshCollider>()) {
			mc.enabled=false;
		}
	}
	
	private IEnumerator sort() {
		Mesh m = combinedBbMesh;

		isSorting = true;
		int[] tris = m.triangles;

		int j=0;
		
		// A new zeroed cache for every sort; the comparer treats 0 as not yet computed.
		iSort.distArray = new float[iArray.Length];
		System.Array.Sort(iArray, iSort);
		
		int length = iArray.Length;

		int steps = Mathf.Min(length, optimizeval);

		for (int i = 0; i <length; i++) {

			// fill triangles array so that objects are alligned by distance
			int original = iArray[i][0];
			int oVertices = iArray[i][5];
			int seqLength = iArray[i].Length;
			for (int k=6; k<seqLength; k++) {
				// Adds original * vertex count to each index so it points at that copy's block of
				// vertices in the merged mesh.
				tris[j] = iArray[i][k] + original*oVertices;
				j++;
			}
			
			// Yields about optimizeval times per sort so that reordering a large mesh is spread
			// over several frames. steps is optimizeval clamped to this sort's entry count, so the
			// divisor length/steps is at least 1.
			if(i%(length/steps) == 0) {
				yield return 0;
			}
		}
		
		// The reordered triangles are written only once, at the end, so the mesh never shows a
		// half-sorted order.
		m.triangles = tris;

		isSorting   = false;		
		
	}
	
	private class IntArrayComparer : IComparer<int[]> 
	{
		public float[]             distArray;
		
		public int Compare(int[] x, int[] y) {

			Vector3 camT = FPSWalker.camPosition;

			// Squared distance in the same tenths-of-a-unit grid as the stored position. Example:
			// a copy stored at (10, 0, 0) with the camera at the origin gives 100.
			if(distArray[x[0]] == 0) 
				distArray[x[0]] = (x[2]- camT.x*10)*(x[2]- camT.x*10) +
							(x[3]- camT.y*10)*(x[3]- camT.y*10) +
							(x[4]- camT.z*10)*(x[4]- camT.z*10);
			if(distArray[y[0]] == 0) 
				distArray[y[0]] = (y[2]- camT.x*10)*(y[2]- camT.x*10) +
							(y[3]- camT.y*10)*(y[3]- camT.y*10) +
							(y[4]- camT.z*10)*(y[4]- camT.z*10);
			
	        // y is compared with x, so the order is descending and the farthest copies are drawn
	        // first.
	        return distArray[y[0]].CompareTo(distArray[x[0]]);
	    }
		
	}
	
	private Mesh setVertColor(GameObject go) {

		// The shared mesh is edited in place, so every other user of that mesh also sees the
		// changes.
		Mesh m = go.GetComponent<MeshFilter>().sharedMesh;

		go.transform.localEulerAngles = transform.rotation * new Vector3(270, 180, 0);
		go.transform.parent.localEulerAngles = Vector3.zero;

		origRot = go.transform.rotation;
		go.transform.localRotation = roundRotation(origRot);


		// Each extent is at least 1, so the reciprocals below never exceed 1. The y and z values
		// are then swapped.
		Vector3 bounds = Vector3.Max(Vector3.one, m.bounds.size);
		bounds = new Vector3(bounds.x, bounds.z, bounds.y);

		// multiply vertices with this values
		Vector3 boundsScale = new Vector3(1/(bounds.x), 1/(bounds.y), 1/(bounds.z));

		// multiply vertices with the mesh's rotation and scale
		Vector3 rotScale = go.transform.rotation * Vector3.Scale(go.transform.localScale, bounds);
		Vector3 pivotOffset = Vector3.one*0.5f - go.transform.rotation*m.bounds.center;

		material_bb                 = go.renderer.sharedMaterial;
		material_bb.shader          = Shader.Find(go.renderer.sharedMaterial.shader.name);
		material_bb.SetVector("_Scale", new Vector4(rotScale.x, rotScale.y, rotScale.z, 1));
		material_bb.SetVector("_Distance", Vector4.one*1000);
		material_bb.SetVector("_PivotOffset", pivotOffset);
		go.transform.localScale = Vector3.one;

		Vector3[] newVer = m.vertices;
		Color[] colors = new Color[newVer.Length];

		Matrix4x4 mat = go.transform.localToWorldMatrix;
		for (int i=0; i<newVer.Length; i++) {
			// apply bounds-scale and rotation
			newVer[i] = mat.MultiplyVector(Vector3.Scale(boundsScale,newVer[i]));

			// create a color out of the vertices in 0-1 space
			colors[i] = (Vector4) (newVer[i] + pivotOffset);

			// set alpha
			colors[i].a = 1;
		}

		m.colors = colors;
		m.vertices = newVer;

		m.RecalculateNormals();
		m.RecalculateBounds();

		// Gives this object the rotation that rounding removed from the child, so the billboard
		// keeps its original orientation.
		transform.rotation = Quaternion.Euler(origRot.eulerAngles - go.transform.rotation.eulerAngles);

		return m;
	}

	public static Quaternion roundRotation(Quaternion q) {
		// Snaps each Euler angle to a multiple of 90°.
		return Quaternion.Euler(roundEuler(q.eulerAngles));
	}

	public static Vector3 roundEuler(Vector3 vec) {
		// transform to rotation values
		Vector3 val = vec / 90;

		// implicitly cast rotation axis values to int 
		for (int i=0; i<3; i++) {
			// Rounds to the nearest step, so an angle read back as 269.99998° stays 270°. For
			// negative angles this gives the absolute value. Example: 100° becomes 1.11, then 1,
			// then 90°.
			val[i] = Mathf.Round(val[i]) * (val[i]<0 ? -1:1);
		}

		// Converts the step counts back to degrees.
		return val * 90;
	}

	public override void destroyPO () {
		base.destroyPO ();
	}
}
