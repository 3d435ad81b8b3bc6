// Engine stand-in: the Android Java bridge, as a small device. The classes and objects the game asks for answer
// from the device's state (AndroidDevice: the activity, its two storages, no other app installed, the device id,
// the notification setting); the maker's plug-ins it makes are working replacements whose methods the calls reach
// by name. Any other call, and every call off Android (the scripts make some on every platform), returns its type's default.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	// The device's state.
	public static class AndroidDevice
	{
		public static string androidId = "5be2c17d09a43f6e";
		public static bool notificationsEnabled = true;
		// The SD card's folder for the app, beside the built-in storage (persistentDataPath) under the data folder.
		public static string SdCard { get { return Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "sdcard"); } }
	}

	public class AndroidJavaObject : IDisposable
	{
		// The maker's plug-ins, by Java class name, made from the constructor's arguments.
		static readonly Dictionary<string, Func<object[], object>> Plugins = new Dictionary<string, Func<object[], object>>
		{
			{ "com.alsanix.BookLoader.LoadManager", args => new LoadManager((AndroidJavaObject)args[0], (string)args[1]) },
		};

		readonly string className;
		// A File's path, or the plug-in's replacement.
		readonly object value;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Func<object[], object> make;
			value = Application.platform == RuntimePlatform.Android && Plugins.TryGetValue(className, out make) ? make(args) : args.Length > 0 ? args[0] : null;
		}
		public void Call(string methodName, params object[] args) { Answer(methodName, args); }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return As<ReturnType>(Answer(methodName, args)); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return As<ReturnType>(Answer(methodName, args)); }
		public FieldType GetStatic<FieldType>(string fieldName) { return As<FieldType>(Answer(fieldName, null)); }
		public void Dispose() { }

		static T As<T>(object answer) { return answer == null ? default(T) : (T)answer; }

		object Answer(string member, object[] args)
		{
			if (Application.platform != RuntimePlatform.Android)
				return null;
			if (Plugins.ContainsKey(className))
				return value.GetType().GetMethod(member).Invoke(value, args);
			switch (className + "." + member)
			{
				case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("android.app.Activity");
				case "android.app.Activity.getExternalFilesDirs":
					Directory.CreateDirectory(AndroidDevice.SdCard);
					return new[] { new AndroidJavaObject("java.io.File", Application.persistentDataPath), new AndroidJavaObject("java.io.File", AndroidDevice.SdCard) };
				case "java.io.File.getAbsolutePath": return value;
				case "android.app.Activity.getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
				case "android.app.Activity.getContentResolver": return new AndroidJavaObject("android.content.ContentResolver");
				case "android.provider.Settings$Secure.getString": return (string)args[1] == "android_id" ? AndroidDevice.androidId : null;
				case "com.alsanix.libnotif.NotifInfo.isNotificationEnabled": return AndroidDevice.notificationsEnabled;
			}
			// getLaunchIntentForPackage among them: no other app is installed.
			return null;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	// Threads need no attaching here.
	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
		public static int DetachCurrentThread() { return 0; }
	}
}
