using UnityEngine;

/// <summary>
/// Holds a presenter material, texture and layer, and pushes each change straight to this object's
/// renderer or GameObject.
/// </summary>
public class APresenterObject : MonoBehaviour
{
    private PRES_Material p_material;
    public PRES_Material P_Material
    {
        get { return p_material; }
        set
        {
            p_material = value;
            // A material puts its base material on the renderer; null clears the renderer's shared
            // material.
            if (value != null)
            {
                if (this.renderer != null)
                    renderer.sharedMaterial = p_material.Base_Material;
            }
            else if (this.renderer != null)
                renderer.sharedMaterial = null;
        }
    }

    private PRES_Texture2D p_texture;
    public PRES_Texture2D P_Texture
    {
        get { return p_texture; }
        set
        {
            p_texture = value;
            if (value != null)
            {
                // With a presenter material set, the texture goes through it. Otherwise it is
                // written on the renderer's shared material, if there is one, which every renderer
                // sharing that material also shows.
                if (p_material != null)
                    p_material.DnDTexture = value;
                else if (this.renderer != null && renderer.sharedMaterial != null)
				{
					renderer.sharedMaterial.mainTexture = value.Base_Texture2D;
				}
            }
        }
    }

    private Enums.Layers layer;
    public Enums.Layers Layer
    {
        get { return layer; }
        // The enum value is used directly as the Unity layer index, so it must stay within 0–31.
        set { layer = value; gameObject.layer = (int) value; }
    }
}
