// Geometry PObject

using UnityEngine;
using System.Collections;
using Utils;
using System.Collections.Generic;
using System;
using MB_DragNDrop;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// Attaches colour animation and drag-and-drop editing to a rendered mesh, plus a background
/// variant and a scene symbol object. On Start the geometry object clones its animation clip, loads
/// named colour sets from a per-symbol .cAnim file (or a built-in set in WEB registration), turns
/// the active set into four material colour curves, and plays or rewinds the clip according to the
/// night flag. Drag-over and drop pass content to P_Material and pause the animation while editing,
/// resuming it once the material leaves its loop. PresenterObject_Bground switches between a sky
/// cube and its own renderer by texture name, and PresenterSceneObject clones a scene prefab once
/// per data row and places each copy.
/// </summary>
[RequireComponent (typeof (MeshRenderer))]
[RequireComponent (typeof (MeshFilter))]

// +++++++++++++++++++++++++++++++++++++++++++++++++
public class PresenterObject_Geometry : APresenterObject,IDropable {

	public APresenterSymbolObject symbolObject;
	public int instanceCount;
	public bool isRayCollision;
	public AnimationClip aClip;
	/// <summary>
	/// Keyed by colour-set name; each array holds the per-key time step first, then RGBA groups of
	/// four.
	/// </summary>
	public Dictionary<string,float[]> animColorDic;
	public Mesh refMesh;
	/// <summary>
	/// Vertex budget of one combined mesh; with instanceCount it gives the id offset in getId.
	/// </summary>
	public int maxVertexCount = 65000;
	public delegate void holdAnimForEdit_del(bool b);
	/// <summary>
	/// Backing store for holdAnimForEdit_event, invoked by holdAnimForEdit.
	/// </summary>
	private holdAnimForEdit_del holdAnimHandlers = null;
	
	
	
	// ********************************* S T A R T **********************	
	IEnumerator Start(){
		if (P_Material==null)P_Material=new PRES_Material(gameObject.renderer.sharedMaterial);
		if(this.animation!=null && this.animation.clip!=null){
			// Curves are written into this copy rather than into the clip asset shared with other
			// objects.
			aClip = (AnimationClip)Instantiate(this.animation.clip);
			aClip.name="aClip";
			this.animation.AddClip(aClip, "aClip");
			this.animation.clip=aClip;
			// Playback waits until text output is in READY mode, then waits one frame more before
			// starting.
			while(Textout.currentMode!=Textout.Modes.READY){yield return 0;}
			yield return 0;
			this.animation.Play(aClip.name);
			
			// Loads colour sets from disk except in WEB registration, where the single built-in
			// set below is used.
			if(Ba_Zentrale.registerType != Ba_Register.RegisterResult.WEB)readAnimColors();
			else {
				animColorDic=new Dictionary<string,float[]>();
				// Step time 4, then six RGBA keys; the last group also becomes the base material
				// colour in setAnimColors.
				animColorDic.Add("Standardanimation",
				                 new float[]{4f,//Duration
					1f, 1f, 1f, 1f,
					0.95f, 0.45f, 0.45f, 1f,
					1f, 1f, 0.15f, 1f,
					0.48f, 0.95f, 0.43f, 1f,
					0.48f, 0.73f, 1f, 1f,
					1f, 0.71f, 0.45f, 1f,
				});
			}
			// The default set is only applied when the material carries no colours of its own yet.
			if(P_Material.animColors==null){
				setAnimColors(animColorDic["Standardanimation"]);
			}
			setAClip();
			StartCoroutine(co_startAnim(Ba_Zentrale.isNight));
			// Objects with this marker in their name follow later night changes;
			// unregisterFromEvents removes the handler again.
			if(this.animation.name.Contains("NONE_ANIM_NIGHT")){
				Ba_Zentrale.setNightEvent+=startAnimOnDay;
			}
		}
	}
	
