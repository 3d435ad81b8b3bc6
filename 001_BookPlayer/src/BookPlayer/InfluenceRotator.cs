/*
 * Lets the user spin an object about its local z axis by dragging, and keeps it spinning after
 * release with a velocity that friction wears down. Pointer down zeroes the velocity and fires the
 * action's "Start" relations. Each drag step maps the pointer to an angle on the object's plane,
 * sets the rotation directly and updates a smoothed angular velocity. When not dragging, Update
 * applies that velocity, damps and clamps it, fires "Stop" once a released spin drops below
 * minForStop, and reports spin progress every frame. Between pointer down and up, hand movement of
 * the flip book camera is frozen through a shared counter.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer {
	public class InfluenceRotator : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
		public Node node;
		public Actions.InfluenceAction action;

		public float friction;

		public float angularVelocity;
		public float sleepVelocity;
		public float maxVelocity;
		public float minVelocity;
		public float minForStop;

		bool dragging;
		bool dragged;
		bool cameraMoveFrozen;

		float startAngle;
		float previousAngle;

		Matrix4x4 worldMatrix;

		void Start () {
			// The object idles at sleepVelocity, because Update skips friction while the velocity
			// equals it.
			angularVelocity = sleepVelocity;
			dragging = dragged = false;
		}

		public void OnPointerDown (PointerEventData eventData) {
			if (node.scene.IsPaused) {
				return;
			}

			FreezeCamera();

			angularVelocity = 0.0f;
			// -999 marks that no drag angle has been seen yet, so the first OnDrag only records an
			// angle and leaves the velocity alone.
			previousAngle = -999.0f;
			action.InvokeRelations ("Start");
			dragging = true;
		}

		public void OnPointerUp (PointerEventData eventData) {
			UnFreezeCamera();
			dragging = false;
		}

		public void OnBeginDrag (PointerEventData eventData) {
			worldMatrix = transform.worldToLocalMatrix;
			float ha = GetHitAngle (eventData);
			if (float.IsNaN(ha)) {
				ha = 0;
			}
			// Keeps the offset between the current rotation and the grab angle, so the object
			// turns with the pointer instead of snapping so that angle zero lies under it.
			startAngle = transform.localEulerAngles.z - ha;
			angularVelocity = 0.0f;
		}

		public void OnDrag (PointerEventData eventData) {
			float ha = GetHitAngle (eventData);
			if (float.IsNaN(ha)) {
				return;
			}

			Vector3 r = transform.localEulerAngles;
			r.z = ha + startAngle;
			transform.localEulerAngles = r;

			// Wraps the step into (-180, 180] so crossing the Atan2 seam does not read as a near
			// full turn, e.g. previous 170 and current -170 give 340, then -20.
			float delta = previousAngle - ha;
			if (delta < 180) {
				delta += 360;
			}
			if (delta > 180) {
				delta -= 360;
			}

			if (previousAngle != -999) {
				// Keeps 80% of the old velocity and adds the new step in radians, scaled by 5 and
				// divided by the frame time in milliseconds; Update then adds this many radians
				// each frame.
				angularVelocity = angularVelocity * 0.8f + 5.0f * -delta * Mathf.Deg2Rad / (Time.deltaTime * 1000);
			}

			previousAngle = ha;
		}

		public void OnEndDrag (PointerEventData eventData) {
			dragged = true;
			dragging = false;
		}

		float GetHitAngle (PointerEventData eventData) {
			Ray mouseRay = eventData.pressEventCamera.ScreenPointToRay (eventData.position);
			Plane plane = new Plane (-transform.forward, transform.position);
			float dist;
			if (plane.Raycast (mouseRay, out dist) == false) {
				return 0;
			}
			// worldMatrix is captured in OnBeginDrag, so every hit in a drag is measured in the
			// object's local frame as it was when the drag began.
			Vector3 hit = worldMatrix.MultiplyPoint (mouseRay.GetPoint (dist));
			return Mathf.Atan2 (hit.y, hit.x) * Mathf.Rad2Deg;
		}

		void Update () {
			if (node.scene.IsPaused) {
				return;
			}

			if (!dragging) {
				Vector3 r = transform.localEulerAngles;
				r.z += angularVelocity * Mathf.Rad2Deg;
				transform.localEulerAngles = r;

				if (angularVelocity != sleepVelocity &&
				    angularVelocity != 0) {
					angularVelocity *= friction;
				}

				// Keeps the sign and holds the magnitude in [minVelocity, maxVelocity], so
				// friction cannot bring a moving spin below minVelocity; whether Stop ever fires
				// depends on minForStop compared with that floor.
				if (angularVelocity > 0) {
					angularVelocity = Mathf.Clamp (angularVelocity, minVelocity, maxVelocity);
				} else if (angularVelocity < 0) {
					angularVelocity = Mathf.Clamp (angularVelocity, -maxVelocity, -minVelocity);
				}

				if (dragged && Mathf.Abs (angularVelocity) < minForStop) {
					dragged = false;
					angularVelocity = 0;
					action.InvokeRelations ("Stop");
				}
			}

			// Folds the angle so progress rises from 0 to 1 over half a turn and falls back, e.g.
			// 270 degrees becomes 90, which gives 0.5.
			float angle = transform.localEulerAngles.z % 360.0f;
			if (angle > 180) {
				angle = 360 - angle;
			}
			action.UpdateSpinProgress (angle / 180.0f);
		}

		void FreezeCamera() {
			if (node.player.flipBook != null && !cameraMoveFrozen) {
				// freezeMoveByHand is a counter shared with other users; cameraMoveFrozen makes
				// this instance add at most one and remove only the one it added.
				node.player.flipBook.cameraControl.freezeMoveByHand++;
				cameraMoveFrozen = true;
			}
		}

		void UnFreezeCamera() {
			if (cameraMoveFrozen && node.player.flipBook != null) {
				node.player.flipBook.cameraControl.freezeMoveByHand--;
				cameraMoveFrozen = false;
			}
		}
	}
}
