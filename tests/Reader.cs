using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BookPlayer;
using UnityEngine;
using static BookMaker;

// A reader of one made book through the start's "player <bookFolder>": pages of nodes and actions, input at page points
// (world units; the scene camera at z -10 shows 29.25 units of height on the 1024x768 screen).
public class Reader
{
	public const float PX = 768 / 29.25f;
	public readonly StringWriter Out = new StringWriter();
	readonly Start.Host host;

	// The book: a HUD, then the scenes given (the first page opens), saved beside cat.png and meow.wav, then loaded.
	public Reader(params Hashtable[] scenes) : this(null, "2d", scenes) { }

	// With more files of the book (name with extension, bytes).
	public Reader(Dictionary<string, byte[]> files, params Hashtable[] scenes) : this(files, "2d", scenes) { }

	// A book of another type ("3d": the pages of a flip book).
	public Reader(string type, params Hashtable[] scenes) : this(null, type, scenes) { }

	Reader(Dictionary<string, byte[]> files, string type, Hashtable[] scenes)
	{
		var root = Path.Combine(Path.GetTempPath(), "reader-tests", Guid.NewGuid().ToString("N"));
		var folder = Path.Combine(root, "book");
		var book = TwoPageBook();
		// Pictures of their own for frames, cards and tiles: copies of the cat.
		Directory.CreateDirectory(folder);
		foreach (var picture in Pictures)
		{
			File.Copy(Path.Combine(Folder, "cat.png"), Path.Combine(folder, picture + ".png"));
			((ArrayList)book["files"]).Add(picture + ".png");
		}
		foreach (var file in files ?? new Dictionary<string, byte[]>())
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file.Key)));
			File.WriteAllBytes(Path.Combine(folder, file.Key), file.Value);
			((ArrayList)book["files"]).Add(file.Key);
		}
		var all = L(((ArrayList)book["scenes"])[0]);
		all.AddRange(scenes);
		book["scenes"] = all;
		book["type"] = type;
		Fresh.Launch(root);
		Start.PlayerProgram.Build(new[] { Write(book, folder) });
		host = new Start.Host(Out);
		Run("wait 0.1", "click Load");
		// The book's files load as the files of a device do, in their own time: wait for the first page.
		var player = Player.instance;
		for (int i = 0; i < 100 && (!player.Loaded || player.loading || player.busy); i++) Run("wait 0.1");
		Run("wait 1");
	}

	public static readonly string[] Pictures = { "back", "red", "blue" };

	public Reader Run(params string[] lines)
	{
		foreach (var line in lines) host.Execute(line);
		return this;
	}

	public string Dump() { return Start.Host.Dump(); }

	public static T Get<T>(int id) where T : class { return Player.instance.project.references[id] as T; }

	// Host lines take numbers in the invariant culture.
	static string F(float f) { return f.ToString(CultureInfo.InvariantCulture); }

	public static string Tap(float x, float y) { return TapAt(new Vector2(512 + x * PX, 384 + y * PX)); }

	// A tap at a screen point.
	public static string TapAt(Vector2 p) { return "tap " + F(p.x) + " " + F(p.y); }

	// The screen point of a point of a UI object (local to it) under its canvas's camera; its centre by default.
	public static Vector2 Screen(Transform ui, Vector2? local = null)
	{
		var rect = ((RectTransform)ui).rect;
		var canvas = ui.GetComponentInParent<Canvas>();
		return RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, ui.TransformPoint(local ?? new Vector2(rect.x + rect.width / 2, rect.y + rect.height / 2)));
	}

	public static string TapUi(string name) { return TapAt(Screen(Start.Host.Find(name).transform)); }

	public static string DragUi(Vector2 from, Vector2 to, float seconds = 0.5f)
	{
		return "drag " + F(from.x) + " " + F(from.y) + " " + F(to.x) + " " + F(to.y) + " " + F(seconds);
	}

	public static string Drag(float x1, float y1, float x2, float y2, float seconds = 0.5f)
	{
		return DragUi(new Vector2(512 + x1 * PX, 384 + y1 * PX), new Vector2(512 + x2 * PX, 384 + y2 * PX), seconds);
	}

	// A page with its camera, its nodes and its actions.
	public static Hashtable Page(int id, ArrayList nodes, params Hashtable[] actions)
	{
		var all = L(Camera(id + 1));
		all.AddRange(nodes);
		return T("id", id, "name", "page" + id, "type", "scene2d", "nodes", all, "actions", new ArrayList(actions));
	}

	// A popup scene of a kind, with its camera, nodes and actions (keys and values of the kind after them).
	public static Hashtable Popup(int id, string kind, ArrayList nodes, ArrayList actions, params object[] keysAndValues)
	{
		var scene = Page(id, nodes);
		scene.AddValues(keysAndValues).AddValues("type", "popup", "popup", kind, "popup-button", "cat", "actions", actions);
		return scene;
	}

	// A node showing the cat on a 2x2 quad at x,y, with more components (key, value, ...).
	public static Hashtable Cat(int id, float x, float y, params object[] components)
	{
		return T("id", id, "name", "cat" + id, "position", new float[] { x, y, 0 },
			"components", T(components).AddValues("mesh", Look("cat")));
	}

	// A button of a type (ui_type), named so, showing the cat at x,y; more keys and values of its button component after them.
	public static Hashtable Button(int id, string type, float x, float y, params object[] keysAndValues)
	{
		return T("id", id, "name", type, "position", new float[] { x, y, 0 }, "components", T("button", T(keysAndValues).AddValues("ui_type", type, "normal", Look("cat"))));
	}

	// Mesh data of a 2x2 quad with one material a key.
	public static Hashtable Look(params string[] keys)
	{
		var materials = new ArrayList();
		foreach (var key in keys) materials.Add(T("key", key));
		return T("materials", materials, "vertices", new float[] { -1, -1, 0, 1, -1, 0, 1, 1, 0, -1, 1, 0 },
			"indices", L(new[] { 0, 1, 2, 0, 2, 3 }), "uv0", new float[] { 0, 0, 1, 0, 1, 1, 0, 1 });
	}

	// An action: id, type, then keys and values; relations as (action, in, out) triples under "relations".
	public static Hashtable Act(int id, string type, params object[] keysAndValues)
	{
		return T(keysAndValues).AddValues("id", id, "type", type);
	}

	// A TapTween on the cat 12 whose tap completes into the relations given.
	public static Hashtable Tapped(int id, ArrayList relations) { return Act(id, "TapTween", "autostart", true, "objects", L(12), "relations", relations); }

	// A counter that tells how often a relation reached it.
	public static Hashtable Probe(int id) { return Act(id, "Counter"); }

	public static int Count(int id) { return Get<BookPlayer.Actions.CounterAction>(id).Value; }

	public static Vector3 At(int id) { return Get<Node>(id).transform.position; }

	public static void Near(Vector3 expected, Vector3 actual) { Xunit.Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual); }

	public static ArrayList Rel(params object[] triples)
	{
		var list = new ArrayList();
		for (int i = 0; i + 2 < triples.Length; i += 3) list.Add(T("action", triples[i], "in", triples[i + 1], "out", triples[i + 2]));
		return list;
	}
}
