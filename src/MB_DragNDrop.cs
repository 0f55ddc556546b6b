/*
 * Carries drag-and-drop payloads between scene objects. DnDObject bundles a function, a content
 * type, content and an owning GameObject, and can swap the owner's texture for a disabled icon.
 * MB_DragNDrop keeps one DnDObject and fills it in getDnDObject from its own material or
 * components, according to Fkt. In setDnDObject it adopts a received DnDObject and applies its
 * content to its own material.
 */
using UnityEngine;

namespace MB_DragNDrop{
    public class DnDObject
    {
        private Enums.Functions function;
        private Enums.ContentTypes contentType;
        private System.Object content;
        private GameObject owner;
        private Texture _mainTex;
		/// <summary>
		/// Loaded once per instance when it is constructed. It is shown as the material texture
		/// while the object is disabled.
		/// </summary>
		private Texture disableTex=Resources.Load("Icons/dndDisabled") as Texture;

        public bool isDisabled = false;

        public Enums.ContentTypes ContentType
        {
            get { return contentType; }
            set { contentType = value; }
        }
        public GameObject Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public System.Object Content
        {
            get { return content; }
            set { content = value; }
        }

        public Enums.Functions Function
        {
            get { return function; }
            set { function = value; }
        }
        public DnDObject(Enums.Functions fkt)
        {
            Function = fkt;
            contentType = Enums.ContentTypes.NONE;
        }
        public DnDObject(Enums.Functions fkt, Enums.ContentTypes type)
        {
            Function = fkt;
            contentType = type;
        }
        public DnDObject()
        {

        }

        /// <summary>
        /// Swaps the Owner's texture; without an Owner (the edit panel's tools) it does nothing.
        /// The texture being replaced is kept and put back when enabled again.
        /// Repeated calls with the same value do nothing.
        /// </summary>
        public void disable(bool b)
        {
            if (owner == null)
                return;
            if (b && !isDisabled)
            {
				// This writes the shared material, so every renderer using that material shows the
				// change.
				_mainTex=owner.renderer.sharedMaterial.mainTexture;
				owner.renderer.sharedMaterial.mainTexture=disableTex;		
                isDisabled = true;
            } else if (!b && isDisabled) 
            {
				owner.renderer.sharedMaterial.mainTexture=_mainTex;
                isDisabled = false;
            }
        }
    }

public class MB_DragNDrop : MonoBehaviour {
    /// <summary>
    /// Every getDnDObject call returns this same instance until setDnDObject replaces it, so
    /// callers share and mutate one object.
    /// </summary>
    private DnDObject dndObject = new DnDObject(Enums.Functions.NONE);

    private Enums.Functions fkt;
    public Enums.Functions Fkt
    {
        get { return fkt; }
        set 
        { 
            fkt = value;
            // Keeps the held object's Function in step with fkt. setDnDObject does not update fkt,
            // so the two can differ afterwards.
            dndObject.Function = value;
        }
    }

    public DnDObject getDnDObject()
    {
        // Refreshes Content from current state. The EDIT cases and the default case leave
        // ContentType as it was, and NONE leaves both Content and ContentType untouched.
        switch (Fkt)
        {
            case Enums.Functions.EDIT_TEXTURE: dndObject.Content = renderer.sharedMaterial.mainTexture; break;
            case Enums.Functions.EDIT_SPECIAL: dndObject.Content = renderer.sharedMaterial.mainTexture; break;
            case Enums.Functions.SET_SYMBOL:
                dndObject.Content = GetComponent<APresenterSymbolObject>();
                dndObject.ContentType = Enums.ContentTypes.SYMBOL;
                break;
            case Enums.Functions.SET_TEXTURE: dndObject.Content = GetComponent<APresenterObject>().P_Texture;
                dndObject.ContentType = Enums.ContentTypes.TEXTURE;
                break;
            case Enums.Functions.SET_SPECIAL: dndObject.Content = GetComponent<APresenterObject>().P_Texture;
                dndObject.ContentType = Enums.ContentTypes.TEXTURE;
                break;
            case Enums.Functions.SET_COLOR: dndObject.Content = renderer.sharedMaterial.color;
                dndObject.ContentType = Enums.ContentTypes.COLOR;
                break;
            case Enums.Functions.NONE: break;
            default: dndObject.Content = renderer.sharedMaterial.mainTexture; break;
        }
        return dndObject;
    }
    public void INIT(Enums.Functions function)
    {
        Fkt = function;
    }
    public void setDnDObject(DnDObject dragObject)
    {
        // Adopts the received object and makes this GameObject its Owner, so later disable calls
        // act on this material.
        dndObject = dragObject;
        dndObject.Owner = gameObject;
        // Resetting the flag means the next disable(true) saves and swaps this material's texture.
        dndObject.isDisabled = false;

        switch (dragObject.Function)
        {
            // Content must be a boxed Color here, a PRES_Texture2D in the SET_TEXTURE and
            // SET_SPECIAL cases, and a Texture2D in the default case. Any other type makes the
            // cast throw InvalidCastException.
            case Enums.Functions.SET_COLOR: renderer.sharedMaterial.color = (Color)dragObject.Content;
                // Clearing the texture lets the plain color show. The texture cases reset the
                // color to white so the texture is untinted.
                renderer.sharedMaterial.mainTexture=null;
                break;
            case Enums.Functions.SET_TEXTURE: renderer.sharedMaterial.color = Color.white;
                renderer.sharedMaterial.mainTexture = ((PRES_Texture2D)dragObject.Content).Base_Texture2D;
                break;
            case Enums.Functions.SET_SPECIAL: renderer.sharedMaterial.color = Color.white;
                renderer.sharedMaterial.mainTexture = ((PRES_Texture2D)dragObject.Content).Base_Texture2D;
                break;
            case Enums.Functions.NONE:
            case Enums.Functions.SET_SYMBOL:
                break;
            default: renderer.sharedMaterial.color = Color.white;
				renderer.sharedMaterial.mainTexture=(Texture2D)dragObject.Content;
               break;
        }
    }

}
}
