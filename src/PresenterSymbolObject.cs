using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// PresenterSymbolObject is a gameobject which contains all MeshFilters in an array. They will be spawned into 1- n gameObjects
/// with one meshfilter per gameObject.
/// </summary>
public class PresenterSymbolObject : APresenterSymbolObject
{
    /// <summary>
    /// -1 means no LOD. 1 means a higher LOD with extra LOD meshes, and 2 means the meshes are
    /// drawn directly in Update.
    /// </summary>
    private int usedLOD = -1; //LoD: 0: loverLoD 1: higherLod 2: LoD-mirrorObject

    private int LodBorder = 20;

    /// <summary>
    /// maximum number of vertices per mesh
    /// </summary>
    private int maxVertexCount = 8000;

    /// <summary>
    /// According to  this symbol names no ycheck should be done
    /// </summary>
    private Regex nocheckY = new Regex("((\\bG_SK_)(WA0|BA_|WI|BI|UA_|UI_|ST0|DA|GI|FB|DE|TR))|\\bZ_DOM_ZUB_TU|\\bSP_AREA");

    /// <summary>
    /// uses to draw meshes for level of detail. 
    /// </summary>
    public List<Mesh[]> MeshList = new List<Mesh[]>();

    /// <summary>
    /// meshes are here for level of detail. Material are the same for all mesh- parts. 
    /// meshed are not instantiatet for each transform, but will be drawen after main cam is ziet. So its just one time all instances draw very far away.
    /// Mesh array has two meshes. Second mesh is mirrored for maintaining outside inside polarity of mirror symbols.
    /// at the moment just recalculate can be used to improve render performance for high draw calls.
    /// after that all instances are visible and not wiped out by frustrum culling an occlusion culling.
    /// </summary>
    private Dictionary<Mesh[], Material> meshMatDic = new Dictionary<Mesh[], Material>();

    private Camera cam = FPSWalker.mainCam;

    protected bool[] highScaled;

    /// <summary>
    /// just one middle mesh per symbol
    /// </summary>
    private PresenterObject_Geometry combinedGO;

    internal PRES_Material material;

    private PresenterSymbol_Geometry _currGeom;

    public void Init(GameObject go, float[][] data)
    {
        this.floatArray = data;
        this.name = "PO_" + go.name;

        this.presenterSymbol = go.AddComponent<PresenterSymbol>();
        this.presenterSymbol.Init(this);

        this.createCombinedMeshes(presenterSymbol,false);
    }

    public override void updateMeshes(float[][] data)
    {
        base.updateMeshes(data);

        if (data == null)
        {
            PresenterObject_Geometry po;

            foreach (MeshFilter mf in this.GetComponentsInChildren(typeof(MeshFilter)))
            {
                po = mf.GetComponent<PresenterObject_Geometry>();

                if (po != null)
                {
                    po.unregisterFromEvents();
                }

                // Destroys both the shared mesh and the per-instance mesh of each child before the
                // child GameObject is removed.
                DestroyImmediate(mf.sharedMesh, true);
                DestroyImmediate(mf.mesh, true);

                Destroy(mf.gameObject, 0);
            }

            foreach(Mesh[] m in meshMatDic.Keys)
            {
                foreach(Mesh me in m)
                {
                    DestroyImmediate(me, true);
                }
               
            }
            // Clearing the dictionary stops Update from drawing the far LOD copies, and clearing
            // the list stops a silhouette from turning the combined meshes destroyed above.
            meshMatDic.Clear();
            MeshList.Clear();
           
        }
        else
        {
            this.createCombinedMeshes(presenterSymbol,true);
        }
    }

