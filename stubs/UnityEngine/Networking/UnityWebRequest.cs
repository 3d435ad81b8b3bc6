// Engine stand-in: UnityWebRequest. file:// URLs are read from disk at once; http(s) to this machine (127.0.0.1, localhost) goes through HttpClient on a background task; any other host fails as unreachable, for no traffic leaves the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		CancellationTokenSource cancel;
		bool sent;
		volatile bool done;
		long received, expected = -1;

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public string error { get; private set; }
		public bool isDone { get { return done; } }
		public float downloadProgress { get { return done ? 1 : expected > 0 ? (float)Interlocked.Read(ref received) / expected : 0; } }

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}
		public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
		public Dictionary<string, string> GetResponseHeaders() { return done ? responseHeaders : null; }

		/// <summary>
		/// Returns nothing in this stub, unlike Unity, whose SendWebRequest returns an asynchronous
		/// operation to yield on; callers here poll isDone instead.
		/// </summary>
		public void SendWebRequest()
		{
			if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent");
			sent = true;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url.Substring(7));
			else if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) Fail("Unsupported protocol");
			else if (!uri.IsLoopback) Fail("Cannot resolve destination host");
			else
			{
				cancel = new CancellationTokenSource();
				Background.Track(Task.Run(() => Fetch(uri, cancel.Token)));
			}
		}

		void ReadFile(string path)
		{
			if (!File.Exists(path) && File.Exists(Uri.UnescapeDataString(path))) path = Uri.UnescapeDataString(path);
			if (!File.Exists(path)) { Fail("Cannot connect to destination host"); return; }
			downloadHandler?.SetData(File.ReadAllBytes(path));
			done = true;
		}

		async Task Fetch(Uri uri, CancellationToken token)
		{
			try
			{
				using (var message = new HttpRequestMessage(new HttpMethod(method), uri))
				{
					if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
					foreach (var h in requestHeaders)
						if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
					{
						var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
						foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
						responseHeaders = headers;
						expected = response.Content.Headers.ContentLength ?? -1;
						var body = new MemoryStream();
						using (var stream = await response.Content.ReadAsStreamAsync(token))
						{
							var buffer = new byte[81920];
							int n;
							while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0) { body.Write(buffer, 0, n); Interlocked.Add(ref received, n); }
						}
						downloadHandler?.SetData(body.ToArray());
						// An error status gives error as code and reason, such as 404 Not Found,
						// while Unity puts the HTTP/1.1 prefix before them.
						if ((int)response.StatusCode >= 400) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				done = true;
			}
			catch (Exception e)
			{
				Fail(token.IsCancellationRequested ? "Request aborted" : "Cannot connect to destination host: " + e.Message);
			}
		}

		void Fail(string message)
		{
			error = error ?? message;
			done = true;
		}

		public void Dispose() { if (!done) { error = "Request aborted"; cancel?.Cancel(); } }
	}


	public abstract class DownloadHandler
	{
		byte[] received;
		internal void SetData(byte[] bytes) { received = bytes; }
		public byte[] data { get { return received; } }
	}
	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	public abstract class UploadHandler
	{
		internal byte[] payload;
		public byte[] data { get { return payload; } }
	}
	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { payload = data; }
	}
}
