// Stand-in for the SimpleDiskUtils plug-in: free space of the drive that holds the app's data folder, read through System.IO.DriveInfo.
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
	public static class DiskUtils
	{
		// Megabytes free. This desktop has one storage, so internal and external are the same drive.
		public static int CheckAvailableSpace(bool external = true)
		{
			return (int)(new DriveInfo(Path.GetFullPath(Application.persistentDataPath)).AvailableFreeSpace / 1048576);
		}
	}
}