    public virtual void createCombinedMeshes(PresenterSymbol ps, bool isUpdate)
    {
        GameObject[] combGOArray;

        // Transforms must be set first. Scaling, combining and the LOD choice all read transforms,
        // scaleVecs and mirrorValues.
        setTransforms(ps,this.floatArray);

        foreach (PresenterSymbol_Geometry sc in ps.GeomList) //creates so many symbolObjects to stay in "maxVertices" range
        {
            _currGeom = sc; //symbolCommunicator of current geometry

            sc.refMesh.name = sc.renderer.name;
            material = sc.P_Material; 

            if (ps.useLOD_enabled) //use higher Lod model for symbol and generate additional meshes for lod billboards
            {
                // Both rules must hold: more than LodBorder (20) copies and more than 100000
                // vertices in total. For example, 30 copies of a 4000 vertex symbol give 120000,
                // so LOD 1 is used.
                if (transforms.Length > this.LodBorder && ps.getVertexCount() * transforms.Length > 100000)  //just use higer lod when more then "LODBorder" and complete vertex count is above 100k
                {
                    this.usedLOD = 1;
                }

                int vertexCount = sc.vertexCount * transforms.Length;
                // Counts only this geometry part. 500 copies of 2500 vertices is 1.25 million,
                // which moves to LOD 2: these copies are drawn each frame in Update instead of
                // being combined.
                if((vertexCount>1000000))  //if vertex count of all instances of this gO is above 1 Mio.
                {
                   this.usedLOD = 2;
                }
            }

            if (usedLOD == 2)    //if lod2 (billboard then  set lod levels. meshes and materials are the same also for mirrored but material is not 2sided)
            {
                Mesh[] meshList = new Mesh[2];
                meshList[0] = Instantiate(sc.refMesh) as Mesh;

                if (sc.isShadow)
                {
                    // Shadows share one mesh for both mirror states, because Update indexes the
                    // array by the mirror value 0 or 1.
                    meshList[1] = meshList[0];
                }
                else
                {
                    meshList[1] = Instantiate(sc.refMesh) as Mesh;
                    // Reversing the triangles keeps the outside facing out once the mirrored copy
                    // is drawn with a negative X scale.
                    this.invertMesh(meshList[1]);
                    this.manipulateUVs(meshList[1], 0, new Vector3(-1, 1, 1));
                    this.manipulateUVs(meshList[0], 0, Vector3.one);          
                }

                meshMatDic.Add(meshList, this.material.Base_Material);

                MirrorReflection mr = GameObject.Find("Ground").GetComponent<MirrorReflection>();
                // Adds the LOD_1 layer to the ground mirror's reflected layers. This expects a GameObject
                // named "Ground" that has a MirrorReflection.
                mr.m_ReflectLayers |= 1 << (int)Enums.Layers.LOD_1;    //reflect lod also
            }

            Matrix4x4 raycheckOffset = Matrix4x4.identity;
            if (sc.isShadow)
            {
                // Moves shadow copies 0.001 forward in local space before combining, so they do
                // not share a plane with the surface under them.
                raycheckOffset = Matrix4x4.TRS(Vector3.forward * 0.001f, Quaternion.identity, Vector3.one);
            }

            //Create and map Meshes
            sc.manipulatedMeshes = new Mesh[transforms.Length];  //after that all mesh part transforms can be combined (transforms: transformedObjects[j] * part.transform) 

            for (int j = 0; j < transforms.Length; j++)
            {
                // Meshes are cached per scale vector. Copies with equal scale share one scaled
                // mesh, and its UVs are set only from the first copy that has that scale.
                if (!sc.scaleToMesh.ContainsKey(scaleVecs[j]))
                {
                    Mesh mesh = this.getScaledMesh(sc.refMesh, true, scaleVecs[j]);
                    
                    if (!sc.isShadow)
                    {
                        this.manipulateUVs(mesh, j);
                    }      

                    sc.scaleToMesh.Add(scaleVecs[j], mesh);
                }

                sc.manipulatedMeshes[j] = (Mesh)sc.scaleToMesh[scaleVecs[j]]; 
            }

            if (this.usedLOD != 2)
            {
                //combine meshes
                sc.maxVertexCount = sc.isSingle ? sc.refMesh.vertexCount + 1 : this.maxVertexCount;
                combGOArray = createGO(sc.manipulatedMeshes, null, transforms, raycheckOffset, null, sc.maxVertexCount);

                PresenterObject_Geometry[] combinedGOs = new PresenterObject_Geometry[combGOArray.Length];

                for (int j = 0; j < combGOArray.Length; j++)
                {
                    MeshList.Add(new Mesh[] { combGOArray[j].GetComponent<MeshFilter>().sharedMesh, sc.refMesh }); //store for all gOs meshes. one mesh array per gO to use for LoDs, rayChecks, Online chaching

                    if (sc.anim != null && sc.anim.clip != null)
                    {
                        Animation compAnimation = combGOArray[j].AddComponent<Animation>();
                        compAnimation.playAutomatically = false;
                        AnimationClip clipFromSc = sc.anim.clip;

                        compAnimation.AddClip(clipFromSc, clipFromSc.name);
                        compAnimation.clip = clipFromSc;

                    }

                    combinedGO = combGOArray[j].AddComponent<PresenterObject_Geometry>();
                    combinedGOs[j] = combinedGO;

                    combinedGO.maxVertexCount = sc.maxVertexCount;
                    
                    // instanceCount is the batch index here, not a copy index.
                    combinedGO.instanceCount = j;                    
                    
                    combinedGO.refMesh = sc.refMesh;                 
                   
                    combinedGO.symbolObject = this;

                    combinedGO.transform.parent = this.transform;

                    combinedGO.transform.localScale = Vector3.one;
                    combinedGO.transform.localRotation = Quaternion.identity;
                    combinedGO.transform.localPosition = Vector3.zero;
                    combinedGO.renderer.castShadows = false;
                    combinedGO.renderer.receiveShadows = false;

                    this.combinedGO.P_Material = this.material;

                    if (sc.hasConstZ)
                    {
                        combinedGO.Layer = Enums.Layers.RaycheckForZ;
                    }
                    else if (sc.isShadow)
                    {
                        combinedGO.Layer = Enums.Layers.Shadow;
                    }
                    else if (usedLOD > 0)
                    {
                        //use hole geometry on ground

                        if ((combGOArray[j].layer != (int)Enums.Layers.LOD_0_MirrorOnGround) && !sc.forceMirror)
                        {
                            combinedGO.Layer = Enums.Layers.LOD_0;
                        }
                    }
                    else
                    {
                        combinedGO.Layer = Enums.Layers.Default;
                    }

                    // Shadows are cast only from the Default and mirrored-on-ground layers. LOD,
                    // ray-check and shadow layers never cast.
                    combinedGO.renderer.castShadows = sc.castShadow && (combinedGO.Layer == Enums.Layers.LOD_0_MirrorOnGround || combinedGO.Layer == Enums.Layers.Default);
               

                    // In the editor, colliders are added whenever no ray geometry is used. Parts
                    // without collision get a trigger collider, so they can still be picked.
                    if ((Ba_Zentrale.isEditor() && !sc.isBillboard && !sc.isShadow && this.usedLOD <= 0) && (!ps.useRay || sc.hasCollision))
                    {
                        combinedGO.gameObject.AddComponent<MeshCollider>().sharedMesh = combGOArray[j].GetComponent<MeshFilter>().sharedMesh;
                        combinedGO.gameObject.GetComponent<MeshCollider>().isTrigger = !sc.hasCollision;
                    }
                    else
                    {
                        if (!Ba_Zentrale.isEditor() && sc.hasCollision)
                        {
                            combinedGO.gameObject.AddComponent<MeshCollider>().sharedMesh = combGOArray[j].GetComponent<MeshFilter>().sharedMesh;
                        }
                    }
                }

                // Links every batch to every other one, so holding an animation on one batch
                // raises it on all batches of this part. With n batches this adds n*(n-1)
                // handlers.
                if (sc.anim != null && sc.anim.clip != null && combinedGOs.Length > 1)
                {
                    for (int j = 0; j < combinedGOs.Length; j++)
                    {
                        for (int k = 0; k < combinedGOs.Length; k++)
                        {
                            if (j != k)
                            {
                                combinedGOs[k].holdAnimForEdit_event += combinedGOs[j].holdAnimFromEvent;
                            }
                        }
                    }
                }
            }            
        }
        // The LOD and ray meshes combined below belong to no geometry part.
        _currGeom = null;

        ps.setScaleAndCollider();

        int i;
        PresenterObject_Geometry rayGeom;

        if (this.usedLOD > 0)
        {
            Dictionary<Mesh, Material> lodMeshes = ps.getLoDMeshes();

            foreach (Mesh me in lodMeshes.Keys)
            {
                // Ray and LOD batches are limited to 65000 vertices, which stays under the 16 bit
                // index limit of 65535.
                GameObject[] lodGOs = createGO(me, lodMeshes[me], transforms, mirrorValues, 65000);

                foreach (GameObject g in lodGOs)
                {
                    g.layer = (int)Enums.Layers.LOD_0;
                }
            }
        }

        if (ps.useRay)
        {
            Dictionary<Mesh, Material> rayMeshes = ps.getRayMeshes();
            foreach (Mesh me in rayMeshes.Keys)
            {
                GameObject[] rayGOs = createGO(me, rayMeshes[me], transforms, mirrorValues, 65000);

                for (i = 0; i < rayGOs.Length; i++)
                {
                    rayGeom = rayGOs[i].AddComponent<PresenterObject_Geometry>();       
                    rayGeom.refMesh = me;
                    rayGeom.symbolObject = this;
                    rayGeom.instanceCount = i;
                    rayGeom.isRayCollision = true;
                    rayGOs[i].layer = (int)Enums.Layers.RaycheckForZ;    //rayCheck Layer
                    rayGOs[i].renderer.enabled = false;
                    // Ray meshes are invisible triggers on the ray-check layer. setTransforms of
                    // later symbols casts rays against them to find floor height.
                    rayGOs[i].AddComponent<MeshCollider>().isTrigger = true;
                }
            }
        }
    }

