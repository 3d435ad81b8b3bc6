// Engine stand-in: WWW, the old download class, on top of UnityWebRequest (file:// read from disk, http to this machine asynchronously); `yield return www` waits until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly UnityWebRequest request;
		Dictionary<string, string> headers;
		AssetBundle bundle;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			request = new UnityWebRequest(url, postData == null ? "GET" : "POST", new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData));
			if (headers != null) foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
			request.SendWebRequest();
		}

		public string url { get; private set; }
		public bool isDone { get { return request.isDone; } }
		public float progress { get { return request.downloadProgress; } }
		public override bool keepWaiting { get { return !request.isDone; } }
		// Null when the download succeeded; "404 Not Found" and the like otherwise.
		public string error { get { return request.isDone ? request.error : null; } }
		public byte[] bytes { get { return (request.isDone ? request.downloadHandler.data : null) ?? new byte[0]; } }
		public string text
		{
			get
			{
				var b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		// The header names in upper case, as the engine gives them.
		public Dictionary<string, string> responseHeaders
		{
			get
			{
				if (headers != null || !request.isDone) return headers ?? new Dictionary<string, string>();
				headers = new Dictionary<string, string>();
				foreach (var h in request.GetResponseHeaders()) headers[h.Key.ToUpperInvariant()] = h.Value;
				return headers;
			}
		}

		// Each read decodes a new texture, as the engine does.
		public Texture2D textureNonReadable
		{
			get
			{
				var tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				tex.name = Name;
				return tex;
			}
		}

		public AudioClip GetAudioClip(bool threeD, bool stream) { return AudioData.Clip(Name, bytes); }

		string Name { get { return Path.GetFileNameWithoutExtension(url.Split('?')[0]); } }

		public AssetBundle assetBundle { get { return bundle ?? (bundle = AssetBundle.LoadFromMemory(bytes)); } }

		public void Dispose() { request.Dispose(); }
	}
}
