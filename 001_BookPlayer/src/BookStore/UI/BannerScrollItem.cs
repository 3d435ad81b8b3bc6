/*
 * One page of a horizontal banner carousel that reports gestures to its owner and lets the owner
 * move it. At drag start the first pointer delta picks a direction. A mostly vertical drag is
 * forwarded to the nearest ancestor CustomScrollRect for the rest of the gesture. A horizontal one
 * is tracked here and reported as x deltas through moveAction. At drag end a short, far-enough
 * gesture raises swipeAction, anything else dragEndAction. Each Move method stops any running
 * tween before repositioning, instantly or animated.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class BannerScrollItem : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        /// <summary>
        /// Receives this item and the x change since the previous sample, on every drag step and
        /// once more at drag end.
        /// </summary>
        public Action<BannerScrollItem, float> moveAction;

        public Action<BannerScrollItem> dragBeginAction;

        public Action<BannerScrollItem> dragEndAction;

        public Action<BannerScrollItem, float> swipeAction;

        public RectTransform rect;

        public CustomButton customButton;

        public bool dragOnSurfaces = true;

        /// <summary>
        /// Update forces the RectTransform to this size whenever it differs.
        /// </summary>
        public Vector2 size = new Vector2(1452, 512);

        public float swipeTime = 0.1f;

        public float swipeDelta = 50;

        /// <summary>
        /// Page width that Number divides by; it is not serialized, so it must be set at runtime to
        /// a non-zero value before Number is read.
        /// </summary>
        [NonSerialized]
        public int pageSize;

        private Tween.Base tween;

        private RectTransform m_DraggingPlane;

        private Vector3 lastPos, curPos;

        private Vector3 beginPos, endPos;

        private float startTime, endTime;

        /// <summary>
        /// Set at drag start when the gesture goes to the parent scroll; OnDrag and OnEndDrag then
        /// forward instead of tracking.
        /// </summary>
        private bool useParent;

        private CustomScrollRect parentScroll;

        private void Awake()
        {
            if (rect == null)
            {
                rect = GetComponent<RectTransform>();
            }
        }

        private void OnEnable()
        {
            // Walks up to the root; parentScroll ends as the first ancestor's CustomScrollRect, or
            // null when no ancestor has one.
            for (var t = transform.parent; t != null; t = t.parent)
            {
                if (parentScroll = t.GetComponent<CustomScrollRect>())
                {
                    break;
                }
            }
        }

        private void Update()
        {
            if (size.x != rect.GetWidth() || size.y != rect.GetHeight())
            {
                rect.SetSize(size);
            }
        }

        public int Number
        {
            // Page index from x, rounded: with pageSize 1452, x = -2904 gives -2 and x = 700 gives
            // 0.
            get { return Mathf.RoundToInt(rect.anchoredPosition.x / pageSize); }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (parentScroll != null)
            {
                parentScroll.OnInitializePotentialDrag(eventData);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Disabling the button runs its OnDisable, which stops its tweens and resets its scale
            // when scaling is on; OnEndDrag enables it again.
            customButton.enabled = false;
            if (parentScroll != null)
            {
                // Decided once from the first delta: (3, 8) is vertical and goes to the parent,
                // and a tie like (5, 5) also counts as vertical.
                bool horizontal = Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y);
                useParent = !horizontal;
                if (useParent)
                {
                    parentScroll.OnBeginDrag(eventData);
                    return;
                }
            }
            // All samples start at the drag-start point, so the first OnDrag reports movement from
            // here.
            beginPos = lastPos = curPos = GetDraggedPosition(eventData);
            startTime = Time.time;
            if (dragBeginAction != null)
            {
                dragBeginAction(this);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            customButton.enabled = true;
            if (useParent && parentScroll != null)
            {
                parentScroll.OnEndDrag(eventData);
                return;
            }
            // A final sample is reported through moveAction before the gesture is classified, so
            // the owner has the full movement first.
            lastPos = curPos;
            endPos = curPos = GetDraggedPosition(eventData);
            endTime = Time.time;
            SetDelta();
            // Only a gesture shorter than swipeTime and moving more than swipeDelta in x is a
            // swipe. With the defaults that means under 0.1 s and over 50 units. Anything else
            // ends as a drag.
            if ((endTime - startTime) < swipeTime && Mathf.Abs(endPos.x - beginPos.x) > swipeDelta)
            {
                if (swipeAction != null)
                {
                    // Signed distance: negative when the pointer moved toward smaller world x.
                    swipeAction(this, endPos.x - beginPos.x);
                }
            }
            else
            {
                if (dragEndAction != null)
                {
                    dragEndAction(this);
                }
            }
        }

        public void OnDrag(PointerEventData data)
        {
            if (useParent && parentScroll != null)
            {
                parentScroll.OnDrag(data);
                return;
            }
            lastPos = curPos;
            curPos = GetDraggedPosition(data);
            SetDelta();
        }

        private void SetDelta()
        {
            float delta = curPos.x - lastPos.x;
            if (moveAction != null)
            {
                moveAction(this, delta);
            }
        }

        public void Move(float deltaX)
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }
            // Moves in world space, while the anchored variants move in the parent's anchored
            // space.
            var pos = rect.position;
            pos.x = rect.position.x + deltaX;
            rect.position = pos;
        }

        public void MoveAnchoredPosition(float deltaX)
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }
            var pos = rect.anchoredPosition;
            pos.x = rect.anchoredPosition.x + deltaX;
            rect.anchoredPosition = pos;
        }

        public void MoveAnchoredPosition(float deltaX, float time)
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }
            float prevX = rect.anchoredPosition.x;
            float newX = prevX + deltaX;
            // Each tween step writes y as 0, so any vertical anchored offset is lost while
            // animating.
            tween = Tween.Value(time, 0f).From(prevX).To(newX).OnUpdate(x => { rect.anchoredPosition = new Vector2(x, 0); }).Start();
        }

        public void MoveTo(Vector2 pos)
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }
            rect.anchoredPosition = pos;
        }

        private Vector3 GetDraggedPosition(PointerEventData data)
        {
            // With dragOnSurfaces the plane follows the RectTransform under the pointer; otherwise
            // the previous plane is reused. Vector3.zero is returned when the point cannot be
            // projected onto it.
            if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            {
                m_DraggingPlane = data.pointerEnter.transform as RectTransform;
            }
            Vector3 globalMousePos;
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
            {
                return globalMousePos;
            }
            return Vector3.zero;
        }
    }
}
