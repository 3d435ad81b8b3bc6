// Engine stand-in: RectTransform, the UI rectangle: anchors, pivot, size and anchored position, from which the local position follows as in the engine.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
		internal Vector2 m_SizeDelta = new Vector2(100, 100), m_AnchoredPosition = Vector2.zero;

		public enum Edge { Left, Right, Top, Bottom }
		public enum Axis { Horizontal, Vertical }

		Rect ParentRect { get { return parentTransform is RectTransform p ? p.rect : new Rect(0, 0, 0, 0); } }
		Vector2 AnchorReference
		{
			get
			{
				var pr = ParentRect;
				var t = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
				return new Vector2(pr.x + pr.width * t.x, pr.y + pr.height * t.y);
			}
		}

		public override Vector3 localPosition
		{
			get { var r = AnchorReference; return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z); }
			set { var r = AnchorReference; m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y); m_LocalPosition = new Vector3(0, 0, value.z); }
		}

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z); }
			set { m_AnchoredPosition = new Vector2(value.x, value.y); m_LocalPosition = new Vector3(0, 0, value.z); }
		}

		public Rect rect
		{
			get
			{
				var pr = ParentRect;
				var size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMin
		{
			get { return new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y); }
			set
			{
				var d = value - offsetMin;
				m_SizeDelta -= d;
				m_AnchoredPosition += new Vector2(d.x * (1 - m_Pivot.x), d.y * (1 - m_Pivot.y));
			}
		}
		public Vector2 offsetMax
		{
			get { return new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1 - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1 - m_Pivot.y)); }
			set
			{
				var d = value - offsetMax;
				m_SizeDelta += d;
				m_AnchoredPosition += new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var pr = ParentRect;
			int i = (int)axis;
			float parentSize = i == 0 ? pr.width : pr.height;
			var sd = m_SizeDelta;
			sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = sd;
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float anchor = end ? 1 : 0;
			var min = m_AnchorMin; min[axis] = anchor; m_AnchorMin = min;
			var max = m_AnchorMax; max[axis] = anchor; m_AnchorMax = max;
			var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
			var ap = m_AnchoredPosition;
			ap[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis];
			m_AnchoredPosition = ap;
		}

		public void GetLocalCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			var m = localToWorldMatrix;
			for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint3x4(corners[i]);
		}
	}

	public static class RectTransformUtility
	{
		// The point on the rectangle's plane under the screen point, in its local space.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			var ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
			var plane = new Plane(rect.rotation * Vector3.back, rect.position);
			if (!plane.Raycast(ray, out float d)) return false;
			worldPoint = ray.GetPoint(d);
			return true;
		}
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
		}
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }
	}
}
