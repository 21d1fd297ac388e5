// Stand-in for the Unity engine's runtime services: time, application state, resources, the log,
// and the serialization attributes.
using System;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Application
	{
		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			// This stub always gives false, unlike Unity, which gives true when running inside the
			// editor.
			get { return false; }
		}
	}

	public static class Resources
	{
		/// <summary>
		/// The body is empty in this stub, unlike Unity, which frees the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	/// <summary>
	/// Writes each message to the console with its level and the context's name.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message, Object context = null)
		{
			Write(LogType.Log, message, context);
		}

		public static void LogWarning(object message, Object context = null)
		{
			Write(LogType.Warning, message, context);
		}

		public static void LogError(object message, Object context = null)
		{
			Write(LogType.Error, message, context);
		}

		private static void Write(LogType type, object message, Object context)
		{
			Console.WriteLine(context == null ? "[{0}] {1}" : "[{0}] {1} ({2})", type, message, context == null ? null : context.name);
		}
	}

	[Flags]
	public enum HideFlags
	{
		DontSaveInEditor = 4,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		HideAndDontSave = 61
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
