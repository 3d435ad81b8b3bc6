// Engine stand-in: Canvas and CanvasGroup (UnityEngine), CanvasScaler and GraphicRaycaster (UnityEngine.UI). A root screen-space canvas keeps its rectangle on the screen; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

	// A nested canvas takes its render mode, camera and scale from the root canvas, and its sorting from its parent unless it overrides it.
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		[SerializeField] RenderMode m_RenderMode;
		[SerializeField] Camera m_Camera;
		[SerializeField] float m_PlaneDistance = 100;
		[SerializeField] bool m_OverrideSorting;
		[SerializeField] int m_SortingOrder;
		[SerializeField] int m_SortingLayerID;
		[SerializeField] float m_ScaleFactor = 1;
		[SerializeField] float m_ReferencePixelsPerUnit = 100;

		public Canvas() { UIFrame.Ensure(); }
		void OnEnable() { UIFrame.PlaceRootCanvas(this); }

		// The first active and enabled canvas from t upwards.
		internal static Canvas Nearest(Transform t)
		{
			for (; t != null; t = t.parent)
				foreach (var c in t.GetComponents<Canvas>()) if (c.isActiveAndEnabled) return c;
			return null;
		}
		Canvas parentCanvas { get { return Nearest(transform.parent); } }
		public bool isRootCanvas { get { return parentCanvas == null; } }
		public Canvas rootCanvas { get { var c = this; for (var p = parentCanvas; p != null; p = p.parentCanvas) c = p; return c; } }

		public RenderMode renderMode { get { return isRootCanvas ? m_RenderMode : rootCanvas.renderMode; } set { m_RenderMode = value; UIFrame.PlaceRootCanvas(this); } }
		public Camera worldCamera { get { return isRootCanvas ? m_Camera : rootCanvas.worldCamera; } set { m_Camera = value; UIFrame.PlaceRootCanvas(this); } }
		public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; UIFrame.PlaceRootCanvas(this); } }
		public float scaleFactor
		{
			get { return isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor; }
			set { if (value > 0 && isRootCanvas) { m_ScaleFactor = value; UIFrame.PlaceRootCanvas(this); } }
		}
		public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
		public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
		public int sortingOrder { get { return isRootCanvas || m_OverrideSorting ? m_SortingOrder : parentCanvas.sortingOrder; } set { m_SortingOrder = value; } }
		public int sortingLayerID { get { return isRootCanvas || m_OverrideSorting ? m_SortingLayerID : parentCanvas.sortingLayerID; } set { m_SortingLayerID = value; } }

		// The place of this root canvas among the root canvases, in hierarchy order: a later one is drawn over an earlier one.
		public int renderOrder
		{
			get
			{
				var root = rootCanvas;
				int index = 0;
				foreach (var c in UIFrame.InHierarchyOrder<Canvas>())
					if (c.isRootCanvas) { if (c == root) return index; index++; }
				return index;
			}
		}
	}

	public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
	{
		[SerializeField] float m_Alpha = 1;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		[SerializeField] bool m_IgnoreParentGroups;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
	}
}

namespace UnityEngine.UI
{
	// Sets the scale factor of its root canvas from the screen size, as in Unity's Update.
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		[SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		[SerializeField] float m_ScaleFactor = 1;
		[SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);

		protected CanvasScaler() { }

		public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }

		/// <summary>
		/// The scaler has no OnDisable, so disabling it leaves the canvas at its last scale factor,
		/// and Handle never sets the canvas's reference pixels per unit. Unity's scaler resets the
		/// scale factor to 1 when disabled and also sets reference pixels per unit.
		/// </summary>
		protected override void OnEnable() { base.OnEnable(); Handle(); }
		protected virtual void Update() { Handle(); }

		protected virtual void Handle()
		{
			var canvas = GetComponent<Canvas>();
			if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
			float scale = m_ScaleFactor;
			// Scaling with the screen matches its width, the scaler's default match, which nothing changes.
			if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize) scale = Screen.width / m_ReferenceResolution.x;
			else if (m_UiScaleMode == ScaleMode.ConstantPhysicalSize) scale = (Screen.dpi == 0 ? 96 : Screen.dpi) / 72f;
			if (canvas.scaleFactor != scale) canvas.scaleFactor = scale;
		}
	}

	// Hits the graphics of its canvas that take raycasts and whose rectangle holds the pointer, front to back.
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		protected GraphicRaycaster() { }

		Canvas canvas { get { return GetComponent<Canvas>(); } }

		public override Camera eventCamera
		{
			get
			{
				var c = canvas;
				if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
				return c.worldCamera != null ? c.worldCamera : Camera.main;
			}
		}
		public override int sortOrderPriority { get { var c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; } }
		public override int renderOrderPriority { get { var c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.rootCanvas.renderOrder : base.renderOrderPriority; } }

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var c = canvas;
			if (c == null) return;
			var cam = eventCamera;
			var pos = eventData.position;
			if (cam != null)
			{
				var vp = cam.ScreenToViewportPoint(pos);
				if (vp.x < 0 || vp.x > 1 || vp.y < 0 || vp.y > 1) return;
			}
			var graphics = UIFrame.GraphicsOf(c);
			var hit = new List<int>();
			for (int i = 0; i < graphics.Count; i++)
			{
				var g = graphics[i];
				if (!g.raycastTarget || !RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam)) continue;
				if (cam != null && cam.WorldToScreenPoint(g.rectTransform.position).z > cam.farClipPlane) continue;
				if (g.Raycast(pos, cam)) hit.Add(i);
			}
			hit.Reverse();
			foreach (var depth in hit)
			{
				var g = graphics[depth];
				var forward = g.transform.rotation * Vector3.forward;
				// Graphics turned away from the camera are not hit, as the raycaster's default says.
				if (Vector3.Dot(cam != null ? cam.transform.forward : Vector3.forward, forward) <= 0) continue;
				float distance = 0;
				Vector3 world;
				if (cam == null) RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, pos, null, out world);
				else
				{
					var ray = cam.ScreenPointToRay(pos);
					distance = Vector3.Dot(forward, g.transform.position - ray.origin) / Vector3.Dot(forward, ray.direction);
					if (distance < 0) continue;
					world = ray.GetPoint(distance);
				}
				resultAppendList.Add(new RaycastResult
				{
					gameObject = g.gameObject, module = this, distance = distance, screenPosition = pos, index = resultAppendList.Count,
					depth = depth, sortingLayer = c.sortingLayerID, sortingOrder = c.sortingOrder, worldPosition = world, worldNormal = -forward
				});
			}
		}
	}
}
