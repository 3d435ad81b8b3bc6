using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.Popups.Jigsaw
{
	/// <summary>
	/// A horizontal layout whose children glide to their new places over 0.2 s while animate is
	/// on, instead of jumping there.
	/// </summary>
	public class AnimatedHorizontalLayoutGroup : HorizontalLayoutGroup
	{
		public bool animate;

		public override void SetLayoutHorizontal()
		{
			var from = new Vector2[rectChildren.Count];
			for (var i = 0; i < from.Length; i++) from[i] = rectChildren[i].anchoredPosition;
			base.SetLayoutHorizontal();
			if (!animate) return;
			for (var i = 0; i < from.Length; i++)
			{
				var child = rectChildren[i];
				var start = from[i];
				var end = child.anchoredPosition;
				if (start == end) continue;
				child.anchoredPosition = start;
				Tween.Stop(child);
				Tween.Value(0.2f, 0f).From(0f).To(1f).OnUpdate((float f) => { if (child != null) child.anchoredPosition = new Vector2(Mathf.Lerp(start.x, end.x, f), end.y); }).Target(child).Start();
			}
		}
	}
}
