/*
 * Holds a Texture2D in a ScriptableObject and forwards texture members to it, so subclasses such
 * as PRES_Texture2D can be used much like a Texture2D. Every instance member reads the wrapped
 * texture, so it must be set, either by a sized constructor or through Base_Texture2D, before any
 * of them is used. The static members change Unity's global texture settings rather than this
 * texture's.
 */
using UnityEngine;

/// <summary>
/// wrapper class to be able to serialize texture2D  
/// </summary>
public class WRAPPER_Texture2D : ScriptableObject
{
  #region fields

  private Texture2D texture2D;
  /// <summary>
  /// A plain field of this wrapper; assigning it does not rename the wrapped Texture2D.
  /// </summary>
  internal string name;

  #endregion fields

  #region constructor

  /// <summary>
  /// initialize texture base class
  /// </summary>
  public WRAPPER_Texture2D()
  {

  }

  /// <summary>
  /// initialize texture base class
  /// </summary>
  public WRAPPER_Texture2D(int width, int height)
  {
    this.Base_Texture2D = new Texture2D(width, height);
  }

  /// <summary>
  /// initialize texture base class
  /// </summary>
  public WRAPPER_Texture2D(int width, int height, TextureFormat format, bool mipmap)
  {
    this.Base_Texture2D = new Texture2D(width, height, format, mipmap);
  }


  #endregion constructor

  /// <summary>
  /// Exposes the wrapped texture itself; PRES_Texture2D copies it with Instantiate before
  /// rescaling.
  /// </summary>
  public Texture2D Base_Texture2D
  {
    get { return this.texture2D; }
    set { this.texture2D = value; }
  }

  /// <summary>
  /// Read-only; formats change only through Resize or LoadImage.
  /// </summary>
  public TextureFormat format { get { return Base_Texture2D.format; } }
  public int mipmapCount { get { return Base_Texture2D.mipmapCount; } }


  public void Apply() { Base_Texture2D.Apply(); }
  public void Apply(bool updateMipmaps) { Base_Texture2D.Apply(updateMipmaps); }
  public void Compress(bool highQuality) { Base_Texture2D.Compress(highQuality); }

  public byte[] EncodeToPNG() { return Base_Texture2D.EncodeToPNG(); }
  public Color GetPixel(int x, int y) { return Base_Texture2D.GetPixel(x, y); }
  public Color GetPixelBilinear(float u, float v) { return Base_Texture2D.GetPixelBilinear(u, v); }

  public Color[] GetPixels() { return Base_Texture2D.GetPixels(); }
  public Color[] GetPixels(int miplevel) { return Base_Texture2D.GetPixels(miplevel); }

  public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return Base_Texture2D.GetPixels(x, y, blockWidth, blockHeight); }
  public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) { return Base_Texture2D.GetPixels(x, y, blockWidth, blockHeight, miplevel); }

  /// <summary>
  /// Decodes PNG or JPG bytes into the wrapped texture, which can change its size.
  /// </summary>
  public bool LoadImage(byte[] data) { return Base_Texture2D.LoadImage(data); }
  public Rect[] PackTextures(Texture2D[] textures, int padding) { return Base_Texture2D.PackTextures(textures, padding); }
  public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize) { return Base_Texture2D.PackTextures(textures, padding, maximumAtlasSize); }

  public void ReadPixels(Rect source, int destX, int destY) { Base_Texture2D.ReadPixels(source, destX, destY); }
  public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { Base_Texture2D.ReadPixels(source, destX, destY,recalculateMipMaps); }
  /// <summary>
  /// Resizing does not keep the pixels; callers must write them again and call Apply.
  /// </summary>
  public bool Resize(int width, int height) { return Base_Texture2D.Resize(width, height); }
  public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { return Base_Texture2D.Resize(width, height, format, hasMipMap); }

  public void SetPixel(int x, int y, Color color) { Base_Texture2D.SetPixel(x, y, color); }
  public void SetPixels(Color[] colors) { Base_Texture2D.SetPixels(colors); }
  public void SetPixels(Color[] colors, int miplevel) { Base_Texture2D.SetPixels(colors, miplevel); }
  public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) { Base_Texture2D.SetPixels(x, y, blockWidth, blockHeight, colors); }
  public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { Base_Texture2D.SetPixels(x, y, blockWidth, blockHeight, colors, miplevel); }


#region Inherited from Texture
  /// <summary>
  /// The setters below write directly to the wrapped texture.
  /// </summary>
  public int anisoLevel { get{ return texture2D.anisoLevel; } set{ texture2D.anisoLevel = value; } }
  /// <summary>
  /// This static setting applies to all textures, not only this one.
  /// </summary>
  public static AnisotropicFiltering anisotropicFiltering { get{ return Texture.anisotropicFiltering; } set{ Texture.anisotropicFiltering = value; } }
  public FilterMode filterMode { get{ return texture2D.filterMode; } set{ texture2D.filterMode = value; } }
  public virtual int height { get{ return texture2D.height; } set{ texture2D.height = value; } }
  /// <summary>
  /// This static setting is global and lowers the resolution of every texture.
  /// </summary>
  public static int masterTextureLimit { get{ return Texture.masterTextureLimit; } set{ Texture.masterTextureLimit = value; } }
  public float mipMapBias { get{ return texture2D.mipMapBias; } set{ texture2D.mipMapBias = value; } }
  public Vector2 texelSize { get{ return texture2D.texelSize; } }
  /// <summary>
  /// width and height are virtual, so subclasses may report other sizes.
  /// </summary>
  public virtual int width { get{ return texture2D.width; } set{ texture2D.width = value; } }
  public TextureWrapMode wrapMode { get{ return texture2D.wrapMode; } set{ texture2D.wrapMode = value; } }
#endregion

}
