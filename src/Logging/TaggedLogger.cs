/*
 * Prefixes each message with a bracketed tag before handing it to Unity's log, so tag "Clip" and
 * message "ready" log "[Clip] ready". Each public method builds its text and sends it through
 * Write, which picks the Unity call by log type.
 */
using System;
using UnityEngine;

namespace BelmeZa.Logging
{
	/// <summary>
	/// Writes to Unity's log, each message led by the tag of the class that logs it.
	/// </summary>
	public sealed class TaggedLogger
	{
		private readonly string tag;

		private TaggedLogger(string tag)
		{
			this.tag = tag;
		}

		public static TaggedLogger Get(string tag)
		{
			// Builds a new logger on each call; nothing is cached or shared between calls.
			return new TaggedLogger(tag);
		}

		public void Log(string message, UnityEngine.Object context)
		{
			Write(LogType.Log, message, context);
		}

		public void LogWarning(string message)
		{
			Write(LogType.Warning, message, null);
		}

		public void LogError(string message, UnityEngine.Object context)
		{
			Write(LogType.Error, message, context);
		}

		public void LogException(Exception exception, UnityEngine.Object context)
		{
			// Logs the exception's ToString text, which Write sends to LogError through its
			// default branch.
			Write(LogType.Exception, exception.ToString(), context);
		}

		public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
		{
			Write(logType, string.Format(format, args), context);
		}

		public void LogFormat(LogType logType, string format, params object[] args)
		{
			Write(logType, string.Format(format, args), null);
		}

		private void Write(LogType logType, string message, UnityEngine.Object context)
		{
			message = "[" + tag + "] " + message;
			switch (logType)
			{
				case LogType.Log:
					UnityEngine.Debug.Log(message, context);
					break;
				case LogType.Warning:
					UnityEngine.Debug.LogWarning(message, context);
					break;
				// Error, Assert and Exception all land here and show as errors.
				default:
					UnityEngine.Debug.LogError(message, context);
					break;
			}
		}
	}
}
