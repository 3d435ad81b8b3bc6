/*
 * Offsets a node from its configured position so that it sits against a chosen screen side inside
 * the safe area. Initialize reads the side, the zoom and the safe-area flag. UpdatePosition
 * recomputes the position on Reset, on enable, on each orientation change, and whenever the device
 * safe area differs from the cached one. Each recompute starts again from the node's stored
 * position, so offsets never add up across calls.
 */
using UnityEngine;

namespace BookPlayer.Components
{
    public class AnchorComponent : BaseComponent
    {
        /// <summary>
        /// Screen edge to anchor to: "left", "right", "top" or "bottom". Null turns positioning
        /// off.
        /// </summary>
        private string side;
        /// <summary>
        /// Multiplier for the aspect compensation. Zero turns positioning off entirely, while the
        /// safe-area offset itself is not scaled by it.
        /// </summary>
        private float zoom;

        #region Default param values
        public bool safeAreaEnabled;
        #endregion

        #region Public intern param
        /// <summary>
        /// Rect last used for positioning. Update compares it with the live safe area to detect
        /// changes.
        /// </summary>
        public Rect safeArea;
        #endregion

        #region Initialize function

        public static Rect GetSafeArea()
        {
            return Screen.safeArea;
        }

        public override void Initialize(System.Collections.Hashtable data)
        {
            base.Initialize(data);

            this.side = data.Get<string>("side", null);
            this.zoom = data.GetFloat("zoom", 0f);
            if (!data.ContainsKey("safe_area"))
            {
                // Without an explicit flag, only HUD scenes respect the safe area.
                safeAreaEnabled = (node.scene.type == Scene.Type.HUD);
            }
            else
            {
                safeAreaEnabled = data.Get<bool>("safe_area", false);
            }
        }


        public override void Reset()
        {
            base.Reset();

            if (node.scene.sceneCamera != null)
            {
                UpdatePosition(node.scene.sceneCamera.screenOrientation);
            }
        }
        #endregion

        #region MonoBehaviour

        private void OnEnable()
        {
            if (node.scene.sceneCamera != null)
            {
                // Pairs with the unsubscribe in OnDisable, so disabled anchors stop reacting to
                // rotation.
                node.player.screenOrientationManager.onOrientationChange += UpdatePosition;
                UpdatePosition(node.player.screenOrientationManager.Orientation);
            }
        }

        private void OnDisable()
        {
            if (node.scene.sceneCamera != null)
            {
                node.player.screenOrientationManager.onOrientationChange -= UpdatePosition;
            }
        }

        private void Update() {
            // Polls every frame because the safe area can change without an orientation event. The
            // same gates as in UpdatePosition skip recomputes that would do nothing.
            if (safeAreaEnabled
                && zoom != 0f
                && side != null
                && safeArea != GetSafeArea()
                && node.scene.sceneCamera != null)
            {
                UpdatePosition(node.player.screenOrientationManager.Orientation);
            }
        }

        #endregion

        private void UpdatePosition(ScreenOrientationManager.ScreenOrientation orientation)
        {
            if (side == null)
            {
                return;
            }

            if (side != null && zoom != 0f)
            {
                if (safeAreaEnabled)
                {
                    safeArea = GetSafeArea();
                }
                else
                {
                    // With the safe area ignored, the full-screen rect makes offsetSafeArea zero
                    // for every side.
                    safeArea = new Rect(0, 0, Screen.width, Screen.height);
                }

                Vector3 offsetCompensation = Vector3.zero;

                // Compensation. We act as the Safe Area is as big as the iPhone X one
                if(orientation == ScreenOrientationManager.ScreenOrientation.Landscape)
                {
                    float longSize = Mathf.Max(safeArea.width, safeArea.height);
                    float shortSize = Mathf.Min(safeArea.width, safeArea.height);
                    // Zero when the long/short ratio equals the constant. For example, a 2340x1080
                    // area gives 26 * (1 - 2.1667 / 1.7778) = -5.69, which is then scaled by the
                    // parent's world scale.
                    float newWidth = 26f * (1f - longSize / shortSize / 1.7777778f);
                    offsetCompensation.x += newWidth * transform.parent.lossyScale.x;
                }
                else
                {
                    float shortSize = Mathf.Min(safeArea.width, safeArea.height);
                    float longSize = Mathf.Max(safeArea.width, safeArea.height);
                    float newHeight = -26f * (1f - longSize / shortSize / 1.7777778f);
                    // Portrait uses the y axis with the opposite sign, and the parent's x scale is
                    // applied to this axis too.
                    offsetCompensation.y += newHeight * transform.parent.lossyScale.x;
                }


                Vector3 offsetSafeArea = Vector3.zero;
                if (node.scene.sceneCamera != null && node.scene.sceneCamera.renderCamera != null)
                {
                    // Each case keeps only the compensation axis that matches its side, and flips
                    // its sign for right and bottom so the shift mirrors across the screen.
                    // offsetSafeArea is the world-space gap between the screen edge and the
                    // safe-area edge. An unknown side leaves offsetSafeArea zero and keeps both
                    // compensation axes.
                    switch (side)
                    {
                        case "left":
                            // Positive when the safe area starts inside the left edge, which moves
                            // the node right into it.
                            offsetSafeArea.x = (node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(safeArea.xMin, 0)) - node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(Vector2.zero)).x;
                            offsetCompensation.y = 0f;
                            break;
                        case "right":
                            // Negative when the safe area ends before the right screen edge, which
                            // moves the node left.
                            offsetSafeArea.x = (node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(safeArea.xMax, 0)) - node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(Screen.width, 0))).x;
                            offsetCompensation.y = 0f;
                            offsetCompensation.x = -offsetCompensation.x;
                            break;
                        case "top":
                            offsetSafeArea.y = (node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(0, safeArea.yMax)) - node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(0, Screen.height))).y;
                            offsetCompensation.x = 0f;
                            break;
                        case "bottom":
                            offsetSafeArea.y = (node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(0, safeArea.yMin)) - node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(Vector2.zero)).y;
                            offsetCompensation.x = 0f;
                            offsetCompensation.y = -offsetCompensation.y;
                            break;
                    }
                }

                // Restarting from the configured position stops repeated calls from stacking
                // offsets.
                node.transform.localPosition = node.data.Get<Vector3>("position", Vector3.zero);
                node.transform.position = node.transform.position + (offsetCompensation * zoom) + offsetSafeArea;
            }
        }
    }
}
