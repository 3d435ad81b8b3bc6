using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookPlayer.Popups.Jigsaw
{
	/// <summary>
	/// One jigsaw piece: a UI mesh of its outline (vertices in piece pixels, atlas uv0, picture
	/// uv1) fitted into its rect. Dragged off the panel onto the board, it snaps into its cell
	/// (x, y from the picture's top left) when dropped near it, and is then placed for good.
	/// </summary>
	public class Piece : Graphic, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public const float SnapDistance = 50f;

		[NonSerialized] public Jigsaw jigsaw;
		[NonSerialized] public int x;
		[NonSerialized] public int y;
		[NonSerialized] public int width;
		[NonSerialized] public int height;
		[NonSerialized] public Vector3[] vertices;
		[NonSerialized] public Vector2[] uv0;
		[NonSerialized] public Vector2[] uv1;
		[NonSerialized] public byte[] opaqueData;
		[NonSerialized] public bool placed;

		private bool onPanel = true;
		private Vector2 grab;

		/// <summary>
		/// On the panel the piece sits in the scrolling strip; off it, on the board where it is.
		/// </summary>
		public bool OnPanel
		{
			get { return onPanel; }
			set
			{
				onPanel = value;
				rectTransform.SetParent(value ? jigsaw.panelContent : jigsaw.board, !value);
				// The pieces left on the panel close up the gap.
				jigsaw.panelHorizontalLayout.animate = true;
			}
		}

		/// <summary>
		/// The piece's place on the board, whose rect is the picture.
		/// </summary>
		public Vector2 Target
		{
			get
			{
				var board = jigsaw.board.rect;
				return new Vector2(board.xMin + x + width / 2f, board.yMax - y - height / 2f);
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (placed) return;
			jigsaw.player.audioManager.PlaySoundShot(jigsaw.pickAudio);
			if (onPanel) OnPanel = false;
			rectTransform.SetAsLastSibling();
			rectTransform.sizeDelta = new Vector2(width, height);
			grab = (Vector2) rectTransform.localPosition - BoardPoint(eventData.pressPosition, eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (placed) return;
			rectTransform.localPosition = BoardPoint(eventData.position, eventData) + grab;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (placed) return;
			if (Vector2.Distance(rectTransform.localPosition, Target) <= SnapDistance)
			{
				rectTransform.localPosition = Target;
				placed = true;
				jigsaw.player.audioManager.PlaySoundShot(jigsaw.matchAudio);
				jigsaw.CheckCompletion();
			}
			else if (!jigsaw.placeAround && rectTransform.localPosition.y < jigsaw.board.rect.yMin)
			{
				// Dropped short of the board, over the panel: back into the strip.
				OnPanel = true;
			}
		}

		private Vector2 BoardPoint(Vector2 screenPoint, PointerEventData eventData)
		{
			Vector2 point;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(jigsaw.board, screenPoint, eventData.pressEventCamera, out point);
			return point;
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			if (vertices == null || width <= 0 || height <= 0) return;
			var rect = rectTransform.rect;
			var scale = Mathf.Min(rect.width / width, rect.height / height);
			for (var i = 0; i < vertices.Length; i++)
			{
				var vertex = UIVertex.simpleVert;
				vertex.position = new Vector3((vertices[i].x - width / 2f) * scale + rect.x + rect.width / 2f, (vertices[i].y - height / 2f) * scale + rect.y + rect.height / 2f);
				vertex.color = color;
				vertex.uv0 = uv0 != null && i < uv0.Length ? uv0[i] : Vector2.zero;
				vertex.uv1 = uv1 != null && i < uv1.Length ? uv1[i] : Vector2.zero;
				vh.AddVert(vertex);
			}
			// Four vertices are a quad; more are a list of triangles.
			if (vertices.Length == 4)
			{
				vh.AddTriangle(0, 1, 2);
				vh.AddTriangle(2, 3, 0);
			}
			else
			{
				for (var i = 0; i + 2 < vertices.Length; i += 3) vh.AddTriangle(i, i + 1, i + 2);
			}
		}
	}
}