	// ********************************* R E A D A N I M C O L O R S  ***************************					
	private void readAnimColors(){
		
		// The file name is the symbol name up to the first '&', with default.cAnim as fallback; if
		// neither exists animColorDic is left unchanged.
		string filepath= ApplicationStatus.DataPath+"animColorData/"+symbolObject.getSymbol().name.Split('&')[0]+".cAnim";
		if(!File.Exists(filepath)){
			filepath= ApplicationStatus.DataPath+"animColorData/default.cAnim";
		}
		if (File.Exists(filepath)) {
			using (StreamReader reader = new StreamReader(filepath)) {
				animColorDic = new Dictionary<string, float[]>();
				string s;
				while (!reader.EndOfStream) {
					s = reader.ReadLine();
					
					// Each line is "name;v1;v2;..."; values go through float.Parse, and a repeated
					// name keeps its first entry.
					string[] data=s.Split(';');
					float[] animColors=new float[data.Length-1];
					for(int k=0; k <animColors.Length; k++){
						animColors[k]=float.Parse(data[k+1]);
					}
					if(!animColorDic.ContainsKey(data[0]))animColorDic.Add(data[0], animColors);
				}
			}
		}
		
		
	}
	
	/// <summary>
	/// Stores the set, flags the material as changed, rebuilds the curves, and sets the base colour
	/// from the last four values, e.g. (1, 0.71, 0.45, 1) for the default set.
	/// </summary>
	public void setAnimColors(float[] animColors){
		P_Material.animColors=animColors;
		P_Material.isChanged=true;
		setAClip();
		P_Material.Base_Material.color=new Color(animColors[animColors.Length-4],animColors[animColors.Length-3],animColors[animColors.Length-2],animColors[animColors.Length-1]);
	}
	
	// ********************************* S E T  A N I M C L I P  ***************************					
	private void setAClip(){
		float[] animColors=P_Material.animColors;
		AnimationCurve[] ac=new AnimationCurve[4];
		for(int h=0; h<ac.Length;h++){
			ac[h]=new AnimationCurve();
			int i=0;
			// For a 25-value array, (25-1)/4 = 6 keys at times 0, 4, … 20; channel h reads indices
			// h+1, h+5, h+9 and so on.
			for(; i<(animColors.Length-1)/4;i++){
				ac[h].AddKey(i*animColors[0], animColors[h+i*4 +1]);
			}
			// A seventh key at time 24 repeats the first colour so a looping clip joins smoothly.
			ac[h].AddKey(i*animColors[0], animColors[h+1]);
		}
		
		// Empty path binds the curves to the material colour on this object itself.
		aClip.SetCurve("", typeof(Material), "_Color.r", ac[0]);
		aClip.SetCurve("", typeof(Material), "_Color.g", ac[1]);
		aClip.SetCurve("", typeof(Material), "_Color.b", ac[2]);
		aClip.SetCurve("", typeof(Material), "_Color.a", ac[3]);
		
	}
	
	// ********************************* C L E A R  E V E N T S  ********************
	public void unregisterFromEvents(){
		Ba_Zentrale.setNightEvent-=startAnimOnDay;
	}
	
	// ********************************* S T A R T A N I M  O N  D A Y  *************					
	private void startAnimOnDay(object sender, MsgArgs1 isNight){
		if(this.animation!=null && this.animation.clip!=null){
			// The night flag arrives as the first element of the message's ret array.
			StartCoroutine(co_startAnim((bool)isNight.ret[0]));
		}
	}
	
	// ********************************* C O _ S T A R T A N I M  *************					
	IEnumerator co_startAnim(bool isNight){
		yield return 0;
		// By day the clip is rewound, given one frame, then stopped; at night it plays.
		if(!isNight){
			
			this.animation.Rewind(aClip.name);
			yield return 0;
			animation.Stop(aClip.name);
		}else {this.animation.Play(aClip.name);}
	}
	
	// ********************************* R E W I N D A N I M  *************					
	private void rewindAnim(){
		this.animation.Rewind(aClip.name);
		animation.Stop(aClip.name);
	}
	
	// ********************************* E V E N T S  ***************************					
	public event holdAnimForEdit_del holdAnimForEdit_event {
		// Explicit accessors keep subscribers in holdAnimHandlers so holdAnimForEdit can call them
		// directly.
		add {
			holdAnimHandlers+=value;
		}
		remove {
			holdAnimHandlers-=value;
		}
	}
	
	// ********************************* S E T  D R A G  O V E R  ***************************						
	public virtual void setDragOver(RaycastHit hit, DnDObject dndObject, bool b){
		// Hovering (b true) holds the animation and leaving resumes it; symbol content never
		// reaches the material.
		holdAnimForEdit(b==false);
		switch(dndObject.ContentType){
		case Enums.ContentTypes.NONE:
			P_Material.setDragOver(hit, dndObject, b);
			break;
		case Enums.ContentTypes.COLOR:
			P_Material.setDragOver(hit, dndObject, b);
			break;
		case Enums.ContentTypes.TEXTURE:
			P_Material.setDragOver(hit, dndObject, b);
			break;
		case Enums.ContentTypes.SYMBOL:
			break;
		default:
			P_Material.setDragOver(hit, dndObject, b);
			break;
		}
		if(symbolObject!=null && symbolObject.getSymbol()!=null)symbolObject.getSymbol().updRenderTex();
	}
	
