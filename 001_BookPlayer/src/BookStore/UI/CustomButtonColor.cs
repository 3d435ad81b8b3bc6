/*
 * Button that shows press feedback by tinting a list of images and texts between a normal and a
 * pressed color. One value from 0 to 1 drives every entry through SetImagesLerp, with 0 giving the
 * normal color and 1 the pressed color. A press tweens that value toward 1 over pressTime and a
 * release toward 0 over releaseTime. Enabling snaps it to 0. Clicks invoke onClick and play
 * clickSound through audioTarget when set, else through this component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BookStore.UI
{
    public class CustomButtonColor : MonoBehaviour, IPointerUpHandler, IPointerClickHandler, IPointerDownHandler
    {
        [Serializable]
        public class ButtonImage
        {
            /// <summary>
            /// When assigned, its normal and pressed colors replace colorNormal and colorPressed
            /// for this entry.
            /// </summary>
            public CustomButtonColorTemplate prefabColor;

            public Image image;

            public Text text;

            public Color colorNormal = Color.white;

            public Color colorPressed = Color.gray;

            /// <summary>
            /// Color.Lerp clamps f; with white and gray, f = 0.5 gives (0.75, 0.75, 0.75, 1),
            /// applied to the image and the text alike.
            /// </summary>
            public void SetColorLerp(float f)
            {
                Color color;
                if (prefabColor != null)
                {
                    color = Color.Lerp(prefabColor.normal, prefabColor.pressed, f);
                }
                else
                {
                    color = Color.Lerp(colorNormal, colorPressed, f);
                }
                if (image != null)
                {
                    image.color = color;
                }
                if (text != null)
                {
                    text.color = color;
                }
            }
        }

        public ButtonImage[] images;

        public UnityEvent onClick;

        public UnityEvent onPointerUp;

        public UnityEvent onPointerDown;

        public AudioClip clickSound;

        public float volume = 1f;

        public MonoBehaviour audioTarget;

        private float pressTime = 0.0125f;

        private float releaseTime = 0.1f;

        /// <summary>
        /// Handles to the latest press and release tweens, kept so OnDisable can stop them.
        /// </summary>
        private Tween.Base downTween;

        private Tween.Base upTween;

        void OnEnable()
        {
            // Resets every entry to its normal color on enable, so a button disabled while pressed
            // does not come back tinted.
            SetImagesLerp(0f);
        }

        void OnDisable()
        {
            if (downTween != null)
            {
                downTween.Stop();
                downTween = null;
            }
            if (upTween != null)
            {
                upTween.Stop();
                upTween = null;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (onPointerDown != null)
            {
                onPointerDown.Invoke();
            }
            downTween = Tween.Value(pressTime, 0f).To(1f).OnUpdate(f =>
            {
                SetImagesLerp(f);
            }).Start();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (onPointerUp != null)
            {
                onPointerUp.Invoke();
            }
            upTween = Tween.Value(releaseTime, 0f).To(0f).OnUpdate(f =>
            {
                SetImagesLerp(f);
            }).Start();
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

        private void SetImagesLerp(float f)
        {
            // Does nothing when images is unassigned; otherwise every entry gets the same f.
            if (images != null)
            {
                foreach (var image in images)
                {
                    image.SetColorLerp(f);
                }
            }
        }
    }
}
