using System;
using System.Collections;
using System.IO;
using UnityEngine;

// Makes books for the tests: the two-page book of data/book as a table, and a writer that
// saves a (changed) table as out.data with BOR.Encode beside the book's cat.png and meow.wav.
public static class BookMaker
{
	public static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "data", "book");

	// HUD scene 1; page 10: a camera and a tappable cat whose TapTween (meow) leads to page 20;
	// page 20: a camera and a narration. Vectors are float[], dates Unix seconds.
	public static Hashtable TwoPageBook()
	{
		return T("converter_version", 2, "uuid", "demo-1", "type", "2d", "name", "Demo",
			"locales", L("default"), "built_at", 1704067200, "files", L("cat.png", "meow.wav"),
			"scenes", L(
				T("id", 1, "name", "hud", "type", "hud", "nodes", L(Camera(2)), "actions", L()),
				T("id", 10, "name", "p1", "type", "scene2d", "transition", "fade",
					"nodes", L(Camera(11), T("id", 12, "name", "cat",
						"position", new float[] { 0, 0, 0 }, "scale", new float[] { 1, 1, 1 }, "rotation", new float[] { 0, 0, 0 },
						"components", T("mesh", T("materials", L(T("key", "cat")),
							"vertices", new float[] { -1, -1, 0, 1, -1, 0, 1, 1, 0, -1, 1, 0 },
							"indices", L(new[] { 0, 1, 2, 0, 2, 3 }),
							"uv0", new float[] { 0, 0, 1, 0, 1, 1, 0, 1 },
							"color", new Color32(255, 255, 255, 255))))),
					"actions", L(
						T("id", 13, "type", "TapTween", "autostart", true, "objects", L(12), "animate", true, "time", 0.3f,
							"audio", T("key", "meow"), "relations", L(T("action", 14, "in", "Start", "out", "Complete"))),
						T("id", 14, "type", "ChangeScene", "scene", 20))),
				T("id", 20, "name", "p2", "type", "scene2d", "nodes", L(Camera(21)),
					"actions", L(T("id", 22, "type", "Audio", "autostart", true, "tag", "narration", "audio", T("key", "meow"))))));
	}

	// The scene camera: a node 10 units in front of the page, looking along +z at it.
	public static Hashtable Camera(int id)
	{
		return T("id", id, "name", "camera", "position", new float[] { 0, 0, -10 }, "components", T("camera", T()));
	}

	public static string Write(Hashtable book, string folder)
	{
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, "out.data"), BOR.Encode(book));
		foreach (string file in new[] { "cat.png", "meow.wav" })
			if (Path.GetFullPath(folder) != Path.GetFullPath(Folder))
				File.Copy(Path.Combine(Folder, file), Path.Combine(folder, file), true);
		return folder;
	}

	public static Hashtable T(params object[] keysAndValues)
	{
		return new Hashtable().AddValues(keysAndValues);
	}

	public static ArrayList L(params object[] items)
	{
		return new ArrayList(items);
	}
}