    public void setTransforms(PresenterSymbol ps, float[][] data)
    {
        int length = data.Length;

        // Rows with fewer than 16 floats hold no matrix. Returning here leaves transforms,
        // mirrorValues and scaleVecs as they were, so callers still work on the previous arrays.
        if (data[0].Length < 16)  //is no transform just forecast to avoid fail by setting of combinedanimation
        {
            return;
        }

        if (this.centredXPivot)
        {
            this.removeMirror();
        }

        Vector3 scale = Vector3.one;
        this.transforms = new Matrix4x4[length];
        this.mirrorValues = new int[length];
        this.scaleVecs = new Vector3[length];
        this.highScaled = new bool[length];

        for (int i = 0; i < length; i++)
        {
            this.transforms[i] = this.getTransformMatrix(data[i]);

            scale = this.getScaleFromData(i);
            this.mirrorValues[i] = this.getMirrorValue(scale);
            this.scaleVecs[i] = scale;

            if (!nocheckY.IsMatch(ps.name))     //check on which Transform Symbol has to be checked for floor! boundsUnscaled. Needs to be checked for walls (midpoint!!)
            {
                Vector3 pos;          
                // Casts from the centre of the unscaled bounds moved into world space, but keeps
                // the pivot height, so walls are checked at their midpoint in X/Z only.
                pos = (ps != null) ? transforms[i].MultiplyPoint3x4(ps.boundsUnscaled.center) : this.getPositionFromMatrix(transforms[i]);
                pos.y = this.getPositionFromMatrix(transforms[i]).y;

                //fire ray 40cm above symbol. for objects on ground
                Ray ray = new Ray(pos + new Vector3(0,0.4f,0), Vector3.down);
                RaycastHit hit;
                bool hitZ = false;

                // Moves the ray just below each hit and casts again, so every stacked collider on
                // layer 12 within 2 units adds its own Y offset, lowest last. The loop stops only
                // when nothing more is hit.
                while (Physics.Raycast(ray, out hit,2,1 << (int)Enums.Layers.RaycheckForZ)) //Y-Layer 12
                {
                    // The 0.001 step down keeps the next cast from hitting the same surface again.
                    ray.origin = hit.point - new Vector3(0,0.001f,0);
                    PresenterObject_Geometry po = hit.collider.gameObject.GetComponent<PresenterObject_Geometry>();

                    if (po.symbolObject.getSymbol().name.StartsWith("Z_"))
                    {
                        hitZ = true;
                    }

                    // Offsets add up: two stacked floors each returning 0.1 lift the copy by 0.2.
                    // m13 is the Y translation of the matrix.
                    transforms[i].m13 += po.getRayCheckY(hit);  //raycheckY implemented in po
                }

                // The 50 unit cast only runs when the short cast met no "Z_" symbol and this
                // symbol is not itself "Z_". It is a fallback that only adjusts onto "Z_" floors
                // further below.
                if (!hitZ && !this.getSymbol().name.StartsWith("Z_"))
                {
                    if (Physics.Raycast(ray, out hit, 50, 1 << (int)Enums.Layers.RaycheckForZ)) //Y-Layer 12
                    {
                        PresenterObject_Geometry po = hit.collider.gameObject.GetComponent<PresenterObject_Geometry>();

                        if (po.symbolObject.getSymbol().name.StartsWith("Z_"))
                        {
                            transforms[i].m13 += po.getRayCheckY(hit);  //raycheckY implemented in po
                        }
                    }
                }
            }
        }
    }

