// Engine stand-in: UnityEvent and UnityAction. Listeners live only in this instance, as listeners added from code do in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] List<Delegate> m_Calls = new List<Delegate>();

		protected void AddCall(Delegate call) { m_Calls.Add(call); }
		protected void RemoveCall(Delegate call) { m_Calls.RemoveAll(c => c.Equals(call)); }
		public void RemoveAllListeners() { m_Calls.Clear(); }

		// The listeners to call, but not those whose object was destroyed.
		protected List<T> Live<T>() where T : Delegate
		{
			var live = new List<T>();
			foreach (var call in m_Calls)
				if (!(call.Target is Object o) || o != null) live.Add((T)call);
			return live;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void Invoke() { foreach (var call in Live<UnityAction>()) call(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0) { foreach (var call in Live<UnityAction<T0>>()) call(arg0); }
	}
}
