/*
 * Wraps a Unity material and sorts it into a special-material category based on its shader. It
 * keeps one TextureSlot per entry of TexturePropertyNames, which tracks that property's texture,
 * offset and scale next to the material. While something is dragged over the material, setDragOver
 * previews colors, textures or undo steps against a tempMat snapshot and restores that snapshot
 * when the drag leaves. setDrop commits the change and records undo snapshots. setTexSlotValues
 * hooks setTexProperty into Ba_Zentrale.mainloop, so the mouse wheel and mouse drags edit a
 * texture every frame until a left click unhooks it. getSettings and setSettings turn the state
 * into, and back from, a Ba_Settings table of "name#index" rows.
 */
using UnityEngine;
using Enums;
using Utils;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using System.IO;

/// <summary>
/// Wrapper for Material
/// </summary>
public class PRES_Material : WRAPPER_Material
{
	// Static Variables
	// +++++++++++++++++++++++++++++++++++++++++++++++
	
	public static event EventHandler<Utils.MsgArgs1> MouseValuesActive;
	
	// Counter for used Symbols (if > 0 true)
	private int symbolCount = 0;
	
	// Gives you initial Property Ids
	public static String[] TexturePropertyNames = {"_MainTex","_LogoTex","_BumpMap"};
	public static String[] FloatNames = {"_Color","_Opacity","_Reflection","_Lighting"};
	
    /// <summary>
    /// Looked up by name once, when the class is initialized; Shader.Find returns null for a shader
    /// that is not in the build.
    /// </summary>
    public static Shader defaultShader      = Shader.Find("Presenter_System/Diffuse");
    public static Shader panoShader         = Shader.Find("Presenter_3/Panorama");
    public static Shader sceneryShader      = Shader.Find("Presenter_3/Scenery");
    public static Shader cutOffShader       = Shader.Find("Presenter_3/Cutoff");
    public static Shader clearShader        = Shader.Find("Presenter/Clear");
    public static Shader lightShader        = Shader.Find("Presenter_3/Special/Licht");

    /// <summary>
    /// initialize assigns only NON_SYSTEM, GROUND, SKY, BILLBOARD, NON_SPECIAL and SCENERY;
    /// isSpecialMat is public, so the other values can only be set from outside this class.
    /// </summary>
    public enum specialMaterials {NONE, NON_SYSTEM, GROUND, SKY, AREA, BILLBOARD, NON_EDITABLE, NON_TEXTURE, NON_SPECIAL, Z_HIMMEL, SCENERY}
    /// <summary>
    /// One slot per TexturePropertyNames entry, in the same order: index 0 is the main texture and
    /// index 1 is the logo slot, which the drag-and-drop and edit-loop code treat specially.
    /// </summary>
    private PRES_Material.TextureSlot[] texSlots;                   // Array for Texture
	/// <summary>
	/// Created lazily by setSettings or setDrop, with a duplicate as its first snapshot;
	/// hasChanged, reset and the undo/redo drops read it.
	/// </summary>
	private UndoHandler<PRES_Material>  undoHandler = null;         // Event Preset
	public  PRES_Material.specialMaterials       isSpecialMat = PRES_Material.specialMaterials.NONE; // Tells, if material is a special material
	public  Ba_Settings                 settings = new Ba_Settings();
	public  int                         colorFromBlock = -1;
	/// <summary>
	/// Overwritten by initialize with the shader left after remapping; hasChanged compares against
	/// it and HIDE_MATERIAL switches back to it.
	/// </summary>
	public  string                      origShadername  = "Presenter_System/Diffuse";
	/// <summary>
	/// Raised with "textureChanged" after texture or settings changes and with "reset" after
	/// reset().
	/// </summary>
	public  delegate void               matChanged(PRES_Material sender, string fkt);
    public event matChanged matChangedEvent;

	/// <summary>
	/// Saved and restored as-is through the "animColors#0" settings row; when it is null, no row is
	/// written.
	/// </summary>
	public  float[]                     animColors;
    /// <summary>
    /// Working copies of the slot being edited: setTexSlotValues loads them from the slot, and
    /// setTexProperty multiplies scalevec by the wheel factor every frame before writing it back.
    /// </summary>
    private Vector2                     offsetvec       = new Vector2(0.0f,0.0f);
	private Vector2                     scalevec        = new Vector2(1.0f,1.0f);
    /// <summary>
    /// Texture-space anchor captured on the frame the right or middle button goes down, so later
    /// frames can keep that point under the cursor.
    /// </summary>
    private Vector2                     texCoordOnDown  = Vector2.zero;
    /// <summary>
    /// _AnimLogo with x and y divided by the logo scale. For example, _AnimLogo.x 0.2 at scale 2
    /// gives 0.1; after zooming to scale 4, setTexProperty writes 0.4.
    /// </summary>
    private Vector4                     logoAnimSpeed   = Vector4.zero;
    /// <summary>
    /// An alpha of -1 marks "no color saved". During a NONE hover it holds the real color while red
    /// is shown, and setDrop or leaving the hover writes it back.
    /// </summary>
    private Color                       overColor       = new Color(0,0,0,-1);           // is not shown by default
	/// <summary>
	/// The slot that the DnDTexture setter writes into and that setDrop/setDragOver pick before
	/// assigning.
	/// </summary>
	private int                         currentTexSlot  = 0;                             // which texture slot is used
	private PRES_Texture2D              currDndTex      = null;
	public  bool                        isInLoop        = false;
	/// <summary>
	/// The hit of the last drop; setTexProperty only allows moving a texture with the mouse while
	/// this hit has a collider.
	/// </summary>
	private RaycastHit                  dropHit;
	/// <summary>
	/// Snapshot taken on the first hover frame; leaving the hover restores from it.
	/// </summary>
	public  PRES_Material               tempMat         = null;
	private bool                        dragDisabled    = false;

