// Stand-in for the Unity engine's object model: objects and components, with the host's calls to
// Awake, OnEnable, OnDisable and OnDestroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		public HideFlags hideFlags { get; set; }

		public static void Destroy(Object obj)
		{
			// Destroys at once in this stub, unlike Unity, which defers destruction until the end
			// of the current frame.
			DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			// Destroyed objects compare equal to null from here on, so the tests below use "is".
			obj.destroyed = true;
			if (obj is GameObject gameObject)
			{
				foreach (Component component in gameObject.components.ToArray())
				{
					DestroyImmediate(component);
				}
				GameObject.live.Remove(gameObject);
				return;
			}
			if (obj is Component destroyedComponent)
			{
				if (obj is Behaviour behaviour && behaviour.enabled)
				{
					Host.Call(obj, "OnDisable");
				}
				destroyedComponent.gameObject.components.Remove(destroyedComponent);
				Host.Call(obj, "OnDestroy");
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject gameObject in GameObject.live)
			{
				foreach (Component component in gameObject.components)
				{
					if (type.IsInstanceOfType(component))
					{
						return component;
					}
				}
			}
			return null;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> live = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			live.Add(this);
			AddComponent<Transform>();
		}

		public Transform transform
		{
			get { return GetComponent<Transform>(); }
		}

		public bool activeSelf
		{
			// Always true in this stub, unlike Unity, which reports the object's own active state
			// set through SetActive.
			get { return true; }
		}

		public T AddComponent<T>() where T : Component
		{
			T component = (T)Activator.CreateInstance(typeof(T), true);
			component.gameObject = this;
			components.Add(component);
			Host.Call(component, "Awake");
			Behaviour behaviour = component as Behaviour;
			if (behaviour != null && behaviour.enabled)
			{
				Host.Call(component, "OnEnable");
			}
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component component in components)
			{
				if (component is T)
				{
					return (T)component;
				}
			}
			return null;
		}

		/// <summary>
		/// Calls the named method on every component that has one, as Unity does for a renderer's
		/// OnBecameVisible and OnBecameInvisible.
		/// </summary>
		public void SendMessage(string methodName)
		{
			foreach (Component component in components.ToArray())
			{
				Host.Call(component, methodName);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		private bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (value == m_Enabled)
				{
					return;
				}
				m_Enabled = value;
				if (!destroyed)
				{
					Host.Call(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			// Only constructs the object in this stub, unlike Unity, which also calls the new
			// instance's Awake and OnEnable.
			return new T();
		}
	}
}
