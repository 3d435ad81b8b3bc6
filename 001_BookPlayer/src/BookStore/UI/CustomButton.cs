/*
 * Button with optional press feedback. On press it can tween the object's scale to scaleFactor and
 * fade in the pressed overlay. On release it tweens back to scale 1 and fades the overlay out,
 * deactivating it at the end. A click invokes onClick and plays clickSound through audioTarget
 * when set, else through this component. Disabling stops the stored tweens and resets scale, so a
 * button disabled mid-press is not left shrunk.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BookStore.UI
{
    public class CustomButton : MonoBehaviour, IPointerUpHandler, IPointerClickHandler, IPointerDownHandler
    {
        public bool scale;

        public bool scaleOnClick;

        /// <summary>
        /// Used for both scale arguments while pressed when scale is true; 0.9 means 90% of normal
        /// size.
        /// </summary>
        public float scaleFactor = 0.9f;

        public CanvasGroup pressed;

        public UnityEvent onClick;

        public UnityEvent onPointerUp;

        public UnityEvent onPointerDown;

        public AudioClip clickSound;

        public float volume = 1f;

        public MonoBehaviour audioTarget;

        /// <summary>
        /// Durations passed to the press and release tweens; they are fixed in code, not set in the
        /// inspector.
        /// </summary>
        private float pressTime = 0.0125f;

        private float releaseTime = 0.1f;

        private Tween.Base scaleTween;

        private Tween.Base delayTween;

        /// <summary>
        /// The overlay starts hidden and transparent each time the button is enabled.
        /// </summary>
        void OnEnable()
        {
            if (pressed != null)
            {
                pressed.alpha = 0;
                pressed.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Stops the stored tweens so they no longer write to this object; the overlay fades are
        /// not stored and are not stopped here.
        /// </summary>
        void OnDisable()
        {
            if (scaleTween != null)
            {
                scaleTween.Stop();
                scaleTween = null;
            }
            if (delayTween != null)
            {
                delayTween.Stop();
                delayTween = null;
            }
            if (scale)
            {
                transform.localScale = Vector3.one;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (onPointerDown != null)
            {
                onPointerDown.Invoke();
            }
            if (scale)
            {
                scaleTween = (Tween.Scale(transform, pressTime).To(scaleFactor, scaleFactor)).Start();
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(true);
                // Fades the overlay alpha toward 1; the overlay stays active afterwards until
                // release.
                Tween.Value(pressTime, 0f).To(1f).OnUpdate(f => { pressed.alpha = f; }).OnComplete(() =>
                {
                    pressed.gameObject.SetActive(true);
                }).Start();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (onPointerUp != null)
            {
                onPointerUp.Invoke();
            }
            if (scale)
            {
                scaleTween = Tween.Scale(transform, releaseTime).To(1f, 1f).Start();
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(true);
                // Fades the overlay out, then deactivates it once the fade completes.
                Tween.Value(releaseTime, 0f).To(0f).OnUpdate(f => { pressed.alpha = f; }).OnComplete(() =>
                {
                    pressed.gameObject.SetActive(false);
                }).Start();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick.Invoke();
            }
            if (clickSound != null)
            {
                if (audioTarget != null)
                {
                    audioTarget.PlaySound(clickSound, volume);
                }
                else
                {
                    this.PlaySound(clickSound, volume);
                }
            }
        }
    }
}
