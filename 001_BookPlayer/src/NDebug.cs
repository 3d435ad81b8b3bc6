using System;
using UnityEngine;

// Logging shared by the store and the reader: the arguments joined by spaces, handed to Debug.
public static class NDebug
{
	public static void Log(params object[] args)
	{
		Debug.Log(Join(args));
	}

	public static void LogWarning(params object[] args)
	{
		Debug.LogWarning(Join(args));
	}

	public static void LogError(params object[] args)
	{
		Debug.LogError(Join(args));
	}

	public static void LogException(params object[] args)
	{
		if (args.Length == 1 && args[0] is Exception)
			Debug.LogException((Exception)args[0]);
		else
			Debug.LogError(Join(args));
	}

	static string Join(object[] args)
	{
		return string.Join(" ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString()));
	}
}
