/*
 * Lets the user pan the scene camera by dragging inside the target node's collider. Start
 * registers pointer handlers on the mesh component once and sets the action active; StopPlaying
 * deactivates it and removes the handlers. A press records the camera position and the pointer id.
 * Drags from that pointer move the camera against the pointer's world movement, clamped so the
 * view stays inside the collider bounds. Pointer up or end of drag from the same pointer finishes
 * the drag.
 */
using UnityEngine;

namespace BookPlayer.Actions
{
	public class CameraZoneAction : BaseAction {
		bool isActive;
		bool dragging;
		bool eventAssigned;
		int pointerId;

		Vector3 cameraPressPosition;

		public override void Start()
		{
			base.Start();

			// The check uses tapZoneComponent, but the handlers are attached to meshComponent.
			if(targetNode == null || targetNode.tapZoneComponent == null) {
				return;
			}

			// This guard stops the handlers from being registered twice when Start runs again.
			if(!eventAssigned) {
				eventAssigned = true;
				targetNode.meshComponent.AddEvent(UnityEngine.EventSystems.EventTriggerType.PointerDown, PointerDownEvent);
				targetNode.meshComponent.AddEvent(UnityEngine.EventSystems.EventTriggerType.Drag, DragEvent);
				targetNode.meshComponent.AddEvent(UnityEngine.EventSystems.EventTriggerType.EndDrag, DragEndEvent);
				targetNode.meshComponent.AddEvent(UnityEngine.EventSystems.EventTriggerType.PointerUp, DragEndEvent);
			}
			isActive = true;
		}

		// if action did not finish itself
		public override void StopPlaying()
		{
			base.StopPlaying();
			isActive = false;
			dragging = false;

			if(eventAssigned) {
				// unassign events
				if(targetNode != null && targetNode.meshComponent != null) {
					targetNode.meshComponent.RemoveEvent(UnityEngine.EventSystems.EventTriggerType.PointerDown, PointerDownEvent);
					targetNode.meshComponent.RemoveEvent(UnityEngine.EventSystems.EventTriggerType.Drag, DragEvent);
					targetNode.meshComponent.RemoveEvent(UnityEngine.EventSystems.EventTriggerType.EndDrag, DragEndEvent);
					targetNode.meshComponent.RemoveEvent(UnityEngine.EventSystems.EventTriggerType.PointerUp, DragEndEvent);
				}

				eventAssigned = false;
			}
		}

		// remember camera position on press
		void PointerDownEvent(UnityEngine.EventSystems.BaseEventData d)
		{
			// Only the first pointer is captured; presses made while a drag is in progress are
			// ignored.
			if(!isActive || dragging) {
				return;
			}

			var e = d as UnityEngine.EventSystems.PointerEventData;

			cameraPressPosition = scene.sceneCamera.transform.position;
			pointerId = e.pointerId;
			dragging = true;
		}

		void DragEvent(UnityEngine.EventSystems.BaseEventData d)
		{
			if(!isActive || !dragging) {
				return;
			}
			
			var e = d as UnityEngine.EventSystems.PointerEventData;

			if(e.pointerId != pointerId) {
				return;
			}

			var pressPosition = e.pressEventCamera.ScreenToWorldPoint(e.pressPosition);
			var currentPosition = e.pressEventCamera.ScreenToWorldPoint(e.position);
			
			// For example, with the camera at x=0 and a pointer moving from world x=2 to x=5, the
			// camera goes to x=-3, so the content follows the finger.
			var position = cameraPressPosition - currentPosition + pressPosition;

			var bounds = targetNode.meshComponent.GetCollider().bounds;
			// The offset from the viewport's bottom-left corner to the camera gives half the
			// view's width and height; shrinking the bounds by that keeps the view's edges inside
			// the collider. For example, with a collider spanning x from -10 to 10 and a
			// half-width of 4, the camera x is clamped to the range -6 to 6.
			var min = e.pressEventCamera.ViewportToWorldPoint(Vector3.zero) - e.pressEventCamera.transform.position;
			min.x = Mathf.Abs(min.x);
			min.y = Mathf.Abs(min.y);
			min.z = 0f;
			bounds.min += min;
			bounds.max -= min;

			position.x = Mathf.Clamp(position.x, bounds.min.x, bounds.max.x);
			position.y = Mathf.Clamp(position.y, bounds.min.y, bounds.max.y);
			scene.sceneCamera.transform.position = position;
		}

		void DragEndEvent(UnityEngine.EventSystems.BaseEventData d)
		{
			if(!isActive || !dragging) {
				return;
			}
			
			var e = d as UnityEngine.EventSystems.PointerEventData;

			if(e.pointerId != pointerId) {
				return;
			}
			dragging = false;
		}
	}
}
