// Engine stand-in: AssetBundle. A bundle file here is a plain zip archive whose entry paths are the asset names (the book player's `<group>.bundle` holds `assets/files/<file>`); LoadAsset makes a Texture2D of png/jpg, an AudioClip of wav/ogg/mp3 and a TextAsset of anything else.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		readonly List<Object> loaded = new List<Object>();

		// Null, with an error logged, when the data is not a bundle.
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			var bundle = new AssetBundle { name = "" };
			try
			{
				using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
					foreach (var e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						var data = new MemoryStream();
						using (var s = e.Open()) s.CopyTo(data);
						bundle.entries[e.FullName] = data.ToArray();
					}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
				return null;
			}
			return bundle;
		}

		public Object LoadAsset(string name)
		{
			if (name == null || !entries.TryGetValue(name, out var data)) return null;
			string ext = Path.GetExtension(name).ToLowerInvariant(), assetName = Path.GetFileNameWithoutExtension(name);
			Object asset;
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") { var tex = new Texture2D(2, 2); tex.LoadImage(data); asset = tex; }
			else if (ext == ".wav" || ext == ".ogg" || ext == ".mp3") asset = AudioData.Clip(assetName, data);
			else asset = new TextAsset(data);
			asset.name = assetName;
			loaded.Add(asset);
			return asset;
		}

		// With true the assets loaded from the bundle are destroyed too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (var o in loaded) Destroy(o);
			loaded.Clear();
			entries.Clear();
		}
	}

	public class AssetBundleRequest : AsyncOperation { }
}