    /// <summary>
    /// Starts from the default shader; initialize may still replace it.
    /// </summary>
    public PRES_Material() : base(PRES_Material.defaultShader)
    {
        initialize(this.Base_Material);
    }

    public PRES_Material(Shader shader) : base(shader)
    {
        initialize(this.Base_Material);
    }

    /// <summary>
    /// A null material is replaced by a new one on the default shader.
    /// </summary>
    public PRES_Material(Material material) : base((material == null) ? new Material(PRES_Material.defaultShader) : material)
    {
        initialize(this.Base_Material);
    }

    /// <summary>
    /// Wraps the other wrapper's Base_Material, and initialize then classifies from that same
    /// material.
    /// </summary>
    public PRES_Material(PRES_Material material) : base((material == null) ? new Material(PRES_Material.defaultShader) : material.Base_Material)
    {
        initialize(material == null ? this.Base_Material : material.Base_Material);
    }

    // no optimized variants of the shaders are known here: the shader stays
    private Shader getOptimizedShader(Material material) { return material.shader; }

    /// <summary>
    /// The steps run in a fixed order. First the name check picks the light shader. Then the
    /// category is set from the shader before legacy remapping, and the remap follows. The name
    /// stored in origShadername is the one after the remap, and the slots are built on that final
    /// shader. isSpecialMat is not reset first, and later matches override earlier ones; for
    /// example, "Presenter_3/Panorama" is first marked NON_SYSTEM and then NON_SPECIAL.
    /// </summary>
    private void initialize(Material material)
    {
        // init
        if (material == null)
        {
            this.name = "nullMaterial-null";
        }

        // Case-insensitive prefix test: the shorter prefix matches, but names starting with the
        // longer prefix are excluded.
        if (material.name.ToLower().StartsWith("te_schein") && !material.name.ToLower().StartsWith("te_scheinw"))
        {
            this.shader = lightShader;
        }

        #region isSpecialMat id
        // Because this runs before remapping, a legacy shader such as "Presenter_3/Default" stays
        // NON_SYSTEM even after it is swapped to Presenter_System/Diffuse below.
        if (!shader.name.Contains("Presenter_System"))
        {
            isSpecialMat = PRES_Material.specialMaterials.NON_SYSTEM;
        }
        if (shader.name == "Presenter/FX/Mirror_Ground")
        {
            isSpecialMat = PRES_Material.specialMaterials.GROUND;
        }
        if (shader.name == "Presenter/Skybox")
        {
            isSpecialMat = PRES_Material.specialMaterials.SKY;
        }
        if(shader.name.Contains("Billboard"))
        {
            isSpecialMat = PRES_Material.specialMaterials.BILLBOARD;
        }
        if (shader.name == "Presenter_3/Panorama")
        {
            isSpecialMat = PRES_Material.specialMaterials.NON_SPECIAL;
        }
        #endregion

        #region old shader to shaderchange
        // Only the first matching branch applies. The last branch replaces any shader whose name
        // lacks "Presenter", or that Shader.Find cannot locate, with the default shader.
        if (material.name.Contains("-rtt_") || material.name.Contains("-shd_") || shader.name == "Particles/Multiply" || shader.name == "Presenter/Shadow")
        {
            this.shader = Shader.Find("Presenter_3/Shadow");
        }
        else
            if (shader.name == "Presenter_3/Default")
            {
                this.shader = Shader.Find("Presenter_System/Diffuse");
            }
            else
                if (shader.name == "Presenter_3/Scenery_white")
                {
                    this.shader = Shader.Find("Presenter_3/Scenery");
                }
                else
                    if (!(shader.name.Contains("Presenter") && Shader.Find(shader.name) != null))
                    {
                        this.shader = defaultShader;
                    }
        #endregion

        #region shader to optimized
        // transform all known shaders
        this.shader = this.getOptimizedShader(this.Base_Material);
        // set origname
        this.origShadername = this.shader.name;
        #endregion

        // TextureSlot object
        this.texSlots = new TextureSlot[TexturePropertyNames.Length];
        // The slots are built after the shader is final, because each TextureSlot constructor uses
        // HasProperty and reads the offset, scale and texture from the material.
        for (int i = 0; i < TexturePropertyNames.Length; i++)
        {
            this.texSlots[i] = new TextureSlot(this, TexturePropertyNames[i]);
        }

        // Tested after the remap, so materials remapped from Scenery_white also end up as SCENERY.
        if (this.shader == sceneryShader)
        {
            isSpecialMat = specialMaterials.SCENERY;
        }
    }

    #region usage
    public void setUsed(bool _set)
    {
        if (_set)
        {
            this.symbolCount++;
        }
        else
        {
            this.symbolCount--;
        }
    }

	public bool isUsed()
    {
        return this.symbolCount>0;
    }
    #endregion

