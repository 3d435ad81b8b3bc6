/*
 * One thumbnail button in a pages panel, which switches the player to the scene with id sceneId
 * when tapped. Initialize builds the quad mesh, material, renderer and collider. Its sorting order
 * is one above the panel's, so PhysicsRaycaster2D puts it ahead of the panel. The shader's
 * "_Active" flag is set on press and cleared by other pointer events, but every Update overwrites
 * it with whether sceneId is the current scene.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookPlayer {
	public class PagesPanelItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IBeginDragHandler, IPhysicsRaycastable {
		public Node node;
		public int sceneId;
		public Components.PagesPanelComponent panelComponent;

		public Scene GetScene() {
			return node.scene;
		}

		public int GetSortingOrder() {
			return panelComponent.GetSortingOrder() + 1;
		}

		public void SetRenderSortingOrder(int renderSortingOrder) {
			if (meshRenderer != null) {
				meshRenderer.sortingOrder = renderSortingOrder;
			}
		}

		public Texture2D ImageTexture {
			set {
				material.mainTexture = value;
			}
		}

		public Texture2D ButtonTexture {
			set {
				material.SetTexture("_ButtonTex", value);
			}
		}

		bool active;
		public bool Active {
			get {
				return active;
			}
			set {
				// Writes to the material only when the value changes, since Update assigns this
				// every frame.
				if (active != value){
					material.SetFloat("_Active", value ? 1 : 0);

					active = value;
				}
			}
		}

		Material material;
		Mesh mesh;

		MeshRenderer meshRenderer;

		public void Initialize(float width, float height) {
			// Must run after node and panelComponent are set, and before ImageTexture,
			// ButtonTexture or Active are used, since those all write to this material.
			material = new Material (Shader.Find ("BookPlayer/PagesPanelItem"));
			mesh = new Mesh ();

			using (var helper = new VertexHelper ()) {
				// A rectangle centred on the origin, e.g. width 2 and height 1 give (-1, -0.5, 1,
				// 0.5).
				var vector = new Vector4 (-(width / 2), -(height / 2), (width / 2), (height / 2));

				helper.Clear ();

				// Corners go bottom-left, top-left, top-right, bottom-right, with matching UVs,
				// and the two triangles share the 0–2 diagonal.
				helper.AddVert (new Vector2(vector.x, vector.y), Color.white, new Vector2(0, 0));
				helper.AddVert (new Vector2(vector.x, vector.w), Color.white, new Vector2(0, 1));
				helper.AddVert (new Vector2(vector.z, vector.w), Color.white, new Vector2(1, 1));
				helper.AddVert (new Vector2(vector.z, vector.y), Color.white, new Vector2(1, 0));

				helper.AddTriangle (0, 1, 2);
				helper.AddTriangle (2, 3, 0);

				helper.FillMesh (mesh);
			}


			meshRenderer = gameObject.AddComponent<MeshRenderer>();
			gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
			meshRenderer.sharedMaterial = material;
			meshRenderer.sortingOrder = panelComponent.sortingOrder;

			// Scene types not listed keep the object's current layer.
			if (node.scene.type == Scene.Type.Popup) {
				gameObject.layer = (int)Constants.Layer.Popup;
			} else if (node.scene.type == Scene.Type.HUD) {
				gameObject.layer = (int)Constants.Layer.HUD;
			} else if (node.scene.type == Scene.Type.HUDPopup) {
				gameObject.layer = (int)Constants.Layer.HUDPopup;
			}
			// The collider shares the drawn mesh, so the tap area is exactly the visible quad.
			gameObject.AddComponent<MeshCollider> ().sharedMesh = mesh;
		}

		/// <summary>
		/// The material and mesh made in Initialize belong to this item and are destroyed with it.
		/// </summary>
		void OnDestroy() {
			if (material != null) {
				GameObject.Destroy (material);
			}

			if (mesh != null) {
				GameObject.Destroy (mesh);
			}
		}

		public void OnBeginDrag (PointerEventData eventData) {
			Active = false;
		}

		Vector2 pressPosition;

		float pressTime;

		public void OnPointerDown (PointerEventData eventData) {
			Active = true;
			pressPosition = eventData.position;
			pressTime = Time.realtimeSinceStartup;
		}

		public void OnPointerUp (PointerEventData eventData) {
			Active = false;
		}

		public void OnPointerEnter (PointerEventData eventData) {
			Active = false;
		}

		public void OnPointerExit (PointerEventData eventData) {
			Active = false;
		}

		public void OnPointerClick (PointerEventData eventData) {
			// A tap counts only if the pointer moved at most 10 pixels and lasted at most 0.25 s,
			// so a 12 pixel slide is ignored.
			if ((pressPosition - eventData.position).magnitude > 10 ||
			    Time.realtimeSinceStartup - pressTime > 0.25f) {
				return;
			}

			var to = Array.Find (node.project.scenes, delegate(Scene s) {
				return s.id == sceneId;
			});
			// An id with no matching scene does nothing.
			if (to != null) {
				node.player.SwitchToScene (to);
			}
		}

		void Update() {
			if (node != null && node.player != null) {
				var scene = node.player.GetCurrentScene();
				Active = scene != null && scene.id == sceneId;				
			}
		}
	}
}
