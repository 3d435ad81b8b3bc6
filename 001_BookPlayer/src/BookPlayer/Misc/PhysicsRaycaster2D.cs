/*
 * Event-system raycaster that finds colliders with a physics ray and reports only those whose
 * IPhysicsRaycastable belongs to its scene, ordered by that sorting order rather than by distance.
 * It gives no results while touches are disabled, the player or its assets are loading, or its
 * scene is not the HUD, the HUD popup, the current scene or the current popup. While a different
 * popup is open, every scene but the HUD popup scene is blocked. On a mouse press in a HUD scene
 * it also hides the HUD panels when nothing is hit, or collapses the text components otherwise,
 * and it keeps the scene camera's touch flag up to date.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace BookPlayer.Misc {
	public class PhysicsRaycaster2D : BaseRaycaster {
		protected const int kNoEventMaskSet = -1;
		
		public Scene scene;
		
		public static bool touchesEnabled = true;

		protected PhysicsRaycaster2D() {
		}

		public virtual int depth
		{
			// With no camera the depth is 0xFFFFFF.
			get { return (eventCamera != null) ? (int)eventCamera.depth : 0xFFFFFF; }
		}

		protected Camera m_EventCamera;
		public override Camera eventCamera {
			get {
				if (m_EventCamera == null) {
					m_EventCamera = GetComponent<Camera>(); 
				}

				// Caches the Camera on this object and falls back to Camera.main.
				return m_EventCamera ?? Camera.main;
			}
		}

		// If set, this mask will be used to filter events from the physics raycaster when it is raycasting.
		[SerializeField]
		protected LayerMask m_EventMask = (LayerMask)kNoEventMaskSet;
		public LayerMask eventMask {
			get { return m_EventMask; }
			set { m_EventMask = value; }
		}

		public int finalEventMask
		{
			// The default mask of -1 has every bit set, so unless it is changed only the camera's
			// culling mask filters the layers.
			get { return (eventCamera != null) ? eventCamera.cullingMask & (int)m_EventMask : kNoEventMaskSet; }
		}

		
		/// <summary>
		/// The fixed buffer caps the hits at 8; any more colliders along the ray are dropped before
		/// the filtering below.
		/// </summary>
		RaycastHit[] hitsArray = new RaycastHit[8];
		List<KeyValuePair<RaycastHit, int> > hits = new List<KeyValuePair<RaycastHit, int>>();
		
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
			if (!touchesEnabled || eventCamera == null || scene == null || scene.player.project == null || scene.player.loading || scene.player.assetsManager.Loading || !eventCamera.enabled) {
				return;
			}
			
			if (scene.player.project.hudScene != scene && scene.player.project.hudPopupScene != scene && scene.player.GetCurrentScene() != scene && scene.player.GetCurrentPopup() != scene) {
				return;
			}
			
			if (scene.player.GetCurrentPopup() != null && scene.player.GetCurrentPopup() != scene && scene.player.project.hudPopupScene != scene) {
				return;
			}

			var screenPos = eventData.position;

		
			// Cast a ray into the scene
			var ray = eventCamera.ScreenPointToRay (screenPos);
			// The ray reaches as far as the camera's clip range.
			float dist = eventCamera.farClipPlane - eventCamera.nearClipPlane;
			
			var hitCount = Physics.RaycastNonAlloc (ray, hitsArray, dist, finalEventMask);
			
			hits.Clear ();
			for (int i = 0; i < hitCount; i++) {
				if (!hitsArray[i].collider.enabled) {
					continue;
				}
				
				var comp = hitsArray[i].collider.GetComponent<IPhysicsRaycastable>();
				if (comp == null || comp.GetScene() != scene) {
					continue;
				}
			
				hits.Add (new KeyValuePair<RaycastHit, int>(hitsArray[i], comp.GetSortingOrder()));
			}
			
			if (hits.Count > 1) {
				// Sorts so the highest sorting order comes first, e.g. 1, 5, 3 become 5, 3, 1;
				// List.Sort is not stable, so equal orders may come out in any order.
				hits.Sort (delegate(KeyValuePair<RaycastHit, int> l, KeyValuePair<RaycastHit, int> r) {						
					return r.Value.CompareTo(l.Value);
				});
			}
			
			if (hits.Count != 0) {
				for (int index = 0, len = hits.Count; index < len; index++) {
					var result = new RaycastResult {
						gameObject = hits[index].Key.collider.gameObject,
						module = this,
						distance = hits[index].Key.distance,
						worldPosition = hits[index].Key.point,
						worldNormal = hits[index].Key.normal,
						screenPosition = eventData.position,
						index = resultAppendList.Count,
						sortingLayer = 0,
						sortingOrder = hits[index].Value
					};
					resultAppendList.Add (result);
				}
			}

			// Hide all hud panels if clicked outside
			if (Input.GetMouseButtonDown(0) && scene.type == Scene.Type.HUD) {
				if (hits.Count == 0) {
					scene.player.project.hudScene.HideHUDPanels();
				} else {
					var textComps = scene.project.gameObject.GetComponentsInChildren<Components.UITextComponent>();
					foreach (var textComp in textComps) {
						textComp.IsExpanded = false;
					}
				}
			}
			
			if (scene != null && scene.sceneCamera != null) {
				if (Input.GetMouseButtonDown(0) && resultAppendList.Count > 0) {
					if (scene.type == Scene.Type.HUD || scene.type == Scene.Type.HUDPopup) {
						// The touch flag is set only for HUD scenes that hit something, but any
						// release clears it.
						scene.sceneCamera.isTouchDown = true;
					}
				}		
				
				if (Input.GetMouseButtonUp(0)) {
					scene.sceneCamera.isTouchDown = false;
				}
			}

		}

	}
}
