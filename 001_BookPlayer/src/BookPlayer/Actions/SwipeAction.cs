/*
 * Detects a quick swipe of mouse button 0 and fires the relation named after its direction. Start
 * stops every other SwipeAction on the current page, so only one listens. Update records the
 * press, smooths per-frame movement into speed, and on release accepts the gesture only if it
 * covered more than a sixth of the screen width within one second. The direction comes from the
 * dominant axis. Nothing happens while the scene is paused or no EventSystem exists. A press in
 * progress is dropped while inactive, while the event system is disabled, or while a popup covers
 * the current page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer.Actions
{
    public class SwipeAction : BaseAction
    {
        public bool IsActive { get; protected set; }

        Vector3 initialPosition;
        Vector3 position;
        Vector3 speed;
        float pressTime;
        /// <summary>
        /// Marks a gesture that began while listening; clearing it cancels the gesture so its
        /// release is ignored.
        /// </summary>
        bool pressed;

        public SwipeAction() { }

        public override void Start()
        {
            // Only one swipe action is kept listening; starting this stops every other one
            // found on the page.
            List<BaseAction> allActions = player.GetCurrentPage().allSceneActions;
            for (int i = 0; i < allActions.Count; i++)
            {
                var action = allActions[i];
                if (action != this && action is SwipeAction)
                {
                    action.StopPlaying();
                    continue;
                }
            }
            IsActive = true;
            pressed = false;
        }

        public override void StopPlaying()
        {
            IsActive = false;
        }

        public override void ResetAction()
        {
            IsActive = false;
            base.ResetAction();
        }

        /// <summary>
        /// Cancels the gesture in progress without deactivating the action.
        /// </summary>
        public void StopSwipe()
        {
            pressed = false;
        }

        public override void Update()
        {
            if (scene.IsPaused || EventSystem.current == null)
            {
                return;
            }
            if (!IsActive ||
                !EventSystem.current.enabled)
            {
                if (pressed)
                {
                    pressed = false;
                }
                return;
            }
            // Only the current page is blocked by a popup; swipe actions in other scenes keep
            // working.
            if (scene == player.GetCurrentPage() && player.GetCurrentPopup() != null)
            {
                if (pressed)
                {
                    pressed = false;
                }
                return;
            }
            if (Input.GetMouseButtonDown(0))
            {
                initialPosition = position = Input.mousePosition;
                pressTime = Time.realtimeSinceStartup;
                pressed = true;
            }
            else if (Input.GetMouseButton(0))
            {
                // The lerp weight is 0.15 times the frame time, about 0.0025 at 60 fps, so speed
                // is almost entirely the latest frame's movement; Clamp01 caps the weight at 1 for
                // very long frames.
                speed = Vector3.Lerp(Input.mousePosition - position, speed, Mathf.Clamp01(0.15f * Time.deltaTime));
                position = Input.mousePosition;
            }
            else if (pressed && Input.GetMouseButtonUp(0))
            {
                // Screen.width / 6 is integer division (1080 px gives 180). realtimeSinceStartup
                // measures the one-second limit.
                if (((Vector2)Input.mousePosition - (Vector2)initialPosition).magnitude > Screen.width / 6 && Time.realtimeSinceStartup - pressTime < 1f)
                {
                    // A speed of exactly zero rejects the gesture even when distance and time
                    // pass.
                    if (Mathf.Abs(speed.x) != 0 || Mathf.Abs(speed.y) != 0)
                    {
                        pressed = false;
                        Direction direction;
                        Vector2 diff = (Vector2)Input.mousePosition - (Vector2)initialPosition;
                        // Equal horizontal and vertical distances count as vertical. Mouse y grows
                        // upward, so a positive y is Up; a diff of (-200, 50) gives Left.
                        if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
                        {
                            direction = diff.x < 0 ? Direction.Left : Direction.Right;
                        }
                        else
                        {
                            direction = diff.y < 0 ? Direction.Down : Direction.Up;
                        }
                        Swipe(direction);
                    }
                }
            }
        }

        public void Swipe(Direction direction)
        {
            // Relation exits are named exactly like the enum values; a direction with no relation
            // leaves the action listening.
            if (HasRelation(direction.ToString()) && !scene.IsPaused)
            {
                StopPlaying();
                InvokeRelations(direction.ToString());
            }
        }

        public enum Direction
        {
            Up,
            Down,
            Left,
            Right
        };
    }
}
