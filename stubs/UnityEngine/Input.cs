// Stand-in for the Unity engine's keyboard, mouse and touch input: typed text, the mouse (left button) and one finger from the player stand-in.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		PageUp = 280,
		PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightCommand = 309,
		LeftCommand = 310
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	public static class Input
	{
		static string sInputString = string.Empty;
		static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();
		static Vector2 sMousePosition;
		static bool sMouseHeld;
		static bool sMouseWentDown;
		static bool sMouseWentUp;
		static Touch? sTouch;
		static Vector2 sLastTouchPosition;

		public static bool multiTouchEnabled = false;

		/// <summary>The text typed since the last frame, '\n' standing for Return; Tab and Escape come only as key presses.</summary>
		public static string inputString { get { return sInputString; } }
		public static bool mousePresent { get { return true; } }
		public static Vector3 mousePosition { get { return sMousePosition; } }
		public static int touchCount { get { return sTouch.HasValue ? 1 : 0; } }
		/// <summary>
		/// Only keys taken from typed text count here, so a mouse press never makes this true,
		/// unlike Unity, where mouse buttons count too.
		/// </summary>
		public static bool anyKeyDown { get { return sKeysDown.Count > 0; } }

		// mousePosition: given when the mouse was set since the last frame (else it stays where it is)
		internal static void BeginFrame(string typed, Vector2? mousePosition, bool mouseButton, Touch? touch)
		{
			sTouch = null;
			bool held = sMouseHeld;
			if (mousePosition.HasValue)
			{
				sMousePosition = mousePosition.Value;
				held = mouseButton;
			}
			if (touch.HasValue)
			{
				Touch t = touch.Value;
				t.deltaPosition = t.phase == TouchPhase.Began ? Vector2.zero : t.position - sLastTouchPosition;
				sLastTouchPosition = t.position;
				sTouch = t;
				sMousePosition = t.position;
				held = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
			}
			sMouseWentDown = held && !sMouseHeld;
			sMouseWentUp = !held && sMouseHeld;
			sMouseHeld = held;
			sKeysDown.Clear();
			StringBuilder text = new StringBuilder();
			foreach (char c in typed.Replace("\r\n", "\n"))
			{
				switch (c)
				{
					case '\t': sKeysDown.Add(KeyCode.Tab); break;
					case (char)27: sKeysDown.Add(KeyCode.Escape); break;
					case '\r':
					case '\n': sKeysDown.Add(KeyCode.Return); text.Append('\n'); break;
					case '\b': sKeysDown.Add(KeyCode.Backspace); text.Append(c); break;
					default:
						// Capital letters map to the lowercase key code and no Shift key is
						// recorded, where Unity would also report Shift as held.
						if (c >= 'a' && c <= 'z') sKeysDown.Add((KeyCode)c);
						else if (c >= 'A' && c <= 'Z') sKeysDown.Add((KeyCode)(c - 'A' + 'a'));
						else if (c >= '0' && c <= '9') sKeysDown.Add((KeyCode)c);
						else if (c == ' ') sKeysDown.Add(KeyCode.Space);
						text.Append(c);
						break;
				}
			}
			sInputString = text.ToString();
			TouchScreenKeyboard.Type(sInputString, sKeysDown.Contains(KeyCode.Escape));
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return sKeysDown.Contains(key);
		}

		// keys are pressed and let go within one frame
		public static bool GetKey(KeyCode key)
		{
			return sKeysDown.Contains(key);
		}

		/// <summary>
		/// This always returns false, where Unity returns true on the frame a key is let go.
		/// </summary>
		public static bool GetKeyUp(KeyCode key)
		{
			return false;
		}

		// the player stand-in has the left button only
		public static bool GetMouseButton(int button)
		{
			return button == 0 && sMouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && sMouseWentDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && sMouseWentUp;
		}

		/// <summary>
		/// This returns 0 for any name, where Unity reads the configured axis and throws for a name
		/// that is not set up.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		public static Touch GetTouch(int index)
		{
			if (index != 0 || !sTouch.HasValue)
			{
				throw new ArgumentException("Index out of bounds.");
			}
			return sTouch.Value;
		}
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		MouseEnterWindow = 20,
		MouseLeaveWindow = 21
	}

	public class Event
	{
		public static Event current;

		public EventType type;
		public Vector2 mousePosition;
		public int button;
		public KeyCode keyCode;
		public char character;

		public Event()
		{
		}

		public Event(EventType type)
		{
			this.type = type;
		}

		public bool isMouse
		{
			get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; }
		}

		public bool isKey
		{
			get { return type == EventType.KeyDown || type == EventType.KeyUp; }
		}
	}
}
