// Engine stand-in: scenes. A scene is loaded by running the builder that the start registered under its name; unloading destroys its objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal int handle;
		internal Scene(int handle) { this.handle = handle; }
		SceneManager.Data data { get { return SceneManager.Get(handle); } }
		public string name { get { return data?.name; } }
		public bool isLoaded { get { return data != null; } }
		public bool IsValid() { return data != null; }
		public GameObject[] GetRootGameObjects()
		{
			int h = handle;
			return EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.ownerScene.handle == h).ToArray();
		}
		public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
		public override int GetHashCode() { return handle; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		internal class Data { public string name; public int handle; }
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<Data> scenes = new List<Data>();
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
		static int nextHandle = 1;
		static Data active, dontDestroy, building;


		// The start registers, for each scene name, the code that creates what the scene holds.
		public static void Register(string name, Action builder) { builders[name] = builder; }

		static SceneManager() { EngineLoop.OnReset += Reset; Reset(); }
		static void Reset()
		{
			scenes.Clear(); pending.Clear(); building = null;
			dontDestroy = new Data { name = "DontDestroyOnLoad", handle = -1 };
			active = New("Main");
		}
		static Data New(string name)
		{
			var d = new Data { name = name, handle = nextHandle++ };
			scenes.Add(d);
			return d;
		}
		internal static Data Get(int handle) { return handle == -1 ? dontDestroy : scenes.FirstOrDefault(s => s.handle == handle); }
		internal static Scene SceneForNewObjects() { return new Scene((building ?? Active).handle); }
		static Data Active { get { return active ?? (active = New("Main")); } }
		internal static void MoveToDontDestroy(GameObject root) { root.ownerScene = new Scene(-1); }

		public static int sceneCount { get { return scenes.Count; } }
		public static Scene GetActiveScene() { return new Scene(Active.handle); }
		public static Scene GetSceneAt(int index) { return new Scene(scenes[index].handle); }
		public static Scene GetSceneByName(string name) { var d = scenes.FirstOrDefault(s => s.name == name); return new Scene(d == null ? 0 : d.handle); }

		public static void LoadScene(string name, LoadSceneMode mode) { Queue(name, mode); }
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) { return Queue(name, mode); }
		static AsyncOperation Queue(string name, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			if (!builders.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			pending.Add((name, mode, op));
			return op;
		}

		public static bool UnloadScene(string name) { var s = GetSceneByName(name); if (!s.IsValid()) return false; Unload(Get(s.handle)); return true; }
		public static AsyncOperation UnloadSceneAsync(string name) { return UnloadSceneAsync(GetSceneByName(name)); }
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var d = Get(scene.handle);
			// Unloading happens at once and the returned operation is already done, and the only
			// loaded scene can be unloaded as well. Unity instead unloads over later frames and
			// refuses to unload the last loaded scene, returning null.
			if (d == null || d == dontDestroy) return null;
			Unload(d);
			return new AsyncOperation { isDone = true };
		}
		static void Unload(Data d)
		{
			foreach (var go in new Scene(d.handle).GetRootGameObjects()) Object.DestroyImmediate(go);
			scenes.Remove(d);
			if (active == d) active = scenes.FirstOrDefault();
		}

		// Loads the scenes asked for during the frame; the frame loop calls this at the end of each frame.
		internal static void ProcessPending()
		{
			while (pending.Count > 0)
			{
				var p = pending[0];
				pending.RemoveAt(0);
				if (p.mode == LoadSceneMode.Single)
					foreach (var d in scenes.ToArray()) Unload(d);
				var scene = New(p.name);
				if (p.mode == LoadSceneMode.Single || active == null) active = scene;
				building = scene;
				try { builders[p.name](); }
				finally { building = null; }
				p.op.isDone = true;
			}
		}
	}
}
