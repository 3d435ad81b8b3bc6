/*
 * Radial progress indicator that sets an Image fillAmount and can show a percentage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class CustomProgressBarCircle : MonoBehaviour
    {
        public Text text;

        public Image fill;

        private float progress;

        public float Progress
        {
            get { return progress; }
            set
            {
                progress = Mathf.Clamp01(value);
                fill.fillAmount = progress;
                if (text != null)
                {
                    // Floored and capped at 99, so progress 1 still shows 99; the % sign uses a
                    // smaller rich-text size.
                    text.text = string.Format("{0}<size=45>%</size> ", Mathf.Clamp(Mathf.FloorToInt(progress * 100f), 0, 99));
                }
            }
        }
    }
}
