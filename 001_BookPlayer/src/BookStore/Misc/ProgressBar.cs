using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.Misc
{
    public class ProgressBar : MonoBehaviour
    {
        public Slider progressSlider;
        public Text progressText;

        public float showMinProgress = 0.1f;

        private float progress;

        /// <summary>
        /// The fade starts from the shown value, so a call in the middle of a tween goes on
        /// smoothly from where it was.
        /// </summary>
        public void SetProgress(float to, Action onComplete = null, float time = 0.5f)
        {
            Tween.Stop(this);
            // The second argument is the delay, and here it is zero, so the bar moves at once.
            Tween.Value(time, 0f).From(progress).To(to).OnUpdate(f => {
                progress = f;
                progressText.text = Mathf.FloorToInt(progress * 100f).ToString() + "%";
                // The bar never drops below showMinProgress, so it stays visible at 0%, while the
                // text still reads 0%.
                progressSlider.value = Mathf.Max(showMinProgress, progress);
            }).OnComplete(onComplete).Target(this).Start();
        }
    }
}
