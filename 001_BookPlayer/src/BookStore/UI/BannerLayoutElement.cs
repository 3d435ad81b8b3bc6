/*
 * Moves the banner area and fades it as the layout element moves. Its top offset is half the
 * element's y position, and it fades out fully once y reaches 390. For example, y = 195 gives
 * offsetMax.y = -97.5 and alpha 0.5, while any y of 390 or more gives alpha 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class BannerLayoutElement : SpringLayoutElement
    {
        public RectTransform scrollContent;
        public RectTransform bannersContent;
        public CanvasGroup bannersCanvas;

        void OnEnable()
        {
            UpdatePosition();
        }

        public override void UpdatePosition()
        {
            var trans = (RectTransform)transform;

            float bannerMargin = trans.anchoredPosition.y * 0.5f;

            bannersContent.offsetMax = new Vector2(0, bannerMargin * -1);

            bannersCanvas.alpha = 1 - Mathf.Clamp01(trans.anchoredPosition.y / 390);
        }
    }
}
