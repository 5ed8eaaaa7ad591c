// Unity engine stand-in: the immediate-mode GUI (GUI, GUILayout, styles, skins, Event, GUITexture): each frame's calls are
// recorded as the screen the host reads, and the controls answer the host's clicks and typed text.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

	/// <summary>In OnGUI: Layout in the layout pass; in the input pass the frame's last key or mouse change, else Repaint.</summary>
	public sealed class Event
	{
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public static Event current { get; set; }
	}

	public class Font : Object { }

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public Font font;
		public int fontSize;
		public bool wordWrap;
		public TextAnchor alignment;
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			font = other.font; fontSize = other.fontSize; wordWrap = other.wordWrap; alignment = other.alignment;
			margin = other.margin; padding = other.padding;
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle { alignment = TextAnchor.UpperCenter };
		public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle label = new GUIStyle { wordWrap = true };
		public GUIStyle textField = new GUIStyle();
	}

	/// <summary>A screen-space picture (legacy GUI layer): keeps its state, is not drawn in the GUI record.</summary>
	public class GUITexture : Behaviour
	{
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
		public Texture texture;

		/// <summary>Where it is shown, in screen pixels (origin bottom-left): its scale a share of the screen around its
		/// viewport position, widened by pixelInset.</summary>
		public Rect GetScreenRect()
		{
			Vector3 p = transform.position, s = transform.localScale;
			return new Rect((p.x - s.x * 0.5f) * Screen.width + pixelInset.x, (p.y - s.y * 0.5f) * Screen.height + pixelInset.y,
				s.x * Screen.width + pixelInset.width, s.y * Screen.height + pixelInset.height);
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		struct Group { public float x, y; public Rect clip; }

		internal static IReadOnlyList<GUIRecordEntry> screen = new GUIRecordEntry[0];
		internal static readonly GUISkin defaultSkin = new GUISkin { name = "default" };
		static List<GUIRecordEntry> record = new List<GUIRecordEntry>();
		static readonly List<Group> groups = new List<Group>();
		static int pass = -1;                       // -1 outside OnGUI, 0 layout, 1 input/repaint (recorded)
		static bool clickFrame, hasHit, claimed, typedUsed;
		static string hitKind, hitId;
		static Rect hitRect;
		static string focus, nextName, dragSlider;
		static int currentWindow = -1, layoutWindow = -1, script, hitScript;

		// ---- hooks of the frame loop ----
		internal static void BeginFrame()
		{
			clickFrame = Input.down.Contains(KeyCode.Mouse0) || Input.up.Contains(KeyCode.Mouse0);
			hasHit = claimed = typedUsed = false;
			layoutWindow = -1;
			if (!Input.held.Contains(KeyCode.Mouse0)) dragSlider = null;
		}
		internal static void BeginPass(int p)
		{
			pass = p;
			record = new List<GUIRecordEntry>();
			Event.current = p == 0 ? new Event { type = EventType.Layout } : new Event { type = Input.frameEvent, keyCode = Input.frameEventKey };
		}
		internal static void BeginScript()
		{
			script++;
			groups.Clear();
			nextName = null; currentWindow = -1;
			GUILayout.Reset();
		}
		internal static void EndFrame()
		{
			screen = record.ToArray();
			record = new List<GUIRecordEntry>();
			pass = -1; groups.Clear(); Event.current = null;
		}
		internal static void ResetState()
		{
			screen = new GUIRecordEntry[0]; record = new List<GUIRecordEntry>();
			pass = -1; groups.Clear(); focus = nextName = dragSlider = null; currentWindow = -1; Event.current = null;
		}

		// ---- groups and clipping ----
		static Rect ScreenRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
		static Group Top { get { return groups.Count > 0 ? groups[groups.Count - 1] : new Group { clip = ScreenRect }; } }
		static Rect ToScreen(Rect r) { Group g = Top; return new Rect(r.x + g.x, r.y + g.y, r.width, r.height); }
		static Rect Intersect(Rect a, Rect b)
		{
			float x = Math.Max(a.x, b.x), y = Math.Max(a.y, b.y);
			return new Rect(x, y, Math.Max(0f, Math.Min(a.xMax, b.xMax) - x), Math.Max(0f, Math.Min(a.yMax, b.yMax) - y));
		}
		internal static void PushGroup(Rect r, float scrollX, float scrollY)
		{
			Group g = Top;
			Rect s = ToScreen(r);
			groups.Add(new Group { x = s.x - scrollX, y = s.y - scrollY, clip = Intersect(g.clip, s) });
		}
		public static void BeginGroup(Rect position) { PushGroup(position, 0f, 0f); }
		public static void EndGroup() { if (groups.Count > 0) groups.RemoveAt(groups.Count - 1); }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Math.Max(0f, viewRect.width - position.width));
			scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Math.Max(0f, viewRect.height - position.height));
			PushGroup(position, scrollPosition.x + viewRect.x, scrollPosition.y + viewRect.y);
			return scrollPosition;
		}
		public static void EndScrollView() { EndGroup(); }

		// ---- recording and hits ----
		/// <summary>Records a control of the input pass (when visible) and tells whether it is the one this frame's click is on:
		/// the layout pass finds the first interactive control that a behaviour's OnGUI draws under the mouse (a window's own
		/// controls before the window), a later behaviour's (drawn on top) before an earlier one's; the input pass gives the
		/// click once to the first control like it (kind, rect, text, texture).</summary>
		static GUIRecordEntry Draw(string kind, Rect r, string text, Texture image, GUIStyle style, bool interactive, out bool hit, out Rect s)
		{
			hit = false;
			Group g = Top;
			s = ToScreen(r);
			if (interactive) nextName = null;
			if (pass < 0) return null;
			bool visible = s.width > 0 && s.height > 0 && s.xMax > g.clip.x && s.x < g.clip.xMax && s.yMax > g.clip.y && s.y < g.clip.yMax;
			GUIRecordEntry e = null;
			if (pass == 1 && visible) record.Add(e = new GUIRecordEntry(kind, s, text ?? "", TextureName(image, text, style)));
			if (!interactive || !visible || !clickFrame) return e;
			bool at = s.Contains(Input.mouseGUI) && g.clip.Contains(Input.mouseGUI);
			string id = (kind == "TextField" || kind == "PasswordField" ? "" : text) + "|" + TextureName(image, text, style);
			if (pass == 0) { if (at && (!hasHit || hitScript != script || (hitKind == "Window" && currentWindow == layoutWindow))) { hasHit = true; hitScript = script; hitKind = kind; hitRect = s; hitId = id; } }
			else if (at && !claimed && (!hasHit || (kind == hitKind && Same(s, hitRect) && id == hitId))) hit = claimed = true;
			return e;
		}
		static bool Same(Rect a, Rect b) { return Math.Abs(a.x - b.x) < 0.01f && Math.Abs(a.y - b.y) < 0.01f && Math.Abs(a.width - b.width) < 0.01f && Math.Abs(a.height - b.height) < 0.01f; }
		static string TextureName(Texture image, string text, GUIStyle style)
		{
			if (image != null) return image.name;
			if (string.IsNullOrEmpty(text) && style != null && style.normal != null && style.normal.background != null) return style.normal.background.name;
			return null;
		}
		static string Key(Rect s) { return "@" + s.x + "," + s.y + "," + s.width + "," + s.height; }
		static bool MouseDown0 { get { return Input.down.Contains(KeyCode.Mouse0); } }
		static bool MouseUp0 { get { return Input.up.Contains(KeyCode.Mouse0); } }

		// ---- controls ----
		public static void Box(Rect position, string text, GUIStyle style) { Show("Box", position, text, null, style); }
		public static void Box(Rect position, Texture image, GUIStyle style) { Show("Box", position, "", image, style); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Show("Box", position, Text(content), Image(content), style); }
		public static void Label(Rect position, string text, GUIStyle style) { Show("Label", position, text, null, style); }
		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
		/// <summary>Recorded with the texture's name; a missing (null) texture draws nothing.</summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { if (image != null) Show("DrawTexture", position, "", image, null); }
		static void Show(string kind, Rect r, string text, Texture image, GUIStyle style) { bool hit; Rect s; Draw(kind, r, text, image, style, false, out hit, out s); }
		static string Text(GUIContent c) { return c == null ? "" : c.text; }
		static Texture Image(GUIContent c) { return c == null ? null : c.image; }

		public static bool Button(Rect position, string text) { return Button(position, text, defaultSkin.button); }
		public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(position, text, null, style); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return DoButton(position, "", image, style); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return DoButton(position, Text(content), Image(content), style); }
		/// <summary>True in the input pass of the frame in which mouse button 0 went up on it, having gone down on it (as in Unity:
		/// a drag that ends on a button is no click).</summary>
		static bool DoButton(Rect r, string text, Texture image, GUIStyle style)
		{
			bool hit; Rect s;
			Draw("Button", r, text, image, style, true, out hit, out s);
			return hit && MouseUp0 && s.Contains(Input.pressGUI);
		}
		internal static bool DoToggle(Rect r, bool value, string text, GUIStyle style)
		{
			bool hit; Rect s;
			GUIRecordEntry e = Draw("Toggle", r, text, null, style, true, out hit, out s);
			if (hit && MouseUp0) value = !value;
			if (e != null) e.Text = (value ? "[x] " : "[ ] ") + (text ?? "");
			return value;
		}

		/// <summary>Jumps to the point clicked, and follows the mouse while button 0 stays down.</summary>
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			bool hit; Rect s;
			GUIRecordEntry e = Draw("HorizontalSlider", position, "", null, null, true, out hit, out s);
			if (pass == 1)
			{
				if (hit && MouseDown0) dragSlider = Key(s);
				if (dragSlider == Key(s) && s.width > 0) value = leftValue + (rightValue - leftValue) * Mathf.Clamp01((Input.mouseGUI.x - s.x) / s.width);
			}
			value = Mathf.Clamp(value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
			if (e != null) e.Text = value.ToString("0.###", CultureInfo.InvariantCulture);
			return value;
		}

		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return DoTextField("TextField", position, text, '\0', maxLength, style); }
		/// <summary>Recorded with its mask characters, not the password.</summary>
		public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) { return DoTextField("PasswordField", position, password, maskChar, maxLength, style); }
		/// <summary>Takes keyboard focus when clicked (or by FocusControl with its SetNextControlName name); the focused field
		/// gets the frame's typed characters and Backspace in the input pass.</summary>
		static string DoTextField(string kind, Rect r, string text, char mask, int maxLength, GUIStyle style)
		{
			text = text ?? "";
			string key = nextName ?? Key(ToScreen(r));
			if (pass == 1 && focus == key && !typedUsed)
			{
				typedUsed = true;
				if (Input.down.Contains(KeyCode.Backspace) && text.Length > 0) text = text.Substring(0, text.Length - 1);
				foreach (char c in Input.typed)
					if (c == '\b') { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
					else if (c >= ' ') text += c;
			}
			if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
			bool hit; Rect s;
			Draw(kind, r, mask == '\0' ? text : new string(mask, text.Length), null, style, true, out hit, out s);
			if (hit && MouseDown0) focus = key;
			return text;
		}

		public static void SetNextControlName(string name) { nextName = name; }
		public static void FocusControl(string name) { focus = name; }
		/// <summary>The name given to the focused control by SetNextControlName, or "".</summary>
		public static string GetNameOfFocusedControl() { return focus == null || focus.StartsWith("@") ? "" : focus; }

		// ---- windows (for the game's window framework) ----
		/// <summary>Draws a window at clientRect (screen space) and calls func inside it, as in a group (GUILayout starts below a
		/// 20 px title bar); returns its rect.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return Window(id, clientRect, func, text, defaultSkin.box); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			Group[] saved = groups.ToArray();
			int savedWindow = currentWindow;
			groups.Clear();
			bool hit; Rect s;
			Draw("Window", clientRect, text, null, style, true, out hit, out s);
			if (pass == 0 && hasHit && hitKind == "Window" && Same(hitRect, s)) layoutWindow = id;
			PushGroup(clientRect, 0f, 0f);
			GUILayout.PushArea(20f, clientRect.width, clientRect.height - 20f);
			currentWindow = id;
			try { if (func != null) func(id); }
			finally
			{
				GUILayout.PopArea();
				groups.Clear(); groups.AddRange(saved);
				currentWindow = savedWindow;
			}
			return clientRect;
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly int kind;             // 0 width, 1 height
		internal readonly float value;
		internal GUILayoutOption(int kind, float value) { this.kind = kind; this.value = value; }
	}

	/// <summary>Plain automatic layout, the same in both OnGUI passes: a vertical group gives its controls its full width, a
	/// horizontal one gives each control a width from its text (8 px a character + 8); height is 17 px a line, the rows the
	/// game counts (word-wrapped text wraps at the width); Width/Height options override. Groups grow by their contents; FlexibleSpace adds nothing.</summary>
	public static class GUILayout
	{
		const float CharWidth = 8f, LineHeight = 17f;

		sealed class Group
		{
			public bool horizontal, fill, placed;
			public float x, y, w, h, cursor, extent;
			public int clips;                       // GUI groups to pop at its end (areas, scroll views)
		}
		static readonly List<Group> stack = new List<Group>();

		internal static void Reset() { stack.Clear(); stack.Add(new Group { fill = true, placed = true, w = Screen.width, h = Screen.height }); }
		static Group Top { get { if (stack.Count == 0) Reset(); return stack[stack.Count - 1]; } }
		internal static void PushArea(float y, float w, float h) { stack.Add(new Group { fill = true, placed = true, y = y, w = w, h = h }); }
		internal static void PopArea() { if (stack.Count > 1) stack.RemoveAt(stack.Count - 1); }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(0, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(1, height); }
		static float Opt(GUILayoutOption[] options, int kind, float dflt)
		{
			if (options != null) foreach (GUILayoutOption o in options) if (o != null && o.kind == kind) return o.value;
			return dflt;
		}

		/// <summary>Reserves w×h at the group's cursor.</summary>
		static Rect Place(Group g, float w, float h)
		{
			Rect r = g.horizontal ? new Rect(g.x + g.cursor, g.y, w, h) : new Rect(g.x, g.y + g.cursor, w, h);
			g.cursor += g.horizontal ? w : h;
			g.extent = Math.Max(g.extent, g.horizontal ? h : w);
			return r;
		}
		static Rect GetRect(string text, GUIStyle style, GUILayoutOption[] options)
		{
			Group g = Top;
			text = text ?? "";
			float w = Opt(options, 0, -1f);
			if (w < 0f)
			{
				if (!g.horizontal && g.fill) w = g.w;
				else { w = 0f; foreach (string line in text.Split('\n')) w = Math.Max(w, line.Length * CharWidth + 8f); }
			}
			float h = Opt(options, 1, -1f);
			if (h < 0f)
			{
				int lines = 0;
				foreach (string line in text.Split('\n'))
					lines += style != null && style.wordWrap && w > 8f ? Math.Max(1, (int)Math.Ceiling(line.Length * CharWidth / (w - 8f))) : 1;
				h = lines * LineHeight;
			}
			return Place(g, w, h);
		}

		static void Begin(bool horizontal, GUILayoutOption[] options)
		{
			Group p = Top;
			bool fill = (!p.horizontal && p.fill) || Opt(options, 0, -1f) >= 0f;
			var g = new Group { horizontal = horizontal, fill = fill, x = p.horizontal ? p.x + p.cursor : p.x, y = p.horizontal ? p.y : p.y + p.cursor };
			g.w = Opt(options, 0, fill ? (p.horizontal ? p.w - p.cursor : p.w) : 0f);
			g.h = Opt(options, 1, 0f);
			stack.Add(g);
		}
		static void End()
		{
			if (stack.Count < 2) return;
			Group g = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			for (int i = 0; i < g.clips; i++) GUI.EndGroup();
			if (g.placed) return;
			float w = g.horizontal ? Math.Max(g.cursor, g.w) : (g.fill ? g.w : Math.Max(g.extent, g.w));
			float h = g.horizontal ? Math.Max(g.extent, g.h) : Math.Max(g.cursor, g.h);
			Place(Top, w, h);
		}

		public static void BeginArea(Rect screenRect)
		{
			GUI.BeginGroup(screenRect);
			stack.Add(new Group { fill = true, placed = true, w = screenRect.width, h = screenRect.height, clips = 1 });
		}
		public static void EndArea() { End(); }
		public static void BeginHorizontal(params GUILayoutOption[] options) { Begin(true, options); }
		public static void EndHorizontal() { End(); }
		public static void BeginVertical(params GUILayoutOption[] options) { Begin(false, options); }
		public static void EndVertical() { End(); }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return BeginScrollView(scrollPosition, false, false, options); }
		/// <summary>Fills the rest of its group (or Width/Height); its contents are laid out below each other, clipped to it.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			Group p = Top;
			float w = Math.Max(0f, Opt(options, 0, p.horizontal ? p.w - p.cursor : p.w));
			float h = Math.Max(0f, Opt(options, 1, p.horizontal ? p.h : p.h - p.cursor));
			Rect r = Place(p, w, h);
			scrollPosition.x = Math.Max(0f, scrollPosition.x);
			scrollPosition.y = Math.Max(0f, scrollPosition.y);
			GUI.PushGroup(r, scrollPosition.x, scrollPosition.y);
			stack.Add(new Group { fill = true, placed = true, w = w, h = h, clips = 1 });
			return scrollPosition;
		}
		public static void EndScrollView() { End(); }
		public static void Space(float pixels) { Top.cursor += pixels; }
		public static void FlexibleSpace() { }

		public static void Label(string text, params GUILayoutOption[] options) { Label(text, GUI.defaultSkin.label, options); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(GetRect(text, style, options), text, style); }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Box(GetRect(text, style, options), text, style); }
		public static bool Button(string text, params GUILayoutOption[] options) { return Button(text, GUI.defaultSkin.button, options); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Button(GetRect(text, style, options), text, style); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return GUI.DoToggle(GetRect("[x] " + text, GUI.defaultSkin.button, options), value, text, GUI.defaultSkin.button);
		}
	}
}
