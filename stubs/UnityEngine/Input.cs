// Stands in for the Unity engine: what the player queued for this frame (keys, mouse, typed characters).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static bool mouseDown, mouseUp;

		public static Vector3 mousePosition { get; internal set; }
		public static string inputString { get; internal set; } = string.Empty;
		/// <summary>
		/// Always zero here; Unity reads the device's accelerometer.
		/// </summary>
		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static int touchCount { get { return 0; } }

		public static bool anyKey { get { return held.Count > 0 || mouseDown; } }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		/// <summary>
		/// Only button 0 ever reports here; Unity also reports the right and middle buttons (1 and
		/// 2).
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
		public static Touch GetTouch(int index) { throw new System.IndexOutOfRangeException("no touch screen"); }
	}

	public enum KeyCode
	{
		None,
		Backspace,
		Tab,
		Return,
		Escape,
		Space,
		UpArrow,
		DownArrow,
		LeftArrow,
		RightArrow,
		KeypadEnter,
		R,
		F5,
		BackQuote
	}

	public struct Touch
	{
		public int fingerId;
		public TouchPhase phase;
		public Vector2 position;
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}
}
