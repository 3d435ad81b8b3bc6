/*
 * Lets the user drag a scene node with a pointer, either freely or along a spline, and reports
 * start, movement and completion to its drag action. A press freezes hand-driven camera movement
 * and records the grab offset. A drag is locked to one pointer and blocks the other DragAndDrop
 * components on the same object, and each move turns the pointer ray into a new position. On a
 * spline, OnDrag only sets a target length and Update eases the object along the path. Ending the
 * drag, or leaving the allowed area, releases the camera and hands the result to a drag action.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using BookPlayer.Actions;
using BookPlayer.Components;

namespace BookPlayer {

    public class DragAndDrop: MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {

        //properties
        public int index;
        public Node node;
        public DragAction dragAction;

        /// <summary>
        /// Start and end of the drag; OnDrag uses them to estimate how far from the camera the
        /// dragged point should sit.
        /// </summary>
        public Vector3 startPosition;
        public Vector3 endPosition;

        public TapZoneComponent area;
        public SplineComponent spline;

        public bool dragging { get; private set; }

        private bool cameraMoveFrozen;

        //animation
        private Rect dragArea;
        /// <summary>
        /// Offset from the object's position to the pressed point, so the object does not snap its
        /// centre under the pointer.
        /// </summary>
        private Vector3 deltaPosition;

        /// <summary>
        /// Distances along the spline: the target follows the pointer and the current value eases
        /// toward it in Update.
        /// </summary>
        private float currentLength;
        private float targetLength;

        private int pointerId = -1;

        private Quaternion currentRotation;
        private Quaternion targetRotation;
        private Vector3 downPosition;

        // Use this for initialization
        void Start ()
        {

            if (area != null)
            {
                // The allowed area is the zone's scale times ten, centred on its position; a scale
                // of (2, 1) gives a 20 by 10 rectangle.
                Vector2 size = (Vector2)area.transform.lossyScale * 10;
                dragArea = new Rect((Vector2)area.transform.position - size / 2, size);
            }

            dragging = false;
            pointerId = -1;

            currentLength = 0;
            targetLength = 0;

            if (spline != null)
            {
                currentLength = 0;
                targetLength = 0;

                {
                    // A spline needs the drag action to be a DragPathAction; the cast throws for
                    // any other type.
                    DragPathAction ac = (DragPathAction)this.dragAction;

                    if (ac.local)
                    {
                        targetRotation = spline.GetRotationAt(0, Vector3.up);
                        currentRotation = targetRotation;
                        this.transform.rotation = currentRotation;
                    }
                }

                this.transform.position = spline.GetPointAt(0);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (node.scene.IsPaused)
            {
                return;
            }

            FreezeCamera();
            
            if (!dragging)
            {
                // The offset is taken only when no drag is running, so a second press during a
                // drag keeps the original one.
                deltaPosition = eventData.pointerCurrentRaycast.worldPosition - this.transform.position;
            }

        }

        public void OnPointerUp(PointerEventData eventData)
        {
            UnFreezeCamera();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            //do not allow dragging if other objects are already being dragged
            if (dragging)
            {
                return;
            }
            // Only one DragAndDrop on this GameObject may drag at a time.
            foreach (DragAndDrop dnd in this.GetComponents<DragAndDrop>())
            {
                if (dnd != this && dnd.dragging)
                {
                    return;
                }
            }

            dragging = true;
            // Later moves and the end of the drag are accepted only from this pointer.
            pointerId = eventData.pointerId;

            this.dragAction.DragStart(this, node);

            Tween.Stop(node, "drag-and-drop");
        }

        public void OnDrag(PointerEventData eventData)
        {

            if (!dragging || this.pointerId != eventData.pointerId)
            {
                return;
            }

            Vector3 cameraPosition = eventData.pressEventCamera.transform.position;
            Ray ray = eventData.pressEventCamera.ScreenPointToRay(eventData.position);

            //get camera axis along ray at target locations
            Ray startRay = new Ray(cameraPosition, (startPosition + deltaPosition - cameraPosition).normalized);
            Ray endRay = new Ray(cameraPosition, (endPosition + deltaPosition - cameraPosition).normalized);

            Vector3 point = ray.origin + ray.direction;
            Vector3 startPoint = startRay.origin + startRay.direction;
            Vector3 endPoint = endRay.origin + endRay.direction;

            float k = (startPoint - point).magnitude / ((startPoint - point).magnitude + (endPoint - point).magnitude);

            float startLength = (startRay.origin - (startPosition + deltaPosition)).magnitude;
            float endLength = (endRay.origin - (endPosition + deltaPosition)).magnitude;

            // The depth along the pointer ray is blended between the two camera distances and kept
            // between them.
            float length = Mathf.Lerp(startLength, endLength, k);
            length = Mathf.Clamp(length, Mathf.Min(startLength, endLength) , Mathf.Max(startLength, endLength));

            // Subtracting the grab offset places the object, not the pressed point, under the
            // pointer.
            Vector3 newPosition = ray.origin + ray.direction * length - deltaPosition;

            // Leaving the area clamps x and y to its edges and ends the drag at once; the clamped
            // position is still used below.
            if (area != null &&
                (dragArea.xMin > newPosition.x ||
                dragArea.xMax < newPosition.x ||
                dragArea.yMin > newPosition.y ||
                dragArea.yMax < newPosition.y))
            {

                //cancel dragging when reach borders
                newPosition = new Vector3(Mathf.Clamp(newPosition.x, dragArea.xMin, dragArea.xMax), Mathf.Clamp(newPosition.y, dragArea.yMin, dragArea.yMax), newPosition.z);
                CompleteDragging();

            }
            else
            {
                if (this.dragAction != null)
                {
                    dragAction.InvokeRelations("OnDrag");
                }
            }

            if (spline != null)
            {

                DragPathAction dragPathAction = (DragPathAction)dragAction;

                //get closest point
                float closestIndex;
                float pathLength;
                float distance;

                //clamp to path
                newPosition = spline.GetClosestPoint(newPosition, out closestIndex, out pathLength, out distance);
                
                //check distance from start
                if ((newPosition - this.transform.position).magnitude > dragPathAction.minDistance)
                {
                    return;
                }

                //check for dragging limits
                if (closestIndex >= 0)
                {
                    // The target length follows the pointer only in steps of at most minDistance
                    // along the path.
                    if (Mathf.Abs(this.targetLength - pathLength) <= dragPathAction.minDistance)
                    {
                        this.targetLength = pathLength;
                    }
                }

                //teleport if needed
                if (!dragPathAction.offset)
                {
                    // Without offset the object jumps straight to the pointer's path length
                    // instead of easing.
                    this.currentLength = this.targetLength = pathLength;
                }
                
                // Spline drags never set the position here; Update moves the object from
                // currentLength.
                return;
            }

            if (node.scene.type != Scene.Type.Scene3D)
            {
                if (eventData.pressEventCamera.orthographic)
                {
                    newPosition.z = 0;
                }
                else
                {
                    //fix point on Z = 0 plane
                    Vector3 rd = (newPosition - cameraPosition).normalized;
                    // The ray is scaled until its z reaches zero: a camera at z = -10 with a
                    // direction z of 0.5 gives w = 20.
                    float w = -cameraPosition.z / rd.z;
                    newPosition = cameraPosition + rd * w;
                }
            }
            this.transform.position = newPosition;
        }

        void Update()
        {
            if (spline != null)
            {
                if (this.dragging)
                {
                    DragPathAction dragPathAction = (DragPathAction)dragAction;
                    float speed = (dragPathAction).speed;
                    // The lerp factors become deltaTime times speed times 50 for length and times
                    // 10 for rotation, each capped at 1.
                    speed *= 10;

                    // Without pingpong the object only moves forward along the path; a lower
                    // target is ignored.
                    if (dragPathAction.pingpong || targetLength > currentLength)
                    {
                        currentLength = Mathf.Lerp(currentLength, targetLength, Mathf.Clamp01(Time.deltaTime * speed * 5));
                    }
                    
                    float t = spline.LengthToIndex(currentLength);

                    targetRotation = spline.GetRotationAt(t, Vector3.up);
                    currentRotation = Quaternion.Lerp(currentRotation, targetRotation, Mathf.Clamp01(Time.deltaTime * speed));

                    this.transform.position = spline.GetPointAt(t);
                    if (dragPathAction.local && dragPathAction.offset)
                    {
                        // Rotation follows the path only when both local and offset are set.
                        this.transform.rotation = currentRotation;
                    }

                }

            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (dragging && eventData.pointerId == this.pointerId)
            {
                CompleteDragging();
            }
        }

        private void CompleteDragging()
        {

            // The flag lets completion run only once, even when a border hit and the end event
            // both arrive.
            if (dragging)
            {

                dragging = false;
                pointerId = -1;

                UnFreezeCamera();

                //move to any drop area
                foreach (DragAndDrop d in this.GetComponents<DragAndDrop>())
                {
                    if (d.dragAction.IsValidDropPosition(d.node.transform.position))
                    {
                        d.dragAction.DragComplete(d, d.node, d.startPosition, d.node.transform.position);
                        return;
                    }
                }

                dragAction.DragComplete(this, node, startPosition, node.transform.position);
            }
        }

        private void OnDestroy()
        {
            UnFreezeCamera();
        }

        private void FreezeCamera()
        {
            // cameraMoveFrozen lets each component add at most one to the shared counter, so the
            // matching decrement in UnFreezeCamera or OnDestroy keeps it balanced.
            if (node.player.flipBook != null && !cameraMoveFrozen)
            {
                node.player.flipBook.cameraControl.freezeMoveByHand++;
                cameraMoveFrozen = true;
            }
        }

        private void UnFreezeCamera()
        {
            if (cameraMoveFrozen &&
                node.player.flipBook != null)
            {
                node.player.flipBook.cameraControl.freezeMoveByHand--;
                cameraMoveFrozen = false;
            }
        }
    }
}
