// Engine stand-in: coroutines and the yield instructions they wait on, resumed by the frame loop in simulated time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal int waitFrame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static void Clear() { running.Clear(); }

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { owner = owner, methodName = methodName };
			c.stack.Push(routine);
			running.Add(c);
			Advance(c);
			return c;
		}

		public static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (var c in running.ToArray())
				if (c.owner == (object)owner && match(c)) { c.done = true; running.Remove(c); }
		}

		// Runs the coroutine until its next wait.
		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
				c.waitingOn = y;
				c.waitFrame = Time.frameCount;
				if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		static void Finish(Coroutine c) { c.done = true; running.Remove(c); }

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			var y = c.waitingOn;
			if (y is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || Time.frameCount <= c.waitFrame) return false;
			if (y is WaitForSeconds) return Time.time >= c.resumeAt;
			if (y is CustomYieldInstruction cy) return !cy.keepWaiting;
			if (y is AsyncOperation op) return op.isDone;
			if (y is Coroutine other) return other.done;
			// WaitForFixedUpdate also ends up here, so it resumes in the next frame's pass after
			// Update; Unity resumes it right after a FixedUpdate step.
			return true;
		}

		// One pass of the frame loop: resumes every coroutine whose wait is over.
		public static void Resume(bool endOfFrame)
		{
			foreach (var c in running.ToArray())
			{
				if (c.done) continue;
				if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
				if (!Ready(c, endOfFrame)) continue;
				c.waitingOn = null;
				Advance(c);
			}
		}
	}
}
