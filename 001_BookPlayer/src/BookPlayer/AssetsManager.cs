/*
 * Loads a book project's asset list and then loads, shares and frees individual assets on demand.
 * Initialize reads the project index; after it finishes, components Register callbacks for asset
 * keys, which counts each key under its scene or project id. Load, Unload and SwitchScene turn
 * those counts into downloads and releases through the LoadResources coroutine and the private
 * Unload. Each Resource keeps a reference count, and its callbacks are called on every load and
 * every release. Releases asked for while a load is running are queued and carried out in Update
 * once loading stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BookPlayer;
using BookPlayer.Components;
using Lzf;

namespace BookPlayer
{
	public class AssetsManager : MonoBehaviour
	{
		/// <summary>
		/// Seconds a download may go on before its progress is checked; a check that finds no
		/// change since the previous one restarts the request.
		/// </summary>
		private const float TIMEOUT = 10.0f;

		public enum Type
		{
			Unknown = 0,
			Binary,
			Image,
			ExternalImage,
			ExternalAudio,
			Audio,
			Bundle,
			LZFCompressedData,
		}

		/// <summary>
		/// Set from outside; used for the loading HUD, the audio manager and the addon list.
		/// </summary>
		[NonSerialized]
		public Player player;

		// Loading flag.
		public bool Loading { get; private set; }

		/// <summary>
		/// Root folder or URL of the project, joined with "/" and a file name for every request.
		/// </summary>
		private string path;
		/// <summary>
		/// Decoded project index; null until Initialize succeeds and after UnloadAll.
		/// </summary>
		private Hashtable data;
		/// <summary>
		/// Every file name listed in the project, checked against key plus extension by
		/// GetResource.
		/// </summary>
		private HashSet<string> files;
		/// <summary>
		/// Maps a file name to the group bundle that contains it.
		/// </summary>
		private Dictionary<string, Bundle> bundleResources;
		private List<Bundle> bundles;
		private ImageLoader imageLoader;

		// Scene & project dependencies.
		private Dictionary<int, Dictionary<string, int>> scopeDependencies = new Dictionary<int, Dictionary<string, int>>();
	
		// Resources.
		private Dictionary<string, Resource> resources = new Dictionary<string, Resource>();

		// Components dependencies.
		private Dictionary<int, List<BaseCallback>> componentDependencies = new Dictionary<int, List<BaseCallback>>();

		/// <summary>
		/// The order of each array is the lookup order: when a key matches files with several
		/// extensions, the first listed wins. Platforms not in the table use the OSXEditor list.
		/// </summary>
		private Dictionary<RuntimePlatform, AssetType[]> platformAssetTypes = new Dictionary<RuntimePlatform, AssetType[]>()
		{
			{ RuntimePlatform.OSXEditor, new[] { new AssetType(Type.Audio, ".mp3"), new AssetType(Type.Audio, ".wav"), new AssetType(Type.Audio, ".ogg"), new AssetType(Type.Image, ".png"), new AssetType(Type.Image, ".jpg"), new AssetType(Type.ExternalImage, ".webp"), new AssetType(Type.ExternalAudio, ".opus"), new AssetType(Type.Binary, ".bor"), new AssetType(Type.LZFCompressedData, ".borlzf") } },
			{ RuntimePlatform.WindowsPlayer, new[] { new AssetType(Type.Audio, ".ogg"), new AssetType(Type.Audio, ".wav"), new AssetType(Type.Image, ".png"), new AssetType(Type.Image, ".jpg"), new AssetType(Type.ExternalImage, ".webp"), new AssetType(Type.ExternalAudio, ".opus"), new AssetType(Type.Binary, ".bor"), new AssetType(Type.LZFCompressedData, ".borlzf") } },
			{ RuntimePlatform.IPhonePlayer, new[] { new AssetType(Type.Audio, ".mp3"), new AssetType(Type.Audio, ".wav"), new AssetType(Type.Audio, ".ogg"), new AssetType(Type.Image, ".png"), new AssetType(Type.Image, ".jpg"), new AssetType(Type.ExternalImage, ".webp"), new AssetType(Type.ExternalAudio, ".opus"), new AssetType(Type.Binary, ".bor"), new AssetType(Type.LZFCompressedData, ".borlzf") } },
			{ RuntimePlatform.Android, new[] { new AssetType(Type.Audio, ".mp3"), new AssetType(Type.Audio, ".wav"), new AssetType(Type.Audio, ".ogg"), new AssetType(Type.Image, ".png"), new AssetType(Type.Image, ".jpg"), new AssetType(Type.ExternalImage, ".webp"), new AssetType(Type.ExternalAudio, ".opus"), new AssetType(Type.Binary, ".bor"), new AssetType(Type.LZFCompressedData, ".borlzf") } },
		};

		/// <summary>
		/// Table chosen for the running platform in Initialize.
		/// </summary>
		private AssetType[] assetTypes;
	
		/// <summary>
		/// Resources whose last release came during a load; Update releases them later.
		/// </summary>
		private List<Resource> deferredResourcesToUnload = new List<Resource>();

		private class AssetType
		{
			public string extension;
			public Type type;

			public AssetType(Type type, string extension)
			{
				this.type = type;
				this.extension = extension;
			}
		}

		/// <summary>
		/// One registered listener, tied to a scope id so it can be taken back out of that scope's
		/// counts.
		/// </summary>
		private abstract class BaseCallback
		{
			public int scope;
			public Resource resource;

			public abstract void Invoke();
		}

		private class Callback<T> : BaseCallback where T : class
		{
			public Action<T> callback;

			/// <summary>
			/// Passes the payload that matches T: null when the resource holds nothing (as after a
			/// release), otherwise the Unity asset, the raw bytes or the decoded Hashtable. When
			/// none of these match T, the callback is not called.
			/// </summary>
			public override void Invoke()
			{
				if (resource.asset == null && resource.data == null && resource.objectData == null)
				{
					callback(null);
				}
				else if (resource.asset is T)
				{
					callback(resource.asset as T);
				}
				else if (typeof(T) == typeof(byte[]))
				{
					callback(resource.data as T);
				}
				else if (typeof(T) == typeof(Hashtable))
				{
					callback(resource.objectData as T);
				}
			}
		}

		/// <summary>
		/// Shared state for one asset key. referenceCount is the number of loads not yet matched by
		/// a release, and the asset is freed when it falls back to zero.
		/// </summary>
		private class Resource
		{
			public List<BaseCallback> callbacks = new List<BaseCallback>();

			public Type type;
			public string key;
			public string tag;
			public string filename;
			/// <summary>
			/// Raised once per successful load request and lowered by each Unload call.
			/// </summary>
			public int referenceCount;
			public UnityEngine.Object asset;
			public byte[] data;
			public object objectData;
			// Resource is part of a single asset bundle.
			public Bundle bundle;
			public AssetBundle assetBundle;
			// Compressed texture loading.
			public ImageLoader.Texture textureLoader;
			// Compressed audio loading.
			public OpusAudioClip opusLoader;
			public WWW www;
			public bool loaded;
			public bool loading;
			public string path;
			/// <summary>
			/// Retries made so far; a download is given up after 4.
			/// </summary>
			public int triesCount;
			public float timeout;
			/// <summary>
			/// Progress seen at the last timeout check. It starts at -1, which no real progress
			/// equals, so the first check always only records a value.
			/// </summary>
			public float previousProgress = -1f;

			public void Invoke()
			{
				callbacks.ForEach(c => c.Invoke());
			}
		}

		/// <summary>
		/// A group of files shipped together in one asset bundle, with a pre-registered Resource
		/// for the bundle file itself.
		/// </summary>
		private class Bundle
		{
			public string key;
			public Resource resource;
		}

		/// <summary>
		/// Reads out.data (or its LZF form) and decodes it with BOR into the project index. Loading
		/// stays true until the callback runs. onComplete receives the index; onFail runs when no
		/// bytes arrive or they don't decode to a Hashtable.
		/// </summary>
		public void Initialize(string path, Action<Hashtable> onComplete, Action onFail = null, bool fromStreamingAssets = false)
		{
			this.path = path;

			if (!platformAssetTypes.TryGetValue(Application.platform, out assetTypes))
			{
				assetTypes = platformAssetTypes[RuntimePlatform.OSXEditor];
			}

			Loading = true;
			data = null;

			StartCoroutine(LoadProjectData((bytes) =>
			{
				if (bytes != null)
				{
					data = BOR.Decode(bytes) as Hashtable;
					if (data != null)
					{
						// "files" lists every asset file name, extension included.
						ArrayList flist = data["files"] as ArrayList;
						files = new HashSet<string>();
						foreach (string fname in flist)
						{
							files.Add(fname);
						}

						bundleResources = new Dictionary<string, Bundle>();
						// "groups" maps a bundle name to the file names it contains. Each bundle
						// gets a Resource keyed by the group name with filename name + ".bundle",
						// so group names share the key space with asset keys.
						Hashtable groups = data["groups"] as Hashtable;
						if (groups != null)
						{
							bundles = new List<Bundle>();
							foreach (DictionaryEntry entry in groups)
							{
								Bundle bundle = new Bundle();
								bundle.key = (string)entry.Key;
								ArrayList files = (ArrayList)entry.Value;
								foreach (string resource_filename in files)
								{
									bundleResources[resource_filename] = bundle;
								}
								bundles.Add(bundle);

								// Preregister bundle resource.
								Resource resource = new Resource();
								resource.key = bundle.key;
								resource.type = Type.Bundle;
								resource.filename = bundle.key + ".bundle";
								resources[resource.key] = resource;
								bundle.resource = resource;
							}
						}
					}
				}

				Loading = false;

				if (data != null)
				{
					onComplete(data);
				}
				else if (onFail != null)
				{
					onFail();
				}
			}));
		}

		/// <summary>
		/// Loading is cleared before releasing so that Unload doesn't queue anything. Setting each
		/// counted resource to 1 makes one Unload call free it completely and notify its callbacks.
		/// </summary>
		public void UnloadAll()
		{
			StopAllCoroutines();
			Loading = false;

			UnloadAllAddons();

			foreach (KeyValuePair<string, Resource> entry in resources)
			{
				if (entry.Value.referenceCount > 0)
				{
					entry.Value.referenceCount = 1;
					Unload(entry.Value);
				}
			}

			imageLoader.ClearCache();
			resources.Clear();
			scopeDependencies.Clear();
			componentDependencies.Clear();
			bundles = null;
			files = null;
			data = null;
			path = null;
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}

		private void Awake()
		{
			imageLoader = gameObject.AddComponent<ImageLoader>();
		}

		private void OnDestroy()
		{
			UnloadAll();
		}

		/// <summary>
		/// Returns the cached Resource for key, or builds one by trying key plus each platform
		/// extension in order, first in the plain file list and then in the bundle map. For example
		/// on Android, key "cover" with "cover.ogg" and "cover.png" both listed resolves to Audio,
		/// since .ogg comes first. An unmatched key returns null and is not cached. This reads
		/// files and bundleResources, so Initialize must have finished first.
		/// </summary>
		private Resource GetResource(string key)
		{
			Resource resource = null;

			if (!resources.TryGetValue(key, out resource))
			{
				resource = new Resource();
				resource.key = key;
				resource.type = Type.Unknown;

				foreach (AssetType assetType in assetTypes)
				{
					if (files.Contains(key + assetType.extension))
					{
						resource.filename = key + assetType.extension;
						resource.type = assetType.type;
						break;
					}
					else if (bundleResources.TryGetValue(key + assetType.extension, out resource.bundle))
					{
						resource.filename = key + assetType.extension;
						resource.type = assetType.type;
						break;
					}
				}

				if (resource.type == Type.Unknown)
				{
					return null;
				}

				resources[key] = resource;
			}

			return resource;
		}

		public void SetResourceTag(string key, string tag)
		{
			Resource resource = GetResource(key);
			if (resource != null)
			{
				resource.tag = tag;
			}
		}

		/// <summary>
		/// Binds userData into a one-argument callback and registers that.
		/// </summary>
		public object Register<T, I>(Component component, string key, Action<T, I> onUpdate, I userData) where T : class
		{
			return Register<T>(component, key, (result) => onUpdate(result, userData));
		}

		/// <summary>
		/// Adds a callback for key and counts the key in the scope of component, a scene id or
		/// project id. Registering "cover" twice from scene 3 makes its count for scene 3 equal to
		/// 2. Nothing is loaded here. The returned handle, or the component itself, can later be
		/// passed to UnRegister. Returns null for an empty key, a component with no scope, or a key
		/// with no matching file.
		/// </summary>
		public object Register<T>(Component component, string key, Action<T> onUpdate) where T : class
		{
			if (key == null || String.IsNullOrEmpty(key)) {
				return null;
			}

			int scope = GetScope(component);
			if (scope < 0)
			{
				return null;
			}

			Resource resource = GetResource(key);
			if (resource == null)
			{
				return null;
			}

			Callback<T> callback = new Callback<T>();
			callback.scope = scope;
			callback.resource = resource;
			callback.callback = onUpdate;
			resource.callbacks.Add(callback);

			Dictionary<string, int> dependencies;
			if (!scopeDependencies.TryGetValue(scope, out dependencies))
			{
				scopeDependencies[scope] = dependencies = new Dictionary<string, int>();
			}
			int referenceCount = 0;
			dependencies.TryGetValue(key, out referenceCount);
			referenceCount++;
			dependencies[key] = referenceCount;

			int instanceId = component.GetInstanceID();
			List<BaseCallback> callbacks;
			if (!componentDependencies.TryGetValue(instanceId, out callbacks))
			{
				componentDependencies[instanceId] = callbacks = new List<BaseCallback>();
			}
			callbacks.Add(callback);

			return callback;
		}

		/// <summary>
		/// Any object that isn't a callback handle is cast to Component.
		/// </summary>
		public void UnRegister(object o)
		{
			if (o is BaseCallback)
			{
				UnRegister((BaseCallback)o);
			}
			else
			{
				UnRegister((Component)o);
			}
		}

		private void UnRegister(Component component)
		{
			List<BaseCallback> callbacks;
			if (!componentDependencies.TryGetValue(component.GetInstanceID(), out callbacks))
			{
				return;
			}
			// Every callback of the component is released and its list is dropped from
			// componentDependencies.
			componentDependencies.Remove(component.GetInstanceID());
			callbacks.ForEach(callback => UnRegister(callback));
		}

		private void UnRegister(BaseCallback callback)
		{
			// Only the callback and its scope count go; resource references belong to loads.
			if (!callback.resource.callbacks.Remove(callback))
			{
				return;
			}

			string key = callback.resource.key;
			Dictionary<string, int> dependencies;
			if (!scopeDependencies.TryGetValue(callback.scope, out dependencies))
			{
				return;
			}
			int referenceCount = 0;
			if (!dependencies.TryGetValue(key, out referenceCount))
			{
				return;
			}
			referenceCount--;
			if (referenceCount > 0)
			{
				dependencies[key] = referenceCount;
			}
			else
			{
				dependencies.Remove(key);
			}
		}

		/// <summary>
		/// Collects the new scene's keys, then releases the old scene's keys that unloadCallback
		/// accepts. Keys used by both scenes are released only after the new load finishes. By then
		/// LoadResources has found them still counted and bumped their count, so they never drop to
		/// zero and get fetched again. Addon scenes are swapped before loading begins.
		/// </summary>
		public void SwitchScene(Scene oldScene, Scene newScene, Action onComplete = null, Func<string, string, bool> loadCallback = null, Func<string, string, bool> unloadCallback = null)
		{
			HashSet<string> loadKeys = new HashSet<string>();
			HashSet<Resource> unloadAfter = new HashSet<Resource>();  // Needed in case game is restarting to the same scene.

			Dictionary<string, int> dependencies;
			if (newScene != null && scopeDependencies.TryGetValue(newScene.id, out dependencies))
			{
				foreach (string key in dependencies.Keys)
				{
					loadKeys.Add(key);
				}
			}
	
			if (oldScene != null && scopeDependencies.TryGetValue(oldScene.id, out dependencies))
			{
				foreach (string key in dependencies.Keys)
				{
					Resource resource;
					if (resources.TryGetValue(key, out resource))
					{
						if (unloadCallback == null || unloadCallback(resource.key, resource.tag))
						{
							if (loadKeys.Contains(key))
							{
								unloadAfter.Add(resource);
							}
							else
							{
								Unload(resource);
							}
						}
					}
				}
			}

			Action unloadOldScene = () =>
			{
				foreach(Resource resource in unloadAfter)
				{
					Unload(resource);
				}
			};

			LoadSceneAddons(newScene);

			if (loadKeys.Count == 0)
			{
				unloadOldScene();
				if (onComplete != null)
				{
					onComplete();
				}
			}
			else
			{
				StartCoroutine(LoadResources(loadKeys, () =>
				{
					unloadOldScene();
					if (onComplete != null)
					{
						onComplete();
					}
				}, loadCallback));
			}
		}

		/// <summary>
		/// Picks the texture format from a marker inside the name: "bg-A8-1" gives Alpha8,
		/// "-RGBAh-" gives RGBA4444, "-RGBh-" gives RGB565, and anything else gives RGBA32.
		/// </summary>
		private TextureFormat GetTextureFormatByFileName(string path)
		{
			if (path.Contains("-A8-"))
			{
				return TextureFormat.Alpha8;
			}
			else if (path.Contains("-RGBAh-"))
			{
				return TextureFormat.RGBA4444;
			}
			else if (path.Contains("-RGBh-"))
			{
				return TextureFormat.RGB565;
			}
			else
			{
				return TextureFormat.RGBA32;
			}
		}

		/// <summary>
		/// Loads every key counted under the project's id. onComplete runs at once when there are
		/// none.
		/// </summary>
		public void Load(Project project, Action onComplete)
		{
			HashSet<string> keys = new HashSet<string>();

			Dictionary<string, int> dependencies;
			if (scopeDependencies.TryGetValue(project.id, out dependencies))
			{
				foreach (string key in dependencies.Keys)
				{
					keys.Add(key);
				}
			}

			if (keys.Count == 0)
			{
				if (onComplete != null)
				{
					onComplete();
				}
			}
			else
			{
				StartCoroutine(LoadResources(keys, onComplete, null));
			}
		}

		/// <summary>
		/// Releases every key counted under the project's id once, synchronously.
		/// </summary>
		public void Unload(Project project, Action onComplete)
		{
			Dictionary<string, int> dependencies;
			if (scopeDependencies.TryGetValue(project.id, out dependencies))
			{
				foreach (string key in dependencies.Keys)
				{
					Resource resource;
					if (resources.TryGetValue(key, out resource))
					{
						Unload(resource);
					}
				}
			}

			if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Removes all audio first, then loads the scene's keys as a switch from no scene.
		/// </summary>
		public void Load(Scene scene, Action onComplete = null, Func<string, string, bool> loadCallback = null, Func<string, string, bool> unloadCallback = null)
		{
			if (scene == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}

			player.audioManager.RemoveAll();
			SwitchScene(null, scene, onComplete, loadCallback, unloadCallback);
		}

		public void Unload(Scene scene, Action onComplete = null, Func<string, string, bool> loadCallback = null, Func<string, string, bool> unloadCallback = null)
		{
			if (scene == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}

			player.audioManager.RemoveAll();
			SwitchScene(scene, null, onComplete, loadCallback, unloadCallback);
		}

		public void Load(HashSet<string> keys, Action onComplete = null)
		{
			StartCoroutine(LoadResources(keys, onComplete, null));
		}

		public void Unload(HashSet<string> keys)
		{
			foreach (string key in keys)
			{
				Resource resource;
				if (resources.TryGetValue(key, out resource))
				{
					Unload(resource);
				}
			}
		}

		/// <summary>
		/// False before Initialize and after UnloadAll.
		/// </summary>
		public bool HasFileName(string filename)
		{
			return files != null ? files.Contains(filename) : false;
		}

		/// <summary>
		/// Builds and caches the resource entry as a side effect.
		/// </summary>
		public bool HasResource(string key)
		{
			return GetResource(key) != null;
		}

		public string GetAssetPath(string key)
		{
			return path + "/" + key;
		}

		public void MemoryCleanup()
		{
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}

		/// <summary>
		/// Node components and behaviours use their scene's id, while scenes and projects use their
		/// own. Scene and project ids therefore share one dictionary. Any other component gives -1.
		/// </summary>
		private int GetScope(Component component)
		{
			int scope = -1;
			if (component is BaseComponent)
			{
				scope = ((BaseComponent)component).node.scene.id;
			}
			else if (component is Scene)
			{
				scope = ((Scene)component).id;
			}
			else if (component is Project)
			{
				scope = ((Project)component).id;
			}
			else if (component is BaseBehaviour)
			{
				scope = ((BaseBehaviour)component).scene.id;
			}
	
			return scope;
		}

		/// <summary>
		/// Lowers the count and frees the asset when it reaches zero. During a load, a call that
		/// would drop a resource to zero (count 0 or 1) is queued instead. A bundle member frees
		/// its share of the bundle rather than an asset of its own. Opus clips are not destroyed
		/// directly.
		/// </summary>
		private void Unload(Resource resource)
		{
			if (Loading || resource.loading)
			{
				if (resource.referenceCount <= 1)
				{
					deferredResourcesToUnload.Add(resource);
					return;
				}
			}

			if (resource.referenceCount > 0)
			{
				resource.referenceCount--;
			}

			if (resource.referenceCount == 0)
			{
				if (resource.textureLoader != null)
				{
					resource.textureLoader.Unload();
					resource.textureLoader = null;
				}

				if (resource.bundle != null)
				{
					Unload(resource.bundle.resource);
				}
				else if (resource.asset != null && resource.opusLoader == null)
				{
					Destroy(resource.asset);
				}
				else if (resource.assetBundle != null)
				{
					resource.assetBundle.Unload(true);
					Destroy(resource.assetBundle);
					resource.assetBundle = null;
				}

				// Clearing every payload before Invoke makes each callback receive null.
				resource.objectData = null;
				resource.asset = null;
				resource.data = null;
				resource.loaded = false;
				resource.loading = false;

				resource.Invoke();

				// The opus loader is unloaded only after the listeners have been told.
				if (resource.opusLoader != null)
				{
					resource.opusLoader.Unload();
					resource.opusLoader = null;
				}
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt doesn't shift entries still to be visited. Entries still
		/// loading stay queued.
		/// </summary>
		private void Update()
		{
			if (!Loading && deferredResourcesToUnload.Count > 0)
			{
				for (int i = deferredResourcesToUnload.Count - 1; i >= 0; i--)
				{
					Resource resource = deferredResourcesToUnload[i];
					if (!resource.loading)
					{
						Unload(resource);
						deferredResourcesToUnload.RemoveAt(i);
					}
				}
			}
		}

		IEnumerator LoadProjectData(Action<byte[]> onComplete)
		{
			string path = this.path + @"/out.data";

			if (path[0] == '/' || path[1] == ':')
			{
				path = @"file://" + path;
			}
	
			WWW www = new WWW(path + "lzf");
			while (!www.isDone)
			{
				yield return new WaitForEndOfFrame();
				player.hud.LoadingProgress = www.progress;
			}
			if (www.error == null)
			{
				onComplete(Lzf.LZF.Decompress(www.bytes));
			}
			else
			{
				www = new WWW(path);
				while (!www.isDone)
				{
					yield return new WaitForEndOfFrame();
					player.hud.LoadingProgress = www.progress;
				}
				onComplete(www.bytes);
			}
		}

		/// <summary>
		/// Any loaded addons are removed first. Then each addon name listed in the scene data is
		/// loaded additively as the Unity scene "&lt;name&gt;-addon".
		/// </summary>
		void LoadSceneAddons(Scene scene)
		{
			if (scene != null)
			{
				UnloadAllAddons();

				ArrayList addons = scene.data.Get<ArrayList>("addons", null);
				if (addons != null && addons.Count > 0)
				{
					foreach(string addon in addons)
					{
						SceneManager.LoadScene(addon + "-addon", LoadSceneMode.Additive);
					}
				}
			}
		}

		void UnloadAllAddons()
		{
			if (player.addons != null && player.addons.Count > 0)
			{
				// Copied into a separate list before destroying, so the destruction doesn't run
				// over player.addons itself.
				List<BaseAddon> destroyAddons = new List<BaseAddon>();
				foreach (BaseAddon addon in player.addons)
				{
					destroyAddons.Add(addon);
				}
				destroyAddons.ForEach(o => Destroy(o.gameObject));
				player.addons.Clear();
			}

			string activeSceneName = SceneManager.GetActiveScene().name;
			for (int i = 0; i < SceneManager.sceneCount; ++i)
			{
				UnityEngine.SceneManagement.Scene loadedScene = SceneManager.GetSceneAt(i);
				if (activeSceneName != loadedScene.name && loadedScene.name.EndsWith("-addon"))
				{
					SceneManager.UnloadSceneAsync(loadedScene.name);
				}
			}
		}

		/// <summary>
		/// Starts every needed download, then polls them once per frame until none is pending.
		/// Bundle members are finished afterwards, once their bundles are in. Loading stays true
		/// the whole time, which makes Unload queue releases.
		/// </summary>
		IEnumerator LoadResources(HashSet<string> keys, Action onComplete, Func<string, string, bool> loadCallback)
		{
			Loading = true;

			List<Resource> loadingResources = new List<Resource>();
			List<Resource> loadingBundleResources = new List<Resource>();
			List<AssetBundleRequest> loadingAssetBundles = new List<AssetBundleRequest>();
	
			foreach (string key in keys)
			{
				Resource resource;
				// Only keys already known through GetResource are loaded.
				if (!resources.TryGetValue(key, out resource) || resource == null || resource.loading)
				{
					continue;
				}
				
				if (loadCallback != null && !loadCallback(resource.key, resource.tag))
				{
					continue;
				}

				// Already loaded: another reference is taken and the listeners are called again
				// with no new download.
				if (resource.referenceCount > 0)
				{
					resource.referenceCount += 1;
					resource.Invoke();
					continue;
				}

				// A bundle member is loaded by loading its bundle; the asset itself is pulled out
				// after the poll loop.
				if (resource.bundle != null)
				{
					loadingBundleResources.Add(resource);
					resource = resource.bundle.resource;
				}

				if (resource.loading || resource.loaded)
				{
					continue;
				}

				string resourcePath = path + "/" + resource.filename;

				if (resource.type == Type.ExternalImage)
				{
					resource.path = resourcePath;
					resource.textureLoader = imageLoader.Get(resource.key, resource.path, GetTextureFormatByFileName(resource.key));
					resource.textureLoader.Load();
					loadingResources.Add(resource);
					continue;
				}
				else if (resource.type == Type.ExternalAudio)
				{
					resource.path = resourcePath;
					resource.opusLoader = new OpusAudioClip(resourcePath);
					resource.asset = resource.opusLoader.audioClip;
					resource.referenceCount += 1;
					resource.Invoke();
					continue;
				}

				if (resourcePath[0] == '/' || resourcePath[1] == ':')
				{
					resourcePath = @"file://" + resourcePath;
				}

				resource.path = resourcePath;

				// At most 5 requests start here, counting queued image loaders too. The rest start
				// in the poll loop.
				if (loadingResources.Count < 5)
				{
					resource.www = new WWW(resourcePath);
				}
				loadingResources.Add(resource);

				resource.loaded = false;
				resource.loading = true;
				resource.previousProgress = -1;
				resource.triesCount = 0;
				resource.timeout = 0.0f;
			}

			if (loadingResources.Count > 0)
			{
				bool loading;
				do
				{
					yield return null;
					loading = false;
					float progress = 0.0f;
					int loadingCount = 0;
					for (int i = 0, e = loadingResources.Count; i < e; ++i)
					{
						Resource resource = loadingResources[i];
						if (resource.loaded)
						{
							progress += 1.0f;
							continue;
						}
						if (resource.textureLoader != null)
						{
							if (!resource.textureLoader.IsReady())
							{
								loading = true;
								continue;
							}
							else
							{
								resource.asset = resource.textureLoader.GetTexture();
								resource.referenceCount += 1;
								resource.Invoke();
								resource.loaded = true;
								resource.loading = false;
								continue;
							}
						}
						else
						{
							// A request with no WWW starts once fewer than 5 entries earlier in
							// this pass are still downloading.
							if (resource.www == null && loadingCount < 5)
							{
								resource.www = new WWW(resource.path);
							}
							if (resource.www == null)
							{
								continue;
							}
							progress += resource.www.progress;
							if (!resource.www.isDone)
							{
								loadingCount += 1;
								loading = true;
								resource.timeout += Time.deltaTime;
								// With TIMEOUT 10 and a stall from the start, the first check only
								// records progress, because previousProgress begins at -1. The
								// second check, about 20 s in, restarts the request. After a
								// retry, previousProgress is 0, so a request stuck at 0 restarts
								// again after 10 s.
								if (resource.timeout > TIMEOUT)
								{
									if (resource.previousProgress == resource.www.progress)
									{
										resource.www.Dispose();
										resource.www = null;
										if (resource.triesCount < 4)
										{
											Debug.Log("Retry downloading: " + resource.path);
											resource.www = new WWW(resource.path);
											resource.triesCount += 1;
											resource.timeout = 0.0f;
											resource.previousProgress = 0.0f;
										}
										else
										{
											// After 4 retries the entry is marked loaded so the
											// loop can end; it holds no payload and gets no
											// callback.
											resource.loaded = true;
											resource.loading = false;
										}
									}
									else
									{
										resource.timeout = 0.0f;
										resource.previousProgress = resource.www.progress;
									}
								}
							}
							else
							{
								if (resource.www.error != null)
								{
									resource.www.Dispose();
									resource.www = null;
									if (resource.triesCount < 4)
									{
										Debug.Log("Retry downloading: " + resource.path);
										resource.www = new WWW(resource.path);
										resource.triesCount += 1;
										loadingCount += 1;
										loading = true;
									}
									else
									{
										resource.loaded = false;
										resource.loading = false;
									}
								}
								else
								{
									resource.loaded = true;
									resource.loading = false;

									if (resource.type == Type.Binary)
									{
										resource.data = resource.www.bytes;
									}
									else if (resource.type == Type.Audio)
									{
										resource.asset = resource.www.GetAudioClip(false, false);
									}
									else if (resource.type == Type.Image)
									{
										resource.asset = resource.www.textureNonReadable;
									}
									else if (resource.type == Type.Bundle)
									{
										// Bundles are not counted here; each member asset adds to
										// the bundle's count below.
										resource.assetBundle = resource.www.assetBundle;
									}
									else if (resource.type == Type.LZFCompressedData)
									{
										resource.objectData = BOR.Decode(Lzf.LZF.Decompress(resource.www.bytes));
									}

									resource.www.Dispose();
									resource.www = null;

									if (resource.type != Type.Bundle)
									{
										// Only a load that produced something counts as a
										// reference, but the listeners are called either way.
										if (resource.asset != null || resource.data != null || resource.assetBundle != null || resource.objectData != null)
										{
											resource.referenceCount += 1;
										}
									}

									resource.Invoke();
								}
							}
						}
					}
				}
				while (loading);
			}

			// Finish loading from bundles.
			for (int i = 0, e = loadingBundleResources.Count; i < e; ++i)
			{
				Resource resource = loadingBundleResources[i];
				resource.loaded = true;
				resource.loading = false;
				if (resource.bundle != null &&
					resource.bundle.resource.loaded &&
					resource.bundle.resource.assetBundle != null)
				{
					// Members are looked up under "assets/files/" plus their file name. With two
					// members loaded from one bundle, the bundle's count becomes 2, and each
					// member's release takes one away.
					resource.asset = resource.bundle.resource.assetBundle.LoadAsset("assets/files/" + resource.filename);
					if (resource.asset != null)
					{
						resource.bundle.resource.referenceCount += 1;
						resource.referenceCount += 1;
					}
					resource.Invoke();
				}
			}

			loadingResources.Clear();
			loadingBundleResources.Clear();
			loadingAssetBundles.Clear();
			Loading = false;

			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
}
