/*
 * Keeps a linear history of states with a cursor. Setting UndoObject drops states ahead of the
 * cursor and appends. The getters move the cursor back, forward or to the start and return that
 * state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Utils{
	//this class is planned as a dataengine for undo and redo functions.
	public class UndoHandler<T>{
		private Stack<T> undoStack = new Stack<T>();
		private Stack<T> redoStack = new Stack<T>();
		private List<T> stack = new List<T>();
		public static int gesamtInd=0;
		private int undoind=0;

		public int getcurrLevel() {
			return undoind;
		}

		public T UndoObject {
			get {
				if (stack.Count == 0) return default(T);
				// With states A, B, C and the cursor on C (2) this returns B. At 0 it stays and
				// returns A.
				undoind = Mathf.Max(0, undoind-1);
				return stack [undoind];
			}
			set {
				if (undoind < stack.Count-1) {
					stack.RemoveRange(undoind+1, stack.Count-undoind-1);
				}
				undoind = stack.Count;
				stack.Add (value);
			} 
		}

		public T RedoObject {
			get {
				if (stack.Count == 0) return default(T);
				undoind=Mathf.Min(undoind+1,stack.Count-1);
				return stack [undoind];
			}
		}

		public T ResetObject {
			get {
				if (stack.Count == 0) return default(T);
				undoind = 0;
				return stack [undoind];
			}
		}
		public T getLevel(int level){
			if (level > stack.Count - 1 || level<0)
				return default(T);
			return stack [level];
		}
	}

}
