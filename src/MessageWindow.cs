/*
 * Shows a message as a GUI window with either an OK button or yes, no and cancel buttons, and
 * reports the pressed button to subscribers. INIT sets the window id, title and message;
 * OpenFileWindow lays out the label and buttons, and a press stores the choice in args and calls
 * close, which raises MessageReturn and then destroys the hosting GameObject.
 */
using System;
using UnityEngine;
using Utils;


/*
 * shows a message window with ok or yes/no/cancel buttons.
 * 
 *  Ba_Message.show_OK("custom message");
 * 
 */
public class MessageWindow : MenueWindow_abstract {

	string msgText="";
	private MsgArgs args = new MsgArgs();
	public event System.EventHandler<MsgArgs> MessageReturn;
	int msgType;


	internal MessageWindow INIT(string s,int t,int wincounter) {
		winID = wincounter;
		run(true, Ba_TextFromCSV.getMsgText("Info"));
		msgText = s;
		msgType = t;
		return this;
	}
	internal override void OpenFileWindow() {
		base.OpenFileWindow();
		GUILayout.BeginVertical();
		// msgText is used as a lookup key, so the label shows the text found for it.
		GUILayout.Label(Ba_TextFromCSV.getMsgText(msgText));
		GUILayout.Space(5);
		GUILayout.EndVertical();
		GUILayout.BeginHorizontal();
		// Type 0 gives only OK; any other value gives yes, no and cancel.
		if (msgType == 0) {
			if (GUILayout.Button(Ba_TextFromCSV.getMsgText("ok"))) {
				args.ret = MsgReturns.OK;
				close();
			}
		} else {
			if (GUILayout.Button(Ba_TextFromCSV.getMsgText("yes"))) {
				args.ret = MsgReturns.YES;
				close();
			}
			if (GUILayout.Button(Ba_TextFromCSV.getMsgText("no"))) {
				args.ret = MsgReturns.NO;
				close();
			}
			if (GUILayout.Button(Ba_TextFromCSV.getMsgText("cancel"))) {
				args.ret = MsgReturns.CANCEL;
				close();
			}
		}
		GUILayout.EndHorizontal();
	}
	internal override void close() {
		base.close();
		if (MessageReturn != null)
			MessageReturn(this, args);
		DestroyImmediate(this.gameObject,true);
	}

}
