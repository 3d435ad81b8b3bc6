/*
 * Turns vertical drags on a scroll handle into scroll progress. Reset walks up the ancestors to
 * find the scroll panel that supplies the track height and the Scroll or UI text component whose
 * progress the handle drives, registering itself on them. A drag keeps the progress read at drag
 * start and adds the pointer's vertical movement divided by the panel height. SetProgress places
 * the handle along the panel.
 */
namespace BookPlayer.Components
{
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class ScrollButtonComponent : BaseComponent, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public ScrollComponent scrollPanel;
		public ScrollComponent parentScroll;
		public UITextComponent textComponent;

		private bool scrolling;
		private Vector3 pressPosition;
		private float pressProgress;

		public override void Reset()
		{
			base.Reset();

			// Once an ancestor marks its text as expanded, every UI text found farther up
			// registers this button as its expanded scroll button.
			bool isExpandedText = false;
			// The walk goes up from the parent and stops at the first Scroll. Any scroll
			// panel and text components found on the way are registered, and the nearest ancestor
			// is overridden by farther ones.
			for (BaseBehaviour node = this.node.parent; node != null; node = node.parent)
			{
				if (node.data != null && node.data.Get<bool>("ui_text_expanded", false))
				{
					isExpandedText = true;
				}
				ScrollComponent sc = node.GetComponent<ScrollComponent>();
				if (sc != null)
				{
					if (sc.type == ScrollComponent.Type.ScrollPanel)
					{
						scrollPanel = sc;
					}
					else if (sc.type == ScrollComponent.Type.Scroll)
					{
						sc.scrollButton = this;
						sc.UpdateScrollVisibility();
						parentScroll = sc;
						break;
					}
				}
				UITextComponent t = node.GetComponent<UITextComponent>();
				if (t != null)
				{
					if (isExpandedText)
					{
						t.expandedScrollButton = this;
					}
					else
					{
						t.scrollButton = this;
					}

					textComponent = t;
				}
			}

			if (textComponent != null)
			{
				textComponent.UpdateScrollVisibility();
			}

			if (this.node.meshComponent != null)
			{
				this.node.meshComponent.ColliderReferenceCount = 1;
			}
		}
		
		public void SetProgress(float value)
		{
			if (scrollPanel != null)
			{
				float height = scrollPanel.height;
				// Progress 0 puts the handle at the top (+height/2) and 1 at the bottom; height
				// 200 with 0.25 gives y 50. x and z are reset to 0.
				node.transform.localPosition = new Vector3(0, height * 0.5f - height * Mathf.Clamp01(value));
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			// The press point is kept in the parent's local space, the same space OnDrag measures
			// in. A Scroll's progress is used before the text's.
			pressPosition = node.transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
			if (parentScroll != null)
			{
				pressProgress = parentScroll.progress;
			}
			else if (textComponent != null)
			{
				pressProgress = textComponent.progress;
			}
			scrolling = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			// Ignores drags that did not begin here or that lack a camera or scroll panel.
			if (!scrolling || node.scene.sceneCamera == null || scrollPanel == null) return;
			
			Vector3 releasePosition = node.transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
			Vector3 distance = releasePosition - pressPosition;
			// Dragging down raises progress. With height 200, moving 50 units down adds 0.25, and
			// the result is clamped to 0..1.
			float delta = -distance.y / scrollPanel.height;
			if (parentScroll != null)
			{
				parentScroll.SetProgress(Mathf.Clamp01(pressProgress + delta));
			}
			else if (textComponent != null)
			{
				textComponent.SetProgress(Mathf.Clamp01(pressProgress + delta));
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			scrolling = false;
		}
	}
}