    //=============================================================================CREATE COMBINED MESHES
    private GameObject[] createGO(Mesh mesh, Material mat, Matrix4x4[] t, int[] mirr, int maxVerCount)
    {
        return createGO(new Mesh[1] { mesh }, mat, t, Matrix4x4.identity, mirr, maxVerCount);
    }

    private GameObject[] createGO(Mesh[] m, Material mat, Matrix4x4[] t, Matrix4x4 offset, int[] mirr, int maxVerCount)
    {
        bool[] mirrorOnGround;
        // combineMeshes also fills mirrorOnGround with one entry per batch, parallel to the
        // returned meshes.
        Mesh[] meshesCombined = this.combineMeshes(m, t, offset, mirr, maxVerCount, out mirrorOnGround);
        GameObject[] go = new GameObject[meshesCombined.Length];

        // Arrays have already been sized from meshesCombined, so this check comes after
        // meshesCombined.Length has been read.
        if (meshesCombined == null)
        {
            return go;
        }

        for (int i = 0; i < meshesCombined.Length; i++)
        {
            GameObject gameObject = new GameObject(m[0].name + "_" + i);
            gameObject.transform.parent = this.transform;
            gameObject.AddComponent<MeshFilter>().sharedMesh = meshesCombined[i];

            // the renderer that PresenterObject_Geometry requires, also for parts without a material
            MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
            if (mat != null)
            {
                mr.sharedMaterial = mat;  //apply default material
            }
            if (mirrorOnGround[i])
            {
                gameObject.layer = (int)Enums.Layers.LOD_0_MirrorOnGround; //layer used for animation and mirrored on ground
            }
            go[i] = gameObject;
        }

        return go;
    }

