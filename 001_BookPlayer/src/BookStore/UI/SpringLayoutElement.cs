using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI
{
	// A layout element that follows its own position: whenever the layout or a scroll moves it,
	// UpdatePosition runs so subclasses can place or fade what hangs on it.
	public class SpringLayoutElement : LayoutElement
	{
		Vector2 lastPosition;

		protected virtual void LateUpdate()
		{
			var position = ((RectTransform)transform).anchoredPosition;
			if (position == lastPosition)
				return;
			lastPosition = position;
			UpdatePosition();
		}

		public virtual void UpdatePosition()
		{
		}
	}
}