	// ********************************* S E T  D R O P  ***************************						
	public virtual void setDrop(RaycastHit hit, DnDObject dndObject){
		// Clears the material editor first; only a non-shadow function drop reopens it below.
		EditorMenue.setEditMaterial(null,this);
		switch(dndObject.ContentType){
		case Enums.ContentTypes.COLOR:
			P_Material.setDrop(hit, dndObject);
			break;
		case Enums.ContentTypes.TEXTURE:
			P_Material.setDrop(hit, dndObject);
			break;
		case Enums.ContentTypes.P3_FUNCTION:
			if(symbolObject!=null && dndObject.Function==Enums.Functions.HIDE_SHADOW){
				symbolObject.getSymbol().switchShd();
			}else{
				EditorMenue.setEditMaterial(P_Material,this);	
			}
			P_Material.setDrop(hit, dndObject);
			break;
		default:
			P_Material.setDrop(hit, dndObject);
			break;
		}	
		// Every drop ends by resuming the animation and notifying listeners.
		holdAnimForEdit(true);
	}
	
	// ********************************* E V E N T S (2)  ***************************						
	public void holdAnimFromEvent(bool b){
		// Starts the hold coroutine without raising the event again, so listeners can sync without
		// calling back in a loop.
		StartCoroutine(c_holdAnimForEdit(b));
	}				
	
	// ********************************* H O L D A N I M  F O R  E D I T  ***************************						
	private void holdAnimForEdit(bool b){
		if(holdAnimHandlers!=null) holdAnimHandlers(b);
		StartCoroutine(c_holdAnimForEdit(b));
	}		
	
	// ********************************* C O _H O L D A N I M  F O R  E D I T  ***************************						
	IEnumerator c_holdAnimForEdit(bool b){
		if(this.animation!=null){
			if(!b){
				// Holding stops the clip and puts the base material back on the renderer so edits
				// show directly.
				this.animation.Stop();
				renderer.material=P_Material.Base_Material;
				yield break;
			}
			// Resuming waits while the material is busy in its loop, then rebuilds curves from the
			// possibly edited colours.
			while(P_Material.isInLoop){
				yield return 0;
			}
			setAClip();
			this.animation.Play();
			StartCoroutine(co_startAnim(Ba_Zentrale.isNight));
		}
	}
	
	// ********************************* G E T  I D  ***************************	
	public int getId(RaycastHit dropHit){
		// Example: 1000-vertex refMesh gives 65000/1000 = 65 copies per combined mesh;
		// instanceCount 2 gives offset 130.
		int offset =instanceCount * Mathf.FloorToInt(maxVertexCount/refMesh.vertexCount);
		// With 200 triangles per copy, triangleIndex 450 gives 450/200 = 2 in integer division, so
		// id 132.
		return Mathf.FloorToInt(dropHit.triangleIndex/(refMesh.triangles.Length/3))+offset;
	}
	
	// ********************************* S E T  S Y M B O L  T O  I D  ***************************						
	public int setSymbolToId(ref RaycastHit dropHit, Ray ray){
		
		int id=getId(dropHit);
		symbolObject.getSymbol().setMeshToID(id);
		Matrix4x4 sObjTransform=symbolObject.transforms[id];
		symbolObject.getSymbol().transform.localPosition=Vector3.zero;
		symbolObject.getSymbol().transform.localRotation=Quaternion.identity;
		// dropHit.point+(ray.origin-dropHit.point) reduces to ray.origin; the ray is moved into
		// the instance's local space while the symbol sits at its parent's origin.
		Vector3 origin=sObjTransform.inverse.MultiplyPoint3x4(dropHit.point+(ray.origin-dropHit.point))+symbolObject.getSymbol().transform.position;
		Vector3 dir=sObjTransform.inverse.MultiplyVector( ray.direction);
		ray=new Ray(origin, dir);
		
		// The symbol is put on the preview layer only for this raycast, so the mask hits nothing
		// else, and dropHit is overwritten with the result.
		symbolObject.getSymbol().setPreviewLayer( Enums.Layers.Preview_True);
		Physics.Raycast(ray,out dropHit, 3000f, 1 << (int)Enums.Layers.Preview_True);
		symbolObject.getSymbol().setPreviewLayer( Enums.Layers.Preview_False);
		
		
		return id;
	}
	