    //combines meshes on maxvertices limit and sort meshes by height position for collider calc's, animators and LoD models: GOs belowZero or above
    private Mesh[] combineMeshes(Mesh[] meshes, Matrix4x4[] transforms, Matrix4x4 offset, int[] mirror, int maxVerCount, out bool[] mirrorOnGround)
    {
        ArrayList ALGroundFlags = new ArrayList();
        ArrayList ALresults = new ArrayList();
        
        bool isGroundObject = false; //compare height with transform Gound Mirror -> if near move to layer 22 (handling)
        
        int vertexCount = 0;
        int combinedMeshCount = 1;
        ArrayList ALCombine = new ArrayList();

        // A mirrored copy of the first mesh, made once per call and used by every copy with a
        // mirror value above 0. It is destroyed at the end of the call.
        Mesh scaledMesh = getScaledMesh(meshes[0], true, new Vector3(-1f, 1f, 1f));
   
        for (int i = 0; i < transforms.Length; i++)
        {
            // If there are fewer meshes than transforms, the last mesh is used for the remaining
            // copies. A single mesh is repeated for all of them.
            int meshIndex = Mathf.Min(i, meshes.Length - 1);

            CombineInstance combineInstance = new CombineInstance();

            //if lod2 and mirror is used choose mirrored mesh
            if (mirror != null && mirror[i] > 0)
            {
                combineInstance.mesh = scaledMesh;
            }
            else
            {
                combineInstance.mesh = meshes[meshIndex];
            }

            combineInstance.transform = transforms[i] * offset;

            if (_currGeom != null && _currGeom.isBillboard)
            {
                // Billboards drop rotation and scale and keep only the position, turned by 270
                // degrees about X.
                combineInstance.transform = Matrix4x4.TRS(getPositionFromTransforms(i), Quaternion.Euler(270f, 0, 0), Vector3.one);
            }
            else if (mirror != null)
            {
                // The mirror is already in the chosen mesh, so only the absolute X scale is
                // applied here. Otherwise the flip would happen twice.
                combineInstance.transform *= Matrix4x4.Scale(new Vector3(Mathf.Abs(scaleVecs[i].x), scaleVecs[i].y, scaleVecs[i].z));
            }

            

            vertexCount += meshes[meshIndex].vertexCount;
            
            // The copy that goes over the limit starts the next batch. A single mesh larger than
            // the limit still forms a batch of its own.
            if (vertexCount > maxVerCount)  //if more then maxVerCount create new mesh (occurs on multilayer animations -> one animation to animate all sub meshes should only be on one mesh)
            {
                ALresults.Add(ALCombine.ToArray(typeof(CombineInstance)));
                ALGroundFlags.Add(isGroundObject);
                isGroundObject = false; //reset
                ALCombine.Clear();
                vertexCount = meshes[meshIndex].vertexCount; //new meshes count on top
                combinedMeshCount++;
            }

            // A batch is marked as a ground object if any of its copies has Y below 0.01.
            isGroundObject |= (getPositionFromMatrix(transforms[i]).y * 1000) < 10f;    //true if one mesh is near layer 22 (indicator for mirrors at the moment) -> own layer for animation!
            ALCombine.Add(combineInstance);
        }

        ALresults.Add(ALCombine.ToArray(typeof(CombineInstance)));

        ALGroundFlags.Add(isGroundObject);

        Mesh[] combinedMeshes = new Mesh[ALresults.Count];
        mirrorOnGround = (bool[])ALGroundFlags.ToArray(typeof(bool));

        combinedMeshCount = 0;

        foreach (CombineInstance[] batch in ALresults)
        {
            // Combined with 16 bit indices, so each batch must stay below 65536 vertices.
            combinedMeshes[combinedMeshCount] = PresSymbolCombineUtility.Combine(batch, false); //false(true): use big (32bit) indexinggggg!!!
            combinedMeshes[combinedMeshCount].name = meshes[0].name + "_" + combinedMeshCount;
            combinedMeshCount++;
        }

        DestroyImmediate(scaledMesh, true);
       

        return combinedMeshes;
    }

