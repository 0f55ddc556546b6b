/*
 * Base for menu windows drawn with Unity's immediate-mode GUI: run shows the window with a title,
 * and OnGUI then draws it on every GUI event while show is true. DoMyWindow lays out the
 * overridable OpenFileWindow body and makes the top strip draggable. The static MouseOverMenue
 * event fires when the cursor enters or leaves a window, and close hides it, raises a final
 * mouse-out and then raises closed.
 */
using UnityEngine;

/// <summary>
/// Basis Klasse für Menüs die in das Interactionmenü eingebaut werden
/// </summary>
public abstract class MenueWindow_abstract : MonoBehaviour {

    public GUISkin skin;
    public Ba_Zentrale zentrale;
    public Rect winRect = new Rect(110, 30, 100, 50);
    public bool show = false;
    public string titel;
    internal string menuetitle;
    internal int winID = 0;
    /// <summary>
    /// Static, so every subscriber hears enter and leave changes from all open windows.
    /// </summary>
    private static System.EventHandler<Utils.MsgArgs1> mouseOverMenueHandlers;

    internal virtual void Start()
    {
        skin = Utils.ApplicationStatus.skin;
    }

    internal void setMenuetitle(string s)
    {
        menuetitle = s;
    }

    internal void run(bool _show, string _titel)
    {
        // Shrinking to 120x50 lets GUILayout.Window regrow the window to fit its current content.
        winRect = new Rect(winRect.x, winRect.y, 120, 50);
        show = _show;
        titel = _titel;
        setMenuetitle(_titel);
    }


    public static event System.EventHandler<Utils.MsgArgs1> MouseOverMenue
    {
        add
        {
            mouseOverMenueHandlers += value;
        }
        remove
        {
            mouseOverMenueHandlers -= value;
        }
    }

    private bool mouseOver = false;
    private void OnGUI()
    {
        if (!show) return;

        GUI.skin = skin;

        //set MessageWindow in center every redraw, should be enough since MessageWindow is mostly modal
        if (GetType().Equals(typeof(MessageWindow)))
        {
            winRect.x = Screen.width / 2 - (winRect.width / 2f);
            winRect.y = Screen.height / 2 - (winRect.height / 2f);
        }

        winRect = GUILayout.Window(winID, winRect, DoMyWindow, menuetitle, GUI.skin.GetStyle("window"));

        //Event for MouseOver that turns off gaze-fadein. access via AnnotationMain.cs
        Vector3 mp = Input.mousePosition;
        // Input.mousePosition starts at the bottom left and GUI rects at the top left, so with a
        // screen height of 1080, y = 1000 becomes 80.
        mp.y = Screen.height - mp.y;
        // Fires only when the state flips, not on every redraw.
        if (mouseOver != winRect.Contains(mp))
        {
            mouseOver = winRect.Contains(mp);
            if (mouseOverMenueHandlers != null)
            {
                mouseOverMenueHandlers.Invoke(this, new Utils.MsgArgs1(mouseOver));
            }
        }
    }

    public event System.EventHandler guiChanged;

    private void DoMyWindow(int windowID)
    {
        // Windows with an ID above 99 are raised and focused on every draw.
        if (winID > 99)
        {
            GUI.BringWindowToFront(windowID);
            GUI.FocusWindow(windowID);
        }
        OpenFileWindow();
        // The drag strip is the top 40 pixels; the width of 10000 covers a window of any size.
        GUI.DragWindow(new Rect(0, 0, 10000, 40));


        if (GUI.changed)
        {
            if (guiChanged != null)
            {
                guiChanged.Invoke(this, new System.EventArgs());
            }
            winRect = new Rect(winRect.x, winRect.y, 120, 50);
        }
    }

    internal virtual void OpenFileWindow()
    {
        GUILayout.Space(5);

        GUILayout.Space(5);
    }

    public event System.EventHandler closed;

    internal virtual void close() {
        if (mouseOverMenueHandlers != null)
        {
            // Sends false so listeners do not keep a mouse-over state once the window is hidden.
            mouseOverMenueHandlers.Invoke(this, new Utils.MsgArgs1(false));
        }
        show = false;
        if (closed != null)
        {
            closed.Invoke(this, null);
        }
    }
}
