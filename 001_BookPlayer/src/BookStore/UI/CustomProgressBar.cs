/*
 * Horizontal progress bar that widens a fill rect across the background and can show a whole
 * percentage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class CustomProgressBar : MonoBehaviour
    {
        public RectTransform bgTransform;

        public RectTransform progressTransform;

        public Text text;

        public float minWidth;

        private float width;

        private float progress;

        public float Progress
        {
            get { return progress; }
            set
            {
                progress = Mathf.Clamp01(value);
                var size = progressTransform.sizeDelta;
                // Linear from minWidth at 0 to the background width at 1: minWidth 20, background
                // 220, progress 0.5 gives 120.
                size.x = Mathf.Max(minWidth, minWidth + (bgTransform.rect.width - minWidth) * progress);
                progressTransform.sizeDelta = size;
                if (text != null)
                {
                    // Floored, so 0.999 shows 99%.
                    text.text = string.Format("{0}%", Mathf.FloorToInt(progress * 100f));
                }
            }
        }
    }
}