    private Mesh getScaledMesh(Mesh mesh, bool instantiate, Vector3 scale)
    {
        Mesh scaledMesh;

        if (instantiate)
        {
            scaledMesh = Instantiate(mesh) as Mesh;
        }
        else
        {
            scaledMesh = mesh;
        }

        Vector3[] vertices = scaledMesh.vertices;

        bool isShdLogo = false;

        if (mesh.name.ToLower().StartsWith("shd_occlusion"))
        {
            isShdLogo = true;
        }

        Vector3 realScale = scale;

        //scale all vertices of mesh
        for (int i = 0, l = vertices.Length; i < l; i++)
        {
            if (isShdLogo)
            {
                // Meshes named "shd_occlusion" keep Z at 1. Vertices above 0.5 are then moved by
                // scale.z - 1, so a depth of 3 moves the front face by 2 instead of stretching it.
                scale.z = 1;    //2d objects just move z!!! -> logo's are 2D
            }

            vertices[i] = Vector3.Scale(vertices[i], scale);

            if ((isShdLogo)&&(vertices[i].z>0.5f))
            {
                vertices[i].z += (realScale.z - 1);     //fix for flipped shields
            }
        }

        scaledMesh.vertices = vertices;

        // Only the winding is flipped. Normals are rebuilt just below, so mirrored meshes keep
        // their faces pointing outward.
        if (getMirrorValue(scale) > 0)  //just flip faces
        {
            this.invertMesh(scaledMesh);
        }

        scaledMesh.RecalculateNormals();
        scaledMesh.RecalculateBounds();

        return scaledMesh;
    }

    private void invertMesh(Mesh m)    //just works for alt triangle meshes and if m has normals
    {
        // Reversing the whole index list flips the winding of every triangle in submesh 0. Other
        // submeshes are left unchanged.
        int[] tris = m.GetTriangles(0);

        Array.Reverse(tris);

        m.SetTriangles(tris, 0);
    }

    private void manipulateUVs(Mesh mesh, int transformIndex)
    {
        int uvType = 0;

        foreach (Enums.UvType uvt in System.Enum.GetValues(typeof(Enums.UvType)))
        {
            // Logo meshes named "_uvwNONE_LOGO" keep their UVs untouched.
            if (mesh.name.Contains("_uvwNONE_LOGO"))
            {
                return;
            }

            if (mesh.name.Contains("_uvwNONE"))
            {
                // LOGO_ONLY marks meshes whose uv must stay as it is. Only uv2 is rewritten, see the
                // check at the end of the method.
                uvType |= (int)Enums.UvType.LOGO_ONLY;
            }

            if (mesh.name.Contains(uvt.ToString()))
            {
                uvType |= (int)uvt;
            
            }
        }

        this.manipulateUVs(mesh, uvType, this.getScaleFromData(transformIndex));
    }

