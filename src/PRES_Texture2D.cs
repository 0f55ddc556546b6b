/*
 * Wraps a Unity texture that is loaded from an image file or an existing Texture2D, then rescaled
 * to power-of-two sides under a size cap and given default filtering. Loading goes through
 * downloadImg and setImageData into resizeToPoT_alpha, which also adds the result to the shared
 * static memSize counter. getSettings and setSettings save and restore the texture through a
 * Ba_Settings key/value table. On restore, the texture is reloaded from disk if the file still
 * matches its stored id; otherwise the image bytes embedded in the table are used.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

using UnityEngine.Assertions;

using Debug = UnityEngine.Debug;

/// <summary>
/// PRES_Texture2D is equivalent to class Texture2D 
/// PRES_Texture2D can be initialized from Texture2D
/// </summary>
public class PRES_Texture2D : WRAPPER_Texture2D
{
  /// <summary>
  /// Tells what the image is used for; it is stored by name under "texType" and parsed back
  /// case-insensitively.
  /// </summary>
  public enum ImageType { NONE, TEXTURE, LOGO, SKYBOX, BUMP }
  public PRES_Texture2D.ImageType imageType;

  /// <summary>
  /// last dropFunction Name, stored to use it in other drop methode
  /// </summary>
  public Enums.Functions lastdropFkt;

  /// <summary>
  /// static for memory footprint
  /// </summary>
  public static int memSize = 0;

  /// <summary>
  /// Separates the file path from the version part inside uniqueId; setSettings splits on it to
  /// recover the path.
  /// </summary>
  public static String[] filenameSeparator = new String[] { "@lwt:" };

  public float ImgAspectRatio { get => imgAspectRatio; set => imgAspectRatio = value; }
  public string UniqueId { get => uniqueId; set => uniqueId = value; }

  public Ba_Settings settings = new Ba_Settings();

  private float imgAspectRatio = 1.0f;
  /// <summary>
  /// Mipmap choice passed to Resize when rescaling; it is true unless setTexProps changes it.
  /// </summary>
  private Boolean hasMipmap = true;
  /// <summary>
  /// Set when the pixels came from bytes in a saved settings table rather than from the file on
  /// disk.
  /// </summary>
  public Boolean fromBinfile = false;
  public Boolean originalFileExist = false;

  public String fileName = "NONE";

  /// <summary>
  /// Cap on either side when rescaling; resizeToPoT_alpha can raise it for panoramas and very wide
  /// images.
  /// </summary>
  private int maxSize = 512;
  /// <summary>
  /// Raw encoded bytes of the source image, kept so getSettings can embed them in saved data.
  /// </summary>
  private byte[] imgDataBytes = new byte[0];

  private TextureFormat currFormat = TextureFormat.ARGB32;

  /// <summary>
  /// Not changed inside this class; it is only read and written through UsedCount.
  /// </summary>
  private int usedCount = 0;
  public FileInfo fiOrig = null;

  private string uniqueId = "none";

  /// <summary>
  /// Lowercased file names matching any of these words get a larger size cap (2048) in
  /// resizeToPoT_alpha.
  /// </summary>
  Regex noOptimize = new Regex("billboard|hintergrund|background|panorama|fullsky|skydome");

  public Ba_Settings getSettings()
  {
    // The table has eight rows, of which four are filled; setSettings skips null rows when
    // reading.
    settings.settingsTable = new System.Object[8][];
    settings.settingsTable[0] = new System.Object[] { "lastFkt", this.lastdropFkt };
    settings.settingsTable[1] = new System.Object[] { "uniqueID", this.uniqueId };
    settings.settingsTable[2] = new System.Object[] { "texType", this.imageType.ToString() };

    // The raw file bytes are embedded so the image can still be restored when the source file has
    // changed or is gone.
    settings.settingsTable[3] = new System.Object[] { "origData", this.imgDataBytes };
    return settings;
  }

  public void setSettings(BinaryReader br)
  {
    // readFromStream fills settingsTable; each row is then matched by its keyword in column 0.
    settings.readFromStream(br);

    for (int i = 0; i < settings.settingsTable.Length; i++)
    {
      if (settings.settingsTable[i] == null) continue;
      String keyWord = (String)settings.settingsTable[i][0];
      switch (keyWord)
      {
        case "texscale1": break;
        case "lastFkt":
          lastdropFkt = (Enums.Functions)settings.settingsTable[i][1];
          break;
        case "uniqueID":
          this.uniqueId = (String)(settings.settingsTable[i][1]);
          // Recovers the plain path by taking the part of the id before "@lwt:".
          this.fileName = this.uniqueId.Split(filenameSeparator, StringSplitOptions.None)[0];
          break;
        case "origData":
          // The ids are equal only when a file exists at the recovered path with the same last
          // write time, so the disk copy is reused. In the table built by getSettings, uniqueID
          // (row 1) comes before origData (row 3), so fileName is already set here.
          if (PRES_Texture2D.getUniqueID(this.fileName) == this.uniqueId)
          {
            downloadImg(this.fileName);
          }
          else
          {
            // A missing or changed file falls back to the embedded bytes.
            this.imgDataBytes = (byte[])settings.settingsTable[i][1];
            setImageData();
            this.fromBinfile = true;
          }
          break;
        case "texType":
          this.imageType = (PRES_Texture2D.ImageType)System.Enum.Parse(typeof(PRES_Texture2D.ImageType), (string)(settings.settingsTable[i][1]), true);
          break;
        default: break;
      }

    }
  }

  /// <summary>
  /// tmp texture , 4x4 white default
  /// </summary>
  public PRES_Texture2D() : base(4, 4, TextureFormat.ARGB32, false)
  {
    // Fills all 16 pixels with white so the placeholder is never blank.
    this.name = "prestexture";
    Color[] col = new Color[16];
    for (int i = 0; i < col.Length; i++)
    {
      col[i] = Color.white;
    }
    SetPixels(col);
    Apply();
  }

  /// <summary>
  /// tmp texture , 4x4, named after and holding the PNG data of the given texture
  /// </summary>
  public PRES_Texture2D(Texture2D tex) : base(4, 4, TextureFormat.ARGB32, false)
  {
    this.name = tex.name;
    this.fileName = tex.name;
    // Keeps a PNG of the source for saving. The id uses the PNG length in place of a write time.
    this.imgDataBytes = tex.EncodeToPNG();
    this.uniqueId = this.fileName + filenameSeparator[0] + imgDataBytes.Length.ToString();
    // The 4x4 base is already a power of two and within 512, so this takes the setTexProps path
    // and the pixels stay 4x4.
    resizeToPoT_alpha(maxSize, 1, true);

  }

  /// <summary>
  ///  scale texture to possible sizes for the graphic card and
  ///  set up standard properties for texture.
  /// </summary>
  /// <param name="filename">absolute filename</param>
  /// <param name="size">maximal needed textur size</param>
  /// <param name="type">its a texture, a logo, a skymap or a bump</param>

  public PRES_Texture2D(string filename, int size, ImageType type) : base(4, 4, TextureFormat.ARGB32, true)
  {
    maxSize = size;
    this.fileName = filename;
    this.name = filename;
    this.imageType = type;
    wrapMode = TextureWrapMode.Repeat;
    hasMipmap = true;
    // If the file does not exist, the texture stays a 4x4 placeholder and uniqueId stays "none".
    downloadImg(filename);

  }

  /// <summary>
  /// set anisoLevel and filter mode to high/medium/low
  /// </summary>
  /// <param name="q"></param>
  public void setQuality(int q)
  {
    // 0 gives low quality, 1 gives the medium setting used by setImageData, and any other value
    // gives high quality.
    switch (q)
    {
      case 0:
        anisoLevel = 3;
        filterMode = FilterMode.Bilinear;
        break;
      case 1:
        anisoLevel = 7;
        filterMode = FilterMode.Trilinear;
        break;
      default:
        anisoLevel = 9;
        filterMode = FilterMode.Trilinear;
        break;
    }
  }

  /// <summary>
  /// sets textureFormat and if mipmaps are used for this texture
  /// </summary>
  /// <param name="format">textureformat</param>
  /// <param name="mipmap">mipmapped?</param>
  public void setTexProps(TextureFormat format, Boolean mipmap)
  {
    this.hasMipmap = mipmap;
    // The pixels are saved as a PNG first, because Resize does not keep the old contents;
    // LoadImage then restores them.
    byte[] oldTex = this.EncodeToPNG();
    Resize(width, height, format, mipmap);
    LoadImage(oldTex);
  }

  private void downloadImg(string filename)
  {
    // The id pairs the path with the file's last write time, so a later change to the file can be
    // detected. A missing file leaves the texture as it is.
    if (File.Exists(filename))
    {
      uniqueId = PRES_Texture2D.getUniqueID(filename);
      this.name = filename;
      this.fileName = filename;

      imgDataBytes = File.ReadAllBytes(filename);

      setImageData();
    }
  }

  private void setImageData()
  {
    LoadImage(imgDataBytes);
    // The ratio is taken from the decoded size before rescaling, so it stays that of the original
    // image.
    imgAspectRatio = (float)width / (float)height;
    resizeToPoT_alpha(maxSize, 1, this.hasMipmap);
    setQuality(1);
  }

  public static string getUniqueID(string fname)
  {
    if (File.Exists(fname))
    {
      // LastWriteTime ticks change whenever the file is rewritten, so the id marks a version of
      // the file.
      return fname + filenameSeparator[0] + new FileInfo(fname).LastWriteTime.Ticks.ToString();
    }

    // Used for missing files; this id never equals that of a real file.
    return "none" + filenameSeparator[0] + "0";
  }

  public void replaceContent(string filename)
  {
    this.downloadImg(filename);
  }

  /// <summary>
  /// fits pixel number to next power of two  
  /// pixel number is not greater than "max" 
  /// algo 1: scale with bilinear interpolater, other values are not implemented
  /// </summary>
  /// <param name="max">maximal # of pixels</param>
  /// <param name="algo">algo 1</param>
  void resizeToPoT_alpha(int max, int algo, Boolean mipmap)
  {
    // Formats other than RGB24/ARGB32, and names containing "Umgebung_", are left at their size
    // but still counted in memSize.
    if (!(this.format == TextureFormat.RGB24 || this.format == TextureFormat.ARGB32) || this.fileName.Contains("Umgebung_"))
    {
      PRES_Texture2D.memSize += (this.height * this.width * 32);
      return;
    }

    // n & (n-1) is zero only when n is a power of two (or zero); rescaling happens if either side
    // is not one or exceeds the cap.
    if ((((this.height & (this.height - 1)) != 0) || ((this.width & (this.width - 1)) != 0)) ||
         (this.width > max || this.height > max))
    {
      if (noOptimize.IsMatch(this.fileName.ToLower()))
      {
        max = 2048;
      }

      // Checked after the name test, so very wide images get 4096 even if their name matched.
      if (this.imgAspectRatio > 3.0f)
        max = 4096;


      if (this.width > max || this.height > max)
      {
        Debug.Log("rescaleTexture " + this.fileName + "  " + System.Math.Max(this.width, this.height));
      }

      int newWidth = Mathf.Min(max, Mathf.ClosestPowerOfTwo(this.width));
      int newHeight = Mathf.Min(max, Mathf.ClosestPowerOfTwo(this.height));

      // The wider side is recomputed from the other side times the aspect ratio. Example: 1000x600
      // with cap 512 gives 512 and 512, then round(512*1.667)=853, whose power of two is capped to
      // 512, so 512x512.
      if (this.imgAspectRatio > 1.0f)
      {
        newWidth = Mathf.Min(max, Mathf.ClosestPowerOfTwo(Mathf.RoundToInt(newHeight * this.imgAspectRatio)));
      }
      else
      {
        newHeight = Mathf.Min(max, Mathf.ClosestPowerOfTwo(Mathf.RoundToInt(newWidth * (1.0f / this.imgAspectRatio))));
      }

      // A copy of the source pixels is made before Resize, because Resize does not keep the
      // texture's contents.
      Texture2D origTex = (Texture2D)UnityEngine.Object.Instantiate(this.Base_Texture2D, Vector3.zero, Quaternion.identity);
      Resize(newWidth, newHeight, TextureFormat.ARGB32, this.hasMipmap);

      switch (algo)
      {
        //bilinear interpolation
        case 1:
          {
            float dy, dx, fh, fb;
            int dyPrev, dxPrev, dyNeu, dxNeu;

            Color a, b, c, d;
            float red, geen, blaue, alpha;

            float rowNeu, rowPrev;

            // this.width is already the new size, so this is source pixels per target pixel; for
            // 1000 to 512 it is about 1.953.
            float scaleX = (float)origTex.width / (float)this.width;
            float scaleY = (float)origTex.height / (float)this.height;

            for (int x = 0; x < this.width; x++)
            {
              for (int y = 0; y < this.height; y++)
              {
                // Example: x=1 maps to source 1.953, so dxPrev=1, dxNeu=2 and the weight dx=0.953.
                dxPrev = (int)Mathf.Floor(x * scaleX);
                dyPrev = (int)Mathf.Floor(y * scaleY);

                dxNeu = dxPrev + 1;
                // At the last source column or row the neighbour is clamped to the same pixel, so
                // reads stay in range.
                if (dxNeu >= origTex.width)
                {
                  dxNeu = dxPrev;
                }
                dyNeu = dyPrev + 1;
                if (dyNeu >= origTex.height)
                {
                  dyNeu = dyPrev;
                }

                dx = x * scaleX - dxPrev;
                dy = y * scaleY - dyPrev;

                fh = 1 - dx;
                fb = 1 - dy;

                a = origTex.GetPixel(dxPrev, dyPrev);
                b = origTex.GetPixel(dxNeu, dyPrev);
                c = origTex.GetPixel(dxPrev, dyNeu);
                d = origTex.GetPixel(dxNeu, dyNeu);

                // Each channel is blended along x in two rows, then between the rows along y with
                // weights fb and dy.
                rowPrev = (fh * a.b) + (dx * b.b);
                rowNeu = (fh * c.b) + (dx * d.b);


                blaue = fb * rowPrev + dy * rowNeu;


                rowPrev = (fh * a.g) + (dx * b.g);
                rowNeu = (fh * c.g) + (dx * d.g);
                geen = fb * rowPrev + dy * rowNeu;


                rowPrev = (fh * a.r) + (dx * b.r);
                rowNeu = (fh * c.r) + (dx * d.r);
                red = fb * rowPrev + dy * rowNeu;


                rowPrev = (fh * a.a) + (dx * b.a);
                rowNeu = (fh * c.a) + (dx * d.a);
                alpha = fb * rowPrev + dy * rowNeu;

                SetPixel(x, y, new Color(red, geen, blaue, alpha));
              }
            }
            // Writes the pixels to the GPU and rebuilds the mipmaps.
            Apply(true); //needed to load new data
          }
          break;
        default:
          Debug.Log("not implemented");
          break;
      }
      // Frees the temporary copy once all pixels have been sampled.
      UnityEngine.Object.DestroyImmediate(origTex, true);
    }
    else
    {
      setTexProps(this.format, mipmap);
    }

    // Adds the final size times 32 to the shared total for every texture rescaled or kept.
    PRES_Texture2D.memSize += (this.height * this.width * 32);
  }

  public int UsedCount { get => usedCount; set => usedCount = value; }
}
