// Unity engine stand-in: the engine's own part, which the host program drives: the frame loop, object lifetimes,
// coroutines, messages, scene loading and the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		/// <summary>Seconds of game time per frame (at timeScale 1).</summary>
		public static float FixedStep = 0.02f;
		/// <summary>Called on each Application.LoadLevel/LoadLevelAdditive with the level's name: the host lays out that scene.</summary>
		public static Action<string> SceneLoader;
		public static bool QuitRequested;
		public static readonly List<string> OpenedURLs = new List<string>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<WeakReference<Object>> assets = new List<WeakReference<Object>>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<string> log = new List<string>();
		static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
		static int layoutDepth;
		static string pendingLevel;
		static bool pendingAdditive;

		/// <summary>Ends every object and all engine state, for a fresh start in the same process.</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
			objects.Clear(); coroutines.Clear(); visible.Clear(); destroyQueue.Clear(); assets.Clear();
			lock (log) log.Clear();
			pendingLevel = null; layoutDepth = 0; QuitRequested = false; OpenedURLs.Clear(); SceneLoader = null; PrefabLoader = null;
			Resources.Clear();
			Time.Reset(); Application.loadedLevelName = ""; ResetInput();
		}

		/// <summary>Builds objects as a scene file would: Awake and OnEnable run after build() has set every value.</summary>
		public static void Layout(Action build)
		{
			layoutDepth++;
			try { build(); }
			finally { layoutDepth--; }
			if (layoutDepth == 0) foreach (GameObject g in objects.ToArray()) if (g.activeInHierarchy) Activate(g);
		}

		/// <summary>Builds the prefab that Resources.Load(path, typeof(GameObject)) asks for, as the project's assets would
		/// hold it (the host sets it); null, or no loader, gives a blank placeholder.</summary>
		public static Func<string, GameObject> PrefabLoader;

		/// <summary>Makes a prefab: an object tree outside the scene (Find and the frame loop don't see it) that
		/// Instantiate copies into the scene.</summary>
		public static GameObject Prefab(string name, Action<GameObject> build)
		{
			GameObject go;
			layoutDepth++;
			try { go = new GameObject(name); if (build != null) build(go); }
			finally { layoutDepth--; }
			RemoveTree(go.transform);
			return go;
		}
		static void RemoveTree(Transform t) { objects.Remove(t.gameObject); foreach (Transform c in t.children) RemoveTree(c); }

		public static IEnumerable<GameObject> AllObjects { get { return objects.ToArray(); } }

		/// <summary>The log lines written since the given count (Debug.Log, errors, exceptions).</summary>
		public static List<string> LogLines(int from)
		{
			lock (log) return from < log.Count ? log.GetRange(from, log.Count - from) : new List<string>();
		}
		public static int LogCount { get { lock (log) return log.Count; } }
		internal static void WriteLog(string line) { lock (log) log.Add(line); }

		/// <summary>Runs one frame: Start, FixedUpdate, the physics step's trigger messages, Update, coroutines, LateUpdate, OnGUI, then the end of the frame.</summary>
		public static void Frame()
		{
			Time.Advance(FixedStep);
			if (Time.WorkerRuns) System.Threading.Thread.Sleep(10);	// the engine's pace: a worker that samples the time every 10 ms sees each frame's time before its updates
			BeginInputFrame();
			RunStarts();
			BecameVisible();
			ForEachBehaviour("FixedUpdate");
			CharacterController.Step();
			ResumeCoroutines(true);
			ForEachBehaviour("Update");
			ResumeCoroutines(false);
			ForEachBehaviour("LateUpdate");
			RunOnGUI();
			EndInputFrame();
			EndOfFrame();
		}

		/// <summary>Runs frames until the given seconds of game time have passed.</summary>
		public static void Run(float seconds)
		{
			float end = Time.time + seconds - FixedStep * 0.5f;
			do Frame(); while (Time.time < end && !QuitRequested);
		}

		/// <summary>Quits as the engine does: OnApplicationQuit, then every object ends.</summary>
		public static void Quit()
		{
			foreach (GameObject g in objects.ToArray()) if (g.activeInHierarchy) Send(g, "OnApplicationQuit", null);
			foreach (GameObject g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (GameObject g in objects.ToArray())
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && c.enabledCalled && !c.started && !c.destroyed && g.activeInHierarchy)
						{
							any = true;
							c.started = true;
							object r = Call(c, "Start", null);
							if (r is IEnumerator) StartCoroutine((MonoBehaviour)c, (IEnumerator)r, "Start");
						}
				if (!any) break;
			}
		}

		// Nothing is culled: an object is in view from the first frame its renderer is on.
		static readonly HashSet<GameObject> visible = new HashSet<GameObject>();
		static void BecameVisible()
		{
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.activeInHierarchy || visible.Contains(g)) continue;
				var r = (Renderer)g.GetComponent(typeof(Renderer));
				if (r && r.enabled && visible.Add(g)) Send(g, "OnBecameVisible", null);
			}
		}

		static void ForEachBehaviour(string method)
		{
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour && c.started && c.enabledCalled && !c.destroyed && g.activeInHierarchy) Call(c, method, null);
			}
		}

		static void RunOnGUI()
		{
			GUI.BeginFrame();
			for (int pass = 0; pass < 2; pass++)
			{
				GUI.BeginPass(pass);
				foreach (GameObject g in objects.ToArray())
				{
					if (!g.activeInHierarchy) continue;
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && c.started && c.enabledCalled && !c.destroyed && g.activeInHierarchy && FindMethod(c.GetType(), "OnGUI") != null)
						{
							GUI.BeginScript();
							Call(c, "OnGUI", null);
						}
				}
			}
			GUI.EndFrame();
		}

		static void EndOfFrame()
		{
			var due = destroyQueue.FindAll(p => p.Value <= Time.time);
			destroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) DestroyNow(p.Key);
			if (pendingLevel != null)
			{
				string level = pendingLevel; bool additive = pendingAdditive;
				pendingLevel = null;
				if (!additive)
				{
					foreach (GameObject g in objects.ToArray()) if (g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
					destroyQueue.RemoveAll(p => !p.Key);
					Application.loadedLevelName = level;
				}
				Layout(() => { if (SceneLoader != null) SceneLoader(level); });
				if (!additive) foreach (GameObject g in objects.ToArray()) if (g.activeInHierarchy) Send(g, "OnLevelWasLoaded", 0);
			}
			if (assets.Count > 4096) assets.RemoveAll(w => { Object o; return !w.TryGetTarget(out o) || o.destroyed; });
		}

		internal static void RequestLoad(string level, bool additive) { pendingLevel = level; pendingAdditive = additive; }

		// ---- lifetimes ----
		internal static void TrackAsset(Object o)
		{
			if (!(o is GameObject) && !(o is Component)) lock (assets) assets.Add(new WeakReference<Object>(o));
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.type != null && go.GetComponent(rc.type) == null) go.AddComponent(rc.type);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			SerializedDefaults(c);
			go.components.Add(c);
			if (layoutDepth == 0 && go.activeInHierarchy) Activate(go);
			return c;
		}

		// What Unity serializes in a field: plain values, engine types and objects, and the game's [Serializable] types.
		static bool Serializable(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == typeof(Object).Assembly || typeof(Object).IsAssignableFrom(t) || t.IsSerializable;
		}

		// As when a script is deserialized: an unset public string is "", an unset array or list is empty, and an unset
		// GUIStyle or serializable class of the game is a new one; unset object references, and arrays of types Unity
		// does not serialize, stay null.
		static void SerializedDefaults(Component c)
		{
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) || f.GetValue(c) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(c, "");
					else if (ft.IsArray && ft.GetArrayRank() == 1 && Serializable(ft.GetElementType())) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && Serializable(ft.GetGenericArguments()[0])) f.SetValue(c, Activator.CreateInstance(ft));
					else if (ft == typeof(GUIStyle) || (ft.IsClass && ft.IsSerializable && ft.Assembly == t.Assembly && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null))
						f.SetValue(c, Activator.CreateInstance(ft));
				}
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || !go.activeInHierarchy) continue;
				if (!c.awoken) { c.awoken = true; Call(c, "Awake", null); }
				if (c is Behaviour && ((Behaviour)c).enabled && !c.enabledCalled && go.activeInHierarchy && !c.destroyed)
				{
					c.enabledCalled = true;
					Call(c, "OnEnable", null);
				}
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c.enabledCalled) { c.enabledCalled = false; Call(c, "OnDisable", null); }
			coroutines.RemoveAll(co => co.owner.go == go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (layoutDepth > 0 || b.go == null || !b.awoken || !b.go.activeInHierarchy) return;
			if (b.enabled && !b.enabledCalled) { b.enabledCalled = true; Call(b, "OnEnable", null); }
			else if (!b.enabled && b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable", null); }
		}

		internal static List<KeyValuePair<GameObject, bool>> Snapshot(GameObject go)
		{
			var list = new List<KeyValuePair<GameObject, bool>>();
			SnapshotInto(go.transform, list);
			return list;
		}
		static void SnapshotInto(Transform t, List<KeyValuePair<GameObject, bool>> list)
		{
			list.Add(new KeyValuePair<GameObject, bool>(t.gameObject, t.gameObject.activeInHierarchy));
			foreach (Transform c in t.children) SnapshotInto(c, list);
		}
		internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before)
		{
			if (layoutDepth > 0) return;
			foreach (var p in before)
			{
				bool now = p.Key.activeInHierarchy;
				if (now && !p.Value) Activate(p.Key);
				else if (!now && p.Value) Deactivate(p.Key);
			}
		}

		internal static void ScheduleDestroy(Object o, float at) { destroyQueue.Add(new KeyValuePair<Object, float>(o, at)); }

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			var go = o as GameObject;
			if (go != null)
			{
				foreach (Transform c in go.transform.children.ToArray()) DestroyNow(c.gameObject);
				if (go.activeInHierarchy) Deactivate(go);
				foreach (Component c in go.components.ToArray())
					if (c.awoken) Call(c, "OnDestroy", null);
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
				visible.Remove(go);
				coroutines.RemoveAll(co => co.owner.go == go);
				go.transform.SetParentKeepLocal(null);
				objects.Remove(go);
				return;
			}
			var comp = o as Component;
			if (comp != null)
			{
				if (comp is Transform) { DestroyNow(comp.go); return; }
				if (comp.enabledCalled) { comp.enabledCalled = false; Call(comp, "OnDisable", null); }
				if (comp.awoken) Call(comp, "OnDestroy", null);
				comp.destroyed = true;
				comp.go.components.Remove(comp);
				coroutines.RemoveAll(co => co.owner == comp);
				return;
			}
			o.destroyed = true;
		}

		// ---- Instantiate ----
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).go : null);
			if (srcGo == null)
			{
				var copy = (Object)memberwiseClone.Invoke(original, null);
				typeof(Object).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, new Object().id);
				copy.name = original.name + "(Clone)";
				TrackAsset(copy);
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			layoutDepth++;
			GameObject root;
			try
			{
				root = CloneTree(srcGo, null, map, pairs);
				foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
				root.name = srcGo.name + "(Clone)";
				if (position.HasValue) root.transform.position = position.Value;
				if (rotation.HasValue) root.transform.rotation = rotation.Value;
			}
			finally { layoutDepth--; }
			if (layoutDepth == 0) ActivateTree(root.transform);
			return original is GameObject ? root : (Object)map[original];
		}

		static void ActivateTree(Transform t)
		{
			if (!t.gameObject.activeInHierarchy) return;
			Activate(t.gameObject);
			foreach (Transform c in t.children.ToArray()) ActivateTree(c);
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var g = new GameObject(src.name);
			g.layer = src.layer; g.tag = src.tag; g.activeSelf_ = src.activeSelf_;
			map[src] = g; map[src.transform] = g.transform;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			g.transform.SetParentKeepLocal(parent);
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g; g.components.Add(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform ch in src.transform.children) CloneTree(ch.gameObject, g.transform, map, pairs);
			return g;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Component).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!engineType && !f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			var o = v as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			var arr = v as Array;
			if (arr != null)
			{
				var copy = (Array)arr.Clone();
				Type et = arr.GetType().GetElementType();
				if (!et.IsPrimitive) for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
				return copy;
			}
			Type vt = v.GetType();
			if (vt.IsClass && vt != typeof(string) && vt.IsSerializable && !typeof(Delegate).IsAssignableFrom(vt)) return memberwiseClone.Invoke(v, null);
			return v;
		}

		internal static Object[] FindObjects(Type type, bool includeInactive)
		{
			var list = new List<Object>();
			foreach (GameObject g in objects.ToArray())
			{
				if (!includeInactive && !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) list.Add(g);
				foreach (Component c in g.components) if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			lock (assets)
				foreach (var w in assets) { Object o; if (w.TryGetTarget(out o) && !o.destroyed && type.IsInstanceOfType(o)) list.Add(o); }
			var result = (Object[])Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++) result[i] = list[i];
			return result;
		}

		internal static Component[] Typed(List<Component> list, Type type)
		{
			var result = (Component[])Array.CreateInstance(typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), list.Count);
			for (int i = 0; i < list.Count; i++) result[i] = list[i];
			return result;
		}

		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		internal static Type FindType(string name)
		{
			Type found;
			if (typeCache.TryGetValue(name, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types) if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) found = t;
			}
			return typeCache[name] = found;
		}

		// ---- messages ----
		internal static MethodInfo FindMethod(Type type, string name)
		{
			MethodInfo[] ms = FindMethods(type, name);
			return ms.Length > 0 ? ms[0] : null;
		}

		static MethodInfo[] FindMethods(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			lock (methodCache)
			{
				if (methodCache.TryGetValue(key, out found)) return found;
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod) list.Add(m);
					if (list.Count > 0) break;
				}
				list.Sort((a, b) => a.GetParameters().Length - b.GetParameters().Length);
				return methodCache[key] = list.ToArray();
			}
		}

		static object Call(Component c, string name, object value)
		{
			if (!(c is MonoBehaviour)) return null;
			MethodInfo[] ms = FindMethods(c.GetType(), name);
			if (ms.Length == 0) return null;
			MethodInfo m = ms[0];
			if (value != null) foreach (MethodInfo x in ms) if (x.GetParameters().Length == 1) { m = x; break; }
			return Invoke(c, m, value);
		}

		static object Invoke(Component c, MethodInfo m, object value)
		{
			object[] args = null;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				if (value != null && !pt.IsInstanceOfType(value))
					try { value = Convert.ChangeType(value, pt); } catch (Exception) { value = null; }
				if (value == null && pt.IsValueType) value = Activator.CreateInstance(pt);
				args = new[] { value };
			}
			try { return m.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}

		/// <summary>Delivers a message to the components of an active object as the engine does (also private methods and
		/// disabled components); a method returning IEnumerator starts as a coroutine. Returns whether any received it.</summary>
		public static bool Send(GameObject go, string name, object value)
		{
			if (!go || !go.activeInHierarchy) return false;
			bool found = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				if (FindMethods(c.GetType(), name).Length == 0) continue;
				found = true;
				object r = Call(c, name, value);
				if (r is IEnumerator) StartCoroutine((MonoBehaviour)c, (IEnumerator)r, name);
			}
			return found;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, methodName = name };
			co.stack.Push(routine);
			Step(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine co in coroutines) if (co.owner == owner && (name == null || co.methodName == name)) co.done = true;
			coroutines.RemoveAll(co => co.done);
		}

		static void Step(Coroutine co)
		{
			while (true)
			{
				if (co.stack.Count == 0 || co.done) { co.done = true; return; }
				IEnumerator e = co.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); co.done = true; co.stack.Clear(); return; }
				if (!more) { co.stack.Pop(); continue; }
				object y = e.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				co.waitFor = y;
				co.resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds) co.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		static void ResumeCoroutines(bool fixedPhase)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!co.owner || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				if ((co.waitFor is WaitForFixedUpdate) != fixedPhase) continue;
				if (!fixedPhase && Time.frameCount < co.resumeFrame) continue;
				if (co.waitFor is WaitForSeconds && Time.time < co.resumeTime) continue;
				if (co.waitFor is Coroutine && !((Coroutine)co.waitFor).done) continue;
				Step(co);
			}
			coroutines.RemoveAll(co => co.done);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