    //manipulate UV Coords. Front and top, Front and side
    private void manipulateUVs(Mesh mesh, int logoUVType, Vector3 scale)  //front: x:y, y:z, z:x
    {
        bool mirror = this.getMirrorValue(scale) > 0;

        Vector2[] uvs = mesh.uv;
        Vector2[] uv2 = mesh.uv2;
        int length = uvs.Length;

        //x length logo's
        //x ylength logo's
        //y ylength special logo's
        //x zlength top pictures Emergency Symbol!!!
        //x zlengt other ?????
        //x xlength side picures E-Sym


        Vector2[] manipUVs = new Vector2[length];
        Vector2[] manipUV2 = new Vector2[length];
        Vector2[] uvOffset = new Vector2[]{new Vector2(0,0),  //x   y1       y2     z     x orgiginal size   side
                                           new Vector2(2000,0),   //                            36                                                                  
                                           new Vector2(3000,0), //                                     18                                         
                                           new Vector2(4000,0), //                                           18                            
                                           new Vector2(5000,0), //                                          18                             
                                           new Vector2(6000,0)};//x 90    54      50    18    72

        Vector3[] normals = mesh.normals;

        // Axes are renamed: scale.y is taken as height Z, scale.x as Y and scale.z as X, matching
        // the swizzled normals below.
        float realZScale = Mathf.Abs(scale.y);
        float realYScale = Mathf.Abs(scale.x);
        float realXScale = Mathf.Abs(scale.z);

        float maxAbs = 0;

        for (int i = 0; i < uvs.Length; i++)
        {
            Vector3 scaledNormal = Vector3.Scale(normals[i], scale);

            Vector3 changedNormals = new Vector3(scaledNormal.y, scaledNormal.z, scaledNormal.x);
            scaledNormal = new Vector3(Mathf.Abs(changedNormals.x), Mathf.Abs(changedNormals.y), Mathf.Abs(changedNormals.z)).normalized;
        
            maxAbs = Mathf.Max(scaledNormal.y , Mathf.Max(scaledNormal.x, scaledNormal.z)); //get nx or ny which is bigger. x -> ny, y -> nz; z-> nx

            // Picks the main axis of the scaled normal. When two are equal, x wins over y, and y
            // wins over z.
            int mainAxis = (maxAbs == scaledNormal.x) ? 0 : (maxAbs == scaledNormal.y) ? 1 : 2;

            if ((logoUVType & (int)Enums.UvType.FakeY) > 0)  //fake UV X to Y
            {

                mainAxis = 1;
            }

            if ((logoUVType & (int)Enums.UvType.FakeZ) > 0)  //fake UV X to Z
            {

                // FakeZ is tested after FakeY, so it wins when both are set.
                mainAxis = 0;
            }

            Vector2 uvOrigin = uvs[i];
      
            Vector2 uvScale = Vector2.zero;

            if (mainAxis == 0)     //left handed!!
            {
                uvScale.x = realYScale; //invert when axis are not equal else will go crazy
                uvScale.y = realXScale;
            }
            else if (mainAxis == 1)
            {
                uvScale.x = realYScale;
                uvScale.y = realZScale;
            }
            else
            {
                uvScale.x = realZScale;
                uvScale.y = realXScale;
            }


            if ((logoUVType & (int)Enums.UvType.CalculateY) > 0)
            {
                double uElement;
    
                if (mainAxis != 1)
                {
                    // Ramanujan's approximation of an ellipse perimeter with semi-axes realZScale
                    // and realYScale. Half of it is used as the U length. For 1 and 1 this gives
                    // PI*2, so U is about 3.14.
                    uElement = Mathf.PI * (realZScale + realYScale) * (1 + ((3 * (Mathf.Pow((realZScale - realYScale) / (realZScale + realYScale), 2))) / (10 + Mathf.Sqrt(4 - (3 * (Mathf.Pow((realZScale - realYScale) / (realZScale + realYScale), 2)))))));
                    uvScale = new Vector2((float)uElement * 0.5f, realXScale);
                }
                else
                {
                    uvScale = new Vector2(realZScale, realYScale); //3D UV are already placed top or front with uiv         
                }
            }
            else
            {
                if (mirror)
                {
                    uvOrigin.x = 1 - uvOrigin.x;
                }
            }

            Vector2 scaledUv = Vector2.Scale(uvOrigin, uvScale);

            // Scaled UVs are centred. A scale of 0.5 adds 0.25, so 0..1 becomes 0.25..0.75.
            scaledUv += ((new Vector2(1, 1) - uvScale) / 2);   //if small then center 

            if ((logoUVType & (int)Enums.UvType.UseSlopeYForScale) > 0)
            {
                uvScale.y = 1f;
                uvOrigin = Vector2.Scale(uvOrigin, uvScale);
                uvOrigin += ((new Vector2(1, 1) - uvScale) / 2);   //if small then center 
            }

            

            if (((logoUVType & (int)Enums.UvType.UseSlopeYForScale) > 0) || ((logoUVType & (int)Enums.UvType.UseSlopeXForScale) > 0))
            {
                manipUVs[i] = uvOrigin;
            }
            else   //realistic uv to sides 3D exactness
            {
                manipUVs[i] = scaledUv;    
            }

       
            //uv
            if (mirror && mainAxis == 2)
            {
                changedNormals *= -1;
            }

            // Gives each axis and normal sign its own slot 0 to 5. uv2 then gets the offset for
            // that slot, so each face direction lands in its own region.
            int uvSlot = (changedNormals[mainAxis] < 0) ? (mainAxis * 2) : (mainAxis * 2) + 1;

            if ((logoUVType & (int)Enums.UvType.CalculateY) > 0)    //us big texture top side at fix position(0)
            {
                if (mainAxis == 1)
                {
                    uvSlot = 1;
                }
                else
                {
                    uvSlot = 0;
                }
               
            }

            manipUV2[i] = scaledUv + uvOffset[uvSlot];
        }

        // Meshes marked LOGO_ONLY, with or without other tags, keep their original uv.
        if ((logoUVType & (int)Enums.UvType.LOGO_ONLY) == 0)
        {
            mesh.uv = manipUVs;
        }

        mesh.uv2 = manipUV2;
    }