    #region settings
    /// <summary>
    /// Layout: slot i uses rows 3i to 3i+2, followed by the material rows from 3n onward. With
    /// three slots, the shader row is 9, color is 10 and animColors is 19. A slot without a texture
    /// writes only its uniqueID row, and a missing shader property leaves its row null; setSettings
    /// skips null rows. The same settings object is refilled and returned on every call.
    /// </summary>
    public Ba_Settings getSettings(ref List<PRES_Texture2D> usedTextures, bool saveAll)
    {
        settings.settingsTable = new object[texSlots.Length*3+12][];

        for (int i = 0, j = 0; i < texSlots.Length; i++, j = j + 3)
        {
            PRES_Texture2D tex = texSlots[i].GetTexture();
            if (tex != null)
            {
                // The string "null" marks an empty slot. On reading, "null" clears the slot, while
                // "none" leaves it untouched.
                settings.settingsTable[j] = new object[] { "uniqueID#" + i, texSlots[i].GetTexture().UniqueId };
                settings.settingsTable[j + 1] = new object[] { "texoffset#" + i, Ba_Settings.Vector2Float(texSlots[i].offsetvec) };
                settings.settingsTable[j + 2] = new object[] { "texscale#" + i, Ba_Settings.Vector2Float(texSlots[i].scalevec) };
                // Each texture is added once, and textures whose id is "none" are never added.
                if (texSlots[i].GetTexture().UniqueId != "none" && !usedTextures.Contains(tex))
                {
                    usedTextures.Add(tex);
                }
            }
            else
            {
                settings.settingsTable[j] = new object[] { "uniqueID#" + i, "null" };
            }
        }
        settings.settingsTable[texSlots.Length * 3]     = new object[] { "shader#0", shader.name };
        settings.settingsTable[texSlots.Length * 3 + 1] = new object[] { "color#0", Ba_Settings.Color2Int(color) };
        settings.settingsTable[texSlots.Length * 3 + 2] = new object[] { "repeatLogo#0", Ba_Settings.Vector2Float(this.GetVector("_WrapLogo")) };
        settings.settingsTable[texSlots.Length * 3 + 3] = new object[] { "logoAlpha#0", this.GetFloat("_LogoAlpha") };
        settings.settingsTable[texSlots.Length * 3 + 4] = new object[] { "animLogo#0", Ba_Settings.Vector2Float(this.GetVector("_AnimLogo")) };
        if (HasProperty("_Opacity"))
            settings.settingsTable[texSlots.Length * 3 + 5] = new object[] { "opacity#0", GetFloat("_Opacity") };
        if (HasProperty("_Reflection"))
            settings.settingsTable[texSlots.Length * 3 + 6] = new object[] { "reflection#0", GetFloat("_Reflection") };
        if (HasProperty("_Bumpness"))
            settings.settingsTable[texSlots.Length * 3 + 7] = new object[] { "bumpness#0", GetFloat("_Bumpness") };
        if (HasProperty("_Lighting"))
            settings.settingsTable[texSlots.Length * 3 + 8] = new object[] { "brightness#0", GetFloat("_Lighting") };
        if (HasProperty("_SelfIllum"))
            settings.settingsTable[texSlots.Length * 3 + 9] = new object[] { "selfIllum#0", GetFloat("_SelfIllum") };
        if (animColors != null)
            settings.settingsTable[texSlots.Length * 3 + 10] = new object[] { "animColors#0", animColors };

        return settings;
    }

    /// <summary>
    /// Reads the stream into settings first. It takes an undo snapshot before applying anything,
    /// applies every non-null row by key, then fires textureChanged and stores a snapshot of the
    /// loaded state.
    /// </summary>
    public void setSettings(BinaryReader br)
    {
        if (br == null)
        {
            return;
        }
        this.settings.readFromStream(br);
        if (this.undoHandler == null)
        {
            this.undoHandler = new UndoHandler<PRES_Material>();
            this.undoHandler.UndoObject = this.duplicate();
        }

        for (int i = 0; i < settings.settingsTable.Length; i++)
        {
            if (settings.settingsTable[i] != null)
            {
                // For example, "texscale#2" gives key "texscale" and id 2. The id picks the slot
                // for uniqueID, texoffset and texscale rows and is parsed for every row.
                string[] keyParts = ((string)settings.settingsTable[i][0]).Split('#');
                int id = int.Parse(keyParts[1]);
                switch (keyParts[0])
                {
                    case "uniqueID":
                        string uId = (string)settings.settingsTable[i][1];
                        if (uId != "none")
                        {
                            if (uId == "null")
                            {
                                this.setDnDTexture(id,null);
                            }
                            else
                            {
                                // The texture is resolved by its unique id through the edit
                                // behaviour's texture rows.
                                PRES_Texture2D dropTexture = Ba_Zentrale.getInstance().editBehaviour.getTextureFromRow(uId);
                                // setDnDTexture also moves currentTexSlot to id and adjusts
                                // texture usage counts.
                                this.setDnDTexture(id, dropTexture);
                            }
                        }
                        break;
                    case "texoffset":
                        // This only sets the slot's field. The material gets the offset when the
                        // texscale row, written after it for the same slot, calls doScale.
                        this.texSlots[id].offsetvec = Ba_Settings.Float2Vector((float[])settings.settingsTable[i][1]);
                        break;
                    case "texscale":
                        this.texSlots[id].doScale(Ba_Settings.Float2Vector((float[])settings.settingsTable[i][1]),false);
                        break;
                    case "shader":
                        // Shader.Find returns null when the saved name is not in the build.
                        this.shader = Shader.Find((string)settings.settingsTable[i][1]);
                        break;
                    case "color":
                        this.SetColor("_Color", Ba_Settings.Int2Color((int)settings.settingsTable[i][1]));
                        break;
                    case "repeatLogo":
                        this.SetVector("_WrapLogo", Ba_Settings.Float2Vector((float[])settings.settingsTable[i][1]));
                        break;
                    case "logoAlpha":
                        this.SetFloat("_LogoAlpha", (float)settings.settingsTable[i][1]);
                        break;
                    case "animLogo":
                        this.SetVector("_AnimLogo", Ba_Settings.Float2Vector((float[])settings.settingsTable[i][1]));
                        break;
                    case "opacity":
                        this.SetFloat("_Opacity", (float)settings.settingsTable[i][1]);
                        break;
                    case "reflection":
                        this.SetFloat("_Reflection", (float)settings.settingsTable[i][1]);
                        break;
                    case "bumpness":
                        this.SetFloat("_Bumpness", (float)settings.settingsTable[i][1]);
                        break;
                    case "brightness":
                        this.SetFloat("_Lighting", (float)settings.settingsTable[i][1]);
                        break;
                    case "selfIllum":
                        this.SetFloat("_SelfIllum", (float)settings.settingsTable[i][1]);
                        break;
                    case "animColors":
                        this.animColors = (float[])settings.settingsTable[i][1];
                        break;
                }
            }
        }
        if (matChangedEvent != null) { matChangedEvent(this, "textureChanged"); }
        this.undoHandler.UndoObject = this.duplicate();
    }
    #endregion

