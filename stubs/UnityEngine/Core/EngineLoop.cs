// Engine stand-in: the frame loop. Simulated time (a fixed 1/30 s a frame), the object registry, the lifecycle messages, deferred Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public const float FrameTime = 1f / 30f;
		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<Component> registry = new List<Component>();
		static readonly List<Component> pendingStart = new List<Component>();
		static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
		static float fixedAccumulator;

		// Phases other parts of the stand-in hook into: input and the EventSystem before Update, rendering after LateUpdate.
		internal static event Action InputPhase;
		internal static event Action EndOfFramePhase;
		// Called by Reset, so that stand-in parts clear their static state.
		public static event Action OnReset;

		public static IEnumerable<GameObject> AllGameObjects() { return gameObjects.Where(g => !g.destroyed).ToArray(); }

		// Clears every object and starts time again at 0.
		public static void Reset()
		{
			foreach (var go in gameObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			gameObjects.Clear(); registry.Clear(); pendingStart.Clear(); pendingDestroy.Clear();
			Coroutines.Clear();
			Time.ResetTime();
			Input.Reset();
			Random.InitState(0);
			fixedAccumulator = 0;
			OnReset?.Invoke();
		}

		public static void Run(float seconds)
		{
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
			for (int i = 0; i < frames; i++) Frame();
		}


		public static void Frame()
		{
			Time.Advance(FrameTime);
			Input.BeginFrame();
			RunStarts();
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
			}
			Physics.SimulateTriggers();
			InputPhase?.Invoke();
			Broadcast("Update");
			Coroutines.Resume(false);
			Broadcast("LateUpdate");
			Camera.RenderAll();
			Coroutines.Resume(true);
			EndOfFramePhase?.Invoke();
			// Deferred destroys run only here, after rendering and after the end-of-frame
			// coroutines; Unity carries them out after the Update loop and before rendering.
			RunDestroys();
			SceneManager.ProcessPending();
		}

		static void Broadcast(string message)
		{
			foreach (var c in registry.ToArray())
				if (c is Behaviour b && b.started && b.isActiveAndEnabled)
				{
					var m = Messages.Find(c.GetType(), message);
					if (m != null) Messages.CallMethod(c, m, null);
				}
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 100 && pendingStart.Count > 0; guard++)
			{
				var ready = pendingStart.Where(c => c.destroyed || (c is Behaviour b && b.isActiveAndEnabled)).ToArray();
				if (ready.Length == 0) return;
				foreach (var c in ready)
				{
					pendingStart.Remove(c);
					if (c.destroyed || c.started) continue;
					c.started = true;
					Messages.Invoke(c, "Start", null, true);
				}
			}
		}

		// Sends a message to every live behaviour (OnApplicationPause, OnApplicationQuit ...).
		public static void SendToAll(string message, object arg)
		{
			foreach (var c in registry.ToArray())
				if (c is MonoBehaviour b && b.isActiveAndEnabled) Messages.Invoke(c, message, arg, false);
		}

		internal static void Register(GameObject go) { gameObjects.Add(go); }

		internal static void RegisterSilently(Component c) { registry.Add(c); }

		internal static void ComponentAdded(Component c)
		{
			registry.Add(c);
			if (c.gameObject.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			if (!c.awoken)
			{
				c.awoken = true;
				if (c is Behaviour) pendingStart.Add(c);
				Messages.Invoke(c, "Awake", null, false);
			}
			if (!c.destroyed && !c.onEnableCalled && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy)
			{
				c.onEnableCalled = true;
				Messages.Invoke(c, "OnEnable", null, false);
			}
		}

		static void Sleep(Component c)
		{
			if (!c.onEnableCalled) return;
			c.onEnableCalled = false;
			Messages.Invoke(c, "OnDisable", null, false);
		}

		internal static HashSet<GameObject> ActiveSnapshot(GameObject go)
		{
			var set = new HashSet<GameObject>();
			Collect(go, set);
			return set;
		}
		static void Collect(GameObject go, HashSet<GameObject> set)
		{
			if (!go.activeInHierarchy) return;
			set.Add(go);
			foreach (Transform t in go.transform) Collect(t.gameObject, set);
		}

		internal static void ActivationChanged(GameObject go, HashSet<GameObject> before)
		{
			var after = ActiveSnapshot(go);
			foreach (var g in SubTree(go))
			{
				if (g.destroyed) continue;
				bool was = before.Contains(g), now = after.Contains(g);
				if (!was && now) foreach (var c in g.components.ToArray()) { if (g.activeInHierarchy) Wake(c); }
				else if (was && !now)
					foreach (var c in g.components.ToArray())
					{
						Sleep(c);
						if (c is MonoBehaviour mb) Coroutines.Stop(mb, _ => true);
					}
			}
		}

		static IEnumerable<GameObject> SubTree(GameObject go)
		{
			yield return go;
			foreach (Transform t in go.transform)
				foreach (var g in SubTree(t.gameObject)) yield return g;
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.gameObject == null || !b.gameObject.activeInHierarchy || b.destroyed) return;
			if (b.enabled) Wake(b); else Sleep(b);
		}

		internal static void SetRootIndex(Transform t, int index)
		{
			var roots = gameObjects.Where(g => !g.destroyed && g.transform.parent == null).ToList();
			roots.Remove(t.gameObject);
			roots.Insert(Mathf.Clamp(index, 0, roots.Count), t.gameObject);
			gameObjects.Remove(t.gameObject);
			int at = index >= roots.Count - 1 ? gameObjects.Count : gameObjects.IndexOf(roots[Mathf.Clamp(index, 0, roots.Count - 1) + 1]);
			gameObjects.Insert(Mathf.Max(0, at), t.gameObject);
		}


		internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroy.Add((obj, Time.time + delay)); }

		static void RunDestroys()
		{
			foreach (var p in pendingDestroy.ToArray())
				if (p.at <= Time.time + 1e-5f) { pendingDestroy.Remove(p); DestroyNow(p.obj); }
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToArray()) DestroyComponent(c);
				if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
				go.OnDestroyObject();
				gameObjects.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.OnDestroyObject();
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			Sleep(c);
			if (c is MonoBehaviour mb) Coroutines.Stop(mb, _ => true);
			if (c.awoken) Messages.Invoke(c, "OnDestroy", null, false);
			c.OnDestroyObject();
			registry.Remove(c);
			pendingStart.Remove(c);
		}
	}
}
