// Engine stand-in: UnityWebRequest. file:// URLs are read from disk at once; http(s) to this machine (127.0.0.1, localhost) goes through HttpClient on a background task; any other host fails as unreachable, for no traffic leaves the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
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
		UnityWebRequestAsyncOperation operation;
		volatile bool done;
		long received, expected = -1;

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		// Seconds; 0 waits as long as the server takes.
		public int timeout { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return responseCode >= 400; } }
		public bool isDone { get { return done; } }
		public float downloadProgress { get { return done ? 1 : expected > 0 ? (float)Interlocked.Read(ref received) / expected : 0; } }

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}
		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null); }

		public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
		public string GetResponseHeader(string name) { return responseHeaders.TryGetValue(name, out var v) ? v : null; }
		public Dictionary<string, string> GetResponseHeaders() { return done ? responseHeaders : null; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
			operation = new UnityWebRequestAsyncOperation(this);
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url.Substring(7));
			else if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) Fail("Unsupported protocol");
			else if (!uri.IsLoopback) Fail("Cannot resolve destination host");
			else
			{
				cancel = timeout > 0 ? new CancellationTokenSource(timeout * 1000) : new CancellationTokenSource();
				Background.Track(Task.Run(() => Fetch(uri, cancel.Token)));
			}
			return operation;
		}

		void ReadFile(string path)
		{
			if (!File.Exists(path) && File.Exists(Uri.UnescapeDataString(path))) path = Uri.UnescapeDataString(path);
			if (!File.Exists(path)) { Fail("Cannot connect to destination host"); return; }
			downloadHandler?.SetData(File.ReadAllBytes(path));
			responseCode = 200;
			Finish();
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
						responseCode = (long)response.StatusCode;
						if (responseCode >= 400) error = responseCode + " " + response.ReasonPhrase;
					}
				}
				Finish();
			}
			catch (Exception e)
			{
				Fail(token.IsCancellationRequested ? (timeout > 0 && error == null ? "Request timeout" : "Request aborted") : "Cannot connect to destination host: " + e.Message);
			}
		}

		void Fail(string message)
		{
			isNetworkError = true;
			error = error ?? message;
			Finish();
		}
		void Finish()
		{
			done = true;
			var op = operation;
			Background.Post(() => op.Complete());
		}

		public void Abort() { if (!done) { error = "Request aborted"; cancel?.Cancel(); } }
		public void Dispose() { Abort(); }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; private set; }
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
		public override bool isDone { get { return webRequest.isDone; } }
		public override float progress { get { return webRequest.downloadProgress; } }
	}

	public abstract class DownloadHandler
	{
		byte[] received;
		internal void SetData(byte[] bytes) { received = bytes; }
		public byte[] data { get { return received; } }
		public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }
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
