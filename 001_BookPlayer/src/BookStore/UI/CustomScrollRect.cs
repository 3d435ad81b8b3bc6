using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// A ScrollRect that can be scrolled to an offset from code (the content's start is 0,0;
	// x runs right and y down), animated over a time; a finger on it stops that animation.
	public class CustomScrollRect : ScrollRect
	{
		public void ScrollTo(float x, float y, float time)
		{
			Tween.Stop(this);
			StopMovement();
			Vector2 from = content.anchoredPosition, to = new Vector2(-x, y);
			if (time <= 0)
				content.anchoredPosition = to;
			else
				Tween.Value(time, 0f).From(0f).To(1f).OnUpdate(f => content.anchoredPosition = Vector2.Lerp(from, to, f)).Target(this).Start();
		}

		public override void OnInitializePotentialDrag(PointerEventData eventData)
		{
			Tween.Stop(this);
			base.OnInitializePotentialDrag(eventData);
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			Tween.Stop(this);
			base.OnBeginDrag(eventData);
		}
	}
}
