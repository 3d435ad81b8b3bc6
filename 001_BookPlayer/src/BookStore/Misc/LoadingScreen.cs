/*
 * Shows a modal loading overlay that disables the current EventSystem while visible. Show and Hide
 * fade a CanvasGroup in or out, or just toggle the object when no CanvasGroup is set.
 * visibleCounter and fadingOut track whether the screen is up and whether a fade-out is running.
 * While the object is enabled, it loops a dot animation and swings the two hands. A fade-out
 * reaching zero is what deactivates the object, restores input and lowers the counter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BookStore.Misc
{
    public class LoadingScreen : MonoBehaviour
    {
        /// <summary>
        /// Picks the dot loop OnEnable starts; none starts no dot animation.
        /// </summary>
        public enum AnimationType
        {
            Scale,
            Rotate,
            Alpha,
            none
        }

        public Image[] dots;
        public CanvasGroup canvasGroup;

        /// <summary>
        /// Length in seconds of one dot animation cycle.
        /// </summary>
        public float animationTime = 1f;
        public AnimationType animationType;

        public Transform leftGnomeHand;
        public Transform rightGnomeHand;
        public ProgressBar progressBar;

        /// <summary>
        /// Kept so OnEnable and OnDisable can stop the running dot loop.
        /// </summary>
        private Tween.Base animationTween;
        /// <summary>
        /// The EventSystem that Show disabled; it is re-enabled and cleared when the screen
        /// finishes hiding.
        /// </summary>
        private EventSystem eventSystem;
        /// <summary>
        /// Only 0 or 1, because Show raises it only from 0 and a finished hide lowers it.
        /// </summary>
        private int visibleCounter;
        /// <summary>
        /// True while a fade to zero runs, letting a Show reverse it.
        /// </summary>
        private bool fadingOut;

        /// <summary>
        /// A repeated Show while already visible calls onComplete at once; during a fade-out it fades
        /// back in and calls onComplete when shown. The counter never goes above 1, so one Hide closes
        /// the screen after any number of Shows.
        /// </summary>
        public void Show(Action onComplete = null)
        {
            if (visibleCounter > 0)
            {
                if (fadingOut && canvasGroup != null)
                {
                    FadeCanvas(1, onComplete);
                    return;
                }
                if (onComplete != null)
                    onComplete();
                return;
            }
            visibleCounter++;

            // The captured reference is the one re-enabled later, even if EventSystem.current
            // changes meanwhile.
            if (EventSystem.current != null)
            {
                eventSystem = EventSystem.current;
                if (eventSystem != null)
                    eventSystem.enabled = false;
            }

            if (canvasGroup == null)
            {
                gameObject.SetActive(true);

                if (onComplete != null)
                    onComplete();
            }
            else
            {
                // Alpha is reset to zero only when the object was inactive; an already active
                // screen fades in from its current alpha.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    canvasGroup.alpha = 0f;
                }
                FadeCanvas(1, onComplete);
            }
        }

        public void Hide(float time = 0.25f, float delay = 0f)
        {
            // Returns only when the counter is zero and the object is inactive, so an active
            // screen with a zero counter still gets hidden.
            if (visibleCounter <= 0 && !gameObject.activeInHierarchy)
                return;

            if (canvasGroup == null)
            {
                gameObject.SetActive(false);

                if (eventSystem != null)
                {
                    eventSystem.enabled = true;
                    eventSystem = null;
                }

                if (visibleCounter > 0)
                    visibleCounter--;
            }
            else {
                // With a CanvasGroup, the counter and input are restored by the fade's completion,
                // not here.
                if (gameObject.activeSelf)
                    FadeCanvas(0, null, time, delay);
            }
        }

        /// <summary>
        /// Activation by Show triggers this, restarting the loops each time the screen appears.
        /// </summary>
        void OnEnable()
        {
            if (animationTween != null)
                animationTween.Stop();

            if (animationType == AnimationType.Rotate)
            {
                // Turns every dot together from 0 to 360 degrees per cycle; the negated angle runs
                // clockwise.
                animationTween = Tween.Value(animationTime).From(0).To(360)
                    .OnUpdate(f => {
                        for (int i = 0; i < dots.Length; i++)
                            dots[i].transform.localEulerAngles = new Vector3(0, 0, -f);
                    }).Loop.Ease(Tween.Ease.linear).Start();
            }
            else if (animationType == AnimationType.Scale)
            {
                animationTween = Tween.Value(animationTime).OnUpdate(f => {
                        for (int i = 0; i < dots.Length; i++) {
                            // i/dots.Length spreads the dots over one cosine period, so with four
                            // dots, dot 0 and dot 2 are half a period apart: when dot 0 has d = 1,
                            // dot 2 has d = 0.
                            float d = Mathf.Cos((f + (float)i / dots.Length) * Mathf.PI * 2) / 2 + 0.5f;
                            // Opacity
                            var tempColor = dots[i].color;
                            // Maps d from 0..1 to an alpha of 0.25..1, so no dot fully vanishes.
                            tempColor.a = d * 0.75f + 0.25f;
                            dots[i].color = tempColor;

                            // Scale
                            d = d * 0.75f + 0.5f;
                            // d from 0..1 becomes a scale of 0.5..1.25.
                            dots[i].transform.localScale = new Vector3(d, d, 1);
                        }
                }).Loop.Start();
            }
            else if (animationType == AnimationType.Alpha)
            {
                animationTween = Tween.Value(animationTime).OnUpdate(f => {
                    for (int i = 0; i < dots.Length; i++) {
                        float d = Mathf.Cos((f + (float)i / dots.Length) * Mathf.PI * 2) / 2 + 0.5f;
                        // Opacity
                        var tempColor = dots[i].color;
                        tempColor.a = d * 0.75f + 0.25f;
                        dots[i].color = tempColor;
                    }
                }).Loop.Start();
            }

            // The hands swing between 36 and -8 degrees in opposite directions with mirrored
            // eases, ping-ponging forever.
            if (leftGnomeHand != null) {
                Tween.Rotate(leftGnomeHand, 0.5f).DisableAngleFixing
                    .FromZ(36).ToZ(-8).Local.PingPong.Loop.Ease(Tween.Ease.easeInQuart).Start();
            }
            if (rightGnomeHand != null) {
                Tween.Rotate(rightGnomeHand, 0.5f).DisableAngleFixing
                    .FromZ(-8).ToZ(36).Local.PingPong.Loop.Ease(Tween.Ease.easeOutQuart).Start();
            }
        }

        /// <summary>
        /// Stops every loop so nothing animates while the screen is hidden.
        /// </summary>
        void OnDisable()
        {
            if (animationTween != null)
            {
                animationTween.Stop();
                animationTween = null;
            }

            Tween.Stop(leftGnomeHand);
            Tween.Stop(rightGnomeHand);
        }

        /// <summary>
        /// Stopping the tagged opacity fade lets a new fade take over from the current alpha in
        /// either direction.
        /// </summary>
        private void FadeCanvas(float targetOpacity, Action onComplete = null, float time = 0.25f, float delay = 0f)
        {
            Tween.Stop(this, "opacity");
            fadingOut = targetOpacity == 0;

            Tween.Value(time, delay).From(canvasGroup.alpha).To(targetOpacity)
                .OnUpdate(f => {
                    canvasGroup.alpha = f;
                }).OnComplete(() => {
                    // Only a fade to zero deactivates the object, restores input and lowers the
                    // counter, and it does so before onComplete runs.
                    if (targetOpacity == 0) {
                        fadingOut = false;
                        gameObject.SetActive(false);

                        if (eventSystem != null) {
                            eventSystem.enabled = true;
                            eventSystem = null;
                        }

                        if (visibleCounter > 0)
                            visibleCounter--;
                    }

                    if (onComplete != null)
                        onComplete();
                }).Target(this).Tags("opacity").Start();
        }
    }
}
