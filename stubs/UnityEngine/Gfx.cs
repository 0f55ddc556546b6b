// Stand-in for Unity's graphics, physics and asset side (UnityEngine.dll): meshes, renderers, colliders with real
// ray-triangle hits, cameras with real projection math, lights, animations that keep what they are given, placeholder
// materials and shaders, textures with real pixels (PNG/JPG via StbImageSharp/StbImageWriteSharp), asset bundles and
// resources read as Wavefront OBJ placeholder art, and WWW for file:// URLs. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum AnisotropicFiltering { Disable, Enable }
	public enum RenderTextureFormat { ARGB32 }
	public enum LightShadows { None, Soft = 2 }
	public enum LightType { Directional = 1, Point = 2 }
	public enum LightRenderMode { Auto, ForcePixel }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }
	public enum PrimitiveType { Cube = 3, Plane = 4 }
	public enum ThreadPriority { Normal = 2, High = 4 }

	public sealed class Mesh : Object
	{
		internal Vector3[] v = new Vector3[0], n = new Vector3[0];
		internal Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
		Color[] col = new Color[0];
		internal int[][] subs = { new int[0] };
		Bounds b;

		public Mesh() { name = ""; }
		static T[] C<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
		public Vector3[] vertices { get { return C(v); } set { v = C(value); RecalculateBounds(); } }
		public Vector3[] normals { get { return C(n); } set { n = C(value); } }
		public Vector2[] uv { get { return C(uv0); } set { uv0 = C(value); } }
		public Vector2[] uv2 { get { return C(uv1); } set { uv1 = C(value); } }
		public Color[] colors { get { return C(col); } set { col = C(value); } }
		public int[] triangles { get { return subs.SelectMany(s => s).ToArray(); } set { subs = new[] { C(value) }; RecalculateBounds(); } }
		public int vertexCount { get { return v.Length; } }
		public int subMeshCount
		{
			get { return subs.Length; }
			set { var s = new int[value][]; for (int i = 0; i < value; i++) s[i] = i < subs.Length ? subs[i] : new int[0]; subs = s; }
		}
		public int[] GetTriangles(int submesh) { return C(subs[submesh]); }
		public void SetTriangles(int[] triangles, int submesh) { subs[submesh] = C(triangles); }
		public Bounds bounds { get { return b; } }
		public void RecalculateBounds()
		{
			b = new Bounds(v.Length > 0 ? v[0] : Vector3.zero, Vector3.zero);
			foreach (var p in v) b.Encapsulate(p);
		}
		public void RecalculateNormals()
		{
			var nn = new Vector3[v.Length];
			foreach (var s in subs)
				for (int i = 0; i + 2 < s.Length; i += 3)
				{
					Vector3 f = Vector3.Cross(v[s[i + 1]] - v[s[i]], v[s[i + 2]] - v[s[i]]);
					nn[s[i]] += f; nn[s[i + 1]] += f; nn[s[i + 2]] += f;
				}
			for (int i = 0; i < nn.Length; i++) nn[i] = nn[i].normalized;
			n = nn;
		}
		internal override Object Clone() { var m = (Mesh)base.Clone(); m.subs = (int[][])subs.Clone(); return m; }
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	/// <summary>`mesh` gives this filter its own copy on first use; `sharedMesh` does not.</summary>
	public sealed class MeshFilter : Component
	{
		Mesh shared;
		bool own;
		public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }
		/// <summary>
		/// There is no setter here; Unity's mesh can also be assigned.
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (!own && shared != null) { shared = (Mesh)shared.Clone(); shared.name += " Instance"; own = true; }
				return shared;
			}
		}
		internal override void CloneReset() { own = false; }
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		bool inst;
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); inst = false; } }
		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; inst = false; }
		}
		/// <summary>The renderer's own copy of its material, made on first use.</summary>
		public Material material
		{
			get
			{
				var m = sharedMaterial;
				if (!inst && m != null) { sharedMaterial = m = new Material(m) { name = m.name + " (Instance)" }; inst = true; }
				return m;
			}
			set { sharedMaterial = value; }
		}
		internal override Object Clone() { var r = (Renderer)base.Clone(); r.mats = (Material[])mats.Clone(); return r; }
		internal override void CloneReset() { inst = false; }
	}
	public sealed class MeshRenderer : Renderer { }

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public int triangleIndex;
		public Vector2 textureCoord, textureCoord2;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			hit = default(RaycastHit);
			return Hit(ray, distance, ref hit);
		}
		/// <summary>Sets hit and returns true for a hit nearer than max.</summary>
		internal virtual bool Hit(Ray ray, float max, ref RaycastHit hit) { return false; }
	}

	/// <summary>Rays hit the front faces of its mesh (the side the winding's normal points to), triggers included.</summary>
	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		void Awake()
		{
			var f = GetComponent<MeshFilter>();
			if (sharedMesh == null && f != null) sharedMesh = f.sharedMesh;
		}

		internal override bool Hit(Ray ray, float max, ref RaycastHit hit)
		{
			Mesh m = sharedMesh;
			if (!m) return false;
			Matrix4x4 w = transform.localToWorldMatrix, inv = w.inverse;
			// In local space with d unnormalised the ray parameter stays the world distance.
			Vector3 o = inv.MultiplyPoint3x4(ray.origin), d = inv.MultiplyVector(ray.direction);
			if (!Box(m.bounds, o, d, max)) return false;
			Vector3[] v = m.v;
			int ti = 0, best = -1, i0 = 0, i1 = 0, i2 = 0;
			float bu = 0, bv = 0;
			foreach (int[] s in m.subs)
				for (int i = 0; i + 2 < s.Length; i += 3, ti++)
				{
					Vector3 a = v[s[i]], e1 = v[s[i + 1]] - a, e2 = v[s[i + 2]] - a, p = Vector3.Cross(d, e2);
					float det = Vector3.Dot(e1, p);
					if (!(det > 0)) continue;
					Vector3 q = o - a, r = Vector3.Cross(q, e1);
					float u = Vector3.Dot(q, p) / det, vv = Vector3.Dot(d, r) / det, t = Vector3.Dot(e2, r) / det;
					if (u < 0 || vv < 0 || u + vv > 1 || t < 0 || t > max) continue;
					max = t; best = ti; bu = u; bv = vv; i0 = s[i]; i1 = s[i + 1]; i2 = s[i + 2];
				}
			if (best < 0) return false;
			Vector3 n = Vector3.Cross(w.MultiplyVector(v[i1] - v[i0]), w.MultiplyVector(v[i2] - v[i0])).normalized;
			hit = new RaycastHit
			{
				point = ray.origin + ray.direction * max, distance = max, triangleIndex = best, collider = this,
				normal = Vector3.Dot(n, ray.direction) > 0 ? -n : n,
				textureCoord = UV(m.uv0, i0, i1, i2, bu, bv), textureCoord2 = UV(m.uv1, i0, i1, i2, bu, bv)
			};
			return true;
		}
		static Vector2 UV(Vector2[] a, int i0, int i1, int i2, float u, float v)
		{
			return a.Length <= Math.Max(i0, Math.Max(i1, i2)) ? Vector2.zero : a[i0] * (1 - u - v) + a[i1] * u + a[i2] * v;
		}
		static bool Box(Bounds b, Vector3 o, Vector3 d, float max)
		{
			float t0 = 0, t1 = max;
			for (int i = 0; i < 3; i++)
			{
				float lo = b.min[i] - 1e-4f, hi = b.max[i] + 1e-4f;
				if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < lo || o[i] > hi) return false; continue; }
				float a = (lo - o[i]) / d[i], c = (hi - o[i]) / d[i];
				t0 = Math.Max(t0, Math.Min(a, c));
				t1 = Math.Min(t1, Math.Max(a, c));
				if (t0 > t1) return false;
			}
			return true;
		}
	}

	/// <summary>Move moves the transform; nothing collides.</summary>
	public sealed class CharacterController : Collider
	{
		/// <summary>
		/// Returns nothing; Unity's Move returns CollisionFlags.
		/// </summary>
		public void Move(Vector3 motion) { transform.position += motion; }
	}

	public sealed class Rigidbody : Component
	{
		public bool freezeRotation { get; set; }
	}

	public static class Physics
	{
		/// <summary>Nearest hit on the enabled colliders of active objects in the layer mask (default: all but layer 2).</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = -5)
		{
			hit = default(RaycastHit);
			bool found = false;
			foreach (var g in GameObject.All)
				if (g.activeInHierarchy && (layerMask >> g.layer & 1) != 0)
					foreach (Collider c in g.GetComponents<Collider>())
						if (c.enabled && c.Hit(ray, distance, ref hit)) { found = true; distance = hit.distance; }
			return found;
		}
	}

	public sealed class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1;
		public LightShadows shadows;
		public int cullingMask = -1;
		public LightRenderMode renderMode;
	}

	/// <summary>Draws nothing; the screen is Screen's size, or the target texture's.</summary>
	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, orthographicSize = 5, depth;
		public bool orthographic;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0, 0, 1, 1);
		/// <summary>
		/// Only stored: View, ScreenPointToRay and ScreenToWorldPoint use fieldOfView,
		/// orthographicSize and the clip planes, never this matrix, and nothing fills it in,
		/// whereas Unity's reflects the camera's settings.
		/// </summary>
		public Matrix4x4 projectionMatrix;

		/// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get { return GameObject.All.Where(g => g.activeInHierarchy && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
		}
		public static Camera mainCamera { get { return main; } }
		public float near { get { return nearClipPlane; } set { nearClipPlane = value; } }
		public float far { get { return farClipPlane; } set { farClipPlane = value; } }
		float W { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float H { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect
		{
			get { return new Rect(rect.x * W, rect.y * H, rect.width * W, rect.height * H); }
			set { rect = new Rect(value.x / W, value.y / H, value.width / W, value.height / H); }
		}
		public float pixelWidth { get { return rect.width * W; } }
		public float pixelHeight { get { return rect.height * H; } }
		public float aspect { get { return pixelWidth / pixelHeight; } }

		public void Render() { }
		public void DoClear() { }
		/// <summary>Takes the other camera's settings, place and layer.</summary>
		public void CopyFrom(Camera other)
		{
			foreach (var f in typeof(Camera).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) f.SetValue(this, f.GetValue(other));
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		// Camera-space point of a screen point at depth z.
		Vector3 View(Vector3 p, float z)
		{
			Rect r = pixelRect;
			float nx = (p.x - r.x) / r.width * 2 - 1, ny = (p.y - r.y) / r.height * 2 - 1;
			float hy = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360);
			return new Vector3(nx * hy * aspect, ny * hy, z);
		}
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 a = View(position, nearClipPlane);
			Quaternion q = transform.rotation;
			return new Ray(transform.position + q * a, orthographic ? q * Vector3.forward : q * a);
		}
		/// <summary>position.z is the distance in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return transform.position + transform.rotation * View(position, position.z); }
	}

	public sealed class AnimationCurve
	{
		internal readonly List<Vector2> keys = new List<Vector2>();
		/// <summary>
		/// A key at a time already present is inserted next to it as a duplicate, where Unity's
		/// AddKey refuses it and returns -1. Keys keep a time and value only, with no tangents.
		/// </summary>
		public int AddKey(float time, float value)
		{
			int i = keys.FindIndex(k => k.x > time);
			if (i < 0) i = keys.Count;
			keys.Insert(i, new Vector2(time, value));
			return i;
		}
	}

	public sealed class AnimationClip : Object
	{
		Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();
		public AnimationClip() { name = ""; }
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { curves[relativePath + "|" + type.Name + "|" + propertyName] = curve; }
		internal override Object Clone() { var c = (AnimationClip)base.Clone(); c.curves = new Dictionary<string, AnimationCurve>(curves); return c; }
	}

	/// <summary>Keeps its clips and which one plays; nothing is animated.</summary>
	public sealed class Animation : Behaviour
	{
		Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		internal string playing;
		public AnimationClip clip;
		public bool playAutomatically = true;
		public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }
		/// <summary>
		/// Both Play overloads return nothing, and a missing clip or an unknown name is silently
		/// ignored; Unity's Play returns false in those cases.
		/// </summary>
		public void Play() { if (clip) playing = clip.name; }
		public void Play(string animation) { if (clips.ContainsKey(animation)) playing = animation; }
		public void Stop() { playing = null; }
		public void Stop(string name) { if (playing == name) playing = null; }
		public void Rewind(string name) { }
		internal override Object Clone() { var a = (Animation)base.Clone(); a.clips = new Dictionary<string, AnimationClip>(clips); return a; }
	}

	/// <summary>One cached placeholder per name: the project's shaders are missing art.</summary>
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		Shader(string name) { this.name = name; }
		/// <summary>
		/// Never null for a non-null name, and isSupported is always true, unlike Unity, which
		/// gives null for a shader it can't find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader(name);
			return s;
		}
		public bool isSupported { get { return true; } }
		public static void SetGlobalFloat(string propertyName, float value) { globals[propertyName] = value; }
		public static float GetGlobalFloat(string propertyName) { return globals.TryGetValue(propertyName, out var f) && f is float x ? x : 0; }
		public static void SetGlobalTexture(string propertyName, Texture tex) { globals[propertyName] = tex; }
	}

	/// <summary>Keeps its properties in dictionaries; a placeholder shader has every property.</summary>
	public class Material : Object
	{
		Dictionary<string, Vector4> vec = new Dictionary<string, Vector4>();
		Dictionary<string, float> flt = new Dictionary<string, float>();
		Dictionary<string, Texture> tex = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> off = new Dictionary<string, Vector2>(), scl = new Dictionary<string, Vector2>();

		public Material(Shader shader) { this.shader = shader; name = ""; }
		public Material(Material source) { shader = source.shader; name = source.name; CopyPropertiesFromMaterial(source); }
		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public bool HasProperty(string propertyName) { return shader != null; }
		/// <summary>
		/// Always "" whatever the tag; Unity gives the shader's value for the tag.
		/// </summary>
		public string GetTag(string tag, bool searchFallbacks) { return ""; }

		public void SetColor(string propertyName, Color color) { vec[propertyName] = color; }
		public Color GetColor(string propertyName) { return GetVector(propertyName); }
		public void SetVector(string propertyName, Vector4 vector) { vec[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { return vec.TryGetValue(propertyName, out var v) ? v : propertyName == "_Color" ? Vector4.one : Vector4.zero; }
		public void SetFloat(string propertyName, float value) { flt[propertyName] = value; }
		public float GetFloat(string propertyName) { return flt.TryGetValue(propertyName, out var f) ? f : 0; }
		public void SetTexture(string propertyName, Texture texture) { tex[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return tex.TryGetValue(propertyName, out var t) ? t : null; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { off[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return off.TryGetValue(propertyName, out var v) ? v : Vector2.zero; }
		public void SetTextureScale(string propertyName, Vector2 scale) { scl[propertyName] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return scl.TryGetValue(propertyName, out var v) ? v : Vector2.one; }
		public void CopyPropertiesFromMaterial(Material mat)
		{
			vec = new Dictionary<string, Vector4>(mat.vec);
			flt = new Dictionary<string, float>(mat.flt);
			tex = new Dictionary<string, Texture>(mat.tex);
			off = new Dictionary<string, Vector2>(mat.off);
			scl = new Dictionary<string, Vector2>(mat.scl);
		}
		internal override Object Clone() { var m = (Material)base.Clone(); m.CopyPropertiesFromMaterial(this); return m; }
	}

	public class Texture : Object
	{
		internal int w, h;
		public Texture() { name = ""; }
		public int width { get { return w; } set { throw new NotSupportedException("Texture.width can't be set"); } }
		public int height { get { return h; } set { throw new NotSupportedException("Texture.height can't be set"); } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public int anisoLevel = 1;
		public TextureWrapMode wrapMode;
		public float mipMapBias;
		public Vector2 texelSize { get { return new Vector2(1f / w, 1f / h); } }
		public static AnisotropicFiltering anisotropicFiltering;
		public static int masterTextureLimit;
	}

	/// <summary>Real pixels, row 0 at the bottom as in Unity. ReadPixels, Apply and Compress change nothing: nothing renders.</summary>
	public sealed class Texture2D : Texture
	{
		Color[] pix;
		bool mip;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.format = format; mip = mipmap; Resize(width, height); }
		public int mipmapCount { get { int n = 1; if (mip) for (int s = Math.Max(w, h); s > 1; s >>= 1) n++; return n; } }

		static int B(float f) { return (int)(Math.Max(0f, Math.Min(1f, f)) * 255 + 0.5f); }
		// Stored as the 8-bit formats hold it.
		Color Q(Color c) { return new Color(B(c.r) / 255f, B(c.g) / 255f, B(c.b) / 255f, format == TextureFormat.RGB24 ? 1 : B(c.a) / 255f); }
		int Idx(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp) { x = Math.Max(0, Math.Min(w - 1, x)); y = Math.Max(0, Math.Min(h - 1, y)); }
			else { x = (x % w + w) % w; y = (y % h + h) % h; }
			return y * w + x;
		}

		public Color GetPixel(int x, int y) { return pix[Idx(x, y)]; }
		public void SetPixel(int x, int y, Color color) { pix[Idx(x, y)] = Q(color); }
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * w - 0.5f, y = v * h - 0.5f;
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
		}
		public Color[] GetPixels(int miplevel = 0) { return GetPixels(0, 0, Math.Max(1, w >> miplevel), Math.Max(1, h >> miplevel), miplevel); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
		{
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel((x + i) << miplevel, (y + j) << miplevel);
			return r;
		}
		public void SetPixels(Color[] colors, int miplevel = 0) { SetPixels(0, 0, w, h, colors, miplevel); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
		{
			// Writes to other mip levels are dropped here; Unity writes them.
			if (miplevel != 0) return;
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) pix[Idx(x + i, y + j)] = Q(colors[j * blockWidth + i]);
		}
		public void Apply(bool updateMipmaps = true) { }
		public void Compress(bool highQuality) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
		/// <summary>The old pixels are not kept.</summary>
		public bool Resize(int width, int height)
		{
			w = width; h = height;
			pix = new Color[w * h];
			Color c = Q(Color.clear);
			for (int i = 0; i < pix.Length; i++) pix[i] = c;
			return true;
		}
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; mip = hasMipMap; return Resize(width, height); }
		/// <summary>Puts the textures side by side into this one; returns their rects in UV space.</summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048)
		{
			// maximumAtlasSize is ignored and every texture goes in one row at y 0: textures 64
			// and 32 wide with padding 2 give an atlas 100 wide, the second rect starting at
			// 66/100. Unity packs in two dimensions and scales down past the maximum.
			int tw = textures.Sum(t => t.w + padding), th = textures.Max(t => t.h), x = 0;
			Resize(tw, th);
			var r = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				var t = textures[i];
				SetPixels(x, 0, t.w, t.h, t.GetPixels());
				r[i] = new Rect((float)x / tw, 0, (float)t.w / tw, (float)t.h / th);
				x += t.w + padding;
			}
			return r;
		}

		/// <summary>PNG gives ARGB32, JPG RGB24; anything else leaves the texture and gives false.</summary>
		public bool LoadImage(byte[] data)
		{
			bool png = data.Length > 8 && data[0] == 0x89 && data[1] == 'P', jpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
			if (!png && !jpg) return false;
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			Resize(img.Width, img.Height);
			byte[] d = img.Data;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int s = ((h - 1 - y) * w + x) * 4;
					pix[y * w + x] = Q(new Color(d[s] / 255f, d[s + 1] / 255f, d[s + 2] / 255f, d[s + 3] / 255f));
				}
			return true;
		}
		public byte[] EncodeToPNG()
		{
			var d = new byte[w * h * 4];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color c = pix[y * w + x];
					int s = ((h - 1 - y) * w + x) * 4;
					d[s] = (byte)B(c.r); d[s + 1] = (byte)B(c.g); d[s + 2] = (byte)B(c.b); d[s + 3] = (byte)B(c.a);
				}
			using (var ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(d, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}
		internal override Object Clone() { var t = (Texture2D)base.Clone(); t.pix = (Color[])pix.Clone(); return t; }
	}

	public sealed class RenderTexture : Texture
	{
		public static RenderTexture active;
		public bool useMipMap;
		public RenderTexture(int width, int height, int depth) { w = width; h = height; }
		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing; Unity pools and reuses
		/// temporary textures.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.ARGB32) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat = null) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null) { }
	}

	public static class QualitySettings
	{
		static int level = 3;
		public static void SetQualityLevel(int index) { level = index; }
		public static int GetQualityLevel() { return level; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f);
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Fixed values, not read from the machine as Unity does.
		/// </summary>
		public static int graphicsMemorySize { get { return 512; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static bool supportsImageEffects { get { return true; } }
	}

	internal static class Primitives
	{
		/// <summary>
		/// Plane: 10x10 on XZ facing up; Cube: 1x1x1 facing out. uv 0..1 on each face, each its own material, a MeshCollider.
		/// </summary>
		internal static GameObject Create(PrimitiveType type)
		{
			// Faces as centre and the two edges a, b; the front is b x a.
			Vector3[] f = type == PrimitiveType.Plane ? new[] { Vector3.zero, Vector3.right * 10, Vector3.forward * 10 } : new[] {
				Vector3.up / 2, Vector3.right, Vector3.forward, Vector3.down / 2, Vector3.forward, Vector3.right,
				Vector3.right / 2, Vector3.forward, Vector3.up, Vector3.left / 2, Vector3.up, Vector3.forward,
				Vector3.forward / 2, Vector3.up, Vector3.right, Vector3.back / 2, Vector3.right, Vector3.up };
			// The Plane here is one quad of 4 vertices, where Unity's is a 10 by 10 grid of quads.
			int k = f.Length / 3;
			var v = new Vector3[4 * k];
			var uv = new Vector2[4 * k];
			var t = new int[6 * k];
			for (int i = 0; i < k; i++)
			{
				Vector3 c = f[3 * i], a = f[3 * i + 1] / 2, b = f[3 * i + 2] / 2;
				v[4 * i] = c - a - b; v[4 * i + 1] = c + a - b; v[4 * i + 2] = c - a + b; v[4 * i + 3] = c + a + b;
				uv[4 * i] = Vector2.zero; uv[4 * i + 1] = new Vector2(1, 0); uv[4 * i + 2] = new Vector2(0, 1); uv[4 * i + 3] = Vector2.one;
				int[] q = { 0, 2, 1, 2, 3, 1 };
				for (int j = 0; j < 6; j++) t[6 * i + j] = 4 * i + q[j];
			}
			var g = new GameObject(type.ToString());
			var m = new Mesh { name = type.ToString(), vertices = v, uv = uv, triangles = t };
			m.RecalculateNormals();
			g.AddComponent<MeshFilter>().sharedMesh = m;
			g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" };
			// Unity gives a Cube a BoxCollider; here both shapes get a MeshCollider.
			g.AddComponent<MeshCollider>();
			return g;
		}
	}

	/// <summary>Unity's bundle format can't be read here: a bundle file is a Wavefront OBJ text (placeholder art).</summary>
	public sealed class AssetBundle : Object
	{
		GameObject main;
		readonly Dictionary<string, Material> mats = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);
		readonly List<Object> made = new List<Object>();

		public Object mainAsset { get { return main; } }
		/// <summary>
		/// Finds only the materials made from usemtl names, ignoring case; Unity's bundle loads any
		/// asset by name.
		/// </summary>
		public Object Load(string name, Type type) { return mats.TryGetValue(name, out var m) && type.IsInstanceOfType(m) ? m : null; }
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (!unloadAllLoadedObjects) return;
			DestroyImmediate(main);
			foreach (var o in made.Concat(mats.Values)) DestroyImmediate(o);
		}
		internal static AssetBundle FromObj(string name, string text)
		{
			var b = new AssetBundle { name = name };
			b.main = ReadObj(name, text, b.mats, b.made);
			return b;
		}

		/// <summary>
		/// A GameObject asset (not in the scene) named name; each "o" object becomes a child with a MeshFilter (mesh named
		/// after it: vertices, uv, uv2 = uv, triangles, normals) and a MeshRenderer with a material per "usemtl" name.
		/// </summary>
		internal static GameObject ReadObj(string name, string text, Dictionary<string, Material> mats, List<Object> made)
		{
			var root = new GameObject(name);
			var v = new List<Vector3>();
			var vt = new List<Vector2>();
			var vn = new List<Vector3>();
			var parts = new List<ObjPart>();
			ObjPart cur = null;
			string mtl = "Default";
			Func<string, float> F = s => float.Parse(s, CultureInfo.InvariantCulture);
			foreach (string line in text.Split('\n'))
			{
				string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (a.Length == 0) continue;
				switch (a[0])
				{
					case "v": v.Add(new Vector3(F(a[1]), F(a[2]), F(a[3]))); break;
					case "vt": vt.Add(new Vector2(F(a[1]), F(a[2]))); break;
					case "vn": vn.Add(new Vector3(F(a[1]), F(a[2]), F(a[3]))); break;
					case "o": parts.Add(cur = new ObjPart(a.Length > 1 ? string.Join(" ", a, 1, a.Length - 1) : name)); break;
					case "usemtl": mtl = a[1]; break;
					case "f":
						if (cur == null) parts.Add(cur = new ObjPart(name));
						cur.Face(a, mtl, v, vt, vn);
						break;
				}
			}
			foreach (var p in parts)
			{
				var g = new GameObject(p.name);
				g.transform.parent = root.transform;
				var m = new Mesh { name = p.name, vertices = p.v.ToArray() };
				m.uv = m.uv2 = p.uv.ToArray();
				m.subMeshCount = p.tris.Count;
				for (int s = 0; s < p.tris.Count; s++) m.SetTriangles(p.tris[s].ToArray(), s);
				if (p.n.Count == p.v.Count) m.normals = p.n.ToArray();
				else m.RecalculateNormals();
				made.Add(m);
				g.AddComponent<MeshFilter>().sharedMesh = m;
				g.AddComponent<MeshRenderer>().sharedMaterials = p.mats.Select(n =>
				{
					if (!mats.TryGetValue(n, out var x)) mats[n] = x = new Material(Shader.Find("Presenter_System/Diffuse")) { name = n };
					return x;
				}).ToArray();
			}
			Unlist(root);
			return root;
		}
		// An asset is no scene object: only Instantiate's copies are.
		static void Unlist(GameObject g)
		{
			GameObject.all.Remove(g);
			foreach (var c in g.components) Engine.components.Remove(c);
			foreach (Transform t in g.transform) Unlist(t.gameObject);
		}

		sealed class ObjPart
		{
			internal readonly string name;
			internal readonly List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			internal readonly List<Vector2> uv = new List<Vector2>();
			internal readonly List<string> mats = new List<string>();
			internal readonly List<List<int>> tris = new List<List<int>>();
			readonly Dictionary<string, int> index = new Dictionary<string, int>();
			internal ObjPart(string name) { this.name = name; }

			static int I(string s, int count) { int i = int.Parse(s, CultureInfo.InvariantCulture); return i < 0 ? count + i : i - 1; }
			// A polygon "f v/vt/vn ..." becomes a fan of triangles in the submesh of its material.
			internal void Face(string[] a, string mtl, List<Vector3> V, List<Vector2> VT, List<Vector3> VN)
			{
				int s = mats.IndexOf(mtl);
				if (s < 0) { s = mats.Count; mats.Add(mtl); tris.Add(new List<int>()); }
				var f = new int[a.Length - 1];
				for (int i = 1; i < a.Length; i++)
				{
					if (index.TryGetValue(a[i], out f[i - 1])) continue;
					string[] k = a[i].Split('/');
					index[a[i]] = f[i - 1] = v.Count;
					v.Add(V[I(k[0], V.Count)]);
					uv.Add(k.Length > 1 && k[1] != "" ? VT[I(k[1], VT.Count)] : Vector2.zero);
					if (k.Length > 2 && k[2] != "") n.Add(VN[I(k[2], VN.Count)]);
				}
				for (int i = 1; i + 1 < f.Length; i++) tris[s].AddRange(new[] { f[0], f[i], f[i + 1] });
			}
		}
	}

	/// <summary>Data/Resources/&lt;path&gt;.png as a Texture2D, .obj as a GameObject asset (like a bundle's main asset); else null.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			string f = Path.Combine(Path.Combine(Application.dataPath, "Resources"), path), n = Path.GetFileName(path);
			if (type.IsAssignableFrom(typeof(Texture2D)) && File.Exists(f + ".png"))
				return Cached(f + ".png", () => { var t = new Texture2D(2, 2) { name = n }; t.LoadImage(File.ReadAllBytes(f + ".png")); return t; });
			if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(f + ".obj"))
				return Cached(f + ".obj", () => AssetBundle.ReadObj(n, File.ReadAllText(f + ".obj"), new Dictionary<string, Material>(), new List<Object>()));
			return null;
		}
		static Object Cached(string key, Func<Object> make)
		{
			if (!cache.TryGetValue(key, out var o) || !o) cache[key] = o = make();
			return o;
		}
	}

	/// <summary>file:// URLs (backslashes allowed) are read at once; there is no network, so any other URL fails.</summary>
	public sealed class WWW : IDisposable
	{
		readonly string path;
		readonly byte[] data;
		AssetBundle bundle;

		public WWW(string url)
		{
			if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { error = "Could not resolve host: no network"; return; }
			path = url.Substring(7);
			if (Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
			try { data = File.ReadAllBytes(path); }
			catch (Exception e) { error = "Couldn't open file " + path + ": " + e.Message; }
		}
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1; } }
		public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
		public byte[] bytes { get { return data ?? new byte[0]; } }
		public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		public AssetBundle assetBundle { get { return data == null ? null : bundle ?? (bundle = AssetBundle.FromObj(Path.GetFileNameWithoutExtension(path), text)); } }
		public void Dispose() { }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}
}
