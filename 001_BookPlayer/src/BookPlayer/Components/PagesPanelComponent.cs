/*
 * Shows a scrollable strip of scene thumbnails that the user drags along one axis, with stretchy
 * overscroll past the ends and a gliding stop after release. Initialize reads the layout from the
 * data table, creates a "scroller" child holding one PagesPanelItem per thumbnailed scene, and
 * adds a BoxCollider that catches drags. OnBeginDrag, OnDrag and OnEndDrag share pressPosition,
 * startPosition, scrollArea and scrollTargetPosition, and Update moves scroller toward that target
 * each frame. Update also re-lays out the items when updateRequired is set or the player's current
 * scene changes. scrollArea holds positive offsets, while scroller moves the opposite way, so
 * positions are negated before each range check.
 */
#pragma warning disable 18008
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer.Components
{
    public class PagesPanelComponent : MeshComponent, IPhysicsRaycastable, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        /// <summary>
        /// OnEnable sets this and Update clears it after re-checking item visibility and positions.
        /// </summary>
        [NonSerialized] public bool updateRequired;

        /// <summary>
        /// When true, Reset moves the panel sideways by an amount that depends on the screen
        /// aspect.
        /// </summary>
        private bool anchored;

        /// <summary>
        /// size is one item's size; after Initialize, step is the distance between neighbouring
        /// items and start is the first item's local position.
        /// </summary>
        private Vector2 size;
        private Vector2 step;
        private Vector2 start;
        /// <summary>
        /// True when step has the larger x magnitude; equal magnitudes pick vertical.
        /// </summary>
        private bool horizontal;
        private PagesPanelItem[] items;
        private Transform scroller;

        /// <summary>
        /// The current scene last seen by Update, compared each frame to detect a scene change.
        /// </summary>
        private Scene currentScene;

        /// <summary>
        /// Pointer position at drag start, in panel local space.
        /// </summary>
        private Vector3 pressPosition;
        /// <summary>
        /// Scroller position that OnDrag adds the pointer delta to, adjusted in OnBeginDrag when
        /// the strip is already past an end.
        /// </summary>
        private Vector3 startPosition;

        /// <summary>
        /// Local position scroller is driven toward; speed is the last per-frame change, used to
        /// keep the strip gliding after release.
        /// </summary>
        private Vector3 scrollTargetPosition;
        private Vector3 speed;

        /// <summary>
        /// Allowed negated scroller offsets: origin at zero, with width or height equal to the
        /// maximum scroll along the active axis.
        /// </summary>
        private Rect scrollArea;
        private bool scrolling;

        public override int RendererSortingOrder
        {
            // Falls back to the stored sortingOrder when there is no renderer.
            get
            {
                if (meshRenderer != null)
                {
                    return meshRenderer.sortingOrder;
                }

                return sortingOrder;
            }
            // Without a renderer the value only reaches the child items, so the getter still
            // returns the stored sortingOrder.
            set
            {
                if (meshRenderer != null)
                {
                    meshRenderer.sortingOrder = value;
                }

                foreach (var item in GetComponentsInChildren<PagesPanelItem>())
                {
                    item.SetRenderSortingOrder(value);
                }
            }
        }

        public override void Initialize(Hashtable data)
        {
            // One shared "image" texture, set to Repeat wrapping, becomes every item's
            // ButtonTexture once it loads.
            node.player.assetsManager.Register<Texture2D>(node.project, data.Get<string>("image"),
                delegate(Texture2D texture)
                {
                    if (texture != null)
                    {
                        texture.wrapMode = TextureWrapMode.Repeat;
                    }

                    foreach (var item in items)
                    {
                        item.ButtonTexture = texture;
                    }
                });

            anchored = data.Get("anchored", false);

            size = data.Get<Vector2>("size");
            step = data.Get<Vector2>("step");

            // Example: size (100,80), step (10,3) gives horizontal, step (10,0), start (60,40),
            // then step.x 110 and start (60,0), so items sit at x 60, 170, 280.
            horizontal = Mathf.Abs(step.x) > Mathf.Abs(step.y);
            if (horizontal)
            {
                step.y = 0;
            }
            else
            {
                step.x = 0;
            }

            start = size / 2 + step;

            if (step.x != 0)
            {
                step.x += size.x;
                start.y = 0;
            }

            if (step.y != 0)
            {
                step.y += size.y;
                start.x = 0;
            }

            // The same render_order value sets both renderOrder and sortingOrder.
            renderOrder = sortingOrder = node.data.Get("render_order", 0);

            // Items are parented to this child so that moving it scrolls all of them together.
            scroller = new GameObject("scroller").transform;
            scroller.SetParent(transform);
            scroller.localPosition = Vector3.zero;
            scroller.localScale = Vector3.one;

            ArrayList scenes = node.project.data["scenes"] as ArrayList;
            List<PagesPanelItem> panelItems = new List<PagesPanelItem>(scenes.Count);

            // Only scenes flagged has_thumbnail get an item; passing panelItems.Count as the index
            // keeps positions contiguous when scenes are skipped.
            for (int i = 0; i < scenes.Count; i++)
            {
                var scene = scenes[i] as Hashtable;
                if (!scene.Get<bool>("has_thumbnail"))
                {
                    continue;
                }

                // When this panel's own type is one of these values, no scene gets a thumbnail.
                switch ((string) data["type"])
                {
                    case "mainmenu":
                    case "contents":
                    case "hud":
                    case "popup":
                        continue;
                }

                panelItems.Add(CreateThumbnail(panelItems.Count, scene.Get<int>("id")));
            }

            items = panelItems.ToArray();

            // Other scene types keep the GameObject's existing layer.
            if (node.scene.type == Scene.Type.Popup)
            {
                gameObject.layer = (int)Constants.Layer.Popup;
            }
            else if (node.scene.type == Scene.Type.HUD)
            {
                gameObject.layer = (int)Constants.Layer.HUD;
            }
            else if (node.scene.type == Scene.Type.HUDPopup)
            {
                gameObject.layer = (int)Constants.Layer.HUDPopup;
            }

            // The collider covers the item size plus 2 units, extended along the scroll axis by
            // min(100, 2·max(20, count)·step); for example, step 110 with 5 items gives min(100,
            // 4400) = 100.
            BoxCollider col = gameObject.AddComponent<BoxCollider>();
            col.size = size
                       + new Vector2(2, 2)
                       // 100 pixels on screen slide is enough for every slide size
                       + new Vector2(
                           horizontal
                               ? Mathf.Min(100, 2 * Mathf.Max(20, items.Length) * step.x)
                               : 0, // slider is always long enough
                           horizontal
                               ? 0
                               : Mathf.Min(100, 2 * Mathf.Max(20, items.Length) * step.y)
                       ); // 2 times is just for height or width or diagonal - whatever will be longer
            meshCollider = col;
        }

        public override void Reset()
        {
            base.Reset();

            if (anchored)
            {
                // The offset is 0 at 16:9 and 6.5 at 4:3, moving the panel toward the centre;
                // screens wider than 16:9 give a negative offset, which pushes it outward.
                float offset = 26 * (1 - Screen.width / (float) Screen.height / (16 / 9f));
                var edge = transform.position;

                edge.x += transform.position.x < 0 ? offset : -offset;

                transform.position = edge;
            }

            ColliderReferenceCount = 1;
        }

        private PagesPanelItem CreateThumbnail(int index, int sceneId)
        {
            GameObject buttonGO = new GameObject("Scene-" + sceneId);
            buttonGO.transform.SetParent(scroller);

            buttonGO.transform.localScale = Vector3.one;
            // Same formula that Update uses, so the initial layout matches a later re-layout when
            // every item is visible.
            buttonGO.transform.localPosition = start + step * index;

            var buttonComponent = buttonGO.AddComponent<PagesPanelItem>();
            buttonComponent.node = node;
            buttonComponent.panelComponent = this;

            buttonComponent.sceneId = sceneId;

            buttonComponent.Initialize(size.x, size.y);

            // Each item's picture comes from the "screen-" asset for its scene and is applied when
            // loading finishes.
            node.player.assetsManager.Register<Texture2D>(node.project, "screen-" + sceneId,
                delegate(Texture2D texture)
                {
                    buttonComponent.ImageTexture = texture;
                }
            );

            return buttonComponent;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Seeding the target with the current position keeps a press without movement from
            // making the strip jump.
            scrollTargetPosition = scroller.transform.localPosition;
            pressPosition = transform.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
            scrolling = true;

            // The viewport corners in panel local space give the visible length along the scroll
            // axis.
            Vector3 mMax =
                transform.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ViewportToWorldPoint(
                    new Vector3(1, 1, 0)));
            Vector3 mMin =
                transform.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ViewportToWorldPoint(
                    new Vector3(0, 0, 0)));

            // Example: 10 items, step 110, size 100 and a 800-unit view give 1100 − 800 + 10 = 310
            // units of scroll.
            scrollArea = new Rect(
                0, 0,
                horizontal ? Mathf.Max(0, items.Length * step.x - Mathf.Abs(mMax.x - mMin.x) + (step.x - size.x)) : 0,
                !horizontal ? Mathf.Max(0, items.Length * step.y - Mathf.Abs(mMax.y - mMin.y) + (step.y - size.y)) : 0
            );

            // When the strip is already beyond an end, the overshoot is doubled to undo OnDrag's
            // halving; a position of 15 past the start becomes −30, which OnDrag halves back to
            // −15, so there is no jump.
            startPosition = -scrollTargetPosition;
            if (!scrollArea.Contains(startPosition))
            {
                if (horizontal)
                {
                    if (startPosition.x < scrollArea.xMin)
                    {
                        startPosition.x = scrollArea.xMin + (startPosition.x - scrollArea.xMin) * 2;
                    }
                    else if (startPosition.x > scrollArea.xMax)
                    {
                        startPosition.x = scrollArea.xMax - (scrollArea.xMax - startPosition.x) * 2;
                    }
                }
                else
                {
                    if (startPosition.y < scrollArea.yMin)
                    {
                        startPosition.y = scrollArea.yMin + (startPosition.y - scrollArea.yMin) * 2;
                    }
                    else if (startPosition.y > scrollArea.yMax)
                    {
                        startPosition.y = scrollArea.yMax - (scrollArea.yMax - startPosition.y) * 2;
                    }
                }
            }

            startPosition = -startPosition;

            // Swipe actions in this node's scene and in the player's current scene are stopped so
            // the drag does not also swipe pages.
            node.scene.allSceneActions.ForEach(delegate(Actions.BaseAction a)
            {
                if (a is Actions.SwipeAction)
                {
                    ((Actions.SwipeAction) a).StopSwipe();
                }
            });

            Scene scene = node.scene.player.GetCurrentScene();
            if (scene != null)
            {
                scene.allSceneActions.ForEach(delegate(Actions.BaseAction a)
                {
                    if (a is Actions.SwipeAction)
                    {
                        ((Actions.SwipeAction) a).StopSwipe();
                    }
                });
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!scrolling || node.scene.sceneCamera == null)
            {
                return;
            }

            Vector3 worldPoint = transform.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
            // The pointer delta in local space is applied one-to-one, so the content follows the
            // finger.
            Vector3 delta = worldPoint - pressPosition;

            scrollTargetPosition = -(startPosition + delta);

            // Past either end, only half of the overshoot is applied; for example, −40 beyond xMin
            // 0 becomes −20.
            if (!scrollArea.Contains(scrollTargetPosition) && horizontal)
            {
                if (scrollTargetPosition.x < scrollArea.xMin)
                {
                    scrollTargetPosition.x = scrollArea.xMin +
                                             (scrollTargetPosition.x - scrollArea.xMin) * 0.5f;
                }
                else if (scrollTargetPosition.x > scrollArea.xMax)
                {
                    scrollTargetPosition.x = scrollArea.xMax -
                                             (scrollArea.xMax - scrollTargetPosition.x) * 0.5f;
                }
            }
            else if (!scrollArea.Contains(scrollTargetPosition))
            {
                if (scrollTargetPosition.y < scrollArea.yMin)
                {
                    scrollTargetPosition.y = scrollArea.yMin +
                                             (scrollTargetPosition.y - scrollArea.yMin) * 0.5f;
                }
                else if (scrollTargetPosition.y > scrollArea.yMax)
                {
                    scrollTargetPosition.y = scrollArea.yMax -
                                             (scrollArea.yMax - scrollTargetPosition.y) * 0.5f;
                }
            }

            scrollTargetPosition = -scrollTargetPosition;

            // Movement on the non-scrolling axis is zeroed.
            if (horizontal)
            {
                scrollTargetPosition.y = 0;
            }
            else
            {
                scrollTargetPosition.x = 0;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Clamping the target into range makes Update ease any overscroll back inside.
            scrollTargetPosition.x = -Mathf.Clamp(-scrollTargetPosition.x, scrollArea.xMin,
                scrollArea.xMax);
            scrollTargetPosition.y = -Mathf.Clamp(-scrollTargetPosition.y, scrollArea.yMin,
                scrollArea.yMax);

            // Clearing scrolling hands motion over to the gliding branch in Update.
            scrolling = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            updateRequired = true;
        }

        private void Update()
        {
            if (node != null && node.player != null)
            {
                if (updateRequired || node.player.GetCurrentScene() != currentScene)
                {
                    currentScene = node.player.GetCurrentScene();

                    int counter = 0;

                    // Only items whose referenced Scene exists and is enabled are shown; counter
                    // packs the shown items into consecutive slots.
                    foreach (PagesPanelItem item in items)
                    {
                        Scene sceneObject = node.project.references[item.sceneId] as Scene;
                        bool active = sceneObject != null && sceneObject.isEnabled;
                        item.gameObject.SetActive(active);
                        // Marks the item for the player's current scene.
                        item.Active = currentScene != null && item.sceneId == currentScene.id;

                        if (active)
                        {
                            item.transform.localPosition = start + step * counter;
                            counter++;
                        }
                    }

                    updateRequired = false;
                }
            }

            Vector3 cp = scroller.transform.localPosition;
            // This runs while the scroller is away from its target or any speed remains.
            if (cp != scrollTargetPosition || speed.sqrMagnitude != 0)
            {
                if (scrolling)
                {
                    // While dragging, speed records the last frame's displacement and the scroller
                    // snaps to the target.
                    speed = scrollTargetPosition - scroller.transform.localPosition;
                    scroller.transform.localPosition = scrollTargetPosition;
                }
                else
                {
                    // Speed decays by 0.8 each frame before it is added, so a speed of 20 adds 16,
                    // then 12.8 and so on, about 80 in total.
                    speed *= 0.8f;

                    // The target stays inside the negated scrollArea range.
                    scrollTargetPosition.x = Mathf.Clamp(scrollTargetPosition.x + speed.x, -scrollArea.xMax,
                        -scrollArea.xMin);
                    scrollTargetPosition.y = Mathf.Clamp(scrollTargetPosition.y + speed.y, -scrollArea.yMax,
                        -scrollArea.yMin);

                    // Each frame the scroller moves a fraction (8 × deltaTime) of the remaining
                    // gap, about 13% at 60 fps.
                    cp += (scrollTargetPosition - cp) * Time.deltaTime * 8f;

                    scroller.transform.localPosition = cp;
                }
            }
        }
    }
}
