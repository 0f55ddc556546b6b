using UnityEngine;

[RequireComponent (typeof(Camera))]
[AddComponentMenu("")] // Hide in menu
public class ImageEffectBase : MonoBehaviour {
	/// Provides a shader property that is set in the inspector
	/// and a material instantiated from the shader
	public Shader shader;
	
	protected void Start () {
		// Disable if we don't support image effects
		if (!SystemInfo.supportsImageEffects) {
			// Turning off in Start keeps OnRenderImage from running on hardware without image
			// effects.
			enabled = false;
			return;
		}
		
		// Disable the image effect if the shader can't
		// run on the users graphics card
		if (!shader || !shader.isSupported)
			enabled = false;
	}

	protected Material material {
		get {
			if (m_Material == null) {
				m_Material = new Material (shader);
				// Hidden and not saved, so it is destroyed explicitly in OnDisable.
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_Material;
		}
	}
	private Material m_Material;

	protected void OnDisable() {
		if( m_Material ) {
			// DestroyImmediate is used because this also runs in the editor, where delayed Destroy
			// may not run.
			DestroyImmediate(m_Material);
		}
	}
}