	// ********************************* S E T  S Y M B O L  T O  I D  T R A N S F O R M  ***************************						
	public void setSymbolToIDTransform(int id){
		Matrix4x4 sObjTransform=symbolObject.transforms[id];
		// Position is the matrix translation; rotation is rebuilt from its forward and up axes.
		symbolObject.getSymbol().transform.position=sObjTransform.MultiplyPoint3x4(Vector3.zero);
		symbolObject.getSymbol().transform.rotation=Quaternion.LookRotation(sObjTransform.MultiplyVector(Vector3.forward),sObjTransform.MultiplyVector(Vector3.up));
		
	}
	
	
	// ********************************* G E T  R A Y C H E C K Y  ***************************						
	public float getRayCheckY(RaycastHit hit){
		// Height of the reference mesh bounds along z, scaled by this instance's z scale from the
		// data.
		return refMesh.bounds.size.z*symbolObject.getScaleFromData(getId(hit)).z;
	}
}// eoC

// ************************** BACKGROUND OBJECT *******************************
public class PresenterObject_Bground : PresenterObject_Geometry{
	
	private  GameObject bgrCube;
	
	public void Start(){
		bgrCube=GameObject.Find("BgrCube");
	}
	
	// ********************************* C H E C K  ***************************
	public void checkBGround(){
		bgrCube=GameObject.Find("BgrCube");
		// Builds a texture drop from the current material texture to re-apply the sky or plain
		// state without resetting the material.
		DnDObject d=new DnDObject();
		d.Content=P_Material.DnDTexture;
		d.ContentType=Enums.ContentTypes.TEXTURE;
		d.Function=Enums.Functions.SET_TEXTURE;
		checkBGround(d, false);
	}
	
	// ********************************* C H E C K  B G R O U N D  ***************************
	private bool checkBGround(DnDObject dndObject, bool doReset){
		
		if(dndObject.Function==Enums.Functions.SET_TEXTURE){
			PRES_Texture2D p_tex=((PRES_Texture2D)(dndObject.Content));
			
			// A missing texture or the name "NONE" returns false, so setDrop ignores the drop.
			if(p_tex==null || p_tex.fileName=="NONE")return false;
			
			if(doReset)P_Material.reset();
			
			string texName=Path.GetFileNameWithoutExtension(p_tex.fileName);
			// Case-insensitive prefixes skydome_, umgebung_ and fullsk select the sky state:
			// _Skydome 1, cube shown, own renderer hidden.
			if(texName.ToLower().StartsWith("skydome_") || 
					texName.ToLower().StartsWith("umgebung_") || 
					texName.ToLower().StartsWith("fullsk")){
				
				P_Material.isSpecialMat=PRES_Material.specialMaterials.SKY;
				P_Material.SetFloat("_Skydome", 1);
				bgrCube.renderer.enabled=true;
				renderer.enabled=false;
			}else{
				P_Material.SetFloat("_Skydome", 0);
				bgrCube.renderer.enabled=false;
				renderer.enabled=true;
				P_Material.isSpecialMat=PRES_Material.specialMaterials.NON_SPECIAL;
			}
			return true;
			
			
			
		}else if(dndObject.Function==Enums.Functions.RESET){
			// RESET always returns to the sky state, resetting the material when one exists.
			if(P_Material!=null){
				P_Material.isSpecialMat=PRES_Material.specialMaterials.SKY;;
				P_Material.reset();
				P_Material.SetFloat("_Skydome", 1);
			}
			bgrCube.renderer.enabled=true;
			renderer.enabled=false;
			return true;
		}else if(dndObject.Function==Enums.Functions.EDIT_TEXTURE ||
				dndObject.Function==Enums.Functions.SET_COLOR){
			return true;
		}
		
		return false;	
	}
	
	// ********************************* S E T  D R O P  ***************************						
	public override void setDrop(RaycastHit hit, DnDObject dndObject){
		if(checkBGround(dndObject, true))
			base.setDrop(hit, dndObject);
	}
	
	
	// ********************************* S E T  D R A G  O V E R  ***************************						
	public override void setDragOver(RaycastHit hit, DnDObject dndObject, bool b){
	}
	
