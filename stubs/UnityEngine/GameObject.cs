// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour and Transform:
// objects with components, found by name as Unity finds them (no hierarchy: a GameObject's "children" are its
// own components). PlayerLoop runs the MonoBehaviours.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Without an == operator here, a destroyed object does not compare equal to null, as it does
	/// in Unity.
	/// </summary>
	public class Object
	{
		public string name { get; set; }

		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject source = original as GameObject;
			if (source == null)
				return (T)original.MemberwiseClone();
			// The clone gets a fresh Transform at position zero, unlike Unity, which copies the
			// original's position.
			GameObject copy = new GameObject(source.name + "(Clone)");
			foreach (Component component in source.components)
			{
				if (component is Transform)
					continue;
				Component clone = (Component)component.MemberwiseClone();
				copy.Attach(clone);
			}
			return copy as T;
		}

		/// <summary>
		/// Only a GameObject is destroyed, and at once; a component passed here is ignored, unlike
		/// Unity, which removes it and destroys later in the frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
				go.Destroy();
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		bool m_Active = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
			s_All.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)components[0]; } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public bool activeSelf { get { return m_Active; } }

		public void SetActive(bool value)
		{
			m_Active = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			Attach(component);
			return component;
		}

		internal void Attach(Component component)
		{
			component.m_GameObject = this;
			components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
				PlayerLoop.Add(behaviour);
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component component in components)
			{
				T found = component as T;
				if (found != null)
					return found;
			}
			return null;
		}

		public Component GetComponentInChildren(Type type)
		{
			return components.Find(component => type.IsInstanceOfType(component));
		}

		public static GameObject Find(string name)
		{
			return s_All.Find(go => go.m_Active && go.name == name);
		}

		internal void Destroy()
		{
			s_All.Remove(this);
			foreach (Component component in components)
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null)
					PlayerLoop.Remove(behaviour);
			}
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }

		public T GetComponent<T>() where T : class
		{
			return m_GameObject.GetComponent<T>();
		}
	}

	public class Transform : Component
	{
		public Vector3 position { get; set; }
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class Coroutine
	{
		internal readonly IEnumerator routine;

		internal Coroutine(IEnumerator routine)
		{
			this.routine = routine;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal bool started;

		// Runs the routine to its first yield now, then one step a frame after Update, as Unity does.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(routine);
			if (routine.MoveNext())
				coroutines.Add(coroutine);
			return coroutine;
		}
	}
}
