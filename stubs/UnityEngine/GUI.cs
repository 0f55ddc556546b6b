// Stands in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIContent, Event, GUIText).
// Nothing is drawn: each pass records its controls for GUIHost and answers the host's clicks, typing and sliders.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class GUIHost
	{
		class Pending { public string text; public int n, seen; }
		static List<Pending> clicks = new List<Pending>();
		static List<string> pass = new List<string>();
		static string typed;
		static int sliderN, sliders;
		static float sliderV;
		static Vector2 lastMouse;
		internal static Rect lastRect;
		public static List<string> Controls = new List<string>();

		public static void BeginPass()
		{
			pass = new List<string>();
			foreach (Pending p in clicks) p.seen = 0;
			sliders = 0;
			GUI.changed = false;
			GUI.tooltip = "";
			Vector2 m = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			EventType t = EventType.Repaint;
			for (int b = 0; b < 3; b++)
				if (Input.GetMouseButtonDown(b)) t = EventType.MouseDown;
				else if (Input.GetMouseButtonUp(b)) t = EventType.MouseUp;
				else if (Input.GetMouseButton(b) && m != lastMouse && t == EventType.Repaint) t = EventType.MouseDrag;
			Event.current = new Event { type = t, mousePosition = m };
			lastMouse = m;
		}

		public static void EndPass() { Controls = pass; }

		public static void Click(string text, int n = 1) { clicks.Add(new Pending { text = text, n = n }); }

		public static void Type(string text) { typed = text; }

		public static void SetSlider(int n, float value) { sliderN = n; sliderV = value; }

		internal static string Text(GUIContent c)
		{
			return c == null ? "" : !string.IsNullOrEmpty(c.text) || c.image == null ? c.text ?? "" : c.image.name;
		}

		static string F(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }

		internal static void Record(string kind, string text, Rect? r, object value = null, string tip = null)
		{
			string s = kind + " \"" + text + "\"";
			if (r != null) {
				Rect q = r.Value;
				s += " (" + F(q.x) + ", " + F(q.y) + ", " + F(q.width) + ", " + F(q.height) + ")";
				lastRect = q;
				if (!string.IsNullOrEmpty(tip) && q.Contains(Event.current.mousePosition)) GUI.tooltip = tip;
			}
			if (value != null) s += " = " + (value is float ? F((float)value) : value.ToString());
			pass.Add(s);
		}

		// A clickable control: true if the host's pending click names it (n-th of that text in this pass).
		internal static bool Clicked(string text)
		{
			for (int i = 0; i < clicks.Count; i++)
				if (clicks[i].text == text && ++clicks[i].seen == clicks[i].n) {
					clicks.RemoveAt(i);
					GUI.changed = true;
					return true;
				}
			return false;
		}

		internal static string Typed(string text)
		{
			if (typed == null) return text;
			text = typed;
			typed = null;
			GUI.changed = true;
			return text;
		}

		internal static float Slider(float v, float a, float b)
		{
			if (++sliders != sliderN) return v;
			sliderN = 0;
			GUI.changed = true;
			return Mathf.Clamp(sliderV, Mathf.Min(a, b), Mathf.Max(a, b));
		}
	}

	public class Event
	{
		public static Event current = new Event { type = EventType.Repaint };
		public EventType type;
		public Vector2 mousePosition;
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, Repaint = 7 }

	public enum ScaleMode { ScaleAndCrop = 1 }

	public class GUIContent
	{
		public string text = "", tooltip = "";
		public Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
		public GUIContent(Texture image) { this.image = image; }
	}

	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public class GUIStyleState { public Texture2D background; public Color textColor; }

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
		public RectOffset margin = new RectOffset(), padding = new RectOffset(), border = new RectOffset(), overflow = new RectOffset();
		public float fixedWidth, fixedHeight;
		public bool stretchWidth = true;
		public GUIStyle() { }
		/// <summary>
		/// Copies only the three backgrounds, not textColor, and shares the four RectOffsets with o
		/// rather than copying them, so editing one style's padding edits the other's; Unity's copy
		/// is independent.
		/// </summary>
		public GUIStyle(GUIStyle o)
		{
			normal.background = o.normal.background; hover.background = o.hover.background; active.background = o.active.background;
			margin = o.margin; padding = o.padding; border = o.border; overflow = o.overflow;
			fixedWidth = o.fixedWidth; fixedHeight = o.fixedHeight; stretchWidth = o.stretchWidth;
		}
		public float CalcHeight(GUIContent content, float width)
		{
			// Ignores width, font and padding: it gives 20 per text line, so "a\nb" gives 40
			// unless fixedHeight is set; Unity measures the content.
			return fixedHeight > 0 ? fixedHeight : 20f * (content.text ?? "").Split('\n').Length;
		}
	}

	public class GUISkin : ScriptableObject
	{
		Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle GetStyle(string name)
		{
			name = name.ToLowerInvariant();
			GUIStyle s;
			if (!styles.TryGetValue(name, out s)) styles[name] = s = new GUIStyle();
			return s;
		}
		public GUIStyle button { get { return GetStyle("button"); } }
		public GUIStyle label { get { return GetStyle("label"); } }
		public GUIStyle textField { get { return GetStyle("textfield"); } }
	}

	public class GUILayoutOption { }

	public static class GUILayoutUtility
	{
		/// <summary>
		/// Gives the last rect recorded by a GUI call that took a Rect, since GUILayout controls
		/// record none; Unity's gives the last layout control's rect.
		/// </summary>
		public static Rect GetLastRect() { return GUIHost.lastRect; }
	}

	public class GUIText : Behaviour { public string text; }

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		static GUISkin s, def;
		public static GUISkin skin { get { return s ?? (def ?? (def = new GUISkin())); } set { s = value; } }
		public static bool changed;
		public static int depth;
		public static Color color = Color.white;
		public static string tooltip = "";

		public static void Label(Rect r, string text) { GUIHost.Record("Label", text, r); }
		public static void Label(Rect r, GUIContent c) { GUIHost.Record("Label", GUIHost.Text(c), r, null, c.tooltip); }
		public static void Box(Rect r, string text) { GUIHost.Record("Box", text, r); }
		public static bool Button(Rect r, string text)
		{
			GUIHost.Record("Button", text, r);
			return GUIHost.Clicked(text);
		}
		/// <summary>
		/// True once per host click, like Button; Unity's RepeatButton stays true on every pass
		/// while the mouse is held.
		/// </summary>
		public static bool RepeatButton(Rect r, GUIContent c, GUIStyle style)
		{
			GUIHost.Record("RepeatButton", GUIHost.Text(c), r, null, c.tooltip);
			return GUIHost.Clicked(GUIHost.Text(c));
		}
		public static bool Toggle(Rect r, bool value, string text) { return Toggle(r, value, new GUIContent(text), null); }
		public static bool Toggle(Rect r, bool value, Texture image, GUIStyle style) { return Toggle(r, value, new GUIContent(image), style); }
		public static bool Toggle(Rect r, bool value, GUIContent c, GUIStyle style)
		{
			if (GUIHost.Clicked(GUIHost.Text(c))) value = !value;
			GUIHost.Record("Toggle", GUIHost.Text(c), r, value, c.tooltip);
			return value;
		}
		/// <summary>
		/// Ignores the host's typed text and returns its argument unchanged; Unity's returns the
		/// edited text.
		/// </summary>
		public static string TextArea(Rect r, string text)
		{
			GUIHost.Record("TextArea", text, r);
			return text;
		}
		public static float HorizontalSlider(Rect r, float value, float leftValue, float rightValue)
		{
			value = GUIHost.Slider(value, leftValue, rightValue);
			GUIHost.Record("HorizontalSlider", "", r, value);
			return value;
		}
		public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
			GUIHost.Record("DrawTexture", image.name, r);
		}
		/// <summary>
		/// These three do nothing here; Unity's drag, raise or focus the window.
		/// </summary>
		public static void DragWindow(Rect r) { }
		public static void BringWindowToFront(int windowID) { }
		public static void FocusWindow(int windowID) { }
	}

	public static class GUILayout
	{
		public static bool Button(string text) { return Button(new GUIContent(text), null); }
		public static bool Button(string text, GUIStyle style) { return Button(new GUIContent(text), style); }
		public static bool Button(GUIContent c, GUIStyle style)
		{
			GUIHost.Record("Button", GUIHost.Text(c), null);
			return GUIHost.Clicked(GUIHost.Text(c));
		}
		public static void Label(string text) { GUIHost.Record("Label", text, null); }
		public static void Box(string text, GUIStyle style) { GUIHost.Record("Box", text, null); }
		public static bool Toggle(bool value, string text) { return Toggle(value, new GUIContent(text), null); }
		public static bool Toggle(bool value, string text, GUIStyle style) { return Toggle(value, new GUIContent(text), style); }
		public static bool Toggle(bool value, GUIContent c, GUIStyle style, params GUILayoutOption[] options)
		{
			if (GUIHost.Clicked(GUIHost.Text(c))) value = !value;
			GUIHost.Record("Toggle", GUIHost.Text(c), null, value);
			return value;
		}
		public static float HorizontalSlider(float value, float leftValue, float rightValue)
		{
			value = GUIHost.Slider(value, leftValue, rightValue);
			GUIHost.Record("HorizontalSlider", "", null, value);
			return value;
		}
		public static string TextField(string text)
		{
			text = GUIHost.Typed(text);
			GUIHost.Record("TextField", text, null);
			return text;
		}
		/// <summary>
		/// Calls func at once and returns r as given; Unity's layout window is sized to its
		/// contents and may come back with another rect.
		/// </summary>
		public static Rect Window(int id, Rect r, GUI.WindowFunction func, string text, GUIStyle style)
		{
			GUIHost.Record("Window", text, r);
			bool c = GUI.changed;
			GUI.changed = false;
			func(id);
			GUI.changed |= c;
			return r;
		}
		public static void Space(float pixels) { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void BeginVertical() { }
		public static void EndVertical() { }
		public static void BeginArea(Rect r) { }
		public static void EndArea() { }
		/// <summary>
		/// Returns the position as given; Unity's changes it when the user scrolls.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
	}
}
