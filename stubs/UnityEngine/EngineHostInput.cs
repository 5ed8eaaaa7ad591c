// Unity engine stand-in: the host's input (keys, mouse, typed text) and the GUI record (the screen) of the frame loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		static readonly List<KeyValuePair<KeyCode, bool>> keyQueue = new List<KeyValuePair<KeyCode, bool>>();
		static readonly StringBuilder typedQueue = new StringBuilder();
		static Vector2 hostMouse;
		static float scrollQueue;

		/// <summary>Presses or releases a key from the next frame on (Mouse0… are the mouse buttons).</summary>
		public static void SetKey(KeyCode key, bool down) { keyQueue.Add(new KeyValuePair<KeyCode, bool>(key, down)); }
		/// <summary>Moves the mouse, in GUI coordinates (top-left origin), from the next frame on.</summary>
		public static void SetMousePosition(float x, float y) { hostMouse = new Vector2(x, y); }
		public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
		/// <summary>Characters typed in the next frame: they go to the focused text field ('\b' removes one);
		/// a '\n' is a press of Return (down and up in that frame).</summary>
		public static void TypeText(string text) { typedQueue.Append(text); }
		/// <summary>Turns the mouse wheel for the next frame ("Mouse ScrollWheel"; Unity gives about 0.1 a notch, positive up).</summary>
		public static void ScrollMouse(float delta) { scrollQueue += delta; }

		/// <summary>The last frame's screen: what OnGUI drew in its input/repaint pass, in drawing order.</summary>
		public static IReadOnlyList<GUIRecordEntry> GUIRecord { get { return GUI.screen; } }

		/// <summary>The last entry whose text or texture name is the given one (ignoring case), else the last that contains it.</summary>
		public static GUIRecordEntry FindControl(string textOrTextureName)
		{
			GUIRecordEntry equal = null, part = null;
			foreach (GUIRecordEntry e in GUI.screen)
			{
				if (string.Equals(e.Text, textOrTextureName, StringComparison.OrdinalIgnoreCase) || string.Equals(e.Texture, textOrTextureName, StringComparison.OrdinalIgnoreCase)) equal = e;
				else if (Contains(e.Text, textOrTextureName) || Contains(e.Texture, textOrTextureName)) part = e;
			}
			return equal ?? part;
		}
		static bool Contains(string s, string part) { return s != null && !string.IsNullOrEmpty(part) && s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0; }

		static void ResetInput()
		{
			keyQueue.Clear(); typedQueue.Clear(); scrollQueue = 0f; hostMouse = Vector2.zero;
			Input.held.Clear(); Input.mouseGUI = Input.pressGUI = Vector2.zero;
			EndInputFrame();
			GUI.ResetState();
		}

		/// <summary>Applies the host's queued changes, in order: a key pressed and released before one frame is down and up in it.</summary>
		static void BeginInputFrame()
		{
			EndInputFrame();
			string typed = typedQueue.ToString();
			typedQueue.Clear();
			foreach (char c in typed) if (c == '\n') { keyQueue.Add(new KeyValuePair<KeyCode, bool>(KeyCode.Return, true)); keyQueue.Add(new KeyValuePair<KeyCode, bool>(KeyCode.Return, false)); }
			Input.typed = typed.Replace("\n", "").Replace("\r", "");
			foreach (var change in keyQueue)
			{
				KeyCode k = change.Key;
				if (change.Value ? !Input.held.Add(k) : !Input.held.Remove(k)) continue;
				(change.Value ? Input.down : Input.up).Add(k);
				bool mouse = k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6;
				Input.frameEvent = mouse ? (change.Value ? EventType.MouseDown : EventType.MouseUp) : (change.Value ? EventType.KeyDown : EventType.KeyUp);
				Input.frameEventKey = mouse ? KeyCode.None : k;
			}
			keyQueue.Clear();
			Input.mouseDelta = new Vector2(hostMouse.x - Input.mouseGUI.x, hostMouse.y - Input.mouseGUI.y);
			Input.mouseGUI = hostMouse;
			if (Input.down.Contains(KeyCode.Mouse0)) Input.pressGUI = hostMouse;	// where button 0 went down: a button clicks only when it went down and up on it
			Input.scroll = scrollQueue;
			scrollQueue = 0f;
		}

		/// <summary>Ends the frame's one-frame input (downs, ups, movement, wheel, typed text, ResetInputAxes).</summary>
		static void EndInputFrame()
		{
			Input.down.Clear(); Input.up.Clear();
			Input.mouseDelta = Vector2.zero; Input.scroll = 0f; Input.typed = ""; Input.axesReset = false;
			Input.frameEvent = EventType.Repaint; Input.frameEventKey = KeyCode.None;
		}
	}

	/// <summary>One drawn GUI element: its kind (Box, Button, Label, DrawTexture, TextField, PasswordField, Toggle,
	/// HorizontalSlider, Window), its rect in screen coordinates (top-left origin), its text and texture name.</summary>
	public class GUIRecordEntry
	{
		public string Kind;
		public Rect Rect;
		public string Text;
		public string Texture;

		public GUIRecordEntry(string kind, Rect rect, string text, string texture) { Kind = kind; Rect = rect; Text = text; Texture = texture; }

		public override string ToString()
		{
			var ci = CultureInfo.InvariantCulture;
			string s = string.Format(ci, "{0} \"{1}\" [{2},{3},{4},{5}]", Kind, (Text ?? "").Replace("\r", "").Replace("\n", "\\n"),
				(int)Math.Round(Rect.x), (int)Math.Round(Rect.y), (int)Math.Round(Rect.width), (int)Math.Round(Rect.height));
			return string.IsNullOrEmpty(Texture) ? s : s + " tex=" + Texture;
		}
	}
}
