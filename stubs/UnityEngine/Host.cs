// Stand-in for the Unity engine's player loop: it runs frames, ends play, and calls a component's
// message methods (Awake, Start, LateUpdate, OnDestroy...) by name, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	/// <summary>
	/// The host's part: runs frames and ends play.
	/// </summary>
	public static class Host
	{
		private static readonly HashSet<Component> started = new HashSet<Component>(ReferenceEqualityComparer.Instance);

		/// <summary>
		/// Runs one frame: Start once on each enabled component not started yet (also those that
		/// another Start adds), then LateUpdate on the enabled ones.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			bool startedOne;
			do
			{
				startedOne = false;
				foreach (Behaviour behaviour in LiveBehaviours())
				{
					if (behaviour.enabled && !behaviour.destroyed && started.Add(behaviour))
					{
						Call(behaviour, "Start");
						startedOne = true;
					}
				}
			} while (startedOne);
			foreach (Behaviour behaviour in LiveBehaviours())
			{
				if (behaviour.enabled && !behaviour.destroyed && started.Contains(behaviour))
				{
					Call(behaviour, "LateUpdate");
				}
			}
		}

		/// <summary>
		/// Ends play as quitting does: every live object is destroyed.
		/// </summary>
		public static void Quit()
		{
			foreach (GameObject gameObject in GameObject.live.ToArray())
			{
				Object.DestroyImmediate(gameObject);
			}
			started.Clear();
		}

		private static List<Behaviour> LiveBehaviours()
		{
			List<Behaviour> behaviours = new List<Behaviour>();
			foreach (GameObject gameObject in GameObject.live.ToArray())
			{
				foreach (Component component in gameObject.components)
				{
					if (component is Behaviour)
					{
						behaviours.Add((Behaviour)component);
					}
				}
			}
			return behaviours;
		}

		/// <summary>
		/// Calls the most derived parameterless method of that name, whatever its access.
		/// </summary>
		internal static void Call(object target, string methodName)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null)
				{
					try
					{
						method.Invoke(target, null);
					}
					catch (TargetInvocationException e)
					{
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
					return;
				}
			}
		}
	}
}
