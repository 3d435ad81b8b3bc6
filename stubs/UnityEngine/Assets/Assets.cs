// Engine stand-in: assets. Resources reads files from the project's Resources folder (images, WAV, bytes); PlayerPrefs live in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloner.InitSerializedFields(so);
			so.name = "";
			Messages.Invoke(so, "Awake", null, false);
			Messages.Invoke(so, "OnEnable", null, false);
			return so;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public byte[] bytes { get { return (byte[])data.Clone(); } }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static string root;

		// The folder Resources.Load reads: 001_BookPlayer/Resources, found above the running program.
		static string RootFolder
		{
			get
			{
				if (root != null) return root;
				for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
				{
					var candidate = Path.Combine(dir.FullName, "001_BookPlayer", "Resources");
					if (Directory.Exists(candidate)) return root = candidate;
				}
				return root = Path.Combine(Directory.GetCurrentDirectory(), "001_BookPlayer", "Resources");
			}
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			string key = type.Name + ":" + path;
			if (loaded.TryGetValue(key, out var cached) && cached) return cached;
			var file = Find(path);
			if (file == null) return null;
			Object asset = null;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(path);
			if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg") && (type == typeof(Object) || typeof(Texture).IsAssignableFrom(type)))
			{
				var tex = new Texture2D(2, 2);
				tex.LoadImage(File.ReadAllBytes(file));
				asset = tex;
			}
			else if (ext == ".wav" && (type == typeof(Object) || type == typeof(AudioClip))) asset = AudioData.Clip(name, File.ReadAllBytes(file));
			else if (type == typeof(Object) || type == typeof(TextAsset)) asset = new TextAsset(File.ReadAllBytes(file));
			if (asset == null) return null;
			asset.name = name;
			loaded[key] = asset;
			return asset;
		}
		static string Find(string path)
		{
			var basePath = Path.Combine(RootFolder, path.Replace('/', Path.DirectorySeparatorChar));
			foreach (var ext in new[] { ".png", ".jpg", ".jpeg", ".wav", ".bytes", ".txt", ".json", ".xml", "" })
				if (File.Exists(basePath + ext)) return basePath + ext;
			return null;
		}
		public static void UnloadAsset(Object asset) { foreach (var k in loaded.Where(p => p.Value == (object)asset).Select(p => p.Key).ToList()) loaded.Remove(k); }
		/// <summary>
		/// Unloads nothing and returns an operation that is already done, unlike Unity, which
		/// unloads unused assets over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values != null) return values;
				values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
				return values;
			}
		}
		static PlayerPrefs() { EngineLoop.OnReset += () => values = null; }
		/// <summary>
		/// Each Set writes the whole file to disk at once, unlike Unity, which keeps changes in
		/// memory until Save or quit.
		/// </summary>
		static void Put(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); Save(); }

		public static void SetInt(string key, int value) { Put(key, value); }
		public static void SetFloat(string key, float value) { Put(key, value); }
		public static void SetString(string key, string value) { Put(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (v.TryGetInt32(out var i) ? i : (int)v.GetSingle()) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		// Cubic Hermite between the keys around the time; clamped outside.
		public float Evaluate(float t)
		{
			if (keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			if (t >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			int i = 0; while (t > keys[i + 1].time) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time, s = (t - a.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}
}