	// ********************************* R E S E T  ***************************	
	public void reset(){
		// Restores the sky visibility without resetting the material or touching _Skydome.
		if(P_Material!=null){
			P_Material.isSpecialMat=PRES_Material.specialMaterials.SKY;
		}
		bgrCube.renderer.enabled=true;
		renderer.enabled=false;
	}
}


// ************************** SCENE OBJECT *******************************
public class PresenterSceneObject : APresenterSymbolObject {
	/// <summary>
	/// Names matching these prefixes at a word boundary stay at world origin and ignore data
	/// position and scale.
	/// </summary>
	private Regex noTrans=new Regex(@"\bSC_KGS|\bSC_KONFZ_I");
	GameObject[] sceneGo;
	GameObject go;
	public PresenterSceneObject Init(GameObject go, float[][] data){
		
		floatArray=data;
		
		sceneGo=new GameObject[data.Length];
		Component[] mf=go.GetComponentsInChildren(typeof(MeshFilter));
		for(int i=0; i<mf.Length;i++){
			
			// Outside the editor, mesh nodes with neither collider nor animation get a
			// MeshCollider so they can be hit by raycasts.
			if(!Ba_Zentrale.isEditor()){
			if(mf[i].collider==null && mf[i].animation==null){
				mf[i].gameObject.AddComponent<MeshCollider>();
			}
				
			}
			for(int j=0; j<mf[i].renderer.sharedMaterials.Length;j++){
				Material m=mf[i].renderer.sharedMaterials[j];
				if(m==null)continue;
				// Two known shaders are swapped for replacements, unresolvable shaders get the
				// default, and the rest are re-resolved by name.
				if(m.shader.name=="Presenter_3/Default"){
					m.shader=Shader.Find("Presenter_System/Diffuse");
					continue;
				} else if(m.shader.name=="FX/Water"){
					m.shader=Shader.Find("Presenter/FX/Water");
					continue;
				} else if(Shader.Find(m.shader.name)==null){
					m.shader=PRES_Material.defaultShader;
				} else {
					m.shader=Shader.Find(m.shader.name);
					continue;
				}
				
			}
		}
		for(int i=0;i<data.Length;i++){
			// One clone per data row, named template name plus row index; the template is
			// destroyed afterwards.
			sceneGo[i]=Instantiate(go) as GameObject;
			
			sceneGo[i].name=go.name+i.ToString();
			
			setTransform(i);
			
		}
		DestroyImmediate(go, true);
		return this;
	}
	
	override public void updateMeshes(float[][] data){
		base.updateMeshes(data);
		// Null data hides every copy; SC_FAH_GEL copies switch the Ground renderer opposite to
		// their own visibility.
		bool visible=data!=null;
		for(int i=0; i<sceneGo.Length;i++){
			if(sceneGo[i].name.StartsWith("SC_FAH_GEL")){
				GameObject ground=GameObject.Find("Ground");
				ground.renderer.enabled=!visible;
			}
			sceneGo[i].SetActiveRecursively(visible);
			if(visible)setTransform(i);
			
		}
	}
	
	private void setTransform(int i){
		// TER_DORINTH copies keep whatever placement they already have.
		if(sceneGo[i].name.StartsWith("TER_DORINTH")) return;
		if(noTrans.IsMatch(sceneGo[i].name)){
			sceneGo[i].transform.position=Vector3.zero;
			sceneGo[i].transform.localRotation=Quaternion.Euler(new Vector3(sceneGo[i].transform.eulerAngles.x, 0,0));
		}else {
			sceneGo[i].transform.localPosition=getPositionFromData(i);
			// Keeps the existing x tilt and takes only the yaw from the data.
			sceneGo[i].transform.localRotation=Quaternion.Euler(new Vector3(sceneGo[i].transform.eulerAngles.x, getYAngle(i),0));
			Vector3 vs=getScaleFromData(i);
			// Data y and z are swapped, so the data's z scale becomes local y.
			sceneGo[i].transform.localScale=new Vector3(vs.x,vs.z,vs.y);
		}
		if(sceneGo[i].name.StartsWith("SC_FAH_GEL")){
			GameObject ground=GameObject.Find("Ground");
			ground.renderer.enabled=false;
		}
	}
	override public void destroyPO(){
		for(int i=0; i<sceneGo.Length;i++){
			// Each copy is destroyed after a 0.3 second delay rather than at once.
			Destroy(sceneGo[i], 0.3f);
		}
	}
}// eoc
