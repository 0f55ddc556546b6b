/*
 * Image tile in a preview row. Awake marks it as a SET_TEXTURE drag source. INIT parents it to the
 * row, builds a plane mesh and its own material, loads the texture and sets the width from the
 * texture's aspect ratio. The remaining members give the row its position, visibility, identity
 * and content, and destroy frees it.
 */
using UnityEngine;
using System.IO;
using System;
using Enums;

public class PresImagePlane : APresenterObject, IPresRowable
{
    private float xsize = 1f;
    public DateTime imgLastWriteTime;
    private PRES_Texture2D.ImageType type;
    protected Material material;

    void Awake() //V) wird immer aufgerufen, falls GameObject existiert, also auch in INIT
    {
        material = gameObject.renderer.sharedMaterial;
        gameObject.AddComponent<MB_DragNDrop.MB_DragNDrop>().INIT(Functions.SET_TEXTURE);
    }
    public PresImagePlane INIT(PresObjectRow parent, object imgFile)
    {
        // The plane and material are built before the texture, and XSize uses the aspect: 1.5
        // gives an x scale of 1.5.
        initializePlane(parent.gameObject.transform);
        initializeTexture(imgFile);
        gameObject.AddComponent<MB_showNameOnOver>();
        xsize = P_Texture.ImgAspectRatio;
        transform.localScale = new Vector3(XSize, 1f, 1f);
        P_Texture.Base_Texture2D.name = "$$_" + P_Texture.Base_Texture2D.name;
        return this;
    }
    protected virtual void initializeTexture(object imgFile)
    {
        // Exact type match: a string path loads a new texture, a PRES_Texture2D is taken as is,
        // and any other type leaves P_Texture unset. The last write time is read only when the
        // name is an existing file.
        if (imgFile.GetType().Equals(typeof(string)))
        {
            string p = (string)imgFile;
            P_Texture = new PRES_Texture2D(p, 512, PRES_Texture2D.ImageType.TEXTURE);
            this.name = p;
        }
        else if (imgFile.GetType().Equals(typeof(PRES_Texture2D)))
        {
            P_Texture = (PRES_Texture2D)imgFile;
            this.name = P_Texture.fileName;
        }
        if (File.Exists(this.name))
        {
            imgLastWriteTime = File.GetLastWriteTime(this.name);
        }
    }
    protected virtual void initializePlane(Transform parent)
    {
        transform.parent = parent;

        MeshFilter mf = GetComponent<MeshFilter>();
        material = new Material(Shader.Find("Preview"));
        material.color = new Color(.75f, .75f, .75f, 1f);

        GameObject primitive = GameObject.CreatePrimitive(PrimitiveType.Plane); // use normals
        transform.Rotate(90f, 180, 0);

        // Borrows the primitive plane's mesh for rendering and collision, then destroys the
        // primitive.
        mf.sharedMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
        GetComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
        GameObject.DestroyImmediate(primitive, true);
        renderer.sharedMaterial = material;
        gameObject.layer = (int)Layers.Preview_NonHit;
        gameObject.tag = "imgPlane";
    }
    internal void reloadImg()
    {
        // Reloads the content from the file at the tile's name and resizes the width to the new
        // aspect.
        P_Texture.replaceContent(name);
        xsize = P_Texture.ImgAspectRatio;
        transform.localScale = new Vector3(XSize, 1f, 1f);
    }
    public float XSize
    {
        get { return xsize; }
    }
    public float XPosition
    {
        get { return transform.localPosition.x; }
        set { transform.localPosition = new Vector3(value, transform.localPosition.y, transform.localPosition.z); }
    }

    public Transform getTransform()
    {
       return transform;
    }
	public override string ToString()
	{
		return name;
	}
    public string getName()
    {
        // Identity comes from the texture's unique id, not from the object name.
        return P_Texture.UniqueId;
    }
    public string getDesciption()
    {
        return Path.GetFileNameWithoutExtension(this.gameObject.name);
    }
    public object getContent()
    {
        return P_Texture;
    }
    public bool visible
    {
        get
        {
            return gameObject.active;
        }
        set
        {
            gameObject.active = value;
        }
    }
    public bool getTextureFromBin()
    {
        return P_Texture.fromBinfile;
    }
    public bool getUsed()
    {
        return P_Texture.UsedCount > 0;
    }
    public void destroy()
    {
        Debug.Log("DESTROYED  " + name);
        // Destroys the tile's own material as well, and the shown texture asset unless a material
        // still uses it.
        if (!getUsed()) DestroyImmediate(renderer.sharedMaterial.mainTexture, true);
        Destroy(material, 0);
        Destroy(gameObject, 0);
    }
}
