/*
 * Extension methods that read a RectTransform's width and height and resize it.
 */
using UnityEngine;

namespace BookStore
{
	// Size of a RectTransform through its rect and sizeDelta along the current anchors.
	public static class RectTransformExtensions
	{
		public static float GetWidth(this RectTransform rect)
		{
			return rect.rect.width;
		}

		public static float GetHeight(this RectTransform rect)
		{
			return rect.rect.height;
		}

		public static void SetHeight(this RectTransform rect, float height)
		{
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}

		/// <summary>
		/// Setting each axis makes the rect exactly size, whatever the anchors; sizeDelta alone
		/// would add to the anchored span.
		/// </summary>
		public static void SetSize(this RectTransform rect, Vector2 size)
		{
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
		}
	}
}
