using System.IO;
using System.Linq;
using UnityEngine;

namespace BookStore.EVMETOR
{
	// The storages the books may live on and the file work of moving them between storages.
	public static class DiskUtils2
	{
		// The app's files folder on each storage, the built-in one first: on Android one per
		// mounted volume (the second is the SD card), elsewhere the persistent data path alone.
		public static string[] GetFilesPaths()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
				var dirs = activity == null ? null : activity.Call<AndroidJavaObject[]>("getExternalFilesDirs", (object)null);
				if (dirs != null)
					return dirs.Where(d => d != null).Select(d => d.Call<string>("getAbsolutePath")).ToArray();
			}
			return new[] { Application.persistentDataPath };
		}

		// Free bytes on the volume that holds the path.
		public static long GetFreeDiskSpace(string path)
		{
			string full = Path.GetFullPath(path);
			return DriveInfo.GetDrives().Where(d => full.StartsWith(d.Name)).OrderByDescending(d => d.Name.Length).First().AvailableFreeSpace;
		}

		public static long GetDirectorySize(string path)
		{
			return new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
		}

		// Copies the folder's tree into target; stops between files once cancel is set.
		public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target, ref bool cancel)
		{
			target.Create();
			foreach (var dir in source.GetDirectories())
			{
				if (cancel) return;
				CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name), ref cancel);
			}
			foreach (var file in source.GetFiles())
			{
				if (cancel) return;
				file.CopyTo(Path.Combine(target.FullName, file.Name), true);
			}
		}
	}
}
