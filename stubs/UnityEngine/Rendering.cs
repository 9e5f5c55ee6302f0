// Stand-in for Unity's rendering, camera, light, animation and immediate GUI: nothing is drawn here, so these are
// plain objects that keep what the game sets; the immediate GUI keeps each frame's controls and answers touches (see
// GUI). Texture2D.PackTextures really packs (rows, left to right).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear,
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// Places the textures in rows no wider than maxSize; this texture takes the packed size; returns their UV rects.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maxSize)
		{
			Rect[] pixels = new Rect[textures.Length];
			int x = 0, y = 0, rowHeight = 0, packedWidth = 0;
			for (int i = 0; i < textures.Length; i++)
			{
				if (x > 0 && x + textures[i].width > maxSize)
				{
					x = 0;
					y += rowHeight + padding;
					rowHeight = 0;
				}
				pixels[i] = new Rect(x, y, textures[i].width, textures[i].height);
				x += textures[i].width + padding;
				rowHeight = Math.Max(rowHeight, textures[i].height);
				packedWidth = Math.Max(packedWidth, x - padding);
			}
			width = Math.Max(1, packedWidth);
			height = Math.Max(1, y + rowHeight);
			return Array.ConvertAll(pixels, r => new Rect(r.x / width, r.y / height, r.width / width, r.height / height));
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public bool HasProperty(string propertyName)
		{
			return false;
		}

		public void SetVector(string propertyName, Vector4 vector)
		{
		}
	}

	public class Renderer : Component
	{
		public Material sharedMaterial { get; set; }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Camera : Behaviour
	{
		static Camera s_Main;

		static Camera()
		{
			PlayerLoop.reset += () => s_Main = null;
		}

		public static Camera main
		{
			get
			{
				if (s_Main == null)
					s_Main = new GameObject("Main Camera").AddComponent<Camera>();
				return s_Main;
			}
		}
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public class AnimationState
	{
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float length { get; set; } = 1f;
	}

	// Plays its states over their length (one second unless set), at their speed, backwards when it is negative.
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		bool m_Playing;

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (!m_States.TryGetValue(name, out state))
					m_States[name] = state = new AnimationState();
				return state;
			}
		}

		public bool Play()
		{
			m_Playing = true;
			return true;
		}

		public void Stop()
		{
			m_Playing = false;
			foreach (AnimationState state in m_States.Values)
				state.time = 0f;
		}

		public bool IsPlaying(string name)
		{
			return m_Playing && m_States.ContainsKey(name);
		}

		internal void Advance(float deltaTime)
		{
			if (!m_Playing)
				return;
			bool any = false;
			foreach (AnimationState state in m_States.Values)
			{
				state.time += deltaTime * state.speed;
				if (state.time >= 0f && state.time <= state.length)
					any = true;
				state.time = Mathf.Clamp(state.time, 0f, state.length);
			}
			m_Playing = any;
		}
	}

	// Unity's immediate GUI as a touch screen meets it: each frame's controls are kept (GUI.drawn, which the player's
	// `screen` prints), a button answers true in the frame a touch ends on it, a text field a touch ends on takes the
	// focus and then the on-screen keyboard's text (Input.keyboardText). Rects are GUI coordinates: screen pixels,
	// origin top-left.
	public static class GUI
	{
		public class Control
		{
			public string kind;
			public string text;
			public Rect position;
		}

		static readonly List<Control> s_Drawn = new List<Control>();
		static Rect? s_Focused;

		static GUI()
		{
			PlayerLoop.reset += () => { s_Drawn.Clear(); s_Focused = null; };
		}

		// The controls drawn in the last frame, in order.
		public static IList<Control> drawn { get { return s_Drawn.AsReadOnly(); } }

		// A new frame's GUI pass begins.
		internal static void BeginFrame()
		{
			s_Drawn.Clear();
		}

		public static void Label(Rect position, string text)
		{
			Draw("Label", position, text);
		}

		public static void Box(Rect position, string text)
		{
			Draw("Box", position, text);
		}

		public static bool Button(Rect position, string text)
		{
			Draw("Button", position, text);
			return TouchEndedIn(position);
		}

		public static string TextField(Rect position, string text)
		{
			if (TouchEndedIn(position))
				s_Focused = position;
			if (s_Focused == position && Input.keyboardText != null)
				text = Input.keyboardText;
			Draw("TextField", position, text);
			return text;
		}

		static void Draw(string kind, Rect position, string text)
		{
			s_Drawn.Add(new Control { kind = kind, position = position, text = text });
		}

		static bool TouchEndedIn(Rect position)
		{
			foreach (Touch touch in Input.touches)
			{
				Vector2 point = new Vector2(touch.position.x, Screen.height - touch.position.y);
				if (touch.phase == TouchPhase.Ended && position.Contains(point))
					return true;
			}
			return false;
		}
	}
}
