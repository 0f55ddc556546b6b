/*
 * Draws two buttons at the top-right of the screen with Unity's immediate-mode GUI. A click is
 * turned into a function-call message raised through MenueSelectionEvt; setInvisible hides the
 * buttons.
 */
using System;
using UnityEngine;
using Utils;
using Enums;



public class PlayerMenue : MonoBehaviour, IMenue
{
  private Ba_Zentrale zentrale;
  /// <summary>
  /// Reused for every GUI pass; ret is cleared at the start of each pass so that only a click in
  /// the current pass is sent.
  /// </summary>
  MsgArgs1 args1 = new MsgArgs1();
  private GUISkin skin;

  private bool invisible = false;
  private void Awake() { zentrale = Ba_Zentrale.getInstance(); }
  private event EventHandler<MsgArgs1> menueSelectionHandlers;
  public event EventHandler<MsgArgs1> MenueSelectionEvt
  {
    add { menueSelectionHandlers += value; }
    remove { menueSelectionHandlers -= value; }
  }
  /// <summary>
  /// Forwards only when there are subscribers and an argument to send.
  /// </summary>
  private void HandleFmOK(object sender, MsgArgs1 e) { if (menueSelectionHandlers != null && e != null) menueSelectionHandlers(sender, e); }

  public void OnGUI()
  {
    // The skin is set before the invisibility check, so it is applied even while the buttons are
    // hidden.
    GUI.skin = skin;
    if (invisible) return;

    args1.ret = null;

    if (GUI.Button(new Rect(Screen.width - 100, 0, 100, 20), Ba_TextFromCSV.getMsgText("viewpoints")))
    {
      // The payload is the function to call, a key, an empty string and false.
      args1.ret = new System.Object[] { Functioncall.NEXT, "viewpoints", "", false };
    }

    if (GUI.Button(new Rect(Screen.width - 205, 0, 100, 20), Ba_TextFromCSV.getMsgText("Night/Day")))
    {
      args1.ret = new System.Object[] { Functioncall.DAY_NIGHT, "night/day", "", false };
    }

    if (args1.ret != null) HandleFmOK(this, args1);

  }

  public void setInvisible(bool b)
  {
    invisible = b;
  }

  public void setSkin(GUISkin _skin)
  {
    this.skin = _skin;
  }
}
