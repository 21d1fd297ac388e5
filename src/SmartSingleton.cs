/*
 * Gives each subclass one shared MonoBehaviour instance: the first read of instance finds one in
 * the scene or creates a GameObject for it, and Awake keeps the first registered instance and
 * removes later duplicate components.
 */
using UnityEngine;

using Debug = BelmeZa.Logging.Debug;

namespace BelmeZa {
	public abstract class SmartSingleton<T> : MonoBehaviour where T : SmartSingleton<T> {
		internal static T _instance;
		static bool _initialized = false;

		protected SmartSingleton() {}

		#region Instance/Forcing Instance

		public static T instance {
			get {
				if ((_instance == null) && !_initialized) {
					T entity = FindObjectOfType(typeof(T)) as T;
					if (entity == null)
						entity = (new GameObject(typeof(T).Name)).AddComponent<T>();

					_instance = entity;
					_initialized = true;
				}

				return _instance;
			}
		}

		#endregion

		#region Force Singleton Condition

		protected void Awake() {
			if (_instance == null) {
				_instance = (this as T);
				_initialized = true;

			} else if (_instance != this) {
				m_Logger.LogFormat(LogType.Error, _instance, "Singleton '{0}.{1}' is already instantiated " +
						"on '{2}'.", gameObject.name, typeof(T).Name, _instance.gameObject.name);
				Destroy(this);
			}
		}

		protected void OnDestroy() {
			if (_instance != this)
				return;

			_instance = null;
			// Leaving _initialized true stops instance from creating a new object after the
			// singleton is destroyed, so it then returns null.
			_initialized = true;
		}

		private static Logging.TaggedLogger m_Logger = Logging.TaggedLogger.Get(typeof(SmartSingleton<T>).ToString());
		#endregion
	}
}
