// Unity engine stand-in: PlayerPrefs (a file in the working folder), Resources/AssetBundle/WWW (named blank placeholders for the
// missing art; nothing is downloaded), TextAsset, Gizmos, Terrain and the legacy particles (state only).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>Kept in PlayerPrefs.txt in the working folder (read again when the folder changes), written on each change.</summary>
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		static string folder;

		public static bool HasKey(string key) { lock (prefs) return Current.ContainsKey(key); }
		/// <summary>0 when the key is missing or holds a float.</summary>
		public static int GetInt(string key) { object v; lock (prefs) return Current.TryGetValue(key, out v) && v is int ? (int)v : 0; }
		/// <summary>0 when the key is missing or holds an int.</summary>
		public static float GetFloat(string key) { object v; lock (prefs) return Current.TryGetValue(key, out v) && v is float ? (float)v : 0f; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }

		static void Set(string key, object value)
		{
			lock (prefs)
			{
				Current[key] = value;
				var sb = new StringBuilder();
				foreach (var p in prefs)
				{
					string text = p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : ((int)p.Value).ToString(CultureInfo.InvariantCulture);
					sb.Append(p.Value is float ? "float" : "int").Append('\t').Append(Escape(p.Key)).Append('\t').Append(text).Append('\n');
				}
				File.WriteAllText(Path.Combine(folder, FileName), sb.ToString());
			}
		}

		static Dictionary<string, object> Current
		{
			get
			{
				string cwd = Directory.GetCurrentDirectory();
				if (cwd == folder) return prefs;
				folder = cwd;
				prefs.Clear();
				string path = Path.Combine(cwd, FileName);
				if (!File.Exists(path)) return prefs;
				foreach (string line in File.ReadAllLines(path))
				{
					string[] f = line.Split('\t');
					if (f.Length != 3) continue;
					string key = Unescape(f[1]), text = f[2];
					int i; float x;
					if (f[0] == "int" && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) prefs[key] = i;
					else if (f[0] == "float" && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out x)) prefs[key] = x;
				}
				return prefs;
			}
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}

	/// <summary>The art is missing: each path gives a blank placeholder of the asked type, named after the path's last part,
	/// the same object for the same path. A GameObject is a prefab: outside the scene, copied into it by Instantiate.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null || systemTypeInstance == null) return null;
			string key = systemTypeInstance.FullName + ":" + path;
			Object o;
			lock (loaded)
			{
				if (loaded.TryGetValue(key, out o) && o) return o;
				o = Placeholder(path, systemTypeInstance);
				if (o != null) loaded[key] = o;
			}
			return o;
		}

		internal static void Clear() { lock (loaded) loaded.Clear(); }

		internal static Object Placeholder(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Object o;
			if (name.Length == 0) return null;	// a folder's path ("_netplayers/"): nothing is at it
			if (type == typeof(GameObject))
			{
				GameObject prefab = EngineHost.PrefabLoader == null ? null : EngineHost.PrefabLoader(path);
				return prefab ?? EngineHost.Prefab(name, null);
			}
			if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(8, 8);
			else if (type == typeof(Material)) o = new Material(Shader.Find("Diffuse"));
			else if (type == typeof(Shader)) return Shader.Find(name);
			else if (!typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}
	}

	/// <summary>A bundle whose assets are placeholders (see Resources).</summary>
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		public Object Load(string name, Type type)
		{
			if (name == null || type == null) return null;
			string key = type.FullName + ":" + name;
			Object o;
			if (loaded.TryGetValue(key, out o) && o) return o;
			o = Resources.Placeholder(name, type);
			if (o != null) loaded[key] = o;
			return o;
		}
		/// <summary>The assets loaded from it so far.</summary>
		public Object[] LoadAll() { return new List<Object>(loaded.Values).ToArray(); }
	}

	/// <summary>Never downloads: its bundle holds placeholders.</summary>
	public sealed class WWW
	{
		AssetBundle bundle;
		public AssetBundle assetBundle { get { return bundle ?? (bundle = new AssetBundle()); } }
	}

	public class TextAsset : Object
	{
		string content = "";
		public TextAsset() { }
		public TextAsset(string text) { content = text ?? ""; }
		public string text { get { return content; } }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(content); } }
		public override string ToString() { return content; }
	}

	/// <summary>Nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public enum TerrainLighting { Vertex = 0, Lightmap = 1 }

	public sealed class TerrainData : Object
	{
		public Texture2D lightmap;
		public Color wavingGrassTint = new Color(0.7f, 0.6f, 0.5f, 0f);
	}

	/// <summary>A flat terrain at its transform's height.</summary>
	public class Terrain : Behaviour
	{
		public TerrainData terrainData = new TerrainData();
		public TerrainLighting lighting = TerrainLighting.Vertex;
		public float basemapDistance = 1000f;
		public float detailObjectDistance = 80f;
		public int heightmapMaximumLOD;

		/// <summary>The last enabled terrain of the scene.</summary>
		public static Terrain activeTerrain
		{
			get { Terrain last = null; foreach (Terrain t in SceneQuery.Live<Terrain>()) if (t.enabled) last = t; return last; }
		}
		public float SampleHeight(Vector3 worldPosition) { return transform.position.y; }
	}

	/// <summary>Legacy particles: settings are kept, nothing is emitted.</summary>
	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public float minEnergy = 3f, maxEnergy = 3f;
		public float minEmission = 50f, maxEmission = 50f;
		public void Emit() { }
	}

	public class ParticleAnimator : Component
	{
		public Vector3 rndForce = Vector3.zero;
		public float sizeGrow;
	}

	public class ParticleRenderer : Renderer
	{
		public float maxParticleSize = 0.25f;
	}
}
