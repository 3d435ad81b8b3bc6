// Engine stand-in: the UI's part of each frame, in the engine's input phase before Update: root canvases kept on the screen, layouts rebuilt, then the EventSystem's input.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	internal static class UIFrame
	{
		static bool hooked;

		// Called by every UI component when it is made, so that the UI runs once there is any.
		internal static void Ensure()
		{
			if (hooked) return;
			hooked = true;
			EngineLoop.InputPhase += Frame;
			EngineLoop.OnReset += () => { EventSystem.ResetAll(); BaseRaycaster.all.Clear(); };
		}

		static void Frame()
		{
			Run(() => { foreach (var c in InHierarchyOrder<Canvas>()) PlaceRootCanvas(c); });
			Run(() => LayoutRebuilder.RebuildAll(InHierarchyOrder<ILayoutController>()));
			Run(() => { var es = EventSystem.current; if (es != null) es.Process(); });
		}

		internal static void Run(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// The active and enabled components of type T, in hierarchy order (roots in scene order, each depth first).
		internal static List<T> InHierarchyOrder<T>() where T : class
		{
			var list = new List<T>();
			foreach (var go in EngineLoop.AllGameObjects())
				if (go.transform.parent == null) Collect(go.transform, list);
			return list;
		}
		static void Collect<T>(Transform t, List<T> list) where T : class
		{
			if (!t.gameObject.activeInHierarchy) return;
			foreach (var c in t.gameObject.components)
				if (c is T x && (!(c is Behaviour b) || b.enabled)) list.Add(x);
			foreach (Transform child in t) Collect(child, list);
		}

		// The components of t of type T, behaviours only while active and enabled.
		internal static List<T> Enabled<T>(Transform t)
		{
			var list = new List<T>();
			foreach (var c in t.GetComponents<Component>())
				if (c is T x && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(x);
			return list;
		}

		// The enabled graphics drawn by this canvas, back to front: its subtree without the subtrees of nested canvases.
		internal static List<Graphic> GraphicsOf(Canvas canvas)
		{
			var list = new List<Graphic>();
			CollectGraphics(canvas.transform, canvas, list);
			return list;
		}
		static void CollectGraphics(Transform t, Canvas canvas, List<Graphic> list)
		{
			if (!t.gameObject.activeInHierarchy) return;
			foreach (var c in t.gameObject.components)
			{
				if (c is Canvas other && other != canvas && other.enabled) return;
				if (c is Graphic g && g.enabled) list.Add(g);
			}
			foreach (Transform child in t) CollectGraphics(child, canvas, list);
		}

		// A root screen-space canvas covers the screen (or its camera's view) at its scale factor: an overlay canvas so that
		// its world units are screen pixels, a camera canvas at its plane distance in front of the camera, facing it.
		internal static void PlaceRootCanvas(Canvas canvas)
		{
			if (!canvas.isActiveAndEnabled || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
			var rect = canvas.transform as RectTransform;
			var cam = canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;
			var pixels = cam != null ? cam.pixelRect : new Rect(0, 0, Screen.width, Screen.height);
			float scale = canvas.scaleFactor;
			rect.anchorMin = rect.anchorMax = Vector2.zero;
			rect.pivot = new Vector2(0.5f, 0.5f);
			rect.sizeDelta = new Vector2(pixels.width / scale, pixels.height / scale);
			Vector3 position; Quaternion rotation; float worldScale;
			if (cam == null)
			{
				position = new Vector3(pixels.x + pixels.width / 2, pixels.y + pixels.height / 2, 0);
				rotation = Quaternion.identity;
				worldScale = scale;
			}
			else
			{
				float d = canvas.planeDistance;
				float worldHeight = cam.orthographic ? 2 * cam.orthographicSize : 2 * d * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
				position = cam.transform.position + cam.transform.forward * d;
				rotation = cam.transform.rotation;
				worldScale = scale * worldHeight / pixels.height;
			}
			rect.rotation = rotation;
			rect.position = position;
			var parentScale = rect.parent != null ? rect.parent.lossyScale : Vector3.one;
			rect.localScale = new Vector3(worldScale / parentScale.x, worldScale / parentScale.y, worldScale / parentScale.z);
		}
	}
}
