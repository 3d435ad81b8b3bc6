using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.Popups.Jigsaw
{
	/// <summary>
	/// A horizontal layout whose children glide to their new places, a part of the way each layout
	/// pass, while animate is on, instead of jumping there.
	/// </summary>
	public class AnimatedHorizontalLayoutGroup : HorizontalLayoutGroup
	{
		public bool animate;

		public override void SetLayoutHorizontal()
		{
			var from = new float[rectChildren.Count];
			for (var i = 0; i < from.Length; i++) from[i] = rectChildren[i].anchoredPosition.x;
			base.SetLayoutHorizontal();
			if (!animate) return;
			var arrived = true;
			for (var i = 0; i < from.Length; i++)
			{
				var position = rectChildren[i].anchoredPosition;
				if (Mathf.Abs(position.x - from[i]) < 1f) continue;
				arrived = false;
				position.x = Mathf.Lerp(from[i], position.x, Mathf.Clamp01(Time.deltaTime * 10f));
				rectChildren[i].anchoredPosition = position;
			}
			if (!arrived) SetDirty();
		}
	}
}
