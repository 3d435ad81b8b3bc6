/*
 * Shows one timed text popup that slides in from the top or bottom of its parent and fades in,
 * then hides after a delay or when Hide is called. SetOptions sizes and styles it first, since
 * Show places the bottom popup using the height it stores. Show and Hide both stop this object's
 * tweens, so a new Show cancels a pending auto-hide.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer {
    public class Hint : MonoBehaviour {

        public enum Position
        {
            Top,
            Bottom
        }

        public Text text;
        public Font[] fonts;
        public GameObject border;

        private Position position;
        private Action onHide;
        private float width;
        private float height;

        public void SetOptions(int width, int height, Color32 color, string font, int fontSize, bool border)
        {

            //check bounds
            width = Mathf.Clamp(width, 0, 100);
            height = Mathf.Clamp(height, 0, 100);
            
            this.text.color = color;
            // Font sizes are scaled by 2.25, so 40 becomes 90, and the same value caps best-fit
            // resizing.
            this.text.fontSize = Mathf.RoundToInt(fontSize * 2.25f);
            this.text.resizeTextMaxSize = Mathf.RoundToInt(fontSize * 2.25f);
            
            if (font != null)
            {
                // Names match ignoring case, and no match leaves the font null so the first font
                // is used; a null name keeps the current font.
                this.text.font = System.Array.Find(this.fonts, (f)=> f.name.ToLower() == font.ToLower());
            }

            if (this.text.font == null)
            {
                //set default font
                this.text.font = this.fonts[0];
            }

            this.border.SetActive(border);
            
            if (width == 0)
            {
                width = 50;
            }
            if (height == 0)
            {
                height = 10;
            }

            //screen size
            RectTransform rt = (RectTransform)this.transform;
            Vector3[] screenCorners = new Vector3[4];
            ((RectTransform)rt.parent).GetWorldCorners(screenCorners);
            float screenHeight = screenCorners[1].y - screenCorners[0].y;

            // Sizes come from the parent's world height, with the width measured against a 16:9
            // frame and doubled: at height 1000, 50 by 10 gives 1777.8 by 200.
            this.width = 2*width*(16*screenHeight/9) / 100.0f;
            this.height = 2*height*screenHeight/ 100f;

            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.width);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.height);
        }

        public void Show(Position position, string text, float time, Action onHide = null) {

            // A hint shown over another calls the earlier onHide first, so each caller is told
            // exactly once. It is cleared before the call, as in Hide.
            Action previous = this.onHide;
            this.onHide = null;
            if (previous != null)
            {
                previous();
            }

            this.position = position;
            this.text.text = text;

            this.onHide = onHide;

            Tween.Stop(this);

            //resize popup
            RectTransform trans = (RectTransform)this.transform;

            CanvasGroup group = this.GetComponent<CanvasGroup>();
            // A hidden hint fades in from zero; a visible one continues from its current alpha.
            if (!this.gameObject.activeSelf)
            {
                group.alpha = 0;
            }

            this.gameObject.SetActive(true);

            if (position == Position.Top)
            {
                trans.anchoredPosition = new Vector2(0, 1250);
                Tween.Move(this, 0.5f, 0).ToY(-100).Anchored.Ease(Tween.Ease.easeOutQuart).Start();
            }
            else
            {
                trans.anchoredPosition = new Vector2(0, -1600);
                // The bottom target rises by the height stored in SetOptions.
                Tween.Move(this, 0.5f, 0).ToY(-1436 + height).Anchored.Ease(Tween.Ease.easeOutQuart).Start();
            }

            Tween.Value(0.25f, 0f).From(group.alpha).To(1).OnUpdate(delegate (float f)
            {
                group.alpha = f;
            }).Target(this).OnComplete(delegate ()
            {
                // The hide timer starts only after the fade-in finishes; a time of zero or less
                // keeps the hint up until Hide is called.
                if (time > 0)
                {
                    Tween.Delay(time, ()=> {
                        Hide();
                    }).Target(this).Start();
                }
            }).Target(this).Start();
        }

        public void Hide()
        {

            // The callback is taken and cleared first, so a Show it triggers cannot fire it a
            // second time.
            Action callback = onHide;
            onHide = null;

			NDebug.Log("Hide hint! " + position);

			Tween.Stop(this);

            //fade out
            CanvasGroup group = this.GetComponent<CanvasGroup>();
            if (this.gameObject != null)
            {
                if (this.position == Position.Top)
                {
                    // The hint is moved off screen and its alpha set to zero, so the next Show
                    // starts invisible.
                    this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, 150);
                }
                else if (this.position == Position.Bottom) {
                    this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, -2000);
                }
                if (group != null)
                {
                    group.alpha = 0f;
                }
                this.gameObject.SetActive(false);
            }

            // The callback runs last, so its handler can show a new hint on the now-hidden object.
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Editor menu tests that wait one second before showing or hiding a sample hint.
        /// </summary>
        [ContextMenu("Show Top")]
        public void ShowTop()
        {

            //show
            Tween.Delay(1.0f, () => {

                SetOptions(50, 20, Color.blue, null, 40, true);
                Show(Position.Top, "Text", 30f, null);
            }).Start();

        }

        [ContextMenu("Show Bottom")]
        public void ShowBottom()
        {

            //show
            Tween.Delay(1.0f, () => {

                SetOptions(50, 20, Color.blue, null, 40, true);
                Show(Position.Bottom, "Text", 30f, null);
            }).Start();

        }

        [ContextMenu("Hide")]
        public void HideHint()
        {

            Tween.Delay(1.0f, () => {

                Hide();

            }).Start();

        }
    }

}
