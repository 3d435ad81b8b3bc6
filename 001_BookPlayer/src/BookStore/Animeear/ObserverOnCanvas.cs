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
		readonly Vector3[] item = new Vector3[4], view = new Vector3[4];

		void OnEnable()
		{
			status = Status.Unknown;
		}

		void LateUpdate()
		{
			if (canvas == null)
				return;
			((RectTransform)transform).GetWorldCorners(item);
			((RectTransform)canvas.transform).GetWorldCorners(view);
			bool inside = item[0].x < view[2].x && view[0].x < item[2].x && item[0].y < view[2].y && view[0].y < item[2].y;
			var now = inside ? Status.Inside : Status.Outside;
			if (now == status)
				return;
			status = now;
			if (onStatusChange != null)
				onStatusChange(status);
		}
	}
}
