// Stand-in for the part of Unity that runs scripts: each frame it takes the frame's input, advances Time, calls
// Start once on new MonoBehaviours, then Update, coroutine steps, LateUpdate and OnGUI, as Unity does, by name.
// The player (stubs/UnityPlayer) and the tests drive it; an exception in a script is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		public const float FrameTime = 1f / 30f;

		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

		// Exceptions thrown by the scripts since the last Reset.
		public static readonly List<Exception> exceptions = new List<Exception>();

		// Raised by Reset, so that the other stand-ins forget their state too.
		public static event Action reset;

		internal static void Add(MonoBehaviour behaviour)
		{
			s_Behaviours.Add(behaviour);
			Call(behaviour, "Awake");
		}

		internal static void Remove(MonoBehaviour behaviour)
		{
			s_Behaviours.Remove(behaviour);
			Call(behaviour, "OnDestroy");
		}

		public static void Frame()
		{
			Input.NextFrame();
			Time.Advance(FrameTime);
			MonoBehaviour[] running = s_Behaviours.FindAll(IsRunning).ToArray();
			foreach (MonoBehaviour behaviour in running)
			{
				if (!behaviour.started)
				{
					behaviour.started = true;
					IEnumerator routine = Call(behaviour, "Start") as IEnumerator;
					if (routine != null)
						behaviour.StartCoroutine(routine);
				}
			}
			foreach (MonoBehaviour behaviour in running)
				Call(behaviour, "Update");
			foreach (MonoBehaviour behaviour in running)
				behaviour.coroutines.RemoveAll(coroutine => !Step(coroutine));
			foreach (MonoBehaviour behaviour in running)
				Call(behaviour, "LateUpdate");
			GUI.BeginFrame();
			foreach (MonoBehaviour behaviour in running)
				Call(behaviour, "OnGUI");
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				Animation animation = go.GetComponent<Animation>();
				if (animation != null)
					animation.Advance(Time.deltaTime);
			}
		}

		// Runs frames for the given seconds of game time.
		public static void Run(float seconds)
		{
			for (int frames = (int)Math.Round(seconds / FrameTime); frames > 0; frames--)
				Frame();
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
				Call(behaviour, "OnApplicationPause", paused);
		}

		public static void Quit()
		{
			foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
				Call(behaviour, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		// A new start: no objects, time zero, no input, no servers.
		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
				go.Destroy();
			s_Behaviours.Clear();
			exceptions.Clear();
			Time.Reset();
			Input.Reset();
			WWW.ClearServers();
			Application.Reset();
			PlayerPrefs.Reload();
			if (reset != null)
				reset();
		}

		static bool IsRunning(MonoBehaviour behaviour)
		{
			return behaviour.enabled && behaviour.gameObject.activeSelf;
		}

		static bool Step(Coroutine coroutine)
		{
			try
			{
				return coroutine.routine.MoveNext();
			}
			catch (Exception e)
			{
				Log(e);
				return false;
			}
		}

		static object Call(MonoBehaviour behaviour, string name, params object[] args)
		{
			Type type = behaviour.GetType();
			string key = type.FullName + "." + name;
			MethodInfo method;
			if (!s_Methods.TryGetValue(key, out method))
			{
				Type[] types = Array.ConvertAll(args, arg => arg.GetType());
				method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
				s_Methods[key] = method;
			}
			if (method == null)
				return null;
			try
			{
				return method.Invoke(behaviour, args);
			}
			catch (TargetInvocationException e)
			{
				Log(e.InnerException);
				return null;
			}
		}

		static void Log(Exception e)
		{
			exceptions.Add(e);
			Debug.LogException(e);
		}
	}
}
