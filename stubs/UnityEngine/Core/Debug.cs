// Engine stand-in: Debug, writing every log line to standard output and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{

		static void Write(LogType type, object message, string stack)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Out.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.RaiseLog(text, stack ?? "", type);
		}

		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
}
