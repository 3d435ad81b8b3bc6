using System;
using UnityEngine;

namespace BookStore.EVMETOR
{
    /// <summary>
    /// Overlay that fades in or out over 0.2 s and is drawn in front of its siblings.
    /// </summary>
    public class Loading : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        private Tween.Base tween;

        private bool hiding;

        public void Show(Action onComplete = null)
        {
            // Showing while already active and not fading out does nothing, and onComplete is not called.
            if (gameObject.activeSelf && !hiding)
            {
                return;
            }
            if (tween != null)
            {
                tween.Stop();
            }
            hiding = false;
            // Making it the last sibling draws it above the other siblings.
            transform.SetAsLastSibling();
            gameObject.SetActive(true);
            canvasGroup.alpha = 0f;
            tween = Tween.Value(0.2f, 0f).From(0f).To(1f).OnUpdate(f =>
            {
                canvasGroup.alpha = f;
            }).OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }).Start();
        }

        public void Hide(Action onComplete = null)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            if (tween != null)
            {
                tween.Stop();
            }
            hiding = true;
            // The fade starts from the current alpha, so hiding during a fade-in does not jump.
            tween = Tween.Value(0.2f, 0f).From(canvasGroup.alpha).To(0f).OnUpdate(f =>
            {
                canvasGroup.alpha = f;
            }).OnComplete(() =>
            {
                // The object is deactivated only after the fade ends; a Show during the
                // fade-out stops this fade and fades in again.
                hiding = false;
                gameObject.SetActive(false);
                if (onComplete != null)
                {
                    onComplete();
                }
            }).Start();
        }
    }
}
