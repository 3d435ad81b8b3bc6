// Engine stand-in: UnityEvent and UnityAction. Runtime listeners live only in this instance; persistent calls (a scene's wired methods) survive Instantiate.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		// A method of a scene object, kept by target and name as a scene keeps it, so that Instantiate remaps the target.
		[Serializable]
		internal class PersistentCall { public Object target; public string methodName; }

		List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] List<Delegate> m_Calls = new List<Delegate>();

		protected void AddCall(Delegate call) { m_Calls.Add(call); }
		protected void RemoveCall(Delegate call) { m_Calls.RemoveAll(c => c.Equals(call)); }
		protected void AddPersistentCall(Delegate call)
		{
			if (!(call.Target is Object target)) throw new ArgumentException("a persistent listener must be a method of a UnityEngine.Object");
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name });
		}

		// Removes the listeners added from code; the persistent ones stay, as in Unity.
		public void RemoveAllListeners() { m_Calls.Clear(); }

		// Runs the persistent calls, and returns the runtime listeners to call after them (not those whose object was destroyed).
		protected List<T> RunPersistentCalls<T>(object[] args) where T : Delegate
		{
			foreach (var p in m_PersistentCalls.ToArray())
			{
				if (p.target == null) continue;
				var m = FindMethod(p.target.GetType(), p.methodName, args.Length) ?? FindMethod(p.target.GetType(), p.methodName, 0);
				if (m == null) throw new MissingMethodException(p.target.GetType().Name, p.methodName);
				try { m.Invoke(p.target, m.GetParameters().Length == 0 ? null : args); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
			}
			var live = new List<T>();
			foreach (var call in m_Calls)
				if (!(call.Target is Object o) || o != null) live.Add((T)call);
			return live;
		}

		static MethodInfo FindMethod(Type type, string name, int count)
		{
			for (var t = type; t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == count) return m;
			return null;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		// What the scene editor does when a method is wired in the inspector; the start uses it for a scene's wired controls.
		public void AddPersistentListener(UnityAction call) { AddPersistentCall(call); }
		public void Invoke() { foreach (var call in RunPersistentCalls<UnityAction>(new object[0])) call(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void AddPersistentListener(UnityAction<T0> call) { AddPersistentCall(call); }
		public void AddPersistentListener(UnityAction call) { AddPersistentCall(call); }
		public void Invoke(T0 arg0) { foreach (var call in RunPersistentCalls<UnityAction<T0>>(new object[] { arg0 })) call(arg0); }
	}
}
