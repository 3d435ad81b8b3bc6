// Stand-in for the native zip plug-in: unpacks with System.IO.Compression and, as the plug-in does, sends the scripts "UnzipProgressCallback" messages of the form "<folder>|<percent>".
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public static class ZipUtil
{
	// The native plug-in sets itself up here; unpacking with System.IO.Compression needs nothing.
	public static void Prepare() { }

	// Unpacks into the folder (made if missing); may run on any thread, and throws when the archive is bad.
	public static void Unzip(string zipFilePath, string location)
	{
		var root = Path.GetFullPath(location) + Path.DirectorySeparatorChar;
		Directory.CreateDirectory(root);
		using (var zip = ZipFile.OpenRead(zipFilePath))
		{
			long total = 0, done = 0;
			foreach (var e in zip.Entries) total += e.Length;
			int reported = -1;
			foreach (var e in zip.Entries)
			{
				var path = Path.GetFullPath(Path.Combine(root, e.FullName));
				if (!path.StartsWith(root, StringComparison.Ordinal)) throw new IOException("Entry outside the folder: " + e.FullName);
				if (e.FullName.EndsWith("/")) { Directory.CreateDirectory(path); continue; }
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				e.ExtractToFile(path, true);
				done += e.Length;
				int percent = total == 0 ? 100 : (int)(done * 100 / total);
				if (percent == reported) continue;
				reported = percent;
				string message = location + "|" + percent;
				Background.Post(() => EngineLoop.SendToAll("UnzipProgressCallback", message));
			}
		}
	}
}
