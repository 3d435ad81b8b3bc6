/*
 * Drives a vertical scroll view built from cooperating components of one class: a Scroll that
 * holds the content, a ScrollPanel that is the track, and a ScrollButton that is the thumb. The
 * Scroll's mesh is stretched by heightScale, and a shader offset together with a clip rectangle
 * shows only a width by height window of it. Drag events and Update change the Scroll's progress,
 * and SetProgress turns progress into that shader offset and into the thumb position. Dragging the
 * thumb writes back through its parentScroll. Once released, Update keeps the content moving by
 * inertia and pulls it back when it passes either end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System;

namespace BookPlayer.Components
{
    public class ScrollComponent : MeshComponent, IBeginDragHandler, IDragHandler, IEndDragHandler {
        public enum Type
        {
            Scroll,
            ScrollPanel,
            ScrollButton
        }

        public float width { get; private set; }
        public float height { get; private set; }
        public float progress { get; private set; }
        public Type type = Type.Scroll;
        public ScrollComponent scrollPanel;
        public ScrollComponent parentScroll;
        public ScrollButtonComponent scrollButton;
        private float heightScale;
        private float minValue;
        private float maxValue;
        private bool scrolling = false;
        private Vector3 pressPosition;
        private float pressProgress;
        private float prevProgress;
        private float speed;

        /// <summary>
        /// For the Scroll role, the shader name comes from the "shader" key, defaulting to
        /// "ScrollText". In popup scenes "Popup" is appended, for example "ScrollTextPopup".
        /// </summary>
        protected override string GetShaderName(Hashtable data) {
            if (type == Type.Scroll) {
                string shader = data.Get<string>("shader", "ScrollText");
                if (node.scene.type == Scene.Type.Popup)
                {
                    shader += "Popup";
                }
                return shader;
            }
            return base.GetShaderName(data);
        }

        protected override void CreateMesh(Hashtable data) {
            base.CreateMesh(data);
            // The content is scaled vertically by heightScale, so it is taller than the visible
            // window. For example, heightScale 3 makes it three times the window height.
            if (type == Type.Scroll) {
                Vector3[] vertices = mesh.vertices;

                for (int i = 0; i < vertices.Length; i++) {
                    vertices[i].y *= heightScale;
                }
                mesh.vertices = vertices;
            }
        }

        protected override void CreateColliderMesh() {
            // The heightScale stretch is applied only when the collider mesh is first built here.
            // An existing collider mesh goes to the base call without scaling.
            if (colliderMesh == null) {
                base.CreateColliderMesh();
                if (type == Type.Scroll) {
                    Vector3[] vertices = colliderMesh.vertices;

                    for (int i = 0; i < vertices.Length; i++) {
                        vertices[i].y *= heightScale;
                    }
                    colliderMesh.vertices = vertices;
                }
            } else {
                base.CreateColliderMesh();
            }
        }

        public override void Initialize(Hashtable data) {
            string t = data.Get<string>("type");
            // An unrecognised or missing type string leaves type at its current value, which
            // starts as Scroll.
            switch (t) {
                case "UIScroll":
                    type = Type.Scroll;
                    break;
                case "UIScrollPanel":
                    type = Type.ScrollPanel;
                    break;
                case "UIScrollButton":
                    type = Type.ScrollButton;
                    break;
            }
            width = data.GetFloat("width", 0.0f);
            height = data.GetFloat("height", 0.0f);
            // heightScale defaults to 1, which leaves the mesh unstretched and gives Reset a
            // scroll range of zero.
            heightScale = data.GetFloat("height_scale", 1.0f);

            base.Initialize(data);
        }

        public override void Reset() {
            base.Reset();

            if (type == Type.Scroll) {
                // scrollDist is half of the extra height in units of the window height. For
                // example, heightScale 3 and height 100 give scrollDist 1, minValue -100 and
                // maxValue 100. A heightScale of 1 or less gives 0, so minValue equals maxValue.
                float scrollDist = Mathf.Max(0, (heightScale - 1) / 2);
                this.minValue = -scrollDist * this.height;
                this.maxValue = scrollDist * this.height;

                foreach (Material material in MaterialsClone) {
                    // Starting the shader offset at minValue matches progress 0, which is reset
                    // below.
                    material.SetFloat("_Scroll", -scrollDist * this.height);
                    material.SetVector("_ScrollTextClipRect", new Vector4(-width / 2, -height / 2, width / 2, height / 2));
                }

                // Any earlier collider is replaced by a box the size of the visible window, so
                // hits cover only the shown area and not the stretched mesh.
                if (this.meshCollider != null) {
                    GameObject.Destroy(this.meshCollider);
                }
                this.meshCollider = this.gameObject.AddComponent<BoxCollider>();
                ((BoxCollider)this.meshCollider).size = new Vector3(width, height, 0.01f);
                ColliderReferenceCount = 1;

                UpdateScrollVisibility();
            }

            this.progress = 0f;
            this.speed = 0;
        }

        public void UpdateScrollVisibility() {
            if (this.scrollButton != null) {
                // The thumb's parent object is shown only when there is a non-zero range to
                // scroll.
                this.scrollButton.transform.parent.gameObject.SetActive(this.minValue != this.maxValue);
                if (this.scrollButton.parentScroll != null) {
                    this.scrollButton.parentScroll.node.Visible = true;
                    this.scrollButton.parentScroll.node.Opacity = 1;
                }
            }
        }

        public void SetProgress(float value) {
            progress = value;
            if (type == Type.Scroll) {
                // Values past either end move only half as far, giving a rubber-band effect. For
                // example, -0.4 becomes -0.2 and 1.4 becomes 1.2, while progress keeps the
                // unhalved value.
                if (value < 0) {
                    value = value / 2;
                } else if (value > 1) {
                    value = (value - 1) / 2 + 1;
                }
                float scrollValue = (maxValue - minValue) * value + minValue;
                foreach (Material material in MaterialsClone) {
                    material.SetFloat("_Scroll", scrollValue);
                }
                if (this.scrollButton != null) {
                    scrollButton.SetProgress(value);
                }
            } else if (type == Type.ScrollButton) {
                if (scrollPanel != null) {
                    float panelHeight = scrollPanel.height;
                    // The thumb sits at +panelHeight/2 for progress 0 and at -panelHeight/2 for
                    // progress 1, with the value clamped to that range.
                    this.node.transform.localPosition = new Vector3(0, panelHeight / 2 - panelHeight * Mathf.Clamp01(value), 0);
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData) {
            // No drag starts when minValue equals maxValue.
            if (this.minValue == this.maxValue) {
                return;
            }
            // The press point is stored in the parent's local space so OnDrag can measure movement
            // as a local offset.
            pressPosition = this.node.transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
            if (type == Type.Scroll) {
                pressProgress = progress;
                prevProgress = progress;
            }else if (type == Type.ScrollButton) {
                if (this.parentScroll != null) {
                    pressProgress = this.parentScroll.progress;
                    prevProgress = this.parentScroll.progress;
                }
            }
            scrolling = true;
        }

        public void OnDrag(PointerEventData eventData) {
            if (!scrolling || node.scene.sceneCamera == null) {
                return;
            }
            Vector3 position = this.node.transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
            Vector3 localPos = position - pressPosition;
            if (type == Type.Scroll) {
                // Dragging the content by the full range (maxValue - minValue) changes progress by
                // 1. It is not clamped, so overscroll can occur.
                float diff = localPos.y / (maxValue - minValue);
                SetProgress(pressProgress + diff);
            } else if (type == Type.ScrollButton) {
                if (this.parentScroll != null) {
                    // Dragging the thumb down by one panel height moves the scroll from 0 to 1.
                    // The result is clamped, so thumb drags never overscroll.
                    float diff = -localPos.y / this.scrollPanel.height;
                    parentScroll.SetProgress(Mathf.Clamp01(pressProgress + diff));
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData) {
            scrolling = false;
        }

        void Update() {
            if (type == Type.Scroll) {
                if (scrolling) {
                    // While the user drags, speed tracks a smoothed per-frame change in progress,
                    // which carries into the release.
                    speed = Mathf.Lerp(speed, this.progress - prevProgress, 0.5f);
                    prevProgress = this.progress;
                } else {
                    // After release, speed decays by 5% per frame. Past an end, a fraction of the
                    // overshoot equal to min(1, deltaTime×10) is removed each frame, about 17% at
                    // 60 fps, and speed is damped by a further 10%.
                    speed *= 0.95f;
                    float newProgress = this.progress + speed;
                    if (newProgress < 0) {
                        newProgress += -newProgress * Mathf.Clamp01(Time.deltaTime * 10);
                        speed *= 0.9f;
                    } else if (newProgress > 1) {
                        newProgress -= (newProgress - 1) * Mathf.Clamp01(Time.deltaTime * 10);
                        speed *= 0.9f;
                    }
                    if (newProgress != this.progress)
                    {
                        SetProgress(newProgress);
                    }

                    // Speeds below 0.001 snap to zero so the glide stops.
                    if (Mathf.Abs(speed) < 0.001f)
                    {
                        speed = 0;
                    }
                }
            }
        }
    }
}
