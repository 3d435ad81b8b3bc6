// Engine stand-in: Application. The data paths are folders the start chooses; the platform is a desktop one unless set and the editor is never running.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string root = Path.Combine(Path.GetTempPath(), "bookplayer");
		static string persistent, cache, data, streaming;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string text, string stack, LogType type) { logMessageReceived?.Invoke(text, stack, type); }

		// Sets the four data folders: persistent, cache, data and streaming assets (the start and the tests call this).
		public static void SetPaths(string persistentPath, string cachePath, string dataPathValue, string streamingPath)
		{
			persistent = persistentPath; cache = cachePath; data = dataPathValue; streaming = streamingPath;
			foreach (var p in new[] { persistent, cache, data, streaming }) if (p != null) Directory.CreateDirectory(p);
		}
		// The folder always exists, as the engine's do.
		static string Folder(ref string value, string name)
		{
			if (value == null) value = Path.Combine(root, name);
			Directory.CreateDirectory(value);
			return value;
		}

		public static string persistentDataPath { get { return Folder(ref persistent, "persistent"); } }
		public static string temporaryCachePath { get { return Folder(ref cache, "cache"); } }
		public static string dataPath { get { return Folder(ref data, "data"); } }
		public static string streamingAssetsPath { get { return Folder(ref streaming, "StreamingAssets"); } }

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get; set; } = "1.0";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Russian;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static event Action<string> urlOpened;
		public static void OpenURL(string url)
		{
			Console.Out.WriteLine("OpenURL: " + url);
			urlOpened?.Invoke(url);
		}
		public static bool hasQuit { get; private set; }
		public static void Quit()
		{
			hasQuit = true;
			Console.Out.WriteLine("Application.Quit");
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
	}
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
}
