// The start's program "gamekit <png>": the one short example of the sprite and tween kit.
using System.IO;
using System.Linq;
using UnityEngine;

namespace Start
{
	public static class GameKitProgram
	{
		const GameKit.Anchor Mid = GameKit.Anchor.MidCenter;

		public static void Build(string[] args)
		{
			var tex = new Texture2D(2, 2);
			tex.LoadImage(File.ReadAllBytes(args[0]));
			tex.name = Path.GetFileNameWithoutExtension(args[0]);

			// The camera the kit expects: orthographic and 7.68 units high (GKManager.GetTexelSize), so 1 px is 0.01 unit at 768 px.
			var cam = new GameObject("Main Camera") { tag = "MainCamera" };
			cam.transform.position = new Vector3(0, 0, -10);
			var camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 3.84f;
			cam.AddComponent<GKManager>();
			cam.AddComponent<GKTouchManager>().layerMask = Physics.AllLayers;

			var root = new GameObject("GameKit").transform;
			var sounds = root.gameObject.AddComponent<GKSounds>();
			sounds.sounds = new[] { Clip("click", 0.2f) };
			var music = Child<AudioSource>(root, "music", 0, 0);
			music.clip = Clip("music", 2);
			music.loop = true;
			var gkmusic = music.gameObject.AddComponent<GKMusic>();
			gkmusic.Play();

			var label = Child<GKText>(root, "label", 2.5f, 2.5f);
			label.font = BitmapFont().fonts[0];
			label.maxWidth = 1.2f;
			label.text = "Hello GameKit";

			// Tapping the sprite tweens the diced copy and counts the label up; both are built from the image.
			var sprite = Place(GameKit.CreateObject(root, "sprite", tex, Mid), -3, 1, true);
			var diced = Place(GameKit.CreateDicedObject(root, "diced", tex, GameKit.Anchor.TopRight, 2, 2, new[] { 1f, 0.5f }, new[] { 1f, 1.5f }), -1, 1);
			sprite.onDrag += (finger, self, delta) => Debug.Log("drag " + self.name + " " + delta.ToString("F2"));
			sprite.onTap += (self, count) =>
			{
				Debug.Log("tap " + self.name);
				Tween.MoveTo(diced, "x", 1, "y", 1.5f, "time", 0.5f);
				Tween.ScaleTo(diced, "x", 2, "y", 2, "time", 0.5f);
				Tween.OpacityTo(diced, "to", 0.5f, "time", 0.5f);
				// The last tween started is the last one updated in a frame, so it ends after the others.
				Tween.ValueTo(label, "from", 0, "to", 100, "time", 0.5f, "onupdate", new TweenFloatValue(v => label.text = "value " + v.ToString("0")), "oncomplete", new TweenCallback(() =>
					Debug.Log("tweens ended: diced at " + diced.transform.localPosition + " scale " + diced.transform.localScale + " opacity " + diced.opacity + ", " + label.text)));
			};

			// A button that mutes the music, and three choice buttons that act as a radio group.
			var button = Button(root, "button", tex, -1, -1);
			button.button.onTap += (self, count) => { gkmusic.mute = !gkmusic.mute; sounds.Play("click"); };
			var choices = Enumerable.Range(0, 3).Select(i => Button(root, "choice" + i, tex, 1 + i, -1)).ToArray();
			foreach (var choice in choices) choice.choiceButtons = choices;

			// A swipe strip: the box holds the items and scrolls under a touch area as wide as the screen (it hears a release only over it).
			var swipe = Child<GKSwipeBox>(Child<Transform>(root, "swipe", 0, -2.5f), "swipebox", 0, 0);
			swipe.gameObject.AddComponent<BoxCollider>().size = new Vector3(10, 0.6f, 0);
			for (int i = 0; i < 3; i++) Place(GameKit.CreateObject(swipe.transform, "item" + i, tex, Mid), i, 0);

			var frames = Child<GKFrameAnimation>(root, "frames", -3, -1);
			frames.totalFrames = 8;
			foreach (var range in new[] { "0-2", "3-5,8", "6-" }) GameKit.CreateObject(frames.transform, range, tex, Mid);
			frames.StartCoroutine(frames.Play());
		}

		static T Child<T>(Transform parent, string name, float x, float y) where T : Component
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.localPosition = new Vector3(x, y);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		// Touchable objects get a collider over their mesh and the opacity mask that the touch manager checks.
		static GKObject Place(GKObject o, float x, float y, bool touchable = false)
		{
			o.transform.localPosition = new Vector3(x, y);
			if (!touchable) return o;
			var box = o.gameObject.AddComponent<BoxCollider>();
			box.center = o.mesh.bounds.center;
			box.size = o.mesh.bounds.size;
			SetOpacityMask(o, (Texture2D)o.materials[0].mainTexture);
			return o;
		}

		static GKButton Button(Transform parent, string name, Texture2D tex, float x, float y)
		{
			var o = Place(GameKit.CreateObject(parent, name, tex, Mid), x, y, true);
			GameKit.CreateObject(o.transform, "over", tex, Mid);
			var b = o.gameObject.AddComponent<GKButton>();
			b.choiceButtons = new GKButton[0];
			return b;
		}

		// GKObject.PointOpaque's mask: a row of 8 bytes from the top down, alternating transparent and opaque run lengths (four pairs, up to 255 px).
		public static void SetOpacityMask(GKObject o, Texture2D tex)
		{
			int w = Mathf.Min(tex.width, 255), h = tex.height;
			var data = new byte[h * 8];
			for (int r = 0; r < h; r++)
			{
				int k = r * 8;
				bool opaque = false;
				for (int x = 0; x < w && k < r * 8 + 8; x++)
				{
					if ((tex.GetPixel(x * tex.width / w, h - 1 - r).a > 0) != opaque) { opaque = !opaque; k++; }
					if (k < r * 8 + 8) data[k]++;
				}
			}
			o.opaque_data = data;
			o.opaque_data_w = w;
			o.opaque_data_h = h;
		}

		// A font asset of fixed 16x24 px glyphs for printable ASCII on one blank page.
		static GKDataFonts BitmapFont()
		{
			var fonts = ScriptableObject.CreateInstance<GKDataFonts>();
			var page = new GKDataCharPage { material = new Material(Shader.Find("GameKit/Alpha Blended")) { mainTexture = new Texture2D(256, 256) { name = "font" } } };
			var chars = Enumerable.Range(32, 95).Select(c => new GKDataCharInfo { id = c, width = 16, height = 24, xAdvance = 16 }).ToArray();
			fonts.fonts = new[] { new GKDataFont { name = "fixed", lineHeight = 28, baseHeight = 24, size = 24, pages = new[] { page }, chars = chars } };
			return fonts;
		}

		static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false); }
	}
}
