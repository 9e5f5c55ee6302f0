// Stand-in for Unity's UnityEngine.Input: the device's touches and keys, fed a frame at a time by the player
// (Input.Feed, Input.PressKey) and read by the game and Futile during that frame; and the on-screen keyboard's text
// (Input.TypeText), which the focused text field (GUI.TextField, FTextbox) takes in the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Vector3 gravity { get { return new Vector3(0f, -1f, 0f); } }
	}

	public static class Input
	{
		static readonly Queue<Touch[]> s_TouchFrames = new Queue<Touch[]>();
		static readonly Queue<KeyCode> s_Keys = new Queue<KeyCode>();
		static readonly Gyroscope s_Gyro = new Gyroscope();
		static Touch[] s_Touches = new Touch[0];
		static KeyCode s_KeyDown = KeyCode.None;
		static readonly Queue<string> s_Typed = new Queue<string>();

		// The text the on-screen keyboard gives this frame (null when none): the whole new text of the focused field.
		public static string keyboardText { get; private set; }

		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

		public static int touchCount { get { return s_Touches.Length; } }

		public static Gyroscope gyro { get { return s_Gyro; } }

		public static bool GetKeyDown(KeyCode key)
		{
			return key != KeyCode.None && key == s_KeyDown;
		}

		// The touches of one coming frame, in order.
		public static void Feed(params Touch[] frame)
		{
			s_TouchFrames.Enqueue(frame);
		}

		// A key pressed down in one coming frame.
		public static void PressKey(KeyCode key)
		{
			s_Keys.Enqueue(key);
		}

		// The on-screen keyboard's text for the focused field, in one coming frame.
		public static void TypeText(string text)
		{
			s_Typed.Enqueue(text);
		}

		// Frames still queued.
		public static int pending { get { return System.Math.Max(System.Math.Max(s_TouchFrames.Count, s_Keys.Count), s_Typed.Count); } }

		internal static void NextFrame()
		{
			s_Touches = s_TouchFrames.Count > 0 ? s_TouchFrames.Dequeue() : new Touch[0];
			s_KeyDown = s_Keys.Count > 0 ? s_Keys.Dequeue() : KeyCode.None;
			keyboardText = s_Typed.Count > 0 ? s_Typed.Dequeue() : null;
		}

		internal static void Reset()
		{
			s_TouchFrames.Clear();
			s_Keys.Clear();
			s_Touches = new Touch[0];
			s_KeyDown = KeyCode.None;
			s_Typed.Clear();
			keyboardText = null;
		}
	}
}
