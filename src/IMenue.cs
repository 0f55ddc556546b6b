/*
 * Contract for menus that raise a selection event and can be hidden or given a GUI skin.
 */
using UnityEngine;
using System;
using Utils;

public interface IMenue {
	event EventHandler<MsgArgs1> MenueSelectionEvt;
	void setInvisible (bool b);
	void setSkin (GUISkin skin);
}
