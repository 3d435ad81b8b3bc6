// The start: dotnet run --project start -- <program> [options] [arguments], then host commands on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Start
{
	public static class Program
	{
		// Each program builds what its Unity scene would hold; the arguments are what follows its name.
		public static readonly Dictionary<string, Action<string[]>> Programs = new Dictionary<string, Action<string[]>>
		{
			{ "gamekit", GameKitProgram.Build },
			{ "player", PlayerProgram.Build },
			{ "store", StoreProgram.Build },
		};

		public static int Main(string[] args)
		{
			var rest = new List<string>();
			var options = new Options();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--screen" && i + 1 < args.Length) { var wh = args[++i].Split('x'); options.width = int.Parse(wh[0]); options.height = int.Parse(wh[1]); }
				else if (args[i] == "--data" && i + 1 < args.Length) options.dataRoot = args[++i];
				else if (args[i] == "--platform" && i + 1 < args.Length) options.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i]);
				else rest.Add(args[i]);
			}
			if (rest.Count == 0 || !Programs.ContainsKey(rest[0]))
			{
				Console.Error.WriteLine("usage: start <" + string.Join("|", Programs.Keys) + "> [--screen WxH] [--data DIR] [--platform NAME] [arguments]");
				return 2;
			}
			// The store is the shipped Android app; the developer harnesses run on the desktop.
			if (options.platform == null && rest[0] == "store") options.platform = RuntimePlatform.Android;
			Host.Prepare(options);
			Programs[rest[0]](rest.GetRange(1, rest.Count - 1).ToArray());
			new Host(Console.Out).RunCommands(Console.In);
			Host.Quit();
			return 0;
		}
	}

	public class Options
	{
		public int width = 1024, height = 768;
		// The folder under which the stand-in's data paths lie (persistent, cache, data, StreamingAssets).
		public string dataRoot = Path.Combine(Path.GetTempPath(), "bookplayer-start");
		// --platform NAME (a RuntimePlatform); none: the desktop one.
		public RuntimePlatform? platform;
	}
}
