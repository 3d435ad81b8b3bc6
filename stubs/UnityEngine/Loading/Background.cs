// Engine stand-in: work done off the main thread (downloads, unpacking, store answers) handed back to the frame loop. At the end of each frame the loop waits for the downloads in flight, so a download takes one frame of simulated time and runs repeat exactly.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal static class Background
	{
		const int MaxWaitMs = 60000;
		static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		static readonly List<Task> inFlight = new List<Task>();

		static Background()
		{
			EngineLoop.EndOfFramePhase += Drain;
			EngineLoop.OnReset += () => { while (queue.TryDequeue(out _)) { } };
		}

		// Runs the action on the main thread at the end of the current frame.
		public static void Post(Action action) { queue.Enqueue(action); }

		// A download the frame loop waits for.
		public static void Track(Task task) { lock (inFlight) inFlight.Add(task); }

		static void Drain()
		{
			Task[] tasks;
			lock (inFlight) { tasks = inFlight.ToArray(); inFlight.Clear(); }
			if (tasks.Length > 0) try { Task.WaitAll(tasks, MaxWaitMs); } catch (AggregateException) { }
			lock (inFlight) foreach (var t in tasks) if (!t.IsCompleted) inFlight.Add(t);
			int n = queue.Count;
			while (n-- > 0 && queue.TryDequeue(out var action))
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
