/*
 * Turns a press anywhere on the screen into the relation exits MouseDown, MouseMove and MouseUp.
 * It can also spawn an object through a linked InstantiateAction at the press point and drag it
 * with the pointer. Update reads touches when multi-touch is enabled and touches exist; otherwise
 * it reads mouse button 0. In touch mode only one finger is tracked, through fingerId. New presses
 * are ignored while the HUD scene's camera reports a touch down. Start arms the action and
 * StopPlaying disarms it, but a release still runs TouchUp, so a spawned object can be removed
 * after stopping.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer.Actions
{
    public class ScreenTapAction : BaseAction
    {
        /// <summary>
        /// Gates new presses and the MouseUp relations; Start sets it and StopPlaying clears it.
        /// </summary>
        bool isActive = false;
        /// <summary>
        /// True only when the relations also link MouseMove to the Update in-point of the same
        /// InstantiateAction that made the current object.
        /// </summary>
        bool followOnMove = false;
        /// <summary>
        /// The object spawned by the current press, or null; null lets MouseDown spawn again, and
        /// non-null is required before moves are handled.
        /// </summary>
        InstantiateAction.InstantiatedObject instantiatedObject = null;
        /// <summary>
        /// Last pointer position in screen pixels; moves that leave it unchanged are skipped.
        /// </summary>
        Vector2 mousePosition = Vector2.zero;
        /// <summary>
        /// Finger claimed by the current press, or -1; while one is held, other fingers' Began
        /// phases are ignored.
        /// </summary>
        int fingerId = -1;

        public ScreenTapAction() { }

        public override void Start()
        {
            base.Start();
            isActive = true;
            fingerId = -1;
        }

        public override void StopPlaying()
        {
            base.StopPlaying();
            isActive = false;
        }

        public override void Update()
        {
            base.Update();
            if (Input.multiTouchEnabled && Input.touches.Length > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            // The HUD check keeps a press that lands on the HUD from also counting
                            // as a screen tap.
                            if (isActive && fingerId < 0 &&
                                (scene.project.hudScene == null || !scene.project.hudScene.sceneCamera.isTouchDown))
                            {
                                fingerId = touch.fingerId;
                                mousePosition = touch.position;
                                TouchDown();
                            }
                            break;
                        case TouchPhase.Moved:
                            // Moves of other fingers, moves with nothing spawned, and
                            // zero-distance moves are dropped, so MouseMove relations fire only
                            // while an instance exists.
                            if (fingerId == touch.fingerId && instantiatedObject != null && mousePosition != touch.position)
                            {
                                mousePosition = touch.position;
                                TouchMove();
                            }
                            break;
                        case TouchPhase.Ended:
                        // Cancel is treated like a normal release.
                        case TouchPhase.Canceled:
                            if (fingerId == touch.fingerId)
                            {
                                fingerId = -1;
                                TouchUp();
                            }
                            break;
                    }
                }
            }
            else
            {
                // The mouse path has no finger tracking; each fresh button-down calls TouchDown.
                if (isActive && Input.GetMouseButtonDown(0) &&
                    (scene.project.hudScene == null || !scene.project.hudScene.sceneCamera.isTouchDown))
                {
                    mousePosition = Input.mousePosition;
                    TouchDown();
                }

                if (instantiatedObject != null && Input.GetMouseButton(0) && mousePosition != (Vector2)Input.mousePosition)
                {
                    mousePosition = Input.mousePosition;
                    TouchMove();
                }

                // Runs even when inactive, so an object spawned before StopPlaying can still be
                // removed; MouseUp relations are then skipped inside TouchUp.
                if (Input.GetMouseButtonUp(0))
                {
                    TouchUp();
                }
            }
        }

        void TouchDown()
        {
            RunInstantiate("MouseDown");
        }

        void TouchMove()
        {
            if (instantiatedObject != null && followOnMove)
            {
                // ScreenToWorldPoint takes z as the distance from the camera, so the object sits
                // 20 world units in front of the render camera.
                Vector3 mouse = mousePosition;
                mouse.z = 20f;
                instantiatedObject.SetPosition(scene.sceneCamera.renderCamera.ScreenToWorldPoint(mouse));
            }
            RunInstantiate("MouseMove");
        }

        void TouchUp()
        {
            // The instance is removed only if a MouseUp-to-Destroy relation points at the
            // InstantiateAction that created it; otherwise it stays, and later presses spawn
            // nothing through MouseDown.
            DestroyInstantiate();
            if (isActive)
            {
                InvokeRelations("MouseUp");
            }
        }

        void DestroyInstantiate()
        {
            if (instantiatedObject != null)
            {
                foreach (Relation relation in relations)
                {
                    if (relation.exitPoint == "MouseUp" && relation.inPoint == "Destroy")
                    {
                        InstantiateAction action = project.references[relation.actionId] as InstantiateAction;
                        if (action != null && action == instantiatedObject.action)
                        {
                            instantiatedObject.Remove();
                            instantiatedObject = null;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first relation from exitPoint to an InstantiateAction's Return in-point and
        /// spawns there. MouseDown spawns only when nothing exists; MouseMove spawns on each move
        /// and replaces the reference. The exit's relations are then invoked whether or not
        /// anything spawned.
        /// </summary>
        void RunInstantiate(string exitPoint)
        {
            foreach (Relation relation in relations)
            {
                if (relation.exitPoint == exitPoint && relation.inPoint == "Return")
                {
                    InstantiateAction action = project.references[relation.actionId] as InstantiateAction;
                    if (action != null && action.isActive && (instantiatedObject == null || exitPoint == "MouseMove"))
                    {
                        Vector3 mouse = mousePosition;
                        mouse.z = 20f;
                        action.isActive = true;
                        instantiatedObject = action.Instantiate(scene.sceneCamera.renderCamera.ScreenToWorldPoint(mouse));
                        followOnMove = false;
                        // A MouseMove-to-Update relation on the same InstantiateAction decides
                        // whether TouchMove repositions the new object.
                        foreach (Relation mouseMoveRelation in relations)
                        {
                            if (mouseMoveRelation.exitPoint == "MouseMove" && mouseMoveRelation.inPoint == "Update" &&
                                action == (project.references[mouseMoveRelation.actionId] as InstantiateAction))
                            {
                                followOnMove = true;
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            InvokeRelations(exitPoint);
        }
    }
}
