// Replacement for the maker's Android download plug-in com.alsanix.BookLoader.LoadManager (made through the Android bridge): startTask downloads a book's zip over http to <dest>.zip, resuming from the bytes already there when the server's Last-Modified is the one it was handed, 1 MB a frame, unzips it into <dest> (through <dest>-tmp, so the book's folder is never half filled) and answers as UnitySendMessage does, to the GameObject named in its constructor: OnUpdateLoadingBroadCast with the percent (the download up to 90, the unzip the rest), then OnCompleteLoadingBroadCast with AssetsManager's codes (1 done, 3 failed). stopTask stops it between two frames and answers the Last-Modified value.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Networking;

namespace UnityEngine
{
	internal class LoadManager
	{
		const int Chunk = 1 << 20, COMPLETE = 1, ERROR = 3;
		// The task the device runs, a step each frame.
		static IEnumerator running;
		readonly string objectName;
		string lastModified = string.Empty;

		static LoadManager()
		{
			EngineLoop.EndOfFramePhase += () => { var task = running; if (task != null && !task.MoveNext() && running == task) running = null; };
			EngineLoop.OnReset += () => running = null;
		}

		public LoadManager(AndroidJavaObject activity, string objectName) { this.objectName = objectName; }

		public void startTask(int id, string title, string completeText, string errorText, string url, string dest, string lastMod)
		{
			// Stopped before the server answers, the task hands back the value it was given, not the last task's.
			lastModified = lastMod;
			running = Task(title, completeText, errorText, url, dest, lastMod);
		}

		public string stopTask()
		{
			running = null;
			return lastModified;
		}

		IEnumerator Task(string title, string completeText, string errorText, string url, string dest, string lastMod)
		{
			string zip = dest + ".zip";
			var head = Request(url, "HEAD", null);
			while (!head.isDone) yield return null;
			var headers = head.GetResponseHeaders();
			long size;
			if (head.error != null || !long.TryParse(headers.GetValueOrDefault("Content-Length"), out size))
			{
				Answer(title, errorText, ERROR);
				yield break;
			}
			lastModified = headers.GetValueOrDefault("Last-Modified", string.Empty);
			// The bytes on disk are of another file than the server's now.
			if (File.Exists(zip) && lastMod != lastModified) File.Delete(zip);
			long index = File.Exists(zip) ? new FileInfo(zip).Length : 0;
			while (index < size)
			{
				var get = Request(url, "GET", "bytes=" + index + "-" + (index + Chunk - 1));
				while (!get.isDone) yield return null;
				if (get.error != null)
				{
					Answer(title, errorText, ERROR);
					yield break;
				}
				using (var file = File.Open(zip, FileMode.Append)) file.Write(get.downloadHandler.data);
				index += get.downloadHandler.data.Length;
				Send("OnUpdateLoadingBroadCast", (index * 90 / size).ToString());
				yield return null;
			}
			try
			{
				ZipFile.ExtractToDirectory(zip, dest + "-tmp");
				Directory.Move(dest + "-tmp", dest);
				File.Delete(zip);
			}
			catch (System.Exception)
			{
				Answer(title, errorText, ERROR);
				yield break;
			}
			Send("OnUpdateLoadingBroadCast", "100");
			Answer(title, completeText, COMPLETE);
		}

		static UnityWebRequest Request(string url, string method, string range)
		{
			var request = new UnityWebRequest(url, method, new DownloadHandlerBuffer(), null);
			if (range != null) request.SetRequestHeader("Range", range);
			request.SendWebRequest();
			return request;
		}

		// The notification the plug-in shows, then the code to the game.
		void Answer(string title, string text, int code)
		{
			Debug.Log("Notification: " + title + ": " + text);
			Send("OnCompleteLoadingBroadCast", code.ToString());
		}

		void Send(string method, string text)
		{
			var target = GameObject.Find(objectName);
			if (target != null) target.SendMessage(method, text);
		}
	}
}
