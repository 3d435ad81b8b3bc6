using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.m4.Scripts.Book.AssetsPKs
{
	// A grid layout whose cells glide to their new places when the grid changes (a search hides
	// books, a gift is opened) while animate is set; with animate off they jump there.
	public class AnimatedGridLayoutGroup : GridLayoutGroup
	{
		public bool animate = true;
		public float animationTime = 0.3f;

		readonly Dictionary<RectTransform, Vector2> targets = new Dictionary<RectTransform, Vector2>();
		readonly Dictionary<RectTransform, Vector2> shown = new Dictionary<RectTransform, Vector2>();
		readonly HashSet<RectTransform> moving = new HashSet<RectTransform>();

		public override void SetLayoutHorizontal()
		{
			shown.Clear();
			foreach (RectTransform child in rectChildren)
				shown[child] = child.anchoredPosition;
			base.SetLayoutHorizontal();
		}

		public override void SetLayoutVertical()
		{
			base.SetLayoutVertical();
			foreach (RectTransform child in rectChildren)
			{
				Vector2 target = child.anchoredPosition, old, from;
				bool moved = targets.TryGetValue(child, out old) && old != target;
				targets[child] = target;
				if (!animate || !shown.TryGetValue(child, out from))
					continue;
				// A cell whose place changed glides there from where it was shown; a cell in
				// flight stays where its tween has it.
				if (moved)
				{
					moving.Add(child);
					Tween.Stop(child, "grid");
					Tween.Value(animationTime, 0f).From(0f).To(1f).OnUpdate(f => child.anchoredPosition = Vector2.Lerp(from, target, f))
						.OnComplete(() => moving.Remove(child)).Target(child).Tags("grid").Start();
				}
				if (moving.Contains(child))
					child.anchoredPosition = from;
			}
		}
	}
}
