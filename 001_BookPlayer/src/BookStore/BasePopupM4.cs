/*
 * Animates a popup in and out. Show brings it to the front, fades the backdrop to full opacity and
 * slides the content up from below to the origin; Hide reverses this and then deactivates the
 * object. Input through the current EventSystem is switched off while each animation runs and
 * switched back on when it ends. The static windowIsActive flag is shared by every popup, and
 * onClose is a one-shot callback that is fired and cleared at the end of a hide.
 */
namespace BookStore
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using EVMETOR;

    public class BasePopupM4 : MonoBehaviour
    {
        private readonly Vector3 hidePosition = new Vector3(0, -2048);
        private readonly Vector3 showPosition = Vector3.zero;

        public CanvasGroup fadeScreen;
        public Transform content;
        public AudioClip popupSound;

        /// <summary>
        /// Shared by all instances: any Show sets it and any finished Hide clears it.
        /// </summary>
        public static bool windowIsActive = false;

        public Action onClose;

        private EventSystem eventSystem;

        #region Functions

        public void Show()
        {
            Show(null);
        }

        public virtual void Show(Action onComplete)
        {
            windowIsActive = true;
            if (eventSystem == null)
                eventSystem = EventSystem.current;
            if (eventSystem != null)
                eventSystem.enabled = false;
            // Only a hidden popup is reset to off-screen and transparent; showing one that is
            // already visible animates from where it currently is.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                content.transform.localPosition = hidePosition;
                fadeScreen.alpha = 0;
            }

            transform.SetAsLastSibling();
            // Cancelling the tweens tagged popup stops an interrupted Show or Hide from fighting
            // the new animation.
            Tween.Stop(content, "popup");
            Tween.Value(0.3f, 0).From(fadeScreen.alpha).To(1).OnUpdate((f) => fadeScreen.alpha = f).Target(content).Tags("popup").Start();
            Tween.Move(content, 0.3f, 0.1f).To(showPosition).OnComplete(() =>
            {
                if (eventSystem != null)
                    eventSystem.enabled = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }).Tags("popup").Start();
        }

        public void Hide()
        {
            Hide(() => { });
        }

        public virtual void Hide(Action onComplete)
        {
            // Hiding an inactive popup does nothing, so neither onComplete nor onClose runs.
            if (!gameObject.activeSelf)
            {
                return;
            }
            if (eventSystem == null)
                eventSystem = EventSystem.current;
            if (eventSystem != null)
                eventSystem.enabled = false;
            Tween.Stop(content, "popup");
            Tween.Value(0.3f, 0.1f).From(fadeScreen.alpha).To(0).OnUpdate((f) => fadeScreen.alpha = f).OnComplete(() =>
            {
                gameObject.SetActive(false);
                if (eventSystem != null)
                {
                    eventSystem.enabled = true;
                    // Dropping the cached EventSystem makes the next Show use whatever
                    // EventSystem.current is at that time.
                    eventSystem = null;
                }
                if (onComplete != null)
                {
                    onComplete();
                }
                if (onClose != null)
                {
                    onClose();
                }
                onClose = null;
                windowIsActive = false;
            }).Target(content).Tags("popup").Start();
            Tween.Move(content, 0.3f, 0).To(hidePosition).Tags("popup").Start();
        }

        #endregion
    }
}
