// Unity engine stand-in: Input (keys, mouse buttons, mouse position, axes) fed by the host, and Unity's KeyCode values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Unity's key codes with their real values (IxleniaInput stores them as ints in PlayerPrefs).</summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, RightApple = 309, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
		Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
		JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
		JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
		Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5, Joystick1Button6,
		Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13,
		Joystick1Button14, Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19,
		Joystick2Button0 = 370, Joystick2Button1, Joystick2Button2, Joystick2Button3, Joystick2Button4, Joystick2Button5, Joystick2Button6,
		Joystick2Button7, Joystick2Button8, Joystick2Button9, Joystick2Button10, Joystick2Button11, Joystick2Button12, Joystick2Button13,
		Joystick2Button14, Joystick2Button15, Joystick2Button16, Joystick2Button17, Joystick2Button18, Joystick2Button19,
		Joystick3Button0 = 390, Joystick3Button1, Joystick3Button2, Joystick3Button3, Joystick3Button4, Joystick3Button5, Joystick3Button6,
		Joystick3Button7, Joystick3Button8, Joystick3Button9, Joystick3Button10, Joystick3Button11, Joystick3Button12, Joystick3Button13,
		Joystick3Button14, Joystick3Button15, Joystick3Button16, Joystick3Button17, Joystick3Button18, Joystick3Button19,
		Joystick4Button0 = 410, Joystick4Button1, Joystick4Button2, Joystick4Button3, Joystick4Button4, Joystick4Button5, Joystick4Button6,
		Joystick4Button7, Joystick4Button8, Joystick4Button9, Joystick4Button10, Joystick4Button11, Joystick4Button12, Joystick4Button13,
		Joystick4Button14, Joystick4Button15, Joystick4Button16, Joystick4Button17, Joystick4Button18, Joystick4Button19,
	}

	/// <summary>The frame's input as the host set it (EngineHost.SetKey/SetMouseButton/SetMousePosition). Mouse buttons are the
	/// keys Mouse0…Mouse6. Down/Up are true for exactly the frame in which the change happened.</summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		/// <summary>Mouse position in GUI coordinates (top-left origin) and its movement since the last frame.</summary>
		internal static Vector2 mouseGUI, mouseDelta, pressGUI;
		internal static float scroll;
		/// <summary>Characters typed this frame ('\b' removes one); they go to the focused text field.</summary>
		internal static string typed = "";
		internal static bool axesReset;
		/// <summary>The last key or button change of this frame: Event.current in the OnGUI input pass.</summary>
		internal static EventType frameEvent = EventType.Repaint;
		internal static KeyCode frameEventKey;

		public static bool GetKey(KeyCode key) { return !axesReset && held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return !axesReset && down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !axesReset && up.Contains(key); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static bool anyKey { get { return !axesReset && held.Count > 0; } }
		/// <summary>Bottom-left origin, as in Unity.</summary>
		public static Vector3 mousePosition { get { return new Vector3(mouseGUI.x, Screen.height - mouseGUI.y, 0f); } }

		/// <summary>Unity's default axes: "Mouse X"/"Mouse Y" are the mouse movement since the last frame in pixels times
		/// the default sensitivity 0.1 (Y up), "Mouse ScrollWheel" the host's wheel, "Horizontal"/"Vertical" arrows or WASD; others 0.</summary>
		public static float GetAxisRaw(string axisName)
		{
			if (axesReset) return 0f;
			switch (axisName)
			{
				case "Mouse X": return mouseDelta.x * 0.1f;
				case "Mouse Y": return -mouseDelta.y * 0.1f;
				case "Mouse ScrollWheel": return scroll;
				case "Horizontal": return Dir(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
				case "Vertical": return Dir(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
			}
			return 0f;
		}
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
		static float Dir(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2)
		{
			return (held.Contains(plus) || held.Contains(plus2) ? 1f : 0f) - (held.Contains(minus) || held.Contains(minus2) ? 1f : 0f);
		}

		/// <summary>Keys, buttons and axes read as released/zero for the rest of this frame.</summary>
		public static void ResetInputAxes() { axesReset = true; }

		/// <summary>Unity's key names: "a", "1", "space", "left shift", "f1" …</summary>
		static KeyCode KeyFromName(string name)
		{
			string n = (name ?? "").Trim().ToLowerInvariant();
			if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
			switch (n)
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.KeypadEnter;
			}
			KeyCode k;
			if (n.Length > 1 && Enum.TryParse(n.Replace(" ", ""), true, out k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
