// The start's host: prepares the engine stand-in, then turns host commands into input and frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// Holds only the writer that command errors, unknown commands and dump go to; the engine state
	/// it drives is static.
	/// </summary>
	public class Host
	{
		readonly TextWriter output;
		public Host(TextWriter output) { this.output = output; }

		// A fresh engine: no objects, time 0, the screen size, the data folders and the platform of the options.
		public static void Prepare(Options options)
		{
			// The four data folders all sit under options.dataRoot: persistent, cache, data and
			// StreamingAssets.
			Application.SetPaths(Path.Combine(options.dataRoot, "persistent"), Path.Combine(options.dataRoot, "cache"), Path.Combine(options.dataRoot, "data"), Path.Combine(options.dataRoot, "StreamingAssets"));
			Screen.SetResolution(options.width, options.height, true);
			// With no platform in the options, the engine reports LinuxPlayer.
			Application.platform = options.platform ?? RuntimePlatform.LinuxPlayer;
			EngineLoop.Reset();
		}

		public static void Quit()
		{
			// Sends OnApplicationQuit to the objects through EngineLoop.SendToAll, as
			// Commands.Pause does with OnApplicationPause.
			EngineLoop.SendToAll("OnApplicationQuit", null);
		}

		public void RunCommands(TextReader input)
		{
			string line;
			// Reads until the input ends or Execute returns false. A line whose command throws is
			// written back as the trimmed line, a colon and the message, and reading goes on; a
			// missing argument, as in "tap 10", fails on parts[2] and is reported this way.
			while ((line = input.ReadLine()) != null)
				try { if (!Execute(line)) break; }
				catch (Exception e) { output.WriteLine(line.Trim() + ": " + e.Message); }
		}

		/// <summary>
		/// Parses with the invariant culture, so "0.5" reads as a half whatever the machine's
		/// locale; a malformed number throws and RunCommands reports the line.
		/// </summary>
		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		// Runs one command; false once the program should end.
		public bool Execute(string line)
		{
			// Splits on runs of spaces, so "tap  10   20" gives three parts; tabs are not
			// separators.
			var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines whose first word starts with # do nothing and keep the loop
			// going.
			if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
			switch (parts[0])
			{
				case "wait": EngineLoop.Run(F(parts[1])); break;
				// Input commands only queue their events; Drain then runs frames until the queue
				// is empty, so the next command sees their effect.
				case "tap": Input.QueueTap(F(parts[1]), F(parts[2])); Drain(); break;
				case "drag": Input.QueueDrag(F(parts[1]), F(parts[2]), F(parts[3]), F(parts[4]), F(parts[5])); Drain(); break;
				case "key": Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1])); Drain(); break;
				case "pause": case "resume": Commands.Pause(parts[0] == "pause"); EngineLoop.Frame(); break;
				case "click": Commands.Click(Find(parts[1])); EngineLoop.Frame(); break;
				// The text is everything after the target name, trimmed: "type BookName  my book "
				// gives "my book", keeping inner spaces. IndexOf starts after the command word, so
				// the name is not matched inside it.
				case "type": Commands.Type(Find(parts[1]), line.Trim().Substring(line.Trim().IndexOf(parts[1], parts[0].Length) + parts[1].Length).Trim()); EngineLoop.Frame(); break;
				case "dump": output.Write(Dump()); break;
				case "quit": return false;
				default: output.WriteLine("unknown command: " + parts[0]); break;
			}
			// A command that leads the app to quit ends RunCommands just as "quit" does.
			return !Application.hasQuit;
		}

		/// <summary>
		/// A queued tap or drag may span several frames; this loop runs as many as it takes.
		/// </summary>
		static void Drain() { while (Input.HasQueuedInput) EngineLoop.Frame(); }

		public static GameObject Find(string name)
		{
			// With several active objects of one name, the first that EngineLoop.AllGameObjects
			// yields wins; inactive ones are not matched.
			var go = EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
			if (go == null) throw new ArgumentException("no active GameObject named " + name);
			return go;
		}

		// The active hierarchy, one object a line, indented, with what each shows: texts, textures, playing audio.
		public static string Dump()
		{
			var sb = new StringBuilder();
			// Starts from the active roots; DumpObject recurses from there.
			foreach (var root in EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
				DumpObject(root, 0, sb);
			return sb.ToString();
		}
		static void DumpObject(GameObject go, int depth, StringBuilder sb)
		{
			// Two spaces of indent per level, then the name, then each non-empty text any
			// describer returns for any component, each in brackets; an object two levels deep
			// gets four spaces.
			sb.Append(' ', depth * 2).Append(go.name);
			foreach (var c in go.GetComponents<Component>())
				foreach (var describe in Describers)
				{
					var text = describe(c);
					if (!string.IsNullOrEmpty(text)) sb.Append(" [").Append(text).Append(']');
				}
			sb.Append('\n');
			// Children are filtered on activeSelf alone, which is enough because this parent is
			// already active in the hierarchy.
			foreach (Transform child in go.transform)
				if (child.gameObject.activeSelf) DumpObject(child.gameObject, depth + 1, sb);
		}

		// What dump says of a component; each part of the start adds the kinds it shows.
		public static readonly List<Func<Component, string>> Describers = new List<Func<Component, string>>
		{
			c => c is Renderer r && r.enabled && r.sharedMaterial != null && r.sharedMaterial.mainTexture != null ? "texture " + r.sharedMaterial.mainTexture.name : null,
			c => c is AudioSource a && a.Audible.Any() ? "playing " + string.Join(",", a.Audible.Select(clip => clip.name)) : null,
			c => c is TextMesh t && !string.IsNullOrEmpty(t.text) ? "text \"" + t.text + "\"" : null,
			c => c is GKBase g ? "opacity " + N(g.opacity) : null,
			c => c is GKBase g && g.mesh != null && g.mesh.vertexCount > 0 ? "mesh at " + N(g.mesh.bounds.min.x * 100) + "," + N(g.mesh.bounds.min.y * 100) + " size " + N(g.mesh.bounds.size.x * 100) + "x" + N(g.mesh.bounds.size.y * 100) : null,
			c => c is GKText t ? "text \"" + t.text + "\"" : null,
			c => c is GKFrameAnimation f ? "frames " + string.Join(" ", f.GetComponentsInChildren<GKBase>().Where(b => b.opacity > 0).Select(b => b.name)) : null,
			c => c is GKButton b ? (b.pressed ? "pressed" : "released") + " scale " + N(b.transform.localScale.x) : null,
			c => c is GKSwipeBox s ? "at " + N(s.transform.localPosition.x) + "," + N(s.transform.localPosition.y) : null,
			c => c is GKMusic m ? "volume " + N(m.audio.volume) + (m.mute ? " muted" : "") : null,
			c => c is UnityEngine.UI.Text ut && ut.enabled && !string.IsNullOrEmpty(ut.text) ? "text \"" + ut.text + "\"" : null,
			c => c is UnityEngine.UI.RawImage ri && ri.enabled && ri.texture != null ? "texture " + ri.texture.name : null,
			c => c is UnityEngine.UI.Image im && im.enabled && im.sprite != null && im.sprite.texture != null ? "texture " + im.sprite.texture.name : null,
			c => c is UnityEngine.UI.Toggle tg ? (tg.isOn ? "on" : "off") : null,
			c => c is UnityEngine.UI.Slider sl ? "value " + N(sl.value) : null,
			c => c is CanvasGroup cg && cg.alpha != 1 ? "alpha " + N(cg.alpha) : null,
		};
		/// <summary>
		/// Up to two decimals, trailing zeros dropped, invariant culture: 2 gives "2", 0.5 gives
		/// "0.5", 1.236 gives "1.24".
		/// </summary>
		internal static string N(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
	}
}
