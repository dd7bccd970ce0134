// Stands in for the Unity engine: Input, KeyCode, Touch, TouchScreenKeyboard. The state is what the host feeds.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, RightShift = 303, LeftShift, RightControl, LeftControl
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		/// <summary>Screen pixels, origin at the bottom left as in Unity.</summary>
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Input as the game reads it. The host sets the input of the coming frame with SetMouse, SetKey, SetTouches and
	/// SetScroll; PlayerLoop.Tick makes it the current frame's, which Update and OnGUI then read.</summary>
	public static class Input
	{
		static HashSet<KeyCode> down = new HashSet<KeyCode>(), nextDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly bool[] buttons = new bool[3];
		static List<Touch> touches = new List<Touch>(), nextTouches;
		static Vector2 nextScroll;
		/// <summary>Screen pixels, origin at the bottom left as in Unity.</summary>
		public static Vector3 mousePosition { get; private set; }
		public static Vector2 mouseScrollDelta { get; private set; }
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetMouseButton(int button) => buttons[button];

		/// <summary>Host side: the mouse at screen pixel (x, y), origin top left, with the button held or not.</summary>
		public static void SetMouse(float x, float y, bool pressed, int button = 0)
		{
			mousePosition = new Vector3(x, Screen.height - y, 0f);
			buttons[button] = pressed;
		}
		/// <summary>Host side: a key goes down (GetKeyDown is true in the coming frame) or up.</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (!pressed) held.Remove(key);
			else if (held.Add(key)) nextDown.Add(key);
		}
		/// <summary>Host side: the wheel turned by this much in the coming frame.</summary>
		public static void SetScroll(Vector2 delta) { nextScroll += delta; }
		/// <summary>Host side: the touches of the coming frame (positions from the bottom left, as Unity gives them). Without
		/// a new call, the next frames keep the touches still held, as Stationary.</summary>
		public static void SetTouches(params Touch[] list) { nextTouches = new List<Touch>(list); }
		internal static void BeginFrame()
		{
			HashSet<KeyCode> d = down; d.Clear(); down = nextDown; nextDown = d;
			mouseScrollDelta = nextScroll; nextScroll = Vector2.zero;
			if (nextTouches != null) { touches = nextTouches; nextTouches = null; return; }
			touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < touches.Count; i++) { Touch t = touches[i]; t.phase = TouchPhase.Stationary; touches[i] = t; }
		}
	}

	public enum TouchScreenKeyboardType { Default }

	/// <summary>The on-screen keyboard of phones: the host may change text or close it (active = false).</summary>
	public sealed class TouchScreenKeyboard
	{
		public static TouchScreenKeyboard Current { get; private set; }
		public static bool visible => Current != null && Current.active;
		public string text { get; set; }
		public bool active { get; set; } = true;
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
			=> Current = new TouchScreenKeyboard { text = text ?? "" };
		public void Close() { active = false; }
	}
}
