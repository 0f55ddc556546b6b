/*
 * Drives the preview's edit mode: it wires scene planes up as drag sources, turns mouse input into
 * drags, scrolling and hover previews, and applies drops. Start looks up the scene objects and
 * must run before Update, which stays idle until enable(true) and disable(false) have both been
 * called. A left press raycasts through the preview camera and either scrolls the image row or
 * symbol collection, or loads the clicked plane's DnDObject into the drag cube. While dragging,
 * castSymbol raycasts from the main camera for a PresenterObject_Geometry target, and release
 * hands the payload to it through setDrop. The static drag, dragObject and DragActive members
 * expose the drag state to other classes, and the color textures are rebuilt on drops onto the
 * color planes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Enums;
using MB_DragNDrop;
using Utils;

public class PresEditmode : MonoBehaviour {

    private Transform tr;
    private Camera prevCam;
    /// <summary>
    /// castSymbol writes dropHit and Update passes it on to setDragOver and setDrop, so both read
    /// the same hit.
    /// </summary>
    private RaycastHit dropHit, dragHit;
    private GameObject dragCube, dragCubeTransform;
    /// <summary>
    /// Seconds the cursor must rest on an image plane before the enlarged preview appears.
    /// </summary>
    public float mouseDelay = 0.5f;

    Dictionary<string, Transform> positions = new Dictionary<string, Transform>();

    private GameObject moveTrans;
    private int hitMask_buttonUp;
    private int hitMask_castSymbol;
    private GameObject colorPlane, colorTable, editPlane_0, editPlane_1, editPlane_2, resetPlane_0, resetPlane_1, resetPlane_2, imgPreview, previewBgr, imgScale, symbolCollection, symbolBlende;

    /// <summary>
    /// After Start this holds only userTextureRow; activeImgRowInd indexes it and is set by
    /// setImgageRow.
    /// </summary>
    private PresObjectRow[] imgRows;
    private PresObjectRow userTextureRow;
    private PresObjectRow userGeomRow;
    private PresObjectRow fktRow;
    private int activeImgRowInd;

    private Color[] maincolors = new Color[7] { Color.red, new Color(1f, 1f, 0f), Color.green, Color.cyan, Color.blue, Color.magenta, Color.red };
    Color gray = Color.gray;

    /// <summary>
    /// Static backing delegate for DragActive. It is raised on drag start and end, on the
    /// alternative navigation key, and in enable.
    /// </summary>
    private static EventHandler<MsgArgs1> dragActiveHandlers;
    /// <summary>
    /// -1 means the latest cast got no part id from setSymbolToId; release binds a symbol only when
    /// it is above -1.
    /// </summary>
    private int lastRayCollID = -1;

    /// <summary>
    /// apso is the target under the cursor this frame and last_apso the one from the frame before.
    /// A drop needs both to match, so a target must be held for more than one frame.
    /// </summary>
    private PresenterObject_Geometry apso, last_apso;
    /// <summary>
    /// Hides the inherited Behaviour.enabled, so setting it does not stop Unity from calling
    /// Update; Update checks it itself.
    /// </summary>
    new private bool enabled;

    public static event EventHandler<MsgArgs1> DragActive
    {
        add { dragActiveHandlers += value; }
        remove { dragActiveHandlers -= value; }
    }
    void Start()
    {
        Debug.Log("----------------Start PresEditmode");
        hitMask_buttonUp = 256 + 512;
        hitMask_castSymbol = 6574097;
        // The preview camera is used for every UI raycast, while targets in the scene are cast
        // from the main camera.
        prevCam = GameObject.Find("PreviewCamera").camera;

        colorPlane = createFktPlane("ColorPlane", Functions.SET_COLOR);
        colorTable = createFktPlane("ColorTable", Functions.SET_COLOR);
        // On this first call the table does not exist yet, so the hue table is built and the color
        // and coordinate arguments are ignored.
        colorTable.renderer.sharedMaterial.mainTexture = setColorTable(Color.blue, new Vector2(.6f, .6f));

        previewBgr = GameObject.Find("PreviewBlende_bgr");
        symbolBlende = GameObject.Find("PreviewBlende_symb");

        editPlane_0 = createFktPlane("EditPlane_0", Functions.EDIT_TEXTURE);
        editPlane_1 = createFktPlane("EditPlane_1", Functions.EDIT_SPECIAL);
        editPlane_2 = createFktPlane("EditPlane_2", Functions.NONE);
        Destroy(editPlane_2, .0f);

        imgPreview = GameObject.Find("imgPreview");
        imgPreview.renderer.sharedMaterial.color = new Color(.75f, .75f, .75f, 1f);

        resetPlane_0 = createFktPlane("ResetPlane_0", Functions.RESET);
        resetPlane_1 = createFktPlane("ResetPlane_1", Functions.UNDO);
        resetPlane_2 = createFktPlane("ResetPlane_2", Functions.REDO);
        imgScale = GameObject.Find("ImgScale");
        symbolCollection = GameObject.Find("SymbolCollection");
        dragCubeTransform = GameObject.Find("DragCube");
        dragCube = GameObject.Find("DragCubePlane");
        dragCube.AddComponent<MB_DragNDrop.MB_DragNDrop>();

        // Initial build with blue at (.6,.6): row = (int)(.6*4) = 2, so the blue-to-black/white
        // ramp row is filled, and row 0 fades blue toward Color.gray.
        colorPlane.renderer.sharedMaterial.mainTexture = setColorTexture(Color.blue, new Vector2(.6f, .6f));
        colorPlane.renderer.sharedMaterial.mainTexture.name = "$$_colorPlane";

        // Needs imgScale and dragCubeTransform, which are found above.
        setImgSize(null, new EventArgs());
        userTextureRow = new GameObject().AddComponent<PresObjectRow>().INIT(ContentTypes.COLOR, Utils.ApplicationStatus.userPaths[0], imgScale);
        imgRows = new PresObjectRow[] { userTextureRow };
        OptionsMenue.screenChanged += setImgSize;

        // Payload with no function and red content, shown as hover feedback before the rest delay
        // has passed.
        overOnlydragObject = new DnDObject(Functions.NONE);
        overOnlydragObject.Content = Color.red;
        Debug.Log("----------------Startend PresEditmode");
    }

    /// <summary>
    /// Expects an object of that name in the scene, gives it a drag-and-drop component with the
    /// given function and returns it.
    /// </summary>
    GameObject createFktPlane(string objectName, Functions fkt)
    {
        GameObject g = GameObject.Find(objectName);
        g.AddComponent<MB_DragNDrop.MB_DragNDrop>().INIT(fkt);
        return g;
    }
    public void OnEnable()
    {

    }

    void Update()
    {
        // disabled starts true, so nothing happens until disable(false) is called as well as
        // enable(true).
        if (!enabled || disabled)
            return;

        // While the navigation key is held, listeners are told each frame that no drag is active,
        // and all mouse handling is skipped.
        if (Input.GetKey(ApplicationStatus.altNaviKC))
        {
            if (dragActiveHandlers != null)
                dragActiveHandlers(this, new MsgArgs1(false));
            return;
        }

        if (Input.GetMouseButtonDown(0)) //LEFTBUTTON PRESSED
        {
            imgPreview.renderer.enabled = false;
            previewBgr.renderer.enabled = false;
            // Resets the hover timer so the enlarged preview restarts its delay after a click.
            mousetime = 0;
            Ray ray = prevCam.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out dragHit, 100, 512 + 1048576))
            {
                // Pressing on the blende's _img part, or in the top fifth of the screen, scrolls
                // the active image row. Anywhere else on the blende clears moveTrans. With a
                // screen 1000 high, y = 850 gives .85 > .8, so the row scrolls.
                if (dragHit.collider.name.StartsWith("PreviewBlende")) //INSIDE BLENDE
                {
                    if (drag)
                        return;
                    if (dragHit.collider.name.EndsWith("_img") || Input.mousePosition.y / Screen.height > .8) /// HIER IST DIE HORIZONTAL OBERE GRENZE
                    {
                        isDrag(imgRows[activeImgRowInd].gameObject);
                    }
                    else
                    {
                        isDrag(null);
                    }
                    return;
                }
                dragObject = dragHit.collider.GetComponent<MB_DragNDrop.MB_DragNDrop>().getDnDObject();
                // The cube is reset to a quarter size on each pick; a SET_TEXTURE source scales it
                // by its plane's scale so the cube follows the image's proportions.
                dragCubeTransform.transform.localScale = Vector3.one * .25f;
                if (dragObject.Function == Functions.SET_COLOR)
                {
                    // The payload carries the exact pixel color under the click.
                    dragObject.Content = getPixColorFromHit(dragHit);
                    dragCube.GetComponent<MB_DragNDrop.MB_DragNDrop>().setDnDObject(dragObject);
                }
                else
                {
                    Vector3 planeScale = dragHit.collider.transform.localScale;
                    dragCube.GetComponent<MB_DragNDrop.MB_DragNDrop>().setDnDObject(dragObject);
                    if (dragObject.Function == Functions.SET_TEXTURE)
                        dragCubeTransform.transform.localScale = planeScale * .25f;
                }

                isDrag(dragCubeTransform);
            }
        }
        else if (drag) //####################################### */IS DRAG */##################################################
        {
            // A hit on the UI layers means the cursor is over the UI. Releasing there onto
            // colorPlane or colorTable writes the dragged color at the hit UV.
            Ray ray = prevCam.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out dropHit, 3000, hitMask_buttonUp))
            {
                if (dropHit.collider.gameObject.layer == (int)Layers.Preview_NonHit && Input.GetMouseButtonUp(0))
                {
                    if (dropHit.collider.gameObject == colorPlane)
                        setColorTexture((Color)dragObject.Content, dropHit.textureCoord);
                    else if (dropHit.collider.gameObject == colorTable)
                        setColorTable((Color)dragObject.Content, dropHit.textureCoord);
                }
                // Clears the last highlight, and nulling apso keeps the release branch below from
                // dropping onto a scene target.
                resetDragOver();
                apso = null;
            }
            else if (dragObject == null) //MOUSE OVER IMAGE SECTION #################################  overOnly
            {
                // With no payload, the hover-only object is used as the drag payload.
                dragObject = overOnlydragObject;
                resetDragOver();
            }
            else
            {
                bool rested = InputHelper.getMouseDelay(.4f);
                castSymbol(Camera.mainCamera.ScreenPointToRay(Input.mousePosition), 0);
                // On the same target as the frame before, the hover payload shows until rested or
                // ignoreDelay is true; then the real payload shows and ignoreDelay keeps it shown.
                // A new target clears the old highlight, is remembered, and resets ignoreDelay.
                if (apso != null)
                {
                    if (last_apso == apso)
                        if (!rested && !ignoreDelay)
                            apso.setDragOver(dropHit, overOnlydragObject, true);
                        else
                        {
                            apso.setDragOver(dropHit, dragObject, true);
                            ignoreDelay = true;
                        }
                    else
                    {
                        resetDragOver();
                        last_apso = apso;
                        ignoreDelay = false;
                    }
                }
                else
                {
                    // With no target under the cursor, the old highlight is cleared and the
                    // payload is disabled.
                    resetDragOver();
                    if (apso == null)
                        dragObject.disable(true);
                }
            }


            if (Input.GetMouseButtonUp(0))
            {
                if (apso != null && last_apso == apso && dragObject != null)
                {
                    // Only functions whose enum name starts with SET_ or EDIT_ (for example
                    // SET_COLOR) bind a symbol to the part id found by castSymbol before the drop.
                    if (lastRayCollID > -1)
                        if (dragObject.Function.ToString().StartsWith("SET_") || dragObject.Function.ToString().StartsWith("EDIT_"))
                            apso.setSymbolToIDTransform(lastRayCollID);
                    apso.setDrop(dropHit, dragObject);
                    ApplicationStatus.isSaved = false;

                }
                // Release always ends the drag, dropped or not; isDrag(null) clears moveTrans and
                // notifies listeners.
                apso = last_apso = null;
                isDrag(null);
            }
        }
        // While the button is held, moveTrans moves. The drag cube follows the cursor just past
        // the near clip plane, the symbol collection slides by mouse X times .2, and anything else
        // scrolls the active image row scaled by screenSizeFactor.
        if (Input.GetMouseButton(0)) //######################################## dragging images
        {
            if (moveTrans == null)
                return;
            if (moveTrans == dragCubeTransform)
            {
                moveTrans.transform.position = prevCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, prevCam.nearClipPlane + .01f));
            }
            else if (moveTrans == symbolCollection)
            {
                moveTrans.transform.Translate(new Vector3(Input.GetAxis("Mouse X") * .2f, 0f));
            }
            else
            {
                imgRows[activeImgRowInd].translateX(Input.GetAxis("Mouse X") * screenSizeFactor);
            }
        }
        else if (!Input.GetMouseButton(0))
        {
            // With the button up, resting on an image plane shows its enlarged preview.
            Ray ray = prevCam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100, 512))
            {
                if (hit.collider.gameObject.GetComponent<PresImagePlane>() != null)
                {
                    // A squared distance above 2 means the cursor moved more than about 1.41
                    // pixels.
                    if (Vector2.SqrMagnitude(Input.mousePosition - lastMP) > 1 * 1 * 2) //BORDER 1pixel
                    {
                        lastMP = Input.mousePosition;
                        // The timer resets only while below the delay, so small moves don't hide a
                        // preview that is already shown.
                        if (mousetime < mouseDelay)
                            mousetime = 0;
                    }
                    else
                        mousetime += Time.deltaTime;
                    if (mousetime < mouseDelay)
                    {
                        return;
                    }
                    imgPreview.renderer.sharedMaterial.mainTexture = hit.transform.renderer.sharedMaterial.mainTexture;
                    imgPreview.renderer.enabled = true;
                    previewBgr.renderer.enabled = true;

                    // The preview keeps the plane's aspect: an x/z scale of 1.5 gives a width of
                    // .3 against a depth of .2.
                    float aspect = hit.collider.transform.localScale.x / hit.collider.transform.localScale.z;
                    imgPreview.transform.localScale = new Vector3(aspect * .2f, 1, .2f);
                    // Cancels a pending hide so a visible preview stays while the cursor is back
                    // on a plane.
                    StopCoroutine("hidePrevImg");
                }
                else if (imgPreview.renderer.enabled)
                {
                    StartCoroutine("hidePrevImg");
                }
            }
        }
    }

    /// <summary>
    /// Sends an empty hit with active=false to the last target to clear its drag-over state.
    /// </summary>
    private void resetDragOver()
    {
        if (last_apso != null)
            last_apso.setDragOver(new RaycastHit(), dragObject, false);
    }

    /// <summary>
    /// Casts at most 10 rays. A geometry hit sets apso, and a hit without geometry sets apso to
    /// null. Each re-cast starts just past the previous hit point, so the same surface is not hit
    /// again.
    /// </summary>
    void castSymbol(Ray ray, int shotCount)
    {
        if (shotCount < 10 && Physics.Raycast(ray, out dropHit, 3000f, hitMask_castSymbol))
        {
            lastRayCollID = -1;
            apso = dropHit.collider.GetComponent<PresenterObject_Geometry>();
            if (apso == null)
                return;
            Vector3 p = dropHit.point;
            if (apso.isRayCollision)
            {
                // setSymbolToId can clear the hit's collider; the ray then continues past this
                // point for another part, and what it meets there, or nothing, is the target.
                lastRayCollID = apso.setSymbolToId(ref dropHit, ray);
                if (dropHit.collider == null)
                {
                    apso = null;
                    castSymbol(new Ray(p + ray.direction.normalized * .0001f, ray.direction), ++shotCount);
                    return;
                }
                else
                    apso = dropHit.collider.GetComponent<PresenterObject_Geometry>();
            }
            // Passes through nearly transparent surfaces (alpha below .2 at the hit UV) unless the
            // payload hides materials or shadows. The check runs only on a new target, a color
            // drag, or before the rest delay has passed.
            if (last_apso != apso || dragObject.Function == Functions.SET_COLOR || !ignoreDelay)
                if (apso.P_Material.getAlphaOnUV(dropHit) < .2f && dragObject.Function != Functions.HIDE_MATERIAL && dragObject.Function != Functions.HIDE_SHADOW)
                {
                    castSymbol(new Ray(p + ray.direction.normalized * .001f, ray.direction), ++shotCount);
                }
        }
    }
    bool ignoreDelay = false;
    public static bool drag = false;
    public static float screenSizeFactor = .1f;
    private DnDObject overOnlydragObject;
    public static DnDObject dragObject;
    private Vector3 lastMP = new Vector3();
    private float mousetime = 0;
    /// <summary>
    /// Hides the preview after .25 s and the end of that frame, then after another .5 s resets the
    /// timer so the next hover waits the full delay.
    /// </summary>
    IEnumerator hidePrevImg()
    {
        yield return new WaitForSeconds(.25f);
        yield return new WaitForEndOfFrame();
        imgPreview.renderer.enabled = false;
        previewBgr.renderer.enabled = false;
        yield return new WaitForSeconds(.5f);
        mousetime = 0;
    }
    ///## SET COLOR

    private Vector2 pixelUV;
    private Texture2D ColorTableTex;
    private Texture2D ColorTex;
    private bool stretchColor;
    /// <summary>
    /// UV times texture size, truncated. On a 64x4 texture, UV (.5,.6) gives (32, 2.4), which is
    /// pixel (32,2). The hit's main texture must be a Texture2D.
    /// </summary>
    Color getPixColorFromHit(RaycastHit hit)
    {
        Texture2D texture = hit.transform.renderer.sharedMaterial.mainTexture as Texture2D;
        pixelUV = hit.textureCoord;
        pixelUV.x *= texture.width;
        pixelUV.y *= texture.height;
        return texture.GetPixel((int)pixelUV.x, (int)pixelUV.y);
    }

    /// <summary>
    /// The first call builds a 4x4 point-filtered hue table; later calls set a single cell, for
    /// example UV (.6,.6) gives cell (2,2). Cell q=5 has hue 1.875, which lerps from yellow toward
    /// green by .875.
    /// </summary>
    public Texture2D setColorTable(Vector4 c, Vector2 txCoord)
    {
        if (ColorTableTex == null)
        {
            ColorTableTex = new Texture2D(4, 4, TextureFormat.RGB24, false);
            ColorTableTex.name = "$$_colorTable";
            ColorTableTex.filterMode = UnityEngine.FilterMode.Point;
            Color[] cells = new Color[ColorTableTex.width * ColorTableTex.height];
            for (int q = 0; q < cells.Length; q++)
            {
                // hue runs from 0 to 5.625 over the 16 cells, so Ceil never reaches past index 6 of
                // maincolors, the red that closes the hue circle.
                float hue = (float)q / cells.Length * 6f;
                cells[q] = Vector4.Lerp(maincolors[(int)Mathf.Floor(hue)], maincolors[(int)Mathf.Ceil(hue)], hue % 1f);
            }
            ColorTableTex.SetPixels(cells);
        }
        else
            ColorTableTex.SetPixel((int)(txCoord.x * ColorTableTex.width), (int)(txCoord.y * ColorTableTex.height), c);
        ColorTableTex.Apply();
        return ColorTableTex;
    }
    /// <summary>
    /// Both table accessors need the table built in Start; the array has 16 colors.
    /// </summary>
    public Color[] getColorTable()
    {
        return ColorTableTex.GetPixels();
    }
    public void setColorTable(Color[] colors)
    {
        ColorTableTex.SetPixels(colors);
        ColorTableTex.Apply();
    }
    /// <summary>
    /// Rebuilds a 64x4 picker. Row 3 holds black, white and then a gray ramp; row 2 holds the hue
    /// rainbow. Row 1 runs black, color, white, and is rebuilt only when row 2 is clicked. Row 0
    /// fades the color to gray and is rebuilt unless row 0 itself is clicked. Rows left unchanged
    /// keep their pixels through GetPixel.
    /// </summary>
    public Texture2D setColorTexture(Vector4 c, Vector2 txCoord) //GET COORD ON PLAIN & SET PIXELS
    {
        if (ColorTex == null)
        {
            ColorTex = new Texture2D(64, 4, TextureFormat.RGB24, false);
        }
        Color[] blackWhite = new Color[2] { Color.black, Color.white };
        // UV y below .25 gives row 0, up to row 3 at the top.
        int row = (int)(txCoord.y * ColorTex.height);
        int segment = (int)(txCoord.x * maincolors.Length - 1f);
        // Shift-clicking the hue row toggles a zoom onto two segments starting at the clicked one; any other
        // click turns it off.
        if (row == 2 && Input.GetKey(KeyCode.LeftShift))
            stretchColor = !stretchColor;
        else
            stretchColor = false;
        // Six hue segments span the width normally, or two in zoom. Min(segment, 4) keeps Ceil(g)
        // within index 6.
        int scale = stretchColor ? 2 : maincolors.Length - 1;
        ColorTex.filterMode = UnityEngine.FilterMode.Point;
        ColorTex.wrapMode = TextureWrapMode.Clamp;
        Vector4 rainbow = Vector4.one;
        int cw = ColorTex.width;
        int ch = ColorTex.height;
        for (int i = 0; i < cw; i++)
        {
            // u = i/65, so u never reaches 1. For i=63 at scale 6, g = 5.815, which lerps magenta
            // toward red.
            float u = (float)i / (cw + 1);
            float g = i / ((float)(cw + 1) / scale) + (stretchColor ? Mathf.Min(segment, maincolors.Length - 3) : 0);
            rainbow = Vector4.Lerp(maincolors[(int)Mathf.Floor(g)], maincolors[(int)Mathf.Ceil(g)], u * scale % 1f);
            for (int j = 0; j < ch; j++)
            {
                Color pixel = ColorTex.GetPixel(i, j);
                if (j == 3)
                {
                    if (u < .1f) pixel = Color.black;
                    else if (u < .2f) pixel = Color.white;
                    else pixel = Color.Lerp(blackWhite[0], blackWhite[1], (u - .2f) / .8f);
                }
                else if (j == 2)
                {
                    pixel = rainbow;
                }
                else if (j == 1)
                {
                    float k = (float)Math.Round(u);
                    if (row == 2)
                        pixel = Color.Lerp((Color)c, blackWhite[(int)k], Mathf.Abs(u * 2f - 1f));
                }
                else
                {
                    // Vector4 magnitude minus one: blue (0,0,1,1) gives about .414.
                    float grayValue = c.magnitude - 1;
                    if (row == 1)
                    {
                        gray = new Color(grayValue, grayValue, grayValue);
                    }
                    if(row != 0)
                    pixel = Color.Lerp((Color)c, gray, u);
                }
                ColorTex.SetPixel(i, j, pixel);
            }
        }
        ColorTex.Apply(false);
        return ColorTex;
    }
    /// <summary>
    /// Only the drag cube counts as a drag; scrolling sets moveTrans but leaves drag false. The
    /// cube renderer is shown only while dragging.
    /// </summary>
    protected void isDrag(GameObject target)
    {
        drag = target == dragCubeTransform;
        dragCube.GetComponentInChildren(typeof(Renderer)).renderer.enabled = drag;
        moveTrans = target;
        if (dragActiveHandlers != null)
            dragActiveHandlers(this, new MsgArgs1(target != null, target == dragCubeTransform));
    }
    /// <summary>
    /// The chosen row loads the folder, while every other row gets an empty folder; each load runs
    /// as a coroutine.
    /// </summary>
    public void setImgageRow(int row, string folder, bool subdir, Functions fkt) //### instantiate imgRow
    {
        activeImgRowInd = row;
        for (int i = 0; i < imgRows.Length; ++i)
        {
            if (i == row)
            {
                StartCoroutine(imgRows[i].createImgPlanes(folder, subdir, fkt));
            }
            else
                StartCoroutine(imgRows[i].createImgPlanes("", subdir, fkt));
        }
    }
    public void updateCurrImageRow()
    {
        imgRows[activeImgRowInd].updateRow();
    }
    internal object addTextureFromBin(object tex)
    {
        return userTextureRow.addItem(tex);
    }
    internal void removeTexturesFromBin()
    {
        userTextureRow.removeInterntextures();
    }
    internal PRES_Texture2D getTextureFromRow(string filename)
    {
        return userTextureRow.getTextureFromItem(filename);
    }
    /// <summary>
    /// Example: with a screen 1000 high, 25/1000 gives .025. The same factor scales row scrolling
    /// in Update.
    /// </summary>
    internal void setImgSize(object sender, EventArgs args)
    {
        float sizeofImage = 2.5f;
        screenSizeFactor = 10f * sizeofImage / Screen.height;
        imgScale.transform.localScale = new Vector3(screenSizeFactor, screenSizeFactor, 1);
        dragCubeTransform.transform.localScale = new Vector3(.25f, .25f, 1);
    }
    /// <summary>
    /// Toggles the preview camera with the flag and tells listeners no drag is active.
    /// </summary>
    public void enable(bool b)
    {
        enabled = b;
        if (prevCam)
            prevCam.enabled = b;
        if (dragActiveHandlers != null)
            dragActiveHandlers(this, new MsgArgs1(false));
    }
    public void disable(bool b)
    {
        disabled = b;
    }

    private bool disabled = true;
}
