// Stand-in for the Unity engine's core (UnityEngine.dll): objects, components, transforms, the frame loop with
// coroutines, input, time, screen, application and debug log. Unity itself can't be had here; this only lets the
// project's scripts run. The host (example/, tests) drives it through Engine and Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 13 }
	public enum Space { World, Self }
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }
	public enum KeyCode
	{
		None, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
	}

	/// <summary>
	/// RequireComponent is an empty attribute here, so AddComponent adds no required components,
	/// unlike Unity, which adds them automatically.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public RequireComponent(params Type[] types) { } }
	public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
	public class ExecuteInEditMode : Attribute { }

	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; } = "";
		public HideFlags hideFlags { get; set; }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b) { bool an = !a, bn = !b; return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object x ? this == x : o == null && !this; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Copy made by Instantiate; types holding arrays copy them.</summary>
		internal virtual Object Clone() { return (Object)MemberwiseClone(); }

		public static Object Instantiate(Object original)
		{
			Object o = original is GameObject go ? go.CloneTree(null) : original.Clone();
			o.name = original.name + "(Clone)";
			return o;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			if (o is GameObject g) { g.transform.position = position; g.transform.rotation = rotation; }
			return o;
		}
		public static void Destroy(Object o, float t = 0f) { if (o) Engine.destroys.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }
		public static void DestroyObject(Object o) { Destroy(o); }
		public static void DestroyImmediate(Object o, bool allowDestroyingAssets = false) { Engine.Kill(o); }
		/// <summary>
		/// Does nothing in this stub, whereas Unity keeps the object alive across a level load.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { }
		public static Object[] FindSceneObjectsOfType(Type t)
		{
			if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject))
				return GameObject.All.SelectMany(g => t == typeof(GameObject) ? new Object[] { g } : g.components.Where(t.IsInstanceOfType).Cast<Object>()).ToArray();
			// Assets: what the live objects' renderers hold.
			var found = new List<Object>();
			foreach (var r in GameObject.All.SelectMany(g => g.components.OfType<Renderer>()))
				foreach (var m in r.sharedMaterials)
					if (m && !found.Contains(m)) { found.Add(m); if (m.mainTexture && !found.Contains(m.mainTexture)) found.Add(m.mainTexture); }
			return found.Where(t.IsInstanceOfType).ToArray();
		}
	}

	public class ScriptableObject : Object { }

	public class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool isActive = true;
		public Transform transform { get; private set; }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		internal static IEnumerable<GameObject> All { get { return all.Where(g => !g.destroyed).ToList(); } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			all.Add(this);
			transform = new Transform();
			transform.go = this;
			this.components.Add(transform);
			foreach (var t in components) AddComponent(t);
		}

		/// <summary>Unity 3: the object's own flag; children keep theirs.</summary>
		public bool active
		{
			get { return isActive; }
			set
			{
				if (isActive == value) return;
				if (!value) foreach (var b in components.OfType<Behaviour>().ToList()) if (b.enabled) Engine.Send(b, "OnDisable");
				isActive = value;
				if (value) foreach (var b in components.OfType<Behaviour>().ToList()) if (b.enabled) Engine.Send(b, "OnEnable");
			}
		}
		/// <summary>
		/// Only the object's own flag counts in this stub; in Unity, activeInHierarchy is also
		/// false when any parent is inactive.
		/// </summary>
		public bool activeInHierarchy { get { return isActive && !destroyed; } }
		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform c in transform) c.gameObject.SetActiveRecursively(state);
		}

		public Component AddComponent(Type t)
		{
			var c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			components.Add(c);
			Engine.components.Add(c);
			Engine.Send(c, "Awake");
			if (c is Behaviour b && b.enabled && isActive && !c.destroyed) Engine.Send(b, "OnEnable");
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type t) { return components.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c)); }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type t) { return components.Where(c => !c.destroyed && t.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() where T : Component { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public Component GetComponentInChildren(Type t) { return GetComponentsInChildren(t).FirstOrDefault(); }
		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive = false)
		{
			var list = new List<Component>();
			if (isActive || includeInactive) list.AddRange(GetComponents(t));
			foreach (Transform c in transform) list.AddRange(c.gameObject.GetComponentsInChildren(t, includeInactive));
			return list.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		/// <summary>Active objects only; a name with '/' is a path from a root object.</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (var g in All)
			{
				if (!g.isActive || g.name != parts[0] || (name.StartsWith("/") && g.transform.parent != null)) continue;
				Transform t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
				if (t != null && t.gameObject.isActive) return t.gameObject;
			}
			return null;
		}
		public static GameObject CreatePrimitive(PrimitiveType type) { return Primitives.Create(type); }

		internal GameObject CloneTree(Transform parent)
		{
			var g = new GameObject(name) { layer = layer, tag = tag, isActive = isActive };
			g.transform.SetParentLocal(parent);
			g.transform.localPosition = transform.localPosition;
			g.transform.localRotation = transform.localRotation;
			g.transform.localScale = transform.localScale;
			var made = new List<Component>();
			foreach (var c in components.Where(c => !(c is Transform) && !c.destroyed))
			{
				var n = (Component)c.Clone();
				n.go = g;
				n.CloneReset();
				g.components.Add(n);
				Engine.components.Add(n);
				made.Add(n);
			}
			foreach (Transform ch in transform) ch.gameObject.CloneTree(g.transform);
			foreach (var n in made)
			{
				Engine.Send(n, "Awake");
				if (n is Behaviour b && b.enabled && g.isActive) Engine.Send(b, "OnEnable");
			}
			return g;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		internal virtual void CloneReset() { }

		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Light light { get { return go.light; } }
		public Camera camera { get { return go.camera; } }
		public Animation animation { get { return go.animation; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }

		public Component GetComponent(Type t) { return go.GetComponent(t); }
		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Component[] GetComponents(Type t) { return go.GetComponents(t); }
		public T[] GetComponents<T>() where T : Component { return go.GetComponents<T>(); }
		public Component GetComponentInChildren(Type t) { return go.GetComponentInChildren(t); }
		public T GetComponentInChildren<T>() where T : Component { return go.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) { return go.GetComponentsInChildren(t, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return go.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (go != null && go.isActive && !destroyed) Engine.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		internal override void CloneReset() { started = false; }

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName)
		{
			var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return Engine.StartRoutine(this, (IEnumerator)m.Invoke(this, null), methodName);
		}
		public void StopCoroutine(string methodName) { foreach (var c in Engine.routines.Where(c => c.owner == this && c.method == methodName)) c.done = true; }
		public void StopAllCoroutines() { foreach (var c in Engine.routines.Where(c => c.owner == this)) c.done = true; }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal object wait;
		internal int frame;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class Transform : Component, IEnumerable
	{
		Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal void SetParentLocal(Transform p)
		{
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
		}
		/// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
		public Transform parent
		{
			get { return parentT; }
			set
			{
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				SetParentLocal(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
			}
		}
		public Transform root { get { return parentT == null ? this : parentT.root; } }
		public Transform GetChild(int i) { return children[i]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/'))
				if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
			return t;
		}

		public Vector3 lossyScale { get { var s = localScale; return parentT == null ? s : Vector3.Scale(parentT.lossyScale, s); } }
		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentT == null ? m : parentT.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public void Translate(Vector3 v, Space relativeTo = Space.Self) { position += relativeTo == Space.Self ? TransformDirection(v) : v; }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 euler, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(euler);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
	}

	public static class Time
	{
		internal static int frames;
		/// <summary>
		/// Every frame counts as a fixed 0.02 s, so time is frames x 0.02 (50 frames = 1 s). Unity
		/// instead measures the real time between frames.
		/// </summary>
		public static float deltaTime { get { return 0.02f; } }
		public static float smoothDeltaTime { get { return 0.02f; } }
		public static float time { get { return frames * 0.02f; } }
		public static float timeSinceLevelLoad { get { return time; } }
	}

	public static class Screen
	{
		/// <summary>
		/// Always 1024 x 768 in this stub, whereas Unity reports the real window size; a check for
		/// a changed size, as in OptionsMenue.Update, never fires here.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	public static class Application
	{
		internal static bool cancelQuit;
		public static string dataPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"); } }
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string absoluteURL { get { return ""; } }
		public static bool runInBackground { get; set; }
		/// <summary>
		/// Only logs the URL, whereas Unity opens it in a browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void CancelQuit() { cancelQuit = true; }
		public static void Quit()
		{
			cancelQuit = false;
			foreach (var c in Engine.components.OfType<MonoBehaviour>().Where(c => !c.destroyed && c.go.isActive).ToList()) Engine.Send(c, "OnApplicationQuit");
			// Sets HasQuit for the host loop instead of closing the application as a Unity player
			// does; a CancelQuit from any OnApplicationQuit keeps it running.
			if (!cancelQuit) Engine.HasQuit = true;
		}
		/// <summary>No renderer: writes a blank PNG of the screen's size.</summary>
		public static void CaptureScreenshot(string filename, int superSize = 0)
		{
			int f = Math.Max(1, superSize);
			File.WriteAllBytes(filename, new Texture2D(Screen.width * f, Screen.height * f).EncodeToPNG());
		}
	}

	public static class Debug
	{
		public static void Log(object message, Object context = null)
		{
			string s = message == null ? "Null" : message.ToString();
			Console.WriteLine(s);
			try { Directory.CreateDirectory(Application.dataPath); File.AppendAllText(Path.Combine(Application.dataPath, "output_log.txt"), s + Environment.NewLine); }
			catch (IOException) { }
		}
		/// <summary>
		/// Warnings and errors are logged exactly like plain messages here, unlike Unity, which
		/// marks them as warnings and errors.
		/// </summary>
		public static void LogWarning(object message, Object context = null) { Log(message); }
		public static void LogError(object message, Object context = null) { Log(message); }
	}

	/// <summary>Input as the host sets it: keys and mouse buttons held, pressed and released this frame.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly bool[] mHeld = new bool[3], mDown = new bool[3], mUp = new bool[3];
		static Vector3 mouse, mouseDelta;
		static float scroll;

		public static Vector3 mousePosition { get { return mouse; } }
		public static bool anyKey { get { return held.Count > 0 || mHeld.Any(b => b); } }
		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
		public static bool GetMouseButton(int b) { return mHeld[b]; }
		public static bool GetMouseButtonDown(int b) { return mDown[b]; }
		public static bool GetMouseButtonUp(int b) { return mUp[b]; }
		public static float GetAxisRaw(string axis) { return GetAxis(axis); }
		public static float GetAxis(string axis)
		{
			switch (axis)
			{
				// The arrow keys give -1, 0 or 1 at once, with no smoothing, whereas Unity's
				// GetAxis eases the value in and out. Here GetAxisRaw gives the same values as
				// GetAxis.
				case "Horizontal": return (GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) ? 1 : 0);
				case "Vertical": return (GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.DownArrow) ? 1 : 0);
				case "Mouse X": return mouseDelta.x * 0.1f;
				case "Mouse Y": return mouseDelta.y * 0.1f;
				case "Mouse ScrollWheel": return scroll;
			}
			throw new ArgumentException("Input Axis " + axis + " is not setup.");
		}

		// The host's side.
		public static void PressKey(KeyCode k) { if (held.Add(k)) down.Add(k); }
		public static void ReleaseKey(KeyCode k) { if (held.Remove(k)) up.Add(k); }
		public static void MoveMouse(float x, float y) { var p = new Vector3(x, y, 0); mouseDelta += p - mouse; mouse = p; }
		public static void PressMouse(int b = 0) { mHeld[b] = mDown[b] = true; }
		public static void ReleaseMouse(int b = 0) { mHeld[b] = false; mUp[b] = true; }
		public static void Scroll(float v) { scroll = v; }
		internal static void EndFrame()
		{
			down.Clear(); up.Clear();
			for (int i = 0; i < 3; i++) mDown[i] = mUp[i] = false;
			mouseDelta = Vector3.zero;
			scroll = 0;
		}
	}

	/// <summary>The host's frame loop: Start, mouse events, Update, coroutines, OnGUI, end-of-frame coroutines, destroys.</summary>
	public static class Engine
	{
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static GameObject mouseOver, mouseDown;
		public static bool HasQuit { get; internal set; }

		static MethodInfo Method(Type t, string name)
		{
			string key = t.FullName + "." + name;
			if (!methods.TryGetValue(key, out var m))
			{
				for (var tt = t; m == null && tt != null && tt != typeof(MonoBehaviour); tt = tt.BaseType)
					m = tt.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[key] = m;
			}
			return m;
		}
		/// <summary>Calls a script's message method; an exception is logged, as in Unity.</summary>
		internal static void Send(Component c, string name)
		{
			var m = Method(c.GetType(), name);
			if (m == null) return;
			try
			{
				object r = m.Invoke(c, null);
				if (r is IEnumerator e) StartRoutine((MonoBehaviour)c, e, null);
			}
			catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
		}
		static List<MonoBehaviour> Live() { return components.OfType<MonoBehaviour>().Where(b => !b.destroyed && b.enabled && b.go.isActive).ToList(); }

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			var c = new Coroutine { owner = owner, routine = routine, method = method };
			routines.Add(c);
			Step(c);
			return c;
		}
		static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (c.wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || c.frame == Time.frames) return false;
			if (c.wait is WaitForSeconds w) return Time.time >= w.seconds;
			if (c.wait is Coroutine sub) return sub.done;
			if (c.wait is WWW www) return www.isDone;
			return true;
		}
		static void Step(Coroutine c)
		{
			try
			{
				while (true)
				{
					if (c.done || c.owner.destroyed || !c.owner.go.isActive || !c.routine.MoveNext()) { c.done = true; break; }
					c.wait = c.routine.Current;
					c.frame = Time.frames;
					if (c.wait is WaitForSeconds w) c.wait = new WaitForSeconds(Time.time + w.seconds);
					if (!(c.wait is Coroutine sub && sub.done)) break;
				}
			}
			catch (Exception ex) { c.done = true; Debug.LogError(ex); }
			if (c.done) routines.Remove(c);
		}
		static void RunRoutines(bool endOfFrame)
		{
			foreach (var c in routines.ToList()) if (!c.done && Ready(c, endOfFrame)) Step(c);
			routines.RemoveAll(c => c.done);
		}

		internal static void Kill(Object o)
		{
			if (!o) return;
			if (o is GameObject g)
			{
				g.destroyed = true;
				foreach (Transform ch in g.transform) Kill(ch.gameObject);
				foreach (var c in g.components.ToList()) Kill(c);
				g.transform.SetParentLocal(null);
				GameObject.all.Remove(g);
			}
			else if (o is Component c)
			{
				if (c is Transform && !c.go.destroyed) { Kill(c.go); return; }
				if (c is Behaviour b && b.enabled && c.go.isActive) Send(c, "OnDisable");
				Send(c, "OnDestroy");
				components.Remove(c);
			}
			o.destroyed = true;
		}

		static void MouseEvents()
		{
			GameObject hitGo = null;
			var cam = Camera.main;
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, cam.farClipPlane)) hitGo = hit.collider.gameObject;
			void To(GameObject g, string msg) { if (g) foreach (var b in g.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToList()) Send(b, msg); }
			if (hitGo != mouseOver) { To(mouseOver, "OnMouseExit"); To(hitGo, "OnMouseEnter"); mouseOver = hitGo; }
			To(hitGo, "OnMouseOver");
			if (Input.GetMouseButtonDown(0)) To(mouseDown = hitGo, "OnMouseDown");
			else if (Input.GetMouseButton(0)) To(mouseDown, "OnMouseDrag");
			if (Input.GetMouseButtonUp(0)) To(mouseDown, "OnMouseUp");
		}

		/// <summary>Runs one frame.</summary>
		public static void Frame()
		{
			Time.frames++;
			foreach (var b in Live()) if (!b.started) { b.started = true; Send(b, "Start"); }
			MouseEvents();
			// This stub never calls FixedUpdate or LateUpdate, which Unity calls each frame.
			foreach (var b in Live()) if (b.started && !b.destroyed) Send(b, "Update");
			RunRoutines(false);
			foreach (var b in Live()) if (b.camera != null && b.camera.enabled) Send(b, "OnPreRender");
			GUIHost.BeginPass();
			// OnGUI is sent once per frame here, whereas Unity calls it several times per frame,
			// once per GUI event such as layout and repaint.
			foreach (var b in Live()) if (!b.destroyed) Send(b, "OnGUI");
			GUIHost.EndPass();
			RunRoutines(true);
			foreach (var d in destroys.Where(d => d.Value <= Time.time).ToList()) { destroys.Remove(d); Kill(d.Key); }
			Input.EndFrame();
		}
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>Imported by PRES_Texture2D.cs; nothing of it is called.</summary>
	public static class Assert { }
}