    #region change checker
    public bool isChanged { get; set; }
    public bool isUpdatet { get; set; }
    public bool forceLogo { get; set; }
    /// <summary>
    /// Reports a change when the undo handler is past level 0, when the shader no longer matches
    /// origShadername, or when isChanged was set.
    /// </summary>
    public bool hasChanged()
    {
        if(undoHandler != null && undoHandler.getcurrLevel() > 0)
        {
            return true;
        }
        if (shader.name != origShadername)
        {
            return true;
        }
        return this.isChanged;
    }
    #endregion

    /// <summary>
    /// EventHandler-shaped adapter, so the method can be added to and removed from
    /// Ba_Zentrale.mainloop.
    /// </summary>
    public void setTexProperty(object sender, EventArgs e)
    {
        setTexProperty();
    }

    /// <summary>
    /// Runs once per frame while hooked into mainloop. Holding the alt navigation key pauses all
    /// editing.
    /// </summary>
    public virtual void setTexProperty()
    {
        if (Input.GetKey(ApplicationStatus.altNaviKC))
        {
            return;
        }
        // Captured before a left click resets currentTexSlot, so the closing frame still applies
        // the scale to the slot that was being edited.
        int showSlot = currentTexSlot;
        
        // A left click ends the loop: it unhooks, takes an undo snapshot and returns to slot 0.
        // For SKY materials the loop ends on its first frame.
        if (Input.GetMouseButtonDown(0) || isSpecialMat == specialMaterials.SKY)
        {
            if (MouseValuesActive != null) MouseValuesActive(this, new MsgArgs1(new object[] { false }));
            Ba_Zentrale.mainloop -= new EventHandler(setTexProperty);
            this.isInLoop = false;
            this.undoHandler.UndoObject = duplicate();
            currentTexSlot = 0;
        }
        else if (MouseValuesActive != null) MouseValuesActive(this, new MsgArgs1(new object[] { true }));
        bool isMovable = (Input.GetMouseButton(2) || Input.GetMouseButton(1));
        // A wheel step of +1 gives a factor of 0.97 (scale shrinks 3%) and -1 gives 1.03. With no
        // wheel input the factor is 1.
        float delta = 1.0f - Input.GetAxis("Mouse ScrollWheel") * 0.03f;
        // X scales only horizontally, Y only vertically, and otherwise both axes scale. The main
        // slot of a Z_HIMMEL material always scales only in x.
        if (Input.GetKey(KeyCode.X) || ( isSpecialMat == specialMaterials.Z_HIMMEL && showSlot == 0) )
        {
            scalevec.x *= delta;
        }
        else if (Input.GetKey(KeyCode.Y))
        {
            scalevec.y *= delta;
        }
        else
        {
            scalevec *= delta;
        }

        #region animation logo
        // Rebuilds the logo animation from the speed stored by setTexSlotValues times the current
        // scale, so the scroll rate follows the zoom.
        if (showSlot == 1)
        {
            this.SetVector("_AnimLogo",new Vector4(logoAnimSpeed.x * scalevec.x, logoAnimSpeed.y * scalevec.y, logoAnimSpeed.z, logoAnimSpeed.w));
        }
        #endregion

        // Moving needs the right or middle button, a collider from the drop, and the cursor ray
        // hitting that collider within 700 units. The main slot of a Z_HIMMEL material is
        // excluded.
        if (dropHit.collider != null)
        {
            if (isMovable)
            {
                if (showSlot == 1 || isSpecialMat != specialMaterials.Z_HIMMEL)
                {
                    RaycastHit mouseHit;
                    if (dropHit.collider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out mouseHit, 700f))
                    {
                        // On the press frame only the anchor is stored, as offset + scale * uv,
                        // and nothing moves.
                        if (Input.GetMouseButtonDown(2) || Input.GetMouseButtonDown(1))
                        {
                            texCoordOnDown = (this.texSlots[currentTexSlot].offsetvec + Vector2.Scale(this.texSlots[showSlot].scalevec, mouseHit.textureCoord));
                            return;
                        }
                        // offset = anchor - scale * uv keeps the pressed texel under the cursor.
                        // Example: offset (0,0), scale (2,2), press uv (0.25,0.25) gives anchor
                        // (0.5,0.5); at uv (0.3,0.25) the offset becomes (-0.1,0), and 0.3*2 - 0.1
                        // is still 0.5.
                        if (showSlot == 0 || Utils.InputHelper.isShiftKey())
                        {
                            this.texSlots[showSlot].setOffsetValueAndScale((texCoordOnDown - Vector2.Scale(this.texSlots[showSlot].scalevec, mouseHit.textureCoord)), false);
                        }
                        else
                        {
                            // Without Shift, the logo is re-centred on the hit point every frame
                            // instead.
                            this.texSlots[showSlot].setOffsetValueAndScale(mouseHit, true);
                        }
                    }
                    // Any frame with a move button held over the collider returns here, so the
                    // wheel scale is not applied on those frames.
                    return;
                }
            }
        }

