// Engine stand-in: finds and calls the message methods (Awake, Update, SendMessage targets ...) by name, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static MethodInfo Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				foreach (var candidate in t.GetMethods(Flags))
					if (candidate.Name == name && candidate.GetParameters().Length <= 1 && !candidate.IsGenericMethodDefinition) { m = candidate; break; }
			cache[(type, name)] = m;
			return m;
		}

		// Calls the method and returns what it returned; exceptions are logged, as the engine does.
		public static object Call(object target, string name, object arg)
		{
			var m = Find(target.GetType(), name);
			if (m == null) return null;
			return CallMethod(target, m, arg);
		}

		public static object CallMethod(object target, MethodInfo m, object arg)
		{
			try
			{
				var ps = m.GetParameters();
				return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		public static bool Invoke(object target, string name, object arg, bool startCoroutine)
		{
			var m = Find(target.GetType(), name);
			if (m == null) return false;
			var result = CallMethod(target, m, arg);
			if (startCoroutine && result is System.Collections.IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
				Coroutines.Start(mb, e, name);
			return true;
		}
	}
}
