using System;
using System.Collections;
using BookPlayer.Misc;
using UnityEngine;

namespace BookPlayer.Components
{
	// The camera of a scene: a Camera under the node that draws only its scene's layer, with the
	// raycaster that lets taps reach the scene's nodes. 2D scenes are seen orthographically; the 3D
	// scenes of a flip book have no camera of their own and move the flip book's camera instead.
	public class CameraComponent : BaseComponent
	{
		// At zoom 1 the short side of the screen spans twice this many units: a 16:9 landscape
		// screen is 26 units from its centre to its side.
		const float SIZE = 14.625f;
		const float POPUP_TIME = 0.3f;

		[NonSerialized] public Camera renderCamera;
		[NonSerialized] public bool isOrthographic;
		[NonSerialized] public bool isTouchDown;
		[NonSerialized] public ScreenOrientationManager.ScreenOrientation screenOrientation;

		public float Zoom { get; set; }

		float defaultZoom;
		float fieldOfView;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);

			defaultZoom = Zoom = data.GetFloat("zoom", 1f);
			fieldOfView = data.GetFloat("fov", 60f);
			screenOrientation = data.Get<string>("orientation") == "portrait" ? ScreenOrientationManager.ScreenOrientation.Portrait : ScreenOrientationManager.ScreenOrientation.Landscape;
			isOrthographic = node.scene.type != Scene.Type.Scene3D;

			if (!isOrthographic && node.project.Is3D && !node.project.IsAugmentedReality)
			{
				return;
			}

			// Each scene type draws the layer its meshes are put on, above the pages in this order.
			int layer = 0, depth = 0;
			switch (node.scene.type)
			{
				case Scene.Type.HUD: layer = (int)Constants.Layer.HUD; depth = 1; break;
				case Scene.Type.Popup: layer = (int)Constants.Layer.Popup; depth = 2; break;
				case Scene.Type.HUDPopup: layer = (int)Constants.Layer.HUDPopup; depth = 3; break;
			}

			var go = new GameObject("Camera");
			go.layer = layer;
			go.transform.SetParent(transform, false);
			renderCamera = go.AddComponent<Camera>();
			renderCamera.orthographic = isOrthographic;
			renderCamera.cullingMask = 1 << layer;
			renderCamera.depth = depth;
			renderCamera.clearFlags = depth == 0 ? CameraClearFlags.SolidColor : CameraClearFlags.Depth;
			renderCamera.nearClipPlane = data.GetFloat("near", 0.3f);
			renderCamera.farClipPlane = data.GetFloat("far", 1000f);
			go.AddComponent<PhysicsRaycaster2D>().scene = node.scene;

			UpdatePosition();
		}

		public override void Reset()
		{
			base.Reset();

			Tween.Stop(this, "popup");
			Zoom = defaultZoom;
			if (renderCamera != null)
			{
				renderCamera.transform.localPosition = Vector3.zero;
			}
			UpdatePosition();
		}

		void OnEnable()
		{
			node.player.screenOrientationManager.Orientation = screenOrientation;
			UpdatePosition();
		}

		// Applies the zoom: the orthographic size (the short side of the screen always shows the
		// same span) or the field of view. Without a render camera the flip book's camera is sent
		// to this node.
		public void UpdatePosition()
		{
			if (renderCamera != null)
			{
				renderCamera.orthographicSize = SIZE * Zoom * Mathf.Max(1f, (float)Screen.height / Screen.width);
				renderCamera.fieldOfView = Mathf.Clamp(fieldOfView * Zoom, 1f, 179f);
			}
			else if (node.player.flipBook != null)
			{
				node.player.flipBook.cameraControl.targetPosition = transform.position;
				node.player.flipBook.cameraControl.targetRotation = transform.rotation;
			}
		}

		// The popup slides up into view while the popup canvas's backdrop fades in behind it.
		public void OpenPopup(Action onComplete)
		{
			var popupCanvas = node.scene.type == Scene.Type.Popup ? node.player.popupCanvas : null;
			if (popupCanvas != null)
			{
				popupCanvas.canvas.worldCamera = renderCamera;
				popupCanvas.gameObject.SetActive(true);
				popupCanvas.fadeCanvas.gameObject.SetActive(true);
			}
			MovePopup(1f, 0f, popupCanvas, onComplete);
		}

		public void HidePopup(Action onComplete)
		{
			var popupCanvas = node.scene.type == Scene.Type.Popup ? node.player.popupCanvas : null;
			MovePopup(0f, 1f, popupCanvas, () =>
			{
				if (popupCanvas != null)
				{
					popupCanvas.fadeCanvas.gameObject.SetActive(false);
				}
				if (onComplete != null)
				{
					onComplete();
				}
			});
		}

		// Puts the camera offset screens above its place, so the popup lies below the screen, and
		// fades the backdrop to 1 - offset.
		void MovePopup(float from, float to, PopupCanvas popupCanvas, Action onComplete)
		{
			Tween.Stop(this, "popup");
			float height = 2f * SIZE * Zoom;
			Tween.Value(POPUP_TIME, 0).From(from).To(to).OnUpdate(f =>
			{
				if (renderCamera != null)
				{
					renderCamera.transform.localPosition = new Vector3(0, f * height, 0);
				}
				if (popupCanvas != null)
				{
					popupCanvas.fadeCanvas.alpha = 1f - f;
				}
			}).OnComplete(onComplete).Target(this).Tags("popup").Start();
		}
	}
}