        // Scaling is centred (through temp_offsetvec) for the logo and for Z_HIMMEL materials;
        // otherwise the current offset is kept and the centred value is recomputed from it.
        this.texSlots[showSlot].doScale(scalevec, ((showSlot != 0) || (isSpecialMat == specialMaterials.Z_HIMMEL)));
    }
    #region Gets/Sets

    internal void resetTo(PRES_Material resetMaterial, bool duplicate)
    {
        this.resetTo(resetMaterial, duplicate, false);
    }

    internal void resetTo(PRES_Material resetMaterial)
    {
        if (resetMaterial == null) return;
        this.resetTo(resetMaterial, false);
    }

    /// <summary>
    /// Copies the slots first and the material properties afterwards. With duplicate true, texture
    /// usage counts are left alone, because a snapshot is not a user. With init true, initialize
    /// reruns on the source material's base material.
    /// </summary>
    internal virtual void resetTo(PRES_Material resetMaterial, bool duplicate, bool init)
    {
        if (resetMaterial == null) return;
        // reset textures
        for (int i = 0; i < TexturePropertyNames.Length; i++)
        {
            string p = TexturePropertyNames[i];
            // resets only known properties
            if (this.HasProperty(p))
            {
                // remove all Textures
                if (texSlots[i].GetTexture() != null && !duplicate)
                {
                    // The old texture's count is released before the slot is overwritten.
                    texSlots[i].GetTexture().UsedCount--;
                }

                // update all texture slots (no change-event!)
                if (resetMaterial.texSlots[i].GetTexture() != null)
                {
                    this.texSlots[i].setTexture(resetMaterial.texSlots[i].GetTexture());
                    if (!duplicate)
                    {
                        this.texSlots[i].GetTexture().UsedCount++;
                    }
                    this.texSlots[i].GetTexture().lastdropFkt = resetMaterial.texSlots[i].GetTexture().lastdropFkt;
                }
                else
                {
                    texSlots[i].reset();
                }
                // The offset and scale come from the source material's properties. doScale runs
                // after setTexture, so it overwrites any aspect-ratio change that setTexture made.
                texSlots[i].offsetvec   = resetMaterial.HasProperty(p) ? resetMaterial.GetTextureOffset(p) : Vector2.zero;
                Vector2 scale           = resetMaterial.HasProperty(p) ? resetMaterial.GetTextureScale(p) : Vector2.one;
                texSlots[i].doScale(scale, false);
            }
        }
        // reset material propertys
        this.CopyPropertiesFromMaterial(resetMaterial.Base_Material);

        if(init)
        {
            initialize(resetMaterial.Base_Material);
        }
    }

    /// <summary>
    /// s must be one of TexturePropertyNames, so that Array.IndexOf finds the matching slot.
    /// </summary>
    internal void SetTextureOffsetFromProp(string s, Vector2 vector2)
    {
        this.SetTextureOffset(s, vector2);
        this.texSlots[Array.IndexOf(TexturePropertyNames, s)].offsetvec = vector2;
    }

    internal void SetTextureScaleFromProp(string s, Vector2 vector2)
    {
        this.SetTextureScale(s, vector2);
        this.texSlots[Array.IndexOf(TexturePropertyNames, s)].scalevec = vector2;
    }

    /// <summary>
    /// Builds a new default-shader wrapper and copies into it with duplicate=true, so no texture
    /// usage counts change. Its category comes from its own constructor, because init stays false.
    /// </summary>
    internal PRES_Material duplicate()
    {
        PRES_Material material = new PRES_Material();
        material.resetTo(this, true);
        return material;
    }
    #endregion

    #region Texture-Wrapper
    /// <summary>
    /// The getter always reads slot 0, while the setter writes to currentTexSlot.
    /// </summary>
    public PRES_Texture2D DnDTexture
    {
        get
        {
            return texSlots[0].GetTexture();
        }
        set
        {
            currDndTex = value;
            if(value!=null)
            {
                // Anisotropic and trilinear filtering are forced on every texture placed here.
                value.anisoLevel = 5;
                value.filterMode = FilterMode.Trilinear;
                if(currentTexSlot == 0) // normal texture
                {
                    // A new main texture resets the tint to white and the lighting to 1, and turns
                    // off reflection when there is no cube map.
                    SetColor("_Color",Color.white);
                    SetFloat("_Lighting",1f);
                    if(HasProperty("_Cube") && GetTexture("_Cube") == null)
                    {
                        SetFloat("_Reflection",0.0f);
                    }
                }
                // The new texture is counted before the old one is released, so assigning the same
                // texture leaves its count unchanged.
                value.UsedCount++;
            }
            if (texSlots[currentTexSlot].GetTexture() != null)
            {
                texSlots[currentTexSlot].GetTexture().UsedCount--;
            }
            texSlots[currentTexSlot].setTexture(value);
        }
    }

    public void setDnDTexture(int slot, PRES_Texture2D tex)
    {
        currentTexSlot = slot;
        DnDTexture = tex;
    }
    
    // Dnd-Hover
    public float getAlphaOnUV(RaycastHit hit)
    {
        // Hidden materials return 0. Transparent, WrapTex-tagged or night-time light materials
        // whose logo alpha is zero or absent return the sum of the main and logo alpha at the hit,
        // which can exceed 1. Light materials by day return 0, and everything else returns 1.
        if (shader == clearShader) return 0.0f;
        if (Base_Material.GetTag("RenderType", true) == "Transparent" || Base_Material.GetTag("WrapTex", false) != "" || (shader == lightShader && Ba_Zentrale.isNight))
        {
            if (!HasProperty("_LogoAlpha") || GetFloat("_LogoAlpha") == 0)
            {
                return texSlots[0].getColorOnUV(hit.textureCoord).a + texSlots[1].getColorOnUV(hit.textureCoord2).a;
            }
        }
        if (shader == lightShader && !Ba_Zentrale.isNight)
        {
            return 0.0f;
        }
        return 1.0f;
    }

    // DnD-Drag&Drop
    public void setDrop(RaycastHit rayHit, MB_DragNDrop.DnDObject dragObject) 
    {
        // Any red hover tint is undone before the drop is handled.
        if (overColor.a > -1)
        {
            this.SetColor("_Color", overColor);
            overColor = new Color(0f, 0f, 0f, -1f);
        }
        // Disabled drops are ignored, except content of type P3_FUNCTION.
        if (isDnDDisabled(dragObject) && dragObject.ContentType != Enums.ContentTypes.P3_FUNCTION)
        {
            return;
        }
        dropHit = rayHit;
        // If a hover preview is active, the first snapshot comes from tempMat, so the preview is
        // not recorded as the original state.
        if (undoHandler == null)
        {
            undoHandler = new UndoHandler<PRES_Material>();
            undoHandler.UndoObject = (this.tempMat != null) ? this.tempMat.duplicate() : this.duplicate();
        }
        // Clearing tempMat keeps a later setDragOver(false) from rolling the drop back; its Unity
        // material is freed as on leaving.
        if (this.tempMat != null) UnityEngine.Object.Destroy(this.tempMat.Base_Material, 0.0f);
        this.tempMat = null;
        switch(dragObject.Function)
        {
            case Functions.NONE:
                // Only marks the material as in the loop; it does not hook mainloop.
                this.isInLoop = true;
                break;
            case Functions.SET_COLOR:
                SetColor("_Color", (Color)dragObject.Content);
                // Recorded as an undo step straight away, because colors start no edit loop.
                undoHandler.UndoObject = this.duplicate();
                break;
            case Functions.SET_TEXTURE:
                // forceLogo or Alt sends the texture to the logo slot instead.
                if (this.forceLogo || Utils.InputHelper.isAltKey()) 
                { 
                    goto case Functions.SET_SPECIAL; 
                }
                currentTexSlot = 0;
                this.DnDTexture = (PRES_Texture2D)dragObject.Content;
                this.DnDTexture.lastdropFkt = dragObject.Function;
                if(matChangedEvent != null) { matChangedEvent(this, "textureChanged"); }
                // Starts the per-frame edit loop on the slot just filled.
                setTexSlotValues(this.currentTexSlot);
                break;
            case Functions.SET_SPECIAL:
                // Only an empty logo slot is centred on the drop point; replacing a logo keeps its
                // placement.
                bool init = texSlots[1].GetTexture() == null;
                this.currentTexSlot = 1;
                this.DnDTexture     = (PRES_Texture2D)dragObject.Content;
                texSlots[1].GetTexture().lastdropFkt = dragObject.Function;
                if(init)
                    texSlots[currentTexSlot].setOffsetValueAndScale(rayHit, true);
                setTexSlotValues(this.currentTexSlot);
                break;
            case Functions.RESET:
                this.reset();
                break;
            case Functions.UNDO:
                if (undoHandler != null)
                    this.resetTo(this.undoHandler.UndoObject);
                break;
            case Functions.REDO:
                if (undoHandler != null)
                    this.resetTo(this.undoHandler.RedoObject);
                break;
            case Functions.EDIT_TEXTURE:
                if (this.forceLogo) 
                {
                    goto case Functions.EDIT_SPECIAL;
                }
                this.setTexSlotValues(0);
                break;
            case Functions.EDIT_SPECIAL:
                this.setTexSlotValues(1);
                break;
            case Functions.HIDE_MATERIAL:
                // Toggles between the clear shader and the shader named in origShadername.
                this.shader = this.shader == clearShader ? Shader.Find(this.origShadername) : clearShader;
                break;
        }
    }

    public void reset()
    {
        if (this.undoHandler != null)
        {
            resetTo(this.undoHandler.ResetObject);
            if (matChangedEvent != null) { matChangedEvent(this, "reset"); }
        }
    }
    /// <summary>
    /// Loads the slot's offset and scale into the working copies, applies them once immediately,
    /// then hooks setTexProperty into mainloop. For the logo, the animation speed is stored divided
    /// by the scale.
    /// </summary>
    public void setTexSlotValues(int currSlot)
    {
        this.currentTexSlot = currSlot;
        offsetvec           = texSlots[currentTexSlot].offsetvec;
        scalevec            = texSlots[currentTexSlot].scalevec;
        if (currSlot == 1)
        {
            logoAnimSpeed.x = GetVector("_AnimLogo").x / scalevec.x;
            logoAnimSpeed.y = GetVector("_AnimLogo").y / scalevec.y;
            logoAnimSpeed.z = GetVector("_AnimLogo").z;
            logoAnimSpeed.w = GetVector("_AnimLogo").w;
        }
        this.setTexProperty();
        this.isInLoop = true;
        Ba_Zentrale.mainloop += new EventHandler(this.setTexProperty);
    }

    private bool isDnDDisabled(MB_DragNDrop.DnDObject dragObject)
    {
        // Splits the enum name on '_'. Single-word functions such as NONE, RESET, UNDO and REDO
        // are never disabled; for SET_TEXTURE, the checked word is "TEXTURE".
        string[] fkt = dragObject.Function.ToString().Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
        if (fkt.Length < 2) return false;
        // Billboard shaders block every two-word function, and NON_EDITABLE does too. SKY blocks
        // SPECIAL and SYMBOL, NON_TEXTURE blocks TEXTURE, and NON_SPECIAL blocks SPECIAL.
        if (shader.name.Contains("Billboard") || ((isSpecialMat == specialMaterials.SKY && (fkt[1] == "SPECIAL" || fkt[1] == "SYMBOL")) ||
             isSpecialMat == specialMaterials.NON_EDITABLE ||
             isSpecialMat == specialMaterials.NON_TEXTURE && fkt[1] == "TEXTURE" ||
             isSpecialMat == specialMaterials.NON_SPECIAL && fkt[1] == "SPECIAL"))
        {
            return true;
        }
        return false;
    }
    // DnD to MaterialSlot
    public void setDragOver(RaycastHit rayHit,MB_DragNDrop.DnDObject dragObject,bool over)
    {
        // A disabled hover marks the drag object disabled and returns; any other call re-enables
        // it.
        if (over && isDnDDisabled(dragObject))
        {
            dragObject.disable(true);
            return;
        }
        else
        {
            dragObject.disable(false);
        }
        // Pressing or releasing left Alt counts as leaving for that frame, so the preview is
        // rolled back and rebuilt on the next frame for the other slot.
        if(Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.LeftAlt))
        {
            over = false;
        }
        if(over)
        {
            // Taken once per hover, so leaving restores the state from before the hover, even
            // though each frame changes the material.
            if(this.tempMat == null)
            {
               this.tempMat = this.duplicate();
            }
            switch(dragObject.Function)
            {
                case Functions.NONE:
                    // The real color is saved only once, before the first red frame.
                    if (overColor.a < 0f)
                    {
                        overColor = this.GetColor("_Color");
                    }
                    this.SetColor("_Color", Color.red);
                    break;
                case Functions.SET_COLOR:
                    SetColor("_Color",(Color)dragObject.Content);
                    break;
                case Functions.SET_TEXTURE:
                    if (this.forceLogo || Utils.InputHelper.isAltKey()) { goto case Functions.SET_SPECIAL; }
                    this.currentTexSlot = 0;
                    // The main texture is centred on the cursor, except on Z_HIMMEL and SKY
                    // materials.
                    if(isSpecialMat!=specialMaterials.Z_HIMMEL && isSpecialMat != specialMaterials.SKY)
                        this.texSlots[currentTexSlot].setOffsetValueAndScale(rayHit, true); 
                    this.DnDTexture = (PRES_Texture2D)dragObject.Content;
                    if (matChangedEvent != null) { matChangedEvent(this, "textureChanged"); }
                    break;
                case Functions.SET_SPECIAL:
                    this.currentTexSlot = 1;
                    this.texSlots[currentTexSlot].setOffsetValueAndScale(rayHit, true); 
                    this.DnDTexture     = (PRES_Texture2D)dragObject.Content;
                    break;
                case Functions.SET_SYMBOL:
                    break;
                // The previews below count texture use, as the restore on leaving does.
                case Functions.RESET:
                    if (undoHandler != null)
                        this.resetTo(this.undoHandler.getLevel(0), false);
                    break;
                case Functions.UNDO:
                    if (undoHandler != null)
                        this.resetTo(this.undoHandler.getLevel(this.undoHandler.getcurrLevel()-1),false);
                    break;
                case Functions.REDO:
                    if (undoHandler != null)
                        this.resetTo(this.undoHandler.getLevel(this.undoHandler.getcurrLevel()+1),false);
                    break;
            }
        }
        else
        {
            // Leaving restores the snapshot, frees its Unity material, and writes back any saved
            // hover color.
            if(tempMat!=null)
            {
                this.resetTo(tempMat);
                UnityEngine.Object.Destroy(this.tempMat.Base_Material, 0.0f);
                this.tempMat = null;
                if (overColor.a > -1)
                {
                    this.SetColor("_Color", overColor);
                    overColor = new Color(0f, 0f, 0f, -1f);
                }
            }
        }
    }
    #endregion

    #region TextureSlot
    /// <summary>
    /// Pairs one shader texture property with its texture and keeps offset and scale in step with
    /// the material. temp_offsetvec holds the offset normalised to scale 1 around the centre
    /// (0.5,0.5).
    /// </summary>
    public class TextureSlot
    {
        private PRES_Material mat;                               // Pointer to Wrapper
        private PRES_Texture2D texture = null;                   // texture object
        public Vector2 scalevec = new Vector2(1.0f,1.0f);       // scale
        public Vector2 offsetvec = Vector2.zero;                // offset
        private Vector2 temp_offsetvec = Vector2.zero;          // tempvars
        private String propertyName = "_MainTex";               // Shader-Property to texture
        /// <summary>
        /// Aspect ratio of the current texture, used to rescale y when the texture is swapped.
        /// </summary>
        private float imgAspectRatio = 1.0f;                    // aspectRatio of texture

        public TextureSlot(PRES_Material _mat, String propName)
        {
            this.mat = _mat;
            this.propertyName = propName;

            // no values set on unknown properties
            if (mat.HasProperty(propertyName))
            {
                // reset offset else its cptr crash
                mat.SetTextureOffset(propertyName, offsetvec);
                // consecutive get from material to handle flip effect
                offsetvec = mat.GetTextureOffset(propertyName);
                scalevec = mat.GetTextureScale(propertyName);

                // An exception is logged and the slot keeps no texture.
                try
                {
                    // clone texture
                    if (mat.GetTexture(propertyName) != null)
                    {
                        Texture2D newTex = mat.GetTexture(propertyName) as Texture2D;
                        if (newTex != null) newTex.anisoLevel = 7;
                        // Only RGB24 and RGBA32 textures are wrapped with their pixels. Other
                        // formats, and textures that are not 2D, get an empty PRES_Texture2D.
                        if (newTex != null && (newTex.format == TextureFormat.RGB24 || newTex.format == TextureFormat.RGBA32))
                        {
                            texture = new PRES_Texture2D(newTex);
                            this.texture.setTexProps(TextureFormat.RGB24, true);
                        }
                        else
                        {
                            texture = new PRES_Texture2D();
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("------------------------------- " + e.Message);
                }
            }
        }

        public string getPropertyName()
        {
            return propertyName;
        }

        /// <summary>
        /// On the main slot of non-panorama, non-SKY, non-Z_HIMMEL materials, y scale is multiplied
        /// by new/old aspect ratio. For example, old ratio 1 and new ratio 1.5 turn y scale 1 into
        /// 1.5. The material only receives this scale on the next doScale. A null texture keeps the
        /// old ratio.
        /// </summary>
        public void setTexture(PRES_Texture2D tex)
        {
            if (tex != null && tex.Base_Texture2D != null)
            {
                if (mat.shader != PRES_Material.panoShader && mat.isSpecialMat != PRES_Material.specialMaterials.Z_HIMMEL && mat.isSpecialMat != PRES_Material.specialMaterials.SKY && propertyName == "_MainTex")
                {
                    this.scalevec.y *= tex.ImgAspectRatio / this.imgAspectRatio;
                }
                this.imgAspectRatio = tex.ImgAspectRatio;
            }
            this.texture = tex;
            if (mat.HasProperty(propertyName))
            {
                mat.SetTexture(propertyName, tex == null ? null : tex.Base_Texture2D);
            }
        }

        public PRES_Texture2D GetTexture()
        {
            return this.texture;
        }

        /// <summary>
        /// With center, offset = (temp - 0.5) * scale + 0.5; without it, temp = (offset - 0.5) /
        /// scale + 0.5. For example, temp x 0.3 at scale 2 gives offset 0.1, and offset 0.1 at
        /// scale 2 gives temp 0.3 again.
        /// </summary>
        public void doScale(Vector2 v, Boolean center)
        {
            this.scalevec = v;
            mat.SetTextureScale(propertyName, this.scalevec);
            if (center)
            {
                this.offsetvec = Vector2.Scale((temp_offsetvec - new Vector2(0.5f, 0.5f)), scalevec) + new Vector2(0.5f, 0.5f);
            }
            mat.SetTextureOffset(propertyName, offsetvec);
            if (!center)
            {
                this.temp_offsetvec = Vector2.Scale((offsetvec - new Vector2(0.5f, 0.5f)), new Vector2(1.0f / v.x, 1.0f / v.y)) + new Vector2(0.5f, 0.5f);
            }
        }

        public void setOffsetValueAndScale(RaycastHit hit, bool center)
        {
            // The logo slot uses the mesh's second UV set.
            Vector2 texCoord = hit.textureCoord;
            if (propertyName == "_LogoTex")
            {
                texCoord = hit.textureCoord2;
            }
            // offset = 0.5 - uv maps the hit point to the texture centre. For example, uv
            // (0.2,0.7) gives offset (0.3,-0.2), and at scale 1 the point maps to 0.5.
            this.setOffsetValueAndScale((Vector2.one / 2) - texCoord, center);
        }

        public void setOffsetValueAndScale(Vector2 v, bool center)
        {
            // Both offsets are set, so a centred doScale recomputes the offset from this value
            // times the current scale.
            this.offsetvec      = v;
            this.temp_offsetvec = v;

            this.doScale(this.scalevec, center);
        }

        /// <summary>
        /// Changes only this object; resetTo writes the scale and offset to the material afterwards
        /// through doScale.
        /// </summary>
        internal void reset()
        {
            this.texture = null;
            this.scalevec = new Vector2(1.0f, 1.0f);
            this.offsetvec = Vector2.zero;
            this.imgAspectRatio = 1.0f;
        }

        public Color getColorOnUV(Vector2 textureCoord)
        {
            Texture2D currTex = null;
            if (this.texture != null)
            {
                currTex = this.texture.Base_Texture2D;
            }
            // Non-logo slots without their own texture fall back to the material's main texture.
            if (currTex == null && propertyName != "_LogoTex" && mat.Base_Material.mainTexture != null)
            {
                currTex = (Texture2D)mat.Base_Material.mainTexture;
            }
            if (currTex != null && isRedable(currTex))
            {
                // Applies the slot's tiling and offset the same way the material maps the UV.
                Vector2 mappedCoord = new Vector2(textureCoord.x * scalevec.x + offsetvec.x, textureCoord.y * scalevec.y + offsetvec.y);
                if(propertyName ==  "_LogoTex")
                {
                    // Outside the _WrapLogo bounds (x maximum, y minimum, z maximum, w minimum),
                    // the logo counts as transparent.
                    if(mappedCoord.x > mat.GetVector("_WrapLogo").x || mappedCoord.x < mat.GetVector("_WrapLogo").y
                        || mappedCoord.y > mat.GetVector("_WrapLogo").z || mappedCoord.y < mat.GetVector("_WrapLogo").w)
                    {
                        return Color.clear;
                    }
                }
                // WrapTex tags containing _V or _H also clip the texture vertically or
                // horizontally against _WrapTex.
                if(mat.GetTag("WrapTex",false).Contains("_V"))
                {
                    if(mappedCoord.y > mat.GetVector("_WrapTex").z || mappedCoord.y < mat.GetVector("_WrapTex").w)
                    {
                        return Color.clear;
                    }
                }
                if(mat.GetTag("WrapTex",false).Contains("_H"))
                {
                    if(mappedCoord.x > mat.GetVector("_WrapTex").x || mappedCoord.x < mat.GetVector("_WrapTex").y)
                    {
                        return Color.clear;
                    }
                }
                return currTex.GetPixelBilinear(mappedCoord.x, mappedCoord.y);
            }
            else
            {
                // Without a readable texture, the logo counts as transparent and other slots as
                // opaque white.
                if (propertyName ==  "_LogoTex") return Color.clear;
                return Color.white;
            }
        }

        private bool isRedable(Texture2D tex)
        {
            try
            {
                // GetPixel throws for textures that are not CPU-readable, so a one-pixel probe
                // decides readability.
                tex.GetPixel(0, 0);
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
        
    }
    #endregion

    public void destroy()
    {
        // allowDestroyingAssets is true, so this destroys the material even when it is an asset.
        UnityEngine.Object.DestroyImmediate(this.Base_Material, true);
    }
}
