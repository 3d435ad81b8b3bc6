// The start's jigsaw and match-game boards of the book player (as the Unity scene holds them under the popup canvas, each
// part on its own sorted canvas), and what dump says of the player's components and popups.
using System.Globalization;
using BookPlayer;
using BookPlayer.Components;
using BookPlayer.Popups.Jigsaw;
using BookPlayer.Popups.MatchGame;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
	public static class PlayerWidgets
	{
		public static void Build(PopupCanvas popupCanvas, Player player)
		{
			var root = popupCanvas.canvas.transform;

			// The jigsaw, scaled so that its 1694-wide panel of pieces fits under the picture.
			var jigsaw = Widget<Jigsaw>("Jigsaw", root, out var jigsawCanvas);
			jigsaw.transform.localScale = new Vector3(0.57f, 0.57f, 1);
			jigsaw.player = player;
			jigsaw.jigsawCanvas = jigsawCanvas;
			jigsaw.shader = Shader.Find("BookPlayer/Jigsaw");
			jigsaw.defaultImageShader = Shader.Find("UI/Default");
			jigsaw.whiteImageShader = Shader.Find("BookPlayer/JigsawWhite");
			jigsaw.image = Sorted(Box("Image", jigsaw.transform, 1024, 768)).gameObject.AddComponent<RawImage>();
			jigsaw.image.material = new Material(jigsaw.defaultImageShader);
			jigsaw.image.raycastTarget = false;
			jigsaw.board = Sorted(Box("Board", jigsaw.transform, 1024, 768));
			var panel = Sorted(Box("Panel", jigsaw.transform, 1694, 220));
			panel.anchoredPosition = new Vector2(0, -421);
			jigsaw.panelScrollRect = panel.gameObject.AddComponent<CustomScrollRect>();
			jigsaw.panelScrollRect.vertical = false;
			jigsaw.panelContent = Box("Content", panel, 0, 220);
			jigsaw.panelContent.anchorMin = new Vector2(0, 0.5f);
			jigsaw.panelContent.anchorMax = new Vector2(1, 0.5f);
			jigsaw.panelContent.pivot = new Vector2(0, 0.5f);
			jigsaw.panelScrollRect.content = jigsaw.panelContent;
			jigsaw.panelHorizontalLayout = jigsaw.panelContent.gameObject.AddComponent<AnimatedHorizontalLayoutGroup>();
			jigsaw.panelHorizontalLayout.spacing = 20;
			jigsaw.panelHorizontalLayout.childAlignment = TextAnchor.MiddleLeft;
			jigsaw.panelHorizontalLayout.childForceExpandWidth = jigsaw.panelHorizontalLayout.childForceExpandHeight = false;
			popupCanvas.jigsaw = jigsaw;

			// The match game's picture, with the cards on it, draws above the popup's own nodes.
			var matchGame = Widget<MatchGame>("MatchGame", root, out var matchGameCanvas);
			matchGame.player = player;
			matchGame.matchGameCanvas = matchGameCanvas;
			matchGame.image = Sorted(Box("Image", matchGame.transform, 1024, 768)).gameObject.AddComponent<RawImage>();
			matchGame.image.raycastTarget = false;
			matchGame.board = Box("Board", matchGame.image.transform, 1024, 768);
			popupCanvas.matchGame = matchGame;

			// The pipe's canvas is sorted by its popup and takes its own taps.
			if (popupCanvas.pipe != null && popupCanvas.pipe.GetComponent<GraphicRaycaster>() == null) Sorted((RectTransform)popupCanvas.pipe.transform);

			foreach (var widget in new Component[] { jigsaw, matchGame }) widget.gameObject.SetActive(false);
		}

		// A full-screen widget on its own sorted canvas.
		static T Widget<T>(string name, Transform parent, out Canvas canvas) where T : Component
		{
			var rect = Box(name, parent, 0, 0);
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			canvas = Sorted(rect).GetComponent<Canvas>();
			return rect.gameObject.AddComponent<T>();
		}

		static RectTransform Box(string name, Transform parent, float width, float height)
		{
			var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
			rect.SetParent(parent, false);
			rect.sizeDelta = new Vector2(width, height);
			return rect;
		}

		static RectTransform Sorted(RectTransform rect)
		{
			var canvas = rect.GetComponent<Canvas>() ?? rect.gameObject.AddComponent<Canvas>();
			canvas.overrideSorting = true;
			rect.gameObject.AddComponent<GraphicRaycaster>();
			return rect;
		}

		static string N(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }

		// dump: frames, glow, mask clipping and the karaoke word being read; puzzle pieces and cards.
		public static string Describe(Component c)
		{
			if (c is FrameAnimationComponent f) return "frame " + (f.CurrentFrame + 1) + "/" + f.TotalFrames;
			if (c is GlowMeshComponent g && g.MaterialsClone != null) return "glow " + N(g.MaterialsClone[0].GetFloat("_Opacity"));
			if (c is Renderer r && r.enabled && r.sharedMaterial != null && r.sharedMaterial.IsKeywordEnabled("MASK"))
			{
				var m = r.sharedMaterial.GetVector("_MaskRect");
				return "mask " + N(m.x) + "," + N(m.y) + " to " + N(m.z) + "," + N(m.w);
			}
			if (c is KaraokeComponent k)
			{
				var page = k.node.scene.LeftPage;
				var reading = page != null && page.GetFloat("_Index") == k.Index && page.GetFloat("_From") > 0;
				return "karaoke " + k.Index + (reading ? " word " + N(page.GetFloat("_From")) : "");
			}
			if (c is BookPlayer.Popups.Jigsaw.Piece p) return "piece " + p.x + "," + p.y + (p.placed ? " placed" : p.OnPanel ? " on panel" : "");
			if (c is BookPlayer.Popups.Pipe.Piece t) return "angle " + N(Mathf.Round(t.transform.localEulerAngles.z) % 360);
			return null;
		}
	}
}
