// Stand-in for the image loader plug-in: decodes WebP images (through SkiaSharp) and PNG/JPG (Texture2D.LoadImage) from a file or from a server on this machine into textures of the asked format, kept by key until unloaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using SkiaSharp;
using UnityEngine;

public class ImageLoader : MonoBehaviour
{
	static readonly HttpClient client = new HttpClient();
	readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

	public Texture Get(string key, string path, TextureFormat format)
	{
		if (!textures.TryGetValue(key, out var t)) textures[key] = t = new Texture(key, path, format);
		return t;
	}

	public void ClearCache()
	{
		foreach (var t in textures.Values) t.Unload();
		textures.Clear();
	}

	void OnDestroy() { ClearCache(); }

	// One image: Load starts it, IsReady tells when it is decoded, GetTexture gives it (null when it could not be read).
	public class Texture
	{
		readonly string key, path;
		readonly TextureFormat format;
		Task<byte[]> loading;
		Texture2D texture;
		bool made;

		internal Texture(string key, string path, TextureFormat format) { this.key = key; this.path = path; this.format = format; }

		// Files are read at once; a server on this machine is asked on a background task that the frame loop waits for.
		public void Load()
		{
			if (loading != null) return;
			made = false;
			if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
			{
				loading = uri.IsLoopback ? Task.Run(() => client.GetByteArrayAsync(uri)) : Task.FromException<byte[]>(new IOException("Cannot resolve destination host"));
				Background.Track(loading.ContinueWith(_ => { }));
			}
			else loading = Task.FromResult(File.Exists(path) ? File.ReadAllBytes(path) : null);
		}

		public bool IsReady() { return loading != null && loading.IsCompleted; }

		public UnityEngine.Texture GetTexture()
		{
			if (!IsReady()) return null;
			if (made) return texture;
			made = true;
			if (loading.IsFaulted || loading.Result == null) { Debug.LogError("ImageLoader: cannot read " + path); return null; }
			texture = Decode(loading.Result);
			if (texture != null) texture.name = key;
			return texture;
		}

		Texture2D Decode(byte[] data)
		{
			bool webp = data.Length > 12 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' && data[8] == 'W' && data[9] == 'E' && data[10] == 'B' && data[11] == 'P';
			if (!webp)
			{
				var tex = new Texture2D(2, 2, format, false);
				return tex.LoadImage(data) ? tex : null;
			}
			var bounds = SKBitmap.DecodeBounds(data);
			using (var bitmap = SKBitmap.Decode(data, new SKImageInfo(bounds.Width, bounds.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul)))
			{
				if (bitmap == null) { Debug.LogError("ImageLoader: cannot decode " + path); return null; }
				var tex = new Texture2D(2, 2, format, false);
				tex.SetTopDownRgba(bitmap.Width, bitmap.Height, bitmap.Bytes, bitmap.RowBytes);
				return tex;
			}
		}

		public void Unload()
		{
			if (texture != null) Destroy(texture);
			texture = null;
			loading = null;
			made = false;
		}
	}
}
