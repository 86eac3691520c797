// Stands in for Unity's input: touches, mouse, buttons and keys are set by the host or a test (axes rest at zero), and EndFrame ages them each frame.
using System.Collections.Generic;

namespace UnityEngine
{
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
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public static class Input
	{
		static readonly List<Touch> ms_touches = new List<Touch>();
		static Vector3 ms_mousePosition;
		static readonly HashSet<string> ms_buttons = new HashSet<string>();
		static readonly HashSet<string> ms_buttonsDown = new HashSet<string>();
		static readonly HashSet<string> ms_buttonsUp = new HashSet<string>();
		static readonly HashSet<KeyCode> ms_keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> ms_keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> ms_keysUp = new HashSet<KeyCode>();

		public static Vector3 mousePosition
		{
			get { return ms_mousePosition; }
		}

		public static int touchCount
		{
			get { return ms_touches.Count; }
		}

		public static Touch[] touches
		{
			get { return ms_touches.ToArray(); }
		}

		public static bool GetButton(string buttonName)
		{
			return ms_buttons.Contains(buttonName);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return ms_buttonsDown.Contains(buttonName);
		}

		public static bool GetButtonUp(string buttonName)
		{
			return ms_buttonsUp.Contains(buttonName);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return ms_keysUp.Contains(key);
		}

		// no keyboard or stick: every axis rests at zero
		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		// --- set by the host or a test, for the frames that follow ---

		// the touches now on the screen; a touch that began or moved reads as stationary after the frame, one that ended is gone.
		// As on a device, the mouse position follows the first touch.
		public static void SetTouches(params Touch[] touches)
		{
			ms_touches.Clear();
			ms_touches.AddRange(touches);
			if (touches.Length > 0)
				ms_mousePosition = new Vector3(touches[0].position.x, touches[0].position.y, 0f);
		}

		public static void SetMouse(Vector3 position)
		{
			ms_mousePosition = position;
		}

		// a virtual button (such as "Select") held or let go: down or up for the next frame
		public static void SetButton(string buttonName, bool held)
		{
			if (held && ms_buttons.Add(buttonName))
				ms_buttonsDown.Add(buttonName);
			else if (!held && ms_buttons.Remove(buttonName))
				ms_buttonsUp.Add(buttonName);
		}

		public static void SetKey(KeyCode key, bool held)
		{
			if (held && ms_keys.Add(key))
				ms_keysDown.Add(key);
			else if (!held && ms_keys.Remove(key))
				ms_keysUp.Add(key);
		}

		// the loop calls this at the end of each frame: downs and ups last one frame, touches age
		internal static void EndFrame()
		{
			ms_buttonsDown.Clear();
			ms_buttonsUp.Clear();
			ms_keysDown.Clear();
			ms_keysUp.Clear();
			ms_touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < ms_touches.Count; ++i)
			{
				Touch t = ms_touches[i];
				t.phase = TouchPhase.Stationary;
				ms_touches[i] = t;
			}
		}

		// EngineHost.Reset: nothing held, no touches
		internal static void Reset()
		{
			ms_touches.Clear();
			ms_mousePosition = Vector3.zero;
			ms_buttons.Clear();
			ms_keys.Clear();
			EndFrame();
		}
	}
}
