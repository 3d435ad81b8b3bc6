// Engine stand-in: ScrollRect. A drag moves the content under the pointer within the view (elastic or clamped at the edges), then it glides on and slows down.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Unlike Unity's scroll view, this one has no scroll wheel handling (it is not a scroll
	/// handler), no scroll sensitivity and no scrollbars to drive.
	/// </summary>
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] MovementType m_MovementType = MovementType.Elastic;
		[SerializeField] float m_Elasticity = 0.1f;
		[SerializeField] bool m_Inertia = true;
		[SerializeField] float m_DecelerationRate = 0.135f;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		// The content's and the view's extents in the view's local space.
		[NonSerialized] protected Vector2 m_ContentMin, m_ContentMax, m_ViewMin, m_ViewMax;
		[NonSerialized] Vector2 m_PrevContentMin, m_PrevContentMax, m_PrevViewMin, m_PrevViewMax, m_PrevPosition;
		[NonSerialized] Vector2 m_Velocity;
		[NonSerialized] protected bool m_Dragging;
		[NonSerialized] Vector2 m_PointerStartLocalCursor, m_ContentStartPosition;

		protected ScrollRect() { }

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }
		public void StopMovement() { m_Velocity = Vector2.zero; }

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

		// 0 with the content's near edge at the view's, 1 with its far edge at the view's far edge.
		float GetNormalizedPosition(int axis)
		{
			UpdateBounds();
			float hidden = (m_ContentMax[axis] - m_ContentMin[axis]) - (m_ViewMax[axis] - m_ViewMin[axis]);
			if (hidden <= 0) return m_ViewMin[axis] > m_ContentMin[axis] ? 1 : 0;
			return (m_ViewMin[axis] - m_ContentMin[axis]) / hidden;
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null) return;
			UpdateBounds();
			float hidden = (m_ContentMax[axis] - m_ContentMin[axis]) - (m_ViewMax[axis] - m_ViewMin[axis]);
			float wantedMin = m_ViewMin[axis] - value * hidden;
			var local = m_Content.localPosition;
			float target = local[axis] + wantedMin - m_ContentMin[axis];
			if (Mathf.Abs(local[axis] - target) <= 0.01f) return;
			local[axis] = target;
			m_Content.localPosition = local;
			var v = m_Velocity; v[axis] = 0; m_Velocity = v;
			UpdateBounds();
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			UpdateBounds();
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
		}

		// The content follows the pointer; past an edge it stops (clamped) or lags ever more behind it (elastic).
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out var cursor)) return;
			UpdateBounds();
			var position = m_ContentStartPosition + (cursor - m_PointerStartLocalCursor);
			var offset = CalculateOffset(position - m_Content.anchoredPosition);
			position += offset;
			if (m_MovementType == MovementType.Elastic)
				for (int axis = 0; axis < 2; axis++)
					if (offset[axis] != 0) position[axis] -= RubberDelta(offset[axis], m_ViewMax[axis] - m_ViewMin[axis]);
			SetContentAnchoredPosition(position);
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
			if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
			if (position == m_Content.anchoredPosition) return;
			m_Content.anchoredPosition = position;
			UpdateBounds();
		}

		// After a drag the content glides and slows down, or springs back inside the edges; each change of position is reported.
		protected virtual void LateUpdate()
		{
			if (m_Content == null) return;
			UpdateBounds();
			float dt = Time.unscaledDeltaTime;
			var offset = CalculateOffset(Vector2.zero);
			if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
			{
				var position = m_Content.anchoredPosition;
				for (int axis = 0; axis < 2; axis++)
				{
					float speed = m_Velocity[axis];
					if (m_MovementType == MovementType.Elastic && offset[axis] != 0)
					{
						position[axis] = Spring(position[axis], position[axis] + offset[axis], ref speed, m_Elasticity, dt);
						if (Mathf.Abs(speed) < 1) speed = 0;
					}
					else if (m_Inertia)
					{
						speed *= Mathf.Pow(m_DecelerationRate, dt);
						if (Mathf.Abs(speed) < 1) speed = 0;
						position[axis] += speed * dt;
					}
					else speed = 0;
					m_Velocity[axis] = speed;
				}
				if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
				SetContentAnchoredPosition(position);
			}
			if (m_Dragging && m_Inertia && dt > 0)
				m_Velocity = Vector2.Lerp(m_Velocity, (m_Content.anchoredPosition - m_PrevPosition) / dt, dt * 10);
			if (m_ViewMin != m_PrevViewMin || m_ViewMax != m_PrevViewMax || m_ContentMin != m_PrevContentMin || m_ContentMax != m_PrevContentMax || m_Content.anchoredPosition != m_PrevPosition)
			{
				m_OnValueChanged.Invoke(normalizedPosition);
				m_PrevViewMin = m_ViewMin; m_PrevViewMax = m_ViewMax; m_PrevContentMin = m_ContentMin; m_PrevContentMax = m_ContentMax;
				m_PrevPosition = m_Content.anchoredPosition;
			}
		}

		protected override void OnEnable() { base.OnEnable(); UpdateBounds(); if (m_Content != null) m_PrevPosition = m_Content.anchoredPosition; }
		protected override void OnDisable() { m_Dragging = false; m_Velocity = Vector2.zero; base.OnDisable(); }

		// A content smaller than the view is taken as filling it, placed by its pivot, so that it has nothing to scroll.
		protected void UpdateBounds()
		{
			var view = viewRect.rect;
			m_ViewMin = view.min; m_ViewMax = view.max;
			if (m_Content == null) { m_ContentMin = m_ViewMin; m_ContentMax = m_ViewMax; return; }
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			var toView = viewRect.worldToLocalMatrix;
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
			foreach (var corner in corners)
			{
				Vector2 p = toView.MultiplyPoint3x4(corner);
				min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
				max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
			}
			for (int axis = 0; axis < 2; axis++)
			{
				float viewSize = m_ViewMax[axis] - m_ViewMin[axis], excess = viewSize - (max[axis] - min[axis]);
				if (excess <= 0) continue;
				min[axis] -= excess * m_Content.pivot[axis];
				max[axis] = min[axis] + viewSize;
			}
			m_ContentMin = min; m_ContentMax = max;
		}

		// How far the content, moved by delta, must come back to cover the view on each scrolling axis.
		protected Vector2 CalculateOffset(Vector2 delta)
		{
			var offset = Vector2.zero;
			if (m_MovementType == MovementType.Unrestricted) return offset;
			Vector2 min = m_ContentMin + delta, max = m_ContentMax + delta;
			if (m_Horizontal)
			{
				if (min.x > m_ViewMin.x) offset.x = m_ViewMin.x - min.x;
				else if (max.x < m_ViewMax.x) offset.x = m_ViewMax.x - max.x;
			}
			if (m_Vertical)
			{
				if (max.y < m_ViewMax.y) offset.y = m_ViewMax.y - max.y;
				else if (min.y > m_ViewMin.y) offset.y = m_ViewMin.y - min.y;
			}
			return offset;
		}

		// The pull past an edge shows less and less of the pointer's movement, never more than the view's size.
		static float RubberDelta(float overStretching, float viewSize)
		{
			return (1 - 1 / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretching);
		}

		// A critically damped spring from current to target over about smoothTime seconds.
		static float Spring(float current, float target, ref float velocity, float smoothTime, float dt)
		{
			float omega = 2 / Mathf.Max(0.0001f, smoothTime), x = omega * dt;
			float decay = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = current - target, temp = (velocity + omega * change) * dt;
			velocity = (velocity - omega * temp) * decay;
			float output = target + (change + temp) * decay;
			if ((target - current > 0) == (output > target)) { output = target; velocity = dt > 0 ? (output - target) / dt : 0; }
			return output;
		}
	}
}
