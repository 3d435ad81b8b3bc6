/*
 * Slides a HUD panel along the straight segment from closedPosition to openPosition in its
 * parent's space, either toggled by a tap or dragged and then snapped to the nearer end. Show and
 * hide tween the position and pass the same call on to linked panels, which are looked up by id in
 * the project's references. UpdateLinkedPanels sends this panel's open fraction to those panels
 * through SetProgress. The propagating flag stops show or hide calls that come back through linked
 * panels from recursing. When both positions are equal the panel never moves, and only the visible
 * flag and the linked panels change.
 */
using UnityEngine;
using static Tween;
using UnityEngine.EventSystems;
using System;

namespace BookPlayer.Misc {
	public class PanelMovement : HUDPanel, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
		public Vector3 openPosition;
		public Vector3 closedPosition;	
		public int[] linkedPanelIds;
	
		Vector3 deltaPosition;
		bool dragged;
		bool visible;
		bool dragging;
		bool propagating;
		HUDPanel[] linkedPanels;
	
		public void OnPointerDown(PointerEventData eventData){
			dragged = false;
			if (openPosition != closedPosition) {
				Vector3 clickPosition = eventData.pointerPressRaycast.worldPosition;
				// Grab offset from the panel origin in parent space; OnDrag subtracts it so the
				// panel keeps its place under the pointer instead of jumping.
				deltaPosition = transform.parent.InverseTransformPoint (clickPosition) - transform.localPosition;

				dragging = true;
			}
		}

		public void OnPointerUp (PointerEventData eventData){
			dragging = false;
		}

		public void OnPointerClick (PointerEventData eventData){
			// dragged is set only by OnDrag, so a press that moved the panel does not also toggle
			// it.
			if (!dragged) {
				Toggle ();
			}
		}
	
		public void OnBeginDrag (PointerEventData eventData){
	
		}
	
		public void OnDrag (PointerEventData eventData){
			if (dragging){
				dragged = true;

				Plane plane = new Plane (transform.forward, transform.position);

				Ray ray = eventData.pressEventCamera.ScreenPointToRay (eventData.position);
	
				float dist; 
				if (plane.Raycast (ray, out dist)) {
					var clickPosition = transform.parent.InverseTransformPoint (ray.GetPoint (dist));

					var segment = new Ray (closedPosition, openPosition - closedPosition);
					// Projects the pointer onto the segment and clamps it to its length, e.g.
					// closed (0,0,0), open (0,4,0) and an offset pointer at y=5 give 4, while y=-1
					// gives 0.
					var clamped = Mathf.Clamp(Vector3.Dot(segment.direction, clickPosition - deltaPosition - segment.origin), 0.0f, (openPosition - closedPosition).magnitude);
					transform.localPosition = segment.GetPoint (clamped);
					
					UpdateLinkedPanels();
				}
			} 
		}
	
		public void OnEndDrag (PointerEventData eventData){
			if (openPosition != closedPosition) {
				// Snaps to the closer end, and a tie counts as open.
				if ((transform.localPosition - openPosition).sqrMagnitude > (transform.localPosition - closedPosition).sqrMagnitude) {
					HidePanel ();
				} else {
					ShowPanel ();
				}
			}
			dragging = false;
		}
	
		public void Toggle () {
			if (visible) {
				HidePanel ();
			} else {
				ShowPanel ();
			}
		}
	
		public void ShowPanel () {
			UpdateLinkedPanels();
			
			visible = true;
			if (openPosition != closedPosition) {
				Tween.Move(transform, 0.5f, 0).To (openPosition).Ease(Ease.easeOutQuart).Tags("hud-panel").Start();
			}
			// While this panel is pushing Show to its linked panels, a call that comes back to it
			// does not forward again.
			if (linkedPanels != null && !propagating) {
				propagating = true;
				foreach (var panel in linkedPanels) {
					if (panel != null && panel != this && panel != this) {
						panel.Show ();
					}
				}
				propagating = false;
			}
		}
	
		public void HidePanel () {
			UpdateLinkedPanels();
			
			visible = false;
			if (openPosition != closedPosition) {
				Tween.Move (transform, 0.5f, 0).To (closedPosition).Ease (Ease.easeOutQuart).Tags("hud-panel").Start ();
			}
			if (linkedPanels != null && !propagating) {
				propagating = true;
				foreach (var panel in linkedPanels) {
					if (panel != null && panel != this) {
						panel.Hide ();
					}
				}
				propagating = false;
			}
		}

		public override void Show() {
			ShowPanel ();
		}
		
		public override void Hide() {
			HidePanel ();
		}
		
		public override void SetProgress(float progress) {
			// The 0.5 threshold matches PanelToggle, so both read a given progress the same way.
			visible = progress >= 0.5f;
			if (openPosition != closedPosition) {
				transform.localPosition = Vector3.Lerp(closedPosition, openPosition, progress);				
			}
		}
		
		public override void OnEnable() {
			base.OnEnable();
			
			dragging = dragged = false;
			
			visible = false;
			// On enable the panel always starts closed and hidden, whatever state it had before it
			// was disabled.
			transform.localPosition = closedPosition;
			UpdateLinkedPanels();
		}

		void UpdateLinkedPanels() {
			if (linkedPanelIds == null || linkedPanelIds.Length == 0) {
				return;
			}

			if (linkedPanels == null) {
				// The panel lookup runs once and is cached, but if the first id does not give a
				// HUDPanel the list is dropped and rebuilt on the next call.
				linkedPanels = Array.ConvertAll (linkedPanelIds, delegate(int id) {
					var linkedNode = node.project.references[id] as Node;
					if (linkedNode == null) {
						return null;
					}
					return linkedNode.GetComponent<HUDPanel>();
				});
				if (linkedPanels[0] == null) {
					linkedPanels = null;
					return;
				}
			}
		
			var range = (openPosition - closedPosition).sqrMagnitude;
			// Squared distances make the fraction nonlinear, so a panel halfway along reports
			// 0.25; with no range the fraction is 1 or 0 from visible.
			var progress = range > 0.0f ? (transform.localPosition - closedPosition).sqrMagnitude / range : (visible ? 1.0f : 0.0f);
			
			foreach (var panel in linkedPanels) {
				if (panel != null) {
					panel.SetProgress(progress);
				}
			}
		}
	}
}