    public void Update()
    {
        // Update draws nothing unless LOD 2 meshes exist and transforms are set.
        if (this.meshMatDic.Count == 0 || this.transforms.Length == 0)
        {
            return;
        }

        if (this.cam == null)
        {
            return;
        }

        float camFar = this.cam.farClipPlane + 2;

        for (int i = 0; i < this.transforms.Length; i++)
        {
            // Position in camera space. Copies more than 1 unit behind the camera are skipped.
            Vector3 direction = this.cam.transform.InverseTransformPoint(this.getPositionFromMatrix(this.transforms[i]));

            if (direction.z < (-1))  //not behind cam
            {
                continue;
            }

            // The horizontal angle is measured from a point 1 unit behind the camera. This keeps
            // copies just beside the lens inside the view.
            direction = new Vector3(direction.x, 0, direction.z + 1);

            float camDisSqr = direction.sqrMagnitude;   //Magnitude is slow!
            float camAngle = Quaternion.Angle(Quaternion.identity, Quaternion.LookRotation(direction));

            if (camAngle > this.cam.fieldOfView)   //not in front of cam
            {
                continue;
            }

            // Squared distance to the far plane at this angle. The half angle in radians times the
            // aspect ratio widens the limit towards the sides.
            float camDisSqr_Far = Mathf.Pow(camFar, 2) + Mathf.Pow(camFar * Mathf.Tan(camAngle * 0.01745329f / 2) * cam.aspect, 2);  //0.01745329 := deg to rad -> simplier to use angle calc             

            if (camDisSqr >= camDisSqr_Far)  //far away
            {
                continue;
            }

            foreach(KeyValuePair<Mesh[], Material> kv in this.meshMatDic)
            {
                // mirrorValues selects the normal or the mirrored mesh, so it must be 0 or 1. The
                // meshes are drawn on the LOD_0 layer for this camera only, and only in this frame.
                Graphics.DrawMesh(kv.Key[this.mirrorValues[i]], transforms[i] * Matrix4x4.Scale(scaleVecs[i]), kv.Value, (int)Enums.Layers.LOD_0, this.cam);
            }
            
        }
    }

    public override void destroyPO()
    {
        base.destroyPO();
    }
}
