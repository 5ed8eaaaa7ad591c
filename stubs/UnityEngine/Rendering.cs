// Unity engine stand-in: cameras, renderers, materials, shaders, meshes, textures (real pixels, PNG decoding), lights, GL; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>Unity 2.x: the render queues before which OnRenderObject(int) is called. Unity 3 and later never call it.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RenderBeforeQueuesAttribute : Attribute
	{
		public RenderBeforeQueuesAttribute(params int[] queues) { }
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		/// <summary>The viewport, normalised to the screen.</summary>
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		float aspectSet;

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public float aspect
		{
			get { Rect p = pixelRect; return aspectSet > 0f ? aspectSet : p.height > 0f ? p.width / p.height : 1f; }
			set { aspectSet = value; }
		}

		/// <summary>Screen pixel (origin bottom-left, within pixelRect) to a world ray starting on the near plane.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect p = pixelRect;
			float nx = (position.x - p.x) / p.width * 2f - 1f, ny = (position.y - p.y) / p.height * 2f - 1f;
			Quaternion rot = transform.rotation;
			if (orthographic)
				return new Ray(transform.position + rot * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane), rot * Vector3.forward);
			float t = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
			Vector3 d = new Vector3(nx * t * aspect, ny * t, 1f);
			return new Ray(transform.position + rot * (d * nearClipPlane), rot * d);
		}

		/// <summary>World point to screen pixels (origin bottom-left); z is the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float nx, ny;
			if (orthographic) { nx = l.x / (orthographicSize * aspect); ny = l.y / orthographicSize; }
			else
			{
				float t = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0), z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
				nx = l.x / (z * t * aspect); ny = l.y / (z * t);
			}
			Rect p = pixelRect;
			return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, l.z);
		}

		/// <summary>Draws nothing: the camera's object gets OnPreRender, then OnPostRender.</summary>
		public void Render()
		{
			EngineHost.Send(gameObject, "OnPreRender", null);
			EngineHost.Send(gameObject, "OnPostRender", null);
		}
	}

	public class Renderer : Component
	{
		bool isEnabled = true;
		Material[] mats = new Material[0];
		[NonSerialized] List<Material> instances;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); } }
		/// <summary>This renderer's own copy of its first material ("name (Instance)"), made on first use as in Unity.</summary>
		public Material material
		{
			get
			{
				if (mats.Length == 0) mats = new Material[] { new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" } };
				return Own(0);
			}
			set { sharedMaterial = value; Owned().Add(value); }
		}
		public Material[] materials
		{
			get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); }
			set { sharedMaterials = value; foreach (Material m in mats) Owned().Add(m); }
		}
		List<Material> Owned() { return instances ?? (instances = new List<Material>()); }
		Material Own(int i)
		{
			Material m = mats[i];
			if (ReferenceEquals(m, null) || Owned().Contains(m)) return m;
			mats[i] = new Material(m) { name = m.name + " (Instance)" };
			instances.Add(mats[i]);
			return mats[i];
		}
	}

	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer { }

	public class MeshFilter : Component
	{
		Mesh shared;
		[NonSerialized] Mesh own;
		public Mesh sharedMesh { get { return shared; } set { shared = value; } }
		/// <summary>This filter's own copy of its mesh, made on first use as in Unity (an empty mesh when it has none).</summary>
		public Mesh mesh
		{
			get
			{
				if (!shared) shared = new Mesh();
				else if (!ReferenceEquals(shared, own)) shared = shared.Copy();
				return own = shared;
			}
			set { shared = own = value; }
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		List<int[]> subs = new List<int[]> { new int[0] };
		Bounds box;

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Bounds bounds { get { return box; } set { box = value; } }
		public int subMeshCount
		{
			get { return subs.Count; }
			set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 1 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
		}
		/// <summary>All submeshes' triangles; setting makes one submesh.</summary>
		public int[] triangles
		{
			get { var all = new List<int>(); foreach (int[] s in subs) all.AddRange(s); return all.ToArray(); }
			set { subs = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; }
		}
		public int[] GetTriangles(int submesh) { return (int[])subs[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= subs.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
			subs[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
		}
		public void Clear()
		{
			verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0];
			subs = new List<int[]> { new int[0] };
		}
		public void RecalculateBounds()
		{
			if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 lo = verts[0], hi = verts[0];
			foreach (Vector3 v in verts)
			{
				lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
				hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
			}
			box = new Bounds((lo + hi) * 0.5f, hi - lo);
		}
		internal Mesh Copy()
		{
			var m = new Mesh { name = name + " Instance", verts = verts, norms = norms, uvs = uvs, box = box };
			m.subs = new List<int[]>(subs);
			return m;
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
		Shader(string name) { this.name = name; }
		/// <summary>A shader of that name (the same object for the same name).</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			lock (known)
			{
				Shader s;
				if (!known.TryGetValue(name, out s) || !s) known[name] = s = new Shader(name);
				return s;
			}
		}
		/// <summary>The properties a shader of this name has (the plain ones, read off its name).</summary>
		internal bool Implies(string property)
		{
			string n = name.ToLowerInvariant();
			switch (property)
			{
				case "_Color": case "_MainTex": return true;
				case "_BumpMap": return n.Contains("bump");
				case "_ReflectColor": case "_Cube": return n.Contains("reflect");
				case "_Emission": case "_SpecColor": case "_Shininess": return n.Contains("vertexlit") || n.Contains("specular");
				case "_Illum": case "_IlluminCol": case "_EmissionLM": return n.Contains("illum");
				case "_TintColor": return n.Contains("particles");
				case "_Detail": return n.Contains("detail");
				case "_ToonShade": return n.Contains("toon");
				case "_Outline": case "_OutlineColor": return n.Contains("outline");
				case "_Cutoff": return n.Contains("cutout");
			}
			return false;
		}
	}

	public class Material : Object
	{
		Shader sh;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Material(Shader shader) { sh = shader ?? Shader.Find("Diffuse"); }
		public Material(Material source) { sh = source.sh; name = source.name; CopyPropertiesFromMaterial(source); }

		public Shader shader { get { return sh; } set { sh = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public bool HasProperty(string propertyName)
		{
			return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || vectors.ContainsKey(propertyName)
				|| textures.ContainsKey(propertyName) || (sh && sh.Implies(propertyName));
		}
		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
		public Color GetColor(string propertyName)
		{
			Color c;
			if (colors.TryGetValue(propertyName, out c)) return c;
			Vector4 v;
			if (vectors.TryGetValue(propertyName, out v)) return new Color(v.x, v.y, v.z, v.w);
			switch (propertyName)
			{
				case "_Color": return Color.white;
				case "_TintColor": return new Color(0.5f, 0.5f, 0.5f, 0.5f);
				case "_ReflectColor": return new Color(1f, 1f, 1f, 0.5f);
			}
			return new Color(0f, 0f, 0f, 0f);
		}
		public void SetVector(string propertyName, Vector4 vector) { vectors[propertyName] = vector; colors.Remove(propertyName); }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { Vector2 o; return offsets.TryGetValue(propertyName, out o) ? o : Vector2.zero; }
		public void CopyPropertiesFromMaterial(Material mat)
		{
			colors = new Dictionary<string, Color>(mat.colors); floats = new Dictionary<string, float>(mat.floats);
			vectors = new Dictionary<string, Vector4>(mat.vectors); textures = new Dictionary<string, Texture>(mat.textures);
			offsets = new Dictionary<string, Vector2>(mat.offsets);
		}
		/// <summary>Nothing is drawn.</summary>
		public bool SetPass(int pass) { return true; }
	}

	public enum TextureFormat { RGB24 = 3, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

	public class Texture : Object
	{
		internal int w, h;
		public virtual int width { get { return w; } }
		public virtual int height { get { return h; } }
	}

	public sealed class Cubemap : Texture { }

	/// <summary>A placeholder movie (the film is missing): it plays for one second.</summary>
	public sealed class MovieTexture : Texture
	{
		bool playing;
		float startTime;
		public bool isPlaying { get { return playing && Time.time - startTime < 1f; } }
		public void Play() { playing = true; startTime = Time.time; }
		public void Stop() { playing = false; }
	}

	/// <summary>A texture with real pixels (rows from the bottom, as in Unity); a new texture is blank (clear).</summary>
	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		TextureFormat fmt;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = Math.Max(width, 0); h = Math.Max(height, 0); fmt = format; }

		public TextureFormat format { get { return fmt; } }
		Color[] Pixels { get { return pixels ?? (pixels = new Color[w * h]); } }

		public Color GetPixel(int x, int y)
		{
			if (w == 0 || h == 0) return new Color(0f, 0f, 0f, 0f);
			x = Math.Min(Math.Max(x, 0), w - 1); y = Math.Min(Math.Max(y, 0), h - 1);
			return Pixels[y * w + x];
		}
		public Color[] GetPixels(int miplevel = 0) { return (Color[])Pixels.Clone(); }
		public void SetPixels(Color[] colors, int miplevel = 0)
		{
			if (colors == null || colors.Length != w * h) { Debug.LogError("SetPixels: array size does not match the texture size"); return; }
			pixels = (Color[])colors.Clone();
		}
		/// <summary>Nothing is uploaded.</summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
		/// <summary>Keeps the pixels; the format becomes DXT1 or DXT5 as in Unity.</summary>
		public void Compress(bool highQuality) { fmt = fmt == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5; }
		void Resize(int width, int height) { w = Math.Max(width, 0); h = Math.Max(height, 0); pixels = null; }

		/// <summary>A real atlas: the textures in a grid of equal cells (scaled down to fit maximumAtlasSize); returns their uv rects.</summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048)
		{
			int n = textures.Length, cw = 1, ch = 1;
			if (n == 0) return new Rect[0];
			foreach (Texture2D t in textures) if (t) { cw = Math.Max(cw, t.w); ch = Math.Max(ch, t.h); }
			int cols = (int)Math.Ceiling(Math.Sqrt(n)), rows = (n + cols - 1) / cols;
			int aw = cols * cw + (cols - 1) * padding, ah = rows * ch + (rows - 1) * padding;
			float s = Math.Min(1f, Math.Min(maximumAtlasSize / (float)aw, maximumAtlasSize / (float)ah));
			Resize(Math.Max(1, (int)(aw * s)), Math.Max(1, (int)(ah * s)));
			Color[] dst = Pixels;
			var rects = new Rect[n];
			for (int i = 0; i < n; i++)
			{
				Texture2D t = textures[i];
				int x0 = (int)((i % cols) * (cw + padding) * s), y0 = (int)((i / cols) * (ch + padding) * s);
				int tw = t ? Math.Min((int)(t.w * s), w - x0) : 0, th = t ? Math.Min((int)(t.h * s), h - y0) : 0;
				if (tw > 0 && th > 0)
				{
					Color[] src = t.Pixels;
					for (int y = 0; y < th; y++)
						for (int x = 0; x < tw; x++)
							dst[(y0 + y) * w + x0 + x] = src[Math.Min(t.h - 1, (int)(y / s)) * t.w + Math.Min(t.w - 1, (int)(x / s))];
				}
				rects[i] = new Rect(x0 / (float)w, y0 / (float)h, Math.Max(tw, 0) / (float)w, Math.Max(th, 0) / (float)h);
			}
			return rects;
		}

		/// <summary>Decodes a PNG (8-bit grey, grey+alpha, palette, RGB or RGBA; not interlaced). Other data leaves a blank image and returns false.</summary>
		public bool LoadImage(byte[] data)
		{
			int iw, ih;
			Color[] img = DecodePng(data, out iw, out ih);
			if (img == null) { pixels = null; return false; }
			w = iw; h = ih; pixels = img; fmt = TextureFormat.ARGB32;
			return true;
		}

		/// <summary>The pixels as a PNG: 8-bit RGBA, filter 0, top row first.</summary>
		public byte[] EncodeToPNG()
		{
			var z = new MemoryStream();
			using (var d = new ZLibStream(z, CompressionLevel.Fastest, true))
				for (int y = h - 1; y >= 0; y--)
				{
					d.WriteByte(0);
					for (int x = 0; x < w; x++)
					{
						Color c = Pixels[y * w + x];
						foreach (float v in new[] { c.r, c.g, c.b, c.a }) d.WriteByte((byte)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255));
					}
				}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			void Be(uint v) { png.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4); }
			void Chunk(string kind, byte[] data)
			{
				byte[] t = new byte[4 + data.Length];
				System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, t, 0);
				data.CopyTo(t, 4);
				uint c = ~0u;
				foreach (byte b in t) { c ^= b; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (uint)-(int)(c & 1)); }
				Be((uint)data.Length); png.Write(t, 0, t.Length); Be(~c);
			}
			Chunk("IHDR", new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 6, 0, 0, 0 });
			Chunk("IDAT", z.ToArray());
			Chunk("IEND", new byte[0]);
			return png.ToArray();
		}

		static Color[] DecodePng(byte[] d, out int width, out int height)
		{
			width = height = 0;
			byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
			if (d == null || d.Length < 33) return null;
			for (int i = 0; i < 8; i++) if (d[i] != sig[i]) return null;
			int depth = 0, type = 0, interlace = 0;
			byte[] palette = null, trns = null;
			var idat = new MemoryStream();
			for (int p = 8; p + 8 <= d.Length;)
			{
				int len = (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3];
				string kind = System.Text.Encoding.ASCII.GetString(d, p + 4, 4);
				int body = p + 8;
				if (len < 0 || body + len > d.Length) return null;
				if (kind == "IHDR")
				{
					width = Be(d, body); height = Be(d, body + 4);
					depth = d[body + 8]; type = d[body + 9]; interlace = d[body + 12];
				}
				else if (kind == "PLTE") { palette = new byte[len]; Array.Copy(d, body, palette, 0, len); }
				else if (kind == "tRNS") { trns = new byte[len]; Array.Copy(d, body, trns, 0, len); }
				else if (kind == "IDAT") idat.Write(d, body, len);
				else if (kind == "IEND") break;
				p = body + len + 4;
			}
			int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
			if (depth != 8 || channels == 0 || interlace != 0 || width <= 0 || height <= 0 || (type == 3 && palette == null)) return null;
			int stride = width * channels;
			byte[] raw = new byte[(stride + 1) * height];
			try
			{
				idat.Position = 0;
				using (var z = new ZLibStream(idat, CompressionMode.Decompress))
				{
					int got = 0, r;
					while (got < raw.Length && (r = z.Read(raw, got, raw.Length - got)) > 0) got += r;
					if (got < raw.Length) return null;
				}
			}
			catch (InvalidDataException) { return null; }
			byte[] cur = new byte[stride], prev = new byte[stride];
			var result = new Color[width * height];
			for (int y = 0; y < height; y++)
			{
				int f = raw[y * (stride + 1)], o = y * (stride + 1) + 1;
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0, x = raw[o + i];
					switch (f)
					{
						case 0: break;
						case 1: x += a; break;
						case 2: x += b; break;
						case 3: x += (a + b) >> 1; break;
						case 4: { int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c); x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c; break; }
						default: return null;
					}
					cur[i] = (byte)x;
				}
				int row = (height - 1 - y) * width;
				for (int px = 0; px < width; px++)
				{
					int s = px * channels;
					float r, g, bl, al = 1f;
					switch (type)
					{
						case 0: r = g = bl = cur[s] / 255f; break;
						case 4: r = g = bl = cur[s] / 255f; al = cur[s + 1] / 255f; break;
						case 3:
							int k = cur[s] * 3;
							if (k + 2 >= palette.Length) return null;
							r = palette[k] / 255f; g = palette[k + 1] / 255f; bl = palette[k + 2] / 255f;
							if (trns != null && cur[s] < trns.Length) al = trns[cur[s]] / 255f;
							break;
						default:
							r = cur[s] / 255f; g = cur[s + 1] / 255f; bl = cur[s + 2] / 255f;
							if (type == 6) al = cur[s + 3] / 255f;
							break;
					}
					result[row + px] = new Color(r, g, bl, al);
				}
				byte[] t = prev; prev = cur; cur = t;
			}
			return result;
		}
		static int Be(byte[] d, int p) { return (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3]; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static Material skybox;
	}

	/// <summary>Immediate-mode drawing: nothing is drawn.</summary>
	public static class GL
	{
		public const int QUADS = 7;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex(Vector3 v) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class LensFlare : Behaviour { }
}
