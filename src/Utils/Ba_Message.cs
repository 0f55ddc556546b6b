/*
 * Builds message windows: each show call creates a new GameObject, attaches a MessageWindow and
 * initialises it, while MsgArgs and MsgArgs1 carry results to event handlers.
 */
using System;
using UnityEngine;

namespace Utils{
	public class MsgArgs : EventArgs {
		public MsgReturns ret;
		
		public MsgArgs() {}
		public MsgArgs(MsgReturns _ret) {
			ret = _ret;
		}
	}
	public class MsgArgs1 : EventArgs {
		public object[] ret = null;

		public MsgArgs1() {}
		public MsgArgs1(params object[] _ret) {
			ret = _ret;
		}
	}

	public class Ba_Message {
		
		private static int win_counter=100;
		
		public Ba_Message() {
			
		}
		
		public Ba_Message(string s) {
			show(s, 0);
		}
		public static MessageWindow show_OK(string s) {
			return show (s, 0);
		}
		public static MessageWindow show_YES_NO(string s) {
			return show (s, 1);
		}
		private static MessageWindow show(string s,int t) {
			GameObject go = new GameObject ("message");
			// Raised before use, so the first window gets id 101 and each later one a higher id.
			win_counter += 1;
			return go.AddComponent<MessageWindow> ().INIT (s, t, win_counter);
		}
	}
}
