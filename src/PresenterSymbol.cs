/*
 * Turns a loaded symbol model into a presentable object. Init stores the symbol object and runs
 * prepare, which requires Awake to have already found the SymbolCollection transform. prepare
 * walks the child mesh filters. It hides the ones named with _LOD and keeps them as
 * level-of-detail meshes. Every other mesh gets a PresenterSymbol_Geometry carrying a table
 * material and flags read from names, and its bounds are gathered before the symbol is reparented
 * under the collection. On request, getLoDMeshes and getRayMeshes fit proxy meshes from resource
 * prefabs to those bounds, and LoD textures are filled by hidden orthographic cameras that
 * updRenderTex re-renders. destroy frees every mesh, texture and camera this creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every instance's Awake overwrites the shared static SymbolCollectionTransform, so one
/// SymbolCollection object is used as parent and raycast origin by all symbols.
/// </summary>
public class PresenterSymbol : MonoBehaviour
{
    public static Transform SymbolCollectionTransform;
    /// <summary>
    /// Filled by prepare in GetComponentsInChildren order. The layer, material and mesh-swap
    /// methods all iterate it.
    /// </summary>
    public List<PresenterSymbol_Geometry> GeomList = new List<PresenterSymbol_Geometry>();
    public bool isSceneSymbol = false;
    public bool useLOD_enabled = false;
    public bool useRay = false;
    /// <summary>
    /// Starts as a copy of boundsUnscaled. The ray and LoD meshes are fitted to it and the LoD
    /// cameras are placed from it.
    /// </summary>
    public Bounds bounds = new Bounds();
    public Bounds boundsUnscaled = new Bounds();
    /// <summary>
    /// Holds the last geometry whose name starts with "shd_". The shader toggles act on it, and it
    /// is null when there is none.
    /// </summary>
    public PresenterSymbol_Geometry shdObject;
    public APresenterSymbolObject po;
    public Dictionary<MeshFilter, Animation> matAnimDic = new Dictionary<MeshFilter,Animation>();
    /// <summary>
    /// Either keyed by the _LOD child meshes with their renderer materials, or built by
    /// getLoDMeshes with generated LoD materials. Both keys and values are destroyed in destroy.
    /// </summary>
    Dictionary<Mesh, Material> lodMeshes;
    Dictionary<Mesh, Material> rayMeshes;
    /// <summary>
    /// Holds -1 until setScaleAndCollider sets it to 0, so the first setMeshToID call with any id
    /// swaps meshes.
    /// </summary>
    int lastID = -1;
    private int symbVertexCount;
    /// <summary>
    /// Stays null until getLoDMeshes builds cameras. updRenderTex and destroy do nothing with
    /// cameras while it is null.
    /// </summary>
    public List<GameObject> LoDCams;

    void Awake()
    {
        // Throws if no object named "SymbolCollection" exists, because .transform is read on a
        // null result.
        SymbolCollectionTransform = GameObject.Find("SymbolCollection").transform;
    }

    public void Init(APresenterSymbolObject po)
    {
        this.po = po;
        prepare();
    }

    /// <summary>
    /// Groups each submesh of every child mesh by its shared material, keyed by the mesh filter's
    /// name. The submesh index selects the matching entry in sharedMaterials.
    /// </summary>
    private void combineMaterials()
    {
        Dictionary<Material, Dictionary<string, CombineInstance>> combDic = new Dictionary<Material, Dictionary<string, CombineInstance>>();
        CombineInstance combInst = new CombineInstance();
        foreach (MeshFilter mf in GetComponentsInChildren(typeof(MeshFilter)))
        {
            if (mf != null && mf.sharedMesh != null)
            {
                for (int subIndex = 0; subIndex < mf.sharedMesh.subMeshCount; subIndex++)
                {
                    // CombineInstance is a struct, so each Add stores a copy of the current field
                    // values.
                    combInst.subMeshIndex = subIndex;
                    combInst.mesh = mf.sharedMesh;
                    combInst.transform = mf.gameObject.transform.localToWorldMatrix;
                    Material currMat = mf.renderer.sharedMaterials[subIndex];
                    if (!combDic.ContainsKey(currMat)) combDic.Add(currMat, new Dictionary<string, CombineInstance>());
                    combDic[currMat].Add(mf.name, combInst);
                }
            }
        }
        foreach (KeyValuePair<Material, Dictionary<string, CombineInstance>> entry in combDic)
        {
            int count = entry.Value.Count;
        }
    }

    void prepare()
    {
        // Scene symbols, named with the SC_ prefix, are excluded from the line-mesh setup at the
        // end of this method.
        isSceneSymbol = name.StartsWith("SC_");
        bool isAnimated = false;
        List<Mesh> _collisionMeshes = new List<Mesh>();

        foreach (MeshFilter mf in GetComponentsInChildren(typeof(MeshFilter)))
            {
                if (mf != null && mf.sharedMesh != null)
                {
                    if (mf.name.Contains("_LOD"))
                    {
                        // Allocated lazily, so a non-null lodMeshes later means the model brought
                        // its own LoD meshes. In that case getLoDMeshes builds no cameras.
                        if (lodMeshes == null) lodMeshes = new Dictionary<Mesh, Material>();
                        lodMeshes.Add(mf.sharedMesh, mf.renderer.sharedMaterial);
                        mf.renderer.enabled = false;
                    }
                    else
                    {
                        mf.renderer.castShadows = false;
                        PresenterSymbol_Geometry psg = mf.gameObject.GetComponent<PresenterSymbol_Geometry>();
                        // An existing component is reused, and the |= assignments below keep any
                        // flags it already has set.
                        if (psg == null) psg = mf.gameObject.AddComponent<PresenterSymbol_Geometry>();
                        psg.symbolObject = po;
                        APresenterSymbolScript script = mf.GetComponent<APresenterSymbolScript>();
                        if (script!=null)
                        {
                            psg.attachedScriptName = script.getTypeName();
                            script.initialize();
                        }
                        PRES_Material mat = ColorTable.instance.getSceneMaterial(mf, name, 0);
                        psg.P_Material = mat;
                        mat.setUsed(true);
                        psg.isShadow |= psg.name.StartsWith("shd_");
                        psg.isZeltboden |= psg.P_Material.name.ToLower().Contains("zeltboden");
                        psg.hasConstZ |= psg.name.Contains("_constZ") || psg.isZeltboden;
                        mat.forceLogo |= psg.name.Contains("FORCE_LOGO") || psg.P_Material.name.Contains("FORCE_LOGO");
                        psg.hasCollision |= psg.name.Contains("_coll");
                        psg.isSingle |= psg.name.Contains("_isSingle");
                        // Uses the symbol's name, not the child's, so every geometry of a TE_TR
                        // symbol is marked.
                        psg.forceMirror |= name.StartsWith("TE_TR");
                        psg.isBillboard = psg.P_Material.shader.name.Contains("Billboard");

                        // Names starting with "te_schein" but not "te_scheinw" are neither single
                        // nor shadow casting. For example, te_schein1 matches and te_scheinwand
                        // does not.
                        if (mat.name.ToLower().StartsWith("te_schein") && !mat.name.ToLower().StartsWith("te_scheinw"))
                        {
                            psg.isSingle = false;
                            psg.castShadow = false;
                        }

                        // These checks run in order, so a later match overrides an earlier one. A
                        // child named with both NON_EDITABLE and NON_SPECIAL ends as NON_SPECIAL,
                        // and a po name containing Z_SK_CE overrides all three.
                        if (mf.name.Contains("NON_EDITABLE"))
                        {
                            mat.isSpecialMat = PRES_Material.specialMaterials.NON_EDITABLE;
                        }
                        if (mf.name.Contains("NON_TEXTURE"))
                        {
                            mat.isSpecialMat = PRES_Material.specialMaterials.NON_TEXTURE;
                        }
                        if (mf.name.Contains("NON_SPECIAL"))
                        {
                            mat.isSpecialMat = PRES_Material.specialMaterials.NON_SPECIAL;
                        }

                        if (po.name.Contains("Z_SK_CE"))
                        {
                            mat.isSpecialMat = PRES_Material.specialMaterials.Z_HIMMEL;
                        }
                        // Can only turn shadow casting off, for billboards and SCENERY materials,
                        // and never back on.
                        psg.castShadow &= !psg.isBillboard && mat.isSpecialMat != PRES_Material.specialMaterials.SCENERY;

                        psg.anim = mf.GetComponent<Animation>();
                        // An Animation component without a clip counts as no animation, so it does
                        // not stop LoD use.
                        if (psg.anim != null && psg.anim.clip == null) psg.anim = null;
                        isAnimated |= psg.anim != null;

                        // A separate copy kept as refMesh. Its bounds are in the mesh's own
                        // coordinates, without the child's transform.
                        Mesh mesh = UnityEngine.Object.Instantiate(mf.mesh) as Mesh;
                        psg.vertexCount = mesh.vertexCount;
                        symbVertexCount += psg.vertexCount;
                        psg.Layer = Enums.Layers.Preview_True;
                        if (!psg.isShadow) boundsUnscaled.Encapsulate(mesh.bounds);
                        else
                        {
                            // A shadow geometry whose material has no main texture is hidden but
                            // still becomes shdObject.
                            if (psg.P_Material.mainTexture == null) psg.renderer.enabled = false;
                            shdObject = psg;
                        }
                        psg.refMesh = mesh;
                        if (!psg.isShadow && !psg.isLoD && !psg.isRayCollision) _collisionMeshes.Add(mesh);
                        GeomList.Add(psg);
                    }
                }
            }
        // bounds and boundsUnscaled start equal. getBoundSideSize and the fitted proxies read
        // bounds, while the LoD texture size reads boundsUnscaled.
        bounds = new Bounds(boundsUnscaled.center, boundsUnscaled.size);
        // For example, a center x of 0.005 counts as centred, while 0.02 does not.
        po.centredXPivot = Mathf.Abs(bounds.center.x) < 0.01f;
        // Enabled by own _LOD meshes or by the S_, T_, TE_TR and C_ prefixes, and always cleared
        // for animated symbols.
        useLOD_enabled = lodMeshes != null || name.StartsWith("S_") || name.StartsWith("T_") || name.StartsWith("TE_TR") || name.StartsWith("C_");
        useLOD_enabled &= !isAnimated;
        // For example, 16000 vertices on a non-animated symbol not named Z_DOM gives true, while
        // exactly 15000 gives false.
        useRay = symbVertexCount > 15000 && !isAnimated && !name.StartsWith("Z_DOM");
        // Needs the static transform set in Awake. The local pose is then reset so the symbol sits
        // at the collection's origin.
        transform.parent = SymbolCollectionTransform;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;


        // Geometry was placed on Preview_True while being built and is moved to Default here.
        setPreviewLayer(Enums.Layers.Default);

        // Symbols that are neither SC_ nor Z_ pass their collision meshes. Z_ symbols pass 1. SC_
        // symbols make neither call.
        if (!isSceneSymbol && !name.StartsWith("Z_"))
        {
            Textout.SetMeshesAsLines(_collisionMeshes.ToArray());
        }
        else if (name.StartsWith("Z_"))
        {
            Textout.SetMeshesAsLines(1);
        }
    }

    public void switchShd()
    {
        // Toggles the shadow shader: a shader name containing "Shadow" switches to Clear, and
        // anything else switches to Shadow.
        if (shdObject != null) disableShd(shdObject.P_Material.shader.name.Contains("Shadow"));
    }

    public void disableShd(bool b)
    {
        if (shdObject != null)
        {
            if (b)
            {
                shdObject.P_Material.shader = Shader.Find("Presenter/Clear");
            }
            else
            {
                shdObject.P_Material.shader = Shader.Find("Presenter/Shadow");
            }
        }
    }

    public void setPreviewLayer(Enums.Layers layer)
    {
        foreach(PresenterSymbol_Geometry gm in GeomList)
        {
            gm.Layer = layer;
        }
    }

    /// <summary>
    /// Gives each non-shadow geometry without a collider a trigger MeshCollider built from
    /// manipulatedMeshes[0], and copies that variant's UVs onto the rendered mesh.
    /// </summary>
    public void setScaleAndCollider()
    {
        Mesh manMesh;
        foreach (PresenterSymbol_Geometry psg in GeomList)
        {
            if (!psg.isShadow && psg.scaleToMesh != null && psg.GetComponent<MeshCollider>() == null)
            {
                manMesh = psg.manipulatedMeshes[0];
                psg.gameObject.AddComponent<MeshCollider>().sharedMesh = manMesh;
                psg.GetComponent<MeshCollider>().isTrigger = true;
                psg.GetComponent<MeshFilter>().sharedMesh.uv2 = manMesh.uv2;
                psg.GetComponent<MeshFilter>().sharedMesh.uv = manMesh.uv;
            }
        }
        // Marks variant 0 as current, so a following setMeshToID(0) skips the swap and only
        // re-renders.
        lastID = 0;
    }

    /// <summary>
    /// Switches every non-shadow geometry to variant id of its manipulatedMeshes. The collider
    /// takes the variant mesh, and the rendered mesh takes its uv and uv2.
    /// </summary>
    internal void setMeshToID(int id)
    {

        if (lastID != id)
        {
            Mesh m;
            foreach (PresenterSymbol_Geometry psg in GeomList)
            {
                if (!psg.isShadow && psg.manipulatedMeshes != null)
                {
                    m = psg.manipulatedMeshes[id];
                    // When a geometry's collider already holds the variant, the method returns
                    // here. lastID is not updated and no re-render happens.
                    if (psg.GetComponent<MeshCollider>().sharedMesh == m) return;
                    psg.GetComponent<MeshCollider>().sharedMesh = m;
                    psg.GetComponent<MeshFilter>().sharedMesh.uv2 = m.uv2;
                    psg.GetComponent<MeshFilter>().sharedMesh.uv = m.uv;
                }
            }
            lastID = id;
        }
        // Reached when id equals lastID or after a completed swap, and refreshes the LoD textures.
        updRenderTex();
    }

    /// <summary>
    /// Collects distinct materials in first-seen order, so a material shared by several geometries
    /// appears once.
    /// </summary>
    public List<PRES_Material> getPresMaterials()
    {
        List<PRES_Material> retList = new List<PRES_Material>();
        foreach (PresenterSymbol_Geometry geom in GeomList)
        {
            if (!retList.Contains(geom.P_Material)) retList.Add(geom.P_Material);
        }
        return retList;
    }

    /// <summary>
    /// Matches the geometry's object name exactly and returns the first hit, or null when none
    /// match.
    /// </summary>
    public PRES_Material getPresMaterial(string rendererName)
    {
        foreach (PresenterSymbol_Geometry geom in GeomList)
        {
            if (geom.name == rendererName)
            {
                return geom.P_Material;
            }
        }
        return null;
    }

    internal void destroy()
    {
        // Cameras, their render textures and the screenChanged handler are removed before the
        // meshes are destroyed.
        if (LoDCams != null) destroyLoD();
        foreach (MeshFilter mf in GetComponentsInChildren(typeof(MeshFilter)))
        {
            // Both the shared mesh and the renderer's instance are destroyed. The true argument
            // allows asset destruction.
            DestroyImmediate(mf.sharedMesh, true);
            DestroyImmediate(mf.mesh, true);
        }
        foreach (PresenterSymbol_Geometry psg in GeomList)
        {
            if (psg.manipulatedMeshes != null)
            {
                for (int i = 0; i < psg.manipulatedMeshes.Length; i++)
                {
                    DestroyImmediate(psg.manipulatedMeshes[i], true);
                }
            }
            // Releases this symbol's claim on each material before its reference mesh and
            // component are destroyed.
            psg.P_Material.setUsed(false);
            DestroyImmediate(psg.refMesh, true);
            DestroyImmediate(psg, true);
        }
        if (lodMeshes != null)
        {
            foreach (Mesh key in lodMeshes.Keys)
            {
                DestroyImmediate(key, true);
                // Ray meshes store null materials, so only LoD entries have a material to free
                // here.
                DestroyImmediate(lodMeshes[key], true);
            }
            lodMeshes.Clear();
        }
        if (rayMeshes != null)
        {
            foreach (Mesh key in rayMeshes.Keys)
            {
                DestroyImmediate(key, true);
                DestroyImmediate(rayMeshes[key], true);
            }
            rayMeshes.Clear();
        }
        GeomList.Clear();
        // The game object goes before the component. Both are destroyed immediately, so nothing on
        // this symbol is usable afterwards.
        DestroyImmediate(gameObject, true);
        DestroyImmediate(this,true);
    }

    /// <summary>
    /// Registered by getLoDMeshes, so every screen change re-renders the LoD textures.
    /// </summary>
    void OptionsMenue_screenChanged(object sender, EventArgs args)
    {
        updRenderTex();
    }

    public void destroyLoD()
    {
        foreach (GameObject cam in LoDCams)
        {
            DestroyImmediate(cam.GetComponent<Camera>().targetTexture, true);
            DestroyImmediate(cam, true);
        }
        // Unsubscribes so the event no longer keeps this symbol alive or calls into it after
        // destruction.
        OptionsMenue.screenChanged -= OptionsMenue_screenChanged;
    }

    public void updRenderTex()
    {
        updRenderTex(false);
    }

    public void updRenderTex(bool setLayerDef)
    {
        // Does nothing until getLoDMeshes has created cameras. The coroutine renders synchronously
        // during this call, because its only yield comes after the rendering.
        if (LoDCams != null) StartCoroutine(yield_updRenderTex(setLayerDef));
    }

    IEnumerator yield_updRenderTex(bool setLayerDef)
    {
        // Each LoD camera only sees Preview_True, so all geometry moves there while rendering.
        setPreviewLayer(Enums.Layers.Preview_True);
        foreach (GameObject cam in LoDCams)
        {
            Light light = cam.GetComponent<Light>();
            light.enabled = true;
            Vector3 scale = transform.localScale;
            // Renders at unit scale so the image matches the unscaled bounds the cameras were
            // framed on, then restores the symbol's scale.
            transform.localScale = Vector3.one;
            cam.GetComponent<Camera>().Render();
            light.enabled = false;
            transform.localScale = scale;
        }
        // With setLayerDef the geometry returns to Default. Otherwise it goes to Preview_False,
        // where the LoD cameras no longer see it.
        if (setLayerDef)
        {
            setPreviewLayer(Enums.Layers.Default);
            yield return new WaitForSeconds(3f);
        }
        else
        {
            setPreviewLayer(Enums.Layers.Preview_False);
        }
    }

    public Matrix4x4 getSymbolMatrix()
    {
        return Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
    }

    public Vector3 getMeshDirection(Mesh mesh)
    {
        // Rotates the mesh's first normal by the symbol's pose and rounds each component. For
        // example, (0.9, 0.1, 0.2) becomes (1, 0, 0), which gives an axis for the camera to look
        // along.
        Vector3 direction = getSymbolMatrix().MultiplyVector(mesh.normals[0]).normalized;
        direction = new Vector3(Mathf.Round(direction.x), Mathf.Round(direction.y), Mathf.Round(direction.z));
        return direction;
    }

    /// <summary>
    /// Returns the two side lengths across the given axis in x and y, and the depth along it in z.
    /// For example, size (2,3,4) with direction (1,0,0) gives (3,4,2), with (0,1,0) gives (2,4,3),
    /// and with (0,0,1) gives (2,3,4).
    /// </summary>
    public Vector3 getBoundSideSize(Vector3 direction)
    {
        Vector3 size = bounds.size;
        size = new Vector3(size.x, size.z, size.y);
        direction = new Vector3(direction.x, direction.z, direction.y);
        if (Mathf.Abs(direction.x) > 0.5f)
        {
            return new Vector3(size.z, size.y, size.x);
        }
        else if (Mathf.Abs(direction.y) > 0.5f)
        {
            return new Vector3(size.x, size.z, size.y);
        }
        else
        {
            return new Vector3(size.x, size.y, size.z);
        }
    }

    internal int getVertexCount()
    {
        return symbVertexCount;
    }

    /// <summary>
    /// Built once. A resource cube is fitted to the bounds, and the one-sided or double-sided cube
    /// is chosen by po.isBiggerThan against a 1.5 unit size.
    /// </summary>
    public Dictionary<Mesh, Material> getRayMeshes()
    {
        if (rayMeshes == null)
        {
            rayMeshes = new Dictionary<Mesh, Material>();
            bool big = po.isBiggerThan(bounds.size, Vector3.one * 1.5f);
            string cubeName = big ? "coll_cubus_dblSide" : "coll_cubus_oneSide";
            GameObject co = UnityEngine.Object.Instantiate(Resources.Load(cubeName, typeof(GameObject))) as GameObject;
            co.transform.parent = transform;
            co.transform.localEulerAngles = new Vector3(0, 0, 0);
            foreach (Renderer ren in co.GetComponentsInChildren(typeof(Renderer)))
            {
                MeshFilter mf = ren.gameObject.GetComponent<MeshFilter>();
                // mf.mesh returns a per-renderer copy, which outlives the prefab destroyed below
                // and is freed in destroy.
                Mesh m = mf.mesh;
                Vector3[] v = m.vertices;
                Vector3[] n = m.normals;
                int len = v.Length;
                for (int i = 0; i < len; i++)
                {
                    // Maps unit cube vertices onto the bounds, then pushes each one 0.001 outward
                    // along its normal so the cube lies just outside the geometry.
                    v[i] = Vector3.Scale(v[i], bounds.size) + bounds.center + n[i] * 0.001f;
                }
                m.vertices = v;
                m.RecalculateBounds();
                rayMeshes.Add(m, null);
            }
            UnityEngine.Object.DestroyImmediate(co, true);
        }
        return rayMeshes;
    }

    /// <summary>
    /// Always resets the local pose and sets useRay, even when cached meshes are returned. When
    /// lodMeshes already exists, no cameras are built.
    /// </summary>
    public Dictionary<Mesh, Material> getLoDMeshes()
    {
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        useRay = true;
        if (lodMeshes == null)
        {
            setPreviewLayer(Enums.Layers.Preview_True);

            LoDCams = new List<GameObject>();
            string LoDgo = "lod_cubus";
            // T_ names also containing R_ take lod_kreuz, other S_ names take lod_stuhl, and
            // everything else takes lod_cubus.
            if (name.StartsWith("T_") && name.Contains("R_")) LoDgo = "lod_kreuz";
            else if (name.StartsWith("S_")) LoDgo = "lod_stuhl";

            GameObject co = UnityEngine.Object.Instantiate(Resources.Load(LoDgo, typeof(GameObject))) as GameObject;
            Component[] filters = co.GetComponentsInChildren(typeof(MeshFilter));
            lodMeshes = new Dictionary<Mesh, Material>(filters.Length);
            for (int i = 0; i < filters.Length; i++)
            {
                MeshFilter mf = (MeshFilter)filters[i];
                Vector3[] v = mf.mesh.vertices;
                Vector2[] u = mf.mesh.uv;
                for (int j = 0; j < v.Length; j++)
                {
                    // Resource LoD meshes are unit-sized and are fitted to the symbol's bounds
                    // like the ray cube.
                    v[j] = Vector3.Scale(v[j], bounds.size) + bounds.center;
                    if (co.name.Contains("stuhl"))
                    {
                        // A 4-unit ray cast backwards from 2 units in front of the center against
                        // Preview_True finds the front surface. Vertices strictly inside the
                        // bounds' z range are moved to the hit depth.
                        Ray ray = new Ray(bounds.center + Vector3.forward * 2f + SymbolCollectionTransform.position, Vector3.back);
                        RaycastHit ri;
                        if (Physics.Raycast(ray, out ri, 4f, 1 << (int)Enums.Layers.Preview_True))
                        {
                            if (v[j].z > bounds.min.z && v[j].z < bounds.max.z)
                            {
                                // Except on meshes named top, the v coordinate is scaled by the
                                // same depth ratio. For example, moving from z 0.4 to 0.2 halves
                                // it.
                                if (!mf.name.Contains("top")) u[j].y = u[j].y * (ri.point.z / v[j].z);
                                v[j].z = ri.point.z;
                            }
                        }
                    }
                    if (name.StartsWith("C_GED") && mf.name.Contains("top"))
                    {
                        v[j].z = 0.02f;
                    }
                }
                mf.mesh.vertices = v;
                mf.mesh.uv = u;
                mf.mesh.RecalculateBounds();
                // Reading mf.mesh above makes sharedMesh that same copy. getLoDMaterial creates
                // one camera per mesh.
                lodMeshes.Add(mf.sharedMesh, getLoDMaterial(mf.mesh));
            }
            UnityEngine.Object.DestroyImmediate(co, true);
            OptionsMenue.screenChanged += OptionsMenue_screenChanged;
            // The first render leaves geometry on Default instead of Preview_False.
            updRenderTex(true);
        }

        return lodMeshes;
    }

    private Material getLoDMaterial(Mesh mesh)
    {
        Material mat = new Material(Shader.Find("Presenter/LoD"));
        Vector3 direction = getMeshDirection(mesh);
        RenderTexture renTex;
        Camera cam;
        Light light;
        // Texture size scales with the diagonal. For example, a diagonal of 1.732 gives 346 pixels
        // on the long side, and a side ratio of 2 gives a 346 by 173 texture.
        int maxSize = (int)(boundsUnscaled.size.magnitude * 200);
        Vector3 sizes = getBoundSideSize(direction);
        float ratio = sizes.x / sizes.y;
        if (ratio > 1)
        {
            renTex = new RenderTexture(maxSize, (int)(maxSize / ratio), 16);
        }
        else
        {
            renTex = new RenderTexture((int)(maxSize * ratio), maxSize, 16);
        }
        renTex.useMipMap = true;
        renTex.anisoLevel = 5;
        renTex.mipMapBias = -1f;
        renTex.name = "pres_lod_rt";
        mat.mainTexture = renTex;

        GameObject camGo = new GameObject("SCam_" + name);
        cam = camGo.AddComponent<Camera>();
        cam.orthographicSize = sizes.y / 2;
        cam.nearClipPlane = 0.1f;
        // The camera sits 0.11 outside the face, so the far plane of depth plus 0.11 just reaches
        // the opposite face. For example, with depth 4 and center z 0 the camera is at z 2.11 and
        // the far plane is 4.11.
        float offset = cam.near + 0.01f;
        cam.farClipPlane = sizes.z + offset;
        cam.enabled = false;
        cam.orthographic = true;
        // The Preview_True layer alone, the same mask used by the raycast in getLoDMeshes. Only
        // geometry on that layer is captured.
        cam.cullingMask = 1 << (int)Enums.Layers.Preview_True;
        // Zero alpha leaves pixels with no geometry transparent in the texture.
        cam.backgroundColor = new Color(0.5f, 0.5f, 0.5f, 0f);
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.targetTexture = renTex;

        light = camGo.AddComponent<Light>();
        // The light is kept off and is only enabled around each manual render in
        // yield_updRenderTex.
        light.enabled = false;
        light.type = LightType.Directional;
        light.cullingMask = cam.cullingMask;
        light.color = Color.gray;
        light.renderMode = LightRenderMode.ForcePixel;
        light.intensity = 0.5f;

        // Places the camera at the center of the bounds face on the direction side.
        Vector3 camPos = Vector3.Scale(bounds.extents, direction) + bounds.center;

        // Set before parenting, so this value acts as the world position, which the parent
        // assignment then keeps.
        cam.transform.localPosition = (camPos + direction * offset) + this.transform.position;
        cam.transform.localRotation = Quaternion.LookRotation(direction * -1f, Vector3.forward);
        cam.transform.parent = this.transform;
        LoDCams.Add(camGo);

        return mat;
    }

    
}

/// <summary>
/// Per-child state set by PresenterSymbol.prepare and read by its layer, shadow, collider and
/// teardown code.
/// </summary>
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class PresenterSymbol_Geometry : PresenterObject_Geometry
{
    public bool castShadow = true;
    /// <summary>
    /// Never null from this initializer, so setScaleAndCollider's null check passes unless the
    /// field is replaced.
    /// </summary>
    public Hashtable scaleToMesh = new Hashtable();
    public int vertexCount;
    public bool hasCollision = false;
    public bool hasConstZ = false;
    public bool isShadow = false;
    public bool isRay = false;
    public bool isLoD = false;
    public bool isSingle = false;
    public bool forceMirror = false;
    public bool isBillboard = false;
    public bool isZeltboden = false;

    public Animation anim;
    /// <summary>
    /// Mesh variants selected by index in setMeshToID, with index 0 used when the collider is
    /// created.
    /// </summary>
    public Mesh[] manipulatedMeshes;
    public string attachedScriptName;
}

/// <summary>
/// Turns viewpoint data rows into camera viewpoints on the FPSWalker of the "First Person
/// Controller" object.
/// </summary>
class PresenterVPObject : APresenterSymbolObject
{
    private FPSWalker walkScript;
    Ba_Zentrale zentrale = Ba_Zentrale.getInstance();
    public PresenterVPObject Init(GameObject go, float[][] data)
    {
        // Must run before setVP, which passes viewpoints to this walker.
        walkScript = GameObject.Find("First Person Controller").GetComponent<FPSWalker>();
        floatArray = data;
        setVP(false);
        return this;
    }

    private void setVP(bool update)
    {
        Vector4[] vp = new Vector4[floatArray.Length];
        for (int i = 0; i < floatArray.Length; i++)
        {
            Vector3 v = getPositionFromData(i);
            // Each row becomes position x, y and z plus its y angle in w.
            vp[i] = new Vector4(v.x, v.y, v.z, getYAngle(i));
        }
        walkScript.setViewpoints(vp);
    }


    public override void updateMeshes(float[][] data)
    {
        base.updateMeshes(data);
        // Viewpoints are rebuilt only when new data arrives, and the base update runs first.
        if (data != null) setVP(true);
    }
}
