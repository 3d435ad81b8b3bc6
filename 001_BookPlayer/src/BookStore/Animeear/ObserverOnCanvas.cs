using System;
using UnityEngine;

namespace BookStore.Animeear
{
	// Watches whether this item's rect lies on its canvas's rect (scrolled into view or out of
	// it) and reports each change through onStatusChange while enabled.
	public class ObserverOnCanvas : MonoBehaviour
	{
		public enum Status { Unknown, Inside, Outside }

		public Canvas canvas;
		public Action<Status> onStatusChange;

		Status status = Status.Unknown;
		readonly Vector3[] corners = new Vector3[4];

		void OnEnable()
		{
			status = Status.Unknown;
		}

		void LateUpdate()
		{
			if (canvas == null)
				return;
			Rect item = WorldRect((RectTransform)transform), view = WorldRect((RectTransform)canvas.transform);
			var now = item.Overlaps(view) ? Status.Inside : Status.Outside;
			if (now == status)
				return;
			status = now;
			if (onStatusChange != null)
				onStatusChange(status);
		}

		Rect WorldRect(RectTransform rect)
		{
			rect.GetWorldCorners(corners);
			return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
		}
	}
}
