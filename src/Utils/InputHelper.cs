/*
 * Holds per-frame input state in static members, updated by an instance that the static
 * constructor puts on a new GameObject. Each Update advances the double-click timer, clears forced
 * click flags, stores the squared mouse movement since the last frame and saves the scene on
 * Ctrl+S.
 */
using UnityEngine;

namespace Utils{
	public class InputHelper : MonoBehaviour {
		private static readonly InputHelper instance;
		private Vector3 lastMPos;
		
		static InputHelper(){
			instance = new GameObject("Utils").AddComponent<InputHelper>();
			print("Static constructor - InputHelper");
		}
		private InputHelper(){
			print("normal constructor - InputHelper");
		}
		public static InputHelper Instance
		{
			get{
				return instance;
			}
		}
		// Use this for initialization
		void Start () {
			print ("InputHelper inited");
			dblClickTimer=dblClickTime;
		}
		
		// Update is called once per frame
		void Update () {
			if (dblClickTimer < dblClickTime) {
					dblClickTimer+=Time.deltaTime;
			}
			forceDblClickVal = false;
			forceVirtClickVal = false;
			mouseDistance = (Input.mousePosition-lastMPos).sqrMagnitude;
			lastMPos = Input.mousePosition;

			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.S)) {
				Ba_Save_scene.save();
			}
		}
		
		static float dblClickTime=.5f;
		static float dblClickTimer=.5f;
		
		static bool forceVirtClickVal=false;
		static bool forceDblClickVal=false;

		/// <summary>
		/// A release counts as a double click only while the timer is between 0 and 0.5 s. A hit
		/// fills the timer so a third release won't chain. A miss restarts it at 0.
		/// </summary>
		private static bool DblClick {
				get {
						//set the dblclicktimer to dblclicktime
						if (dblClickTimer < dblClickTime && dblClickTimer>0) {
								dblClickTimer = dblClickTime;
								return true;
								
						} else {
								dblClickTimer = 0;
								return false;
						}
				}
				set {
					dblClickTimer = ((value == true) ? 0 : 1);
				}
		}
	
		public static bool isVirtClick() {
				return forceVirtClickVal;
		}
	
		public static void forceVirtClick() {
				forceVirtClickVal=true;
		}
	
		public static bool isDblClick() {
			// && binds tighter than ||, so the state-changing DblClick getter runs only on a
			// left-button release.
			return Input.GetMouseButtonUp(0) && DblClick || forceDblClickVal;
		}
	
		public static void blockDblClickVal() {
				dblClickTimer = dblClickTime;
		}
	
		public static void forceDblClick() {
				forceDblClickVal = true;
		}

		static float mouseDistance=0;
		public static int getMouseDistance() {
			return (int)mouseDistance;
		}
		static float mousedelayTimer=0;
		/// <summary>
		/// Each call adds the frame time while the squared movement is below 1, and resets
		/// otherwise.
		/// </summary>
		public static bool getMouseDelay(float time) {
			if (mouseDistance < 1) {
				mousedelayTimer += Time.deltaTime;
			} else {
				mousedelayTimer = 0;
			}
			return mousedelayTimer > time;
		}

		public static bool isAltKey() {
			return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
		}
		public static bool isShiftKey() {
			return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		}
	}
}
