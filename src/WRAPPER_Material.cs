/*
 * Holds a Material in Base_Material and passes every shader, colour, texture and property call
 * straight to it. Each constructor makes a new Material, from a shader or by copying another
 * material. Every forwarding member reads Base_Material, so it must be set before any of them is
 * used.
 */
using UnityEngine;

/// <summary>
/// wrapper class to be able to serialize Material
/// </summary>
public class WRAPPER_Material : ScriptableObject
{
	/// <summary>
	/// The wrapper's own name; it is not read from or written to the material.
	/// </summary>
	internal string name;

	/// <summary>
	/// A fresh material with the shader's default property values.
	/// </summary>
	public WRAPPER_Material(Shader shader) { Base_Material = new Material(shader); }
	// a copy, so that each wrapper has its own material
	public WRAPPER_Material(Material material) { Base_Material = new Material(material); }

	/// <summary>
	/// Assigning another material redirects every later forwarded call to it, and that material is
	/// then shared, not copied.
	/// </summary>
	public Material Base_Material { get; set; }

	public Shader shader { get { return Base_Material.shader; } set { Base_Material.shader = value; } }
	public Color color { get { return Base_Material.color; } set { Base_Material.color = value; } }
	public Texture mainTexture { get { return Base_Material.mainTexture; } set { Base_Material.mainTexture = value; } }

	public void SetColor(string propertyName, Color color) { Base_Material.SetColor(propertyName, color); }
	public Color GetColor(string propertyName) { return Base_Material.GetColor(propertyName); }
	public void SetFloat(string propertyName, float value) { Base_Material.SetFloat(propertyName, value); }
	public float GetFloat(string propertyName) { return Base_Material.GetFloat(propertyName); }
	public void SetVector(string propertyName, Vector4 vector) { Base_Material.SetVector(propertyName, vector); }
	public Vector4 GetVector(string propertyName) { return Base_Material.GetVector(propertyName); }
	public void SetTexture(string propertyName, Texture texture) { Base_Material.SetTexture(propertyName, texture); }
	public Texture GetTexture(string propertyName) { return Base_Material.GetTexture(propertyName); }
	public void SetTextureOffset(string propertyName, Vector2 offset) { Base_Material.SetTextureOffset(propertyName, offset); }
	public Vector2 GetTextureOffset(string propertyName) { return Base_Material.GetTextureOffset(propertyName); }
	public void SetTextureScale(string propertyName, Vector2 scale) { Base_Material.SetTextureScale(propertyName, scale); }
	public Vector2 GetTextureScale(string propertyName) { return Base_Material.GetTextureScale(propertyName); }
	public bool HasProperty(string propertyName) { return Base_Material.HasProperty(propertyName); }
	public string GetTag(string tag, bool searchFallbacks) { return Base_Material.GetTag(tag, searchFallbacks); }
	/// <summary>
	/// Copies into the wrapped material, leaving mat unchanged.
	/// </summary>
	public void CopyPropertiesFromMaterial(Material mat) { Base_Material.CopyPropertiesFromMaterial(mat); }
}
