namespace BelmeZa.Logging
{
	/// <summary>
	/// Unity's log for the classes that import this one as Debug.
	/// </summary>
	public static class Debug
	{
		public static void Log(string message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void LogWarning(string message)
		{
			UnityEngine.Debug.LogWarning(message);
		}

		public static void LogError(string message)
		{
			UnityEngine.Debug.LogError(message);
		}
	}
}
