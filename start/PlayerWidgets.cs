// The start's arrangement of the popup boards of the book player that the reader's scene holds (each part on a canvas of
// its own, sorted by its popup and taking its own taps; the jigsaw's picture over its panel of pieces), and what dump says
// of the player's components and popups.
using BookPlayer;
using BookPlayer.Components;
using UnityEngine;
using UnityEngine.UI;
using static Start.Host;

namespace Start
{
	public static class PlayerWidgets
	{
		public static void Arrange(PopupCanvas popupCanvas)
		{
			// The jigsaw, scaled so that its 1694-wide panel of pieces fits under the 1024x768 picture.
			var jigsaw = popupCanvas.jigsaw;
			jigsaw.transform.localScale = new Vector3(0.57f, 0.57f, 1);
			jigsaw.image.material = new Material(jigsaw.defaultImageShader);
			jigsaw.image.raycastTarget = false;
			foreach (var part in new[] { (RectTransform)jigsaw.image.transform, jigsaw.board }) Place(part, 1024, 768, 0);
			Place((RectTransform)jigsaw.panelScrollRect.transform, 1694, 220, -421);
			jigsaw.panelScrollRect.vertical = false;
			jigsaw.panelContent.anchorMin = new Vector2(0, 0.5f);
			jigsaw.panelContent.anchorMax = new Vector2(1, 0.5f);
			jigsaw.panelContent.pivot = new Vector2(0, 0.5f);
			jigsaw.panelHorizontalLayout.spacing = 20;
			jigsaw.panelHorizontalLayout.childAlignment = TextAnchor.MiddleLeft;
			jigsaw.panelHorizontalLayout.childForceExpandWidth = jigsaw.panelHorizontalLayout.childForceExpandHeight = false;

			// The match game's cards lie on its picture, which draws above the popup's own nodes.
			var matchGame = popupCanvas.matchGame;
			matchGame.image.raycastTarget = false;
			matchGame.board.SetParent(matchGame.image.transform, false);

			foreach (var part in new Component[] { jigsaw, jigsaw.image, jigsaw.board, jigsaw.panelScrollRect, popupCanvas.pipe, matchGame, matchGame.image }) Sorted(part.gameObject);
		}

		static void Place(RectTransform rect, float width, float height, float y)
		{
			rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
			rect.sizeDelta = new Vector2(width, height);
			rect.anchoredPosition = new Vector2(0, y);
		}

		static void Sorted(GameObject part)
		{
			var canvas = part.GetComponent<Canvas>() ?? part.AddComponent<Canvas>();
			canvas.overrideSorting = true;
			if (part.GetComponent<GraphicRaycaster>() == null) part.AddComponent<GraphicRaycaster>();
		}

		// dump: frames, glow, mask clipping and the karaoke word being read; puzzle pieces.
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
