/*
 * Tab switcher driven by a toggle group, where each tab pairs a toggle with a content panel and
 * four UnityEvents. SetTabNow switches immediately without animation and is used for the default
 * tab in Start. Turning on a toggle instead leads to SetActiveTab, which moves the old panel out
 * and then slides and fades the new one in. currentTab holds the shown index and is -1 before the
 * first switch. Input is blocked through the EventSystem while an animated switch runs.
 */
using System;
using Bradevia.ExtendedForm.Bind;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BookStore
{
    public class Tabs : MonoBehaviour
    {
        [Serializable]
        public class Tab
        {
            public Toggle button;
            public RectTransform content;
            public CanvasGroup canvasGroup;
            public UnityEvent beginShow;
            public UnityEvent completeShow;
            public UnityEvent beginHide;
            public UnityEvent completeHide;
        }

        public ToggleGroup group;
        public Tab[] tabs;
        public int defaultTab;
        public float deltaX = 1024f;
        public AudioClip swipeSound;

        /// <summary>
        /// A value of -1 means no tab has been shown yet, so SetActiveTab shows the new tab without
        /// a hide step.
        /// </summary>
        int currentTab = -1;

        public int CurrentTab
        {
            get
            {
                return currentTab;
            }
        }

        void Start()
        {
            foreach (var tb in tabs)
            {
                if (tb.button != null)
                {
                    // Every toggle change comes back here, but only the toggle being turned on is
                    // acted on.
                    tb.button.onValueChanged.AddListener(OnChangedToggle);
                }
            }
            SetTabNow(defaultTab);
        }

        public void OnChangedToggle(bool isChecked)
        {
            if (isChecked)
            {
                var btnActive = group.GetActive();
                // Finds the tab whose toggle the group reports as active. FindIndex gives -1 when
                // none matches, and SetActiveTab ignores that value.
                var index = Array.FindIndex(tabs, (tb) =>
                        {
                            return tb.button == btnActive;
                        });
                SetActiveTab(index);
            }
        }

        public void SetTabNow(int index)
        {
            if (currentTab == index)
                return;
            // Set before the toggles change, so their listener finds the tab current and does not
            // start the animated switch.
            currentTab = index;
            int i = 0;
            foreach (var tb in tabs)
            {
                // Every panel is reset to the origin, which undoes any offset left over from a
                // slide.
                tb.content.transform.localPosition = Vector3.zero;
                if (tb.button != null)
                {
                    tb.button.isOn = i == index;
                }
                if (i == index)
                {
                    // beginShow and completeShow fire back to back for the chosen tab, and no hide
                    // events fire for the other tabs.
                    if (tb.beginShow != null)
                        tb.beginShow.Invoke();
                    if (tb.completeShow != null)
                        tb.completeShow.Invoke();
                    tb.content.gameObject.SetActive(true);
                }
                else
                {
                    tb.content.gameObject.SetActive(false);
                }
                i++;
            }
        }

        /// <summary>
        /// Only moves the toggles. Setting isOn raises onValueChanged, so the toggle that turns on
        /// leads through OnChangedToggle to an animated SetActiveTab.
        /// </summary>
        public void SetTabToogle(int index)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                var tb = tabs[i];
                if (tb.button != null)
                {
                    tb.button.isOn = i == index;
                }
            }
        }

        public void SetActiveTab(int index)
        {
            if (currentTab == index)
                return;
            if (index < 0 || index >= tabs.Length)
                return;

            // The EventSystem is disabled so no input arrives mid-animation. It is re-enabled only
            // when the show tween completes.
            var es = UnityEngine.EventSystems.EventSystem.current;
            if (es != null)
                es.enabled = false;

            var tabShow = tabs[index];
            // The new panel is activated fully transparent, so it does not flash before its slide
            // starts.
            if (tabShow.canvasGroup != null)
            {
                tabShow.canvasGroup.alpha = 0f;
                tabShow.content.gameObject.SetActive(true);
            }
            var show = new Action(delegate
                {
                    int oldTab = currentTab;
                    // currentTab changes only here, when the show step begins, so it keeps the old
                    // index for the whole hide animation.
                    currentTab = index;

                    var c = tabShow.content;
                    c.gameObject.SetActive(true);
                    c.localPosition = new Vector3(deltaX, 0f);

                    if (swipeSound != null)
                        this.PlaySound(swipeSound, 1f);

                    // The offset runs from deltaX back to 0 while alpha rises as 1 - f. With
                    // deltaX 1024, f = 0.5 puts the panel at 512 with alpha 0.5.
                    Tween.Value(0.3f, 0.05f).From(1f).To(0f).OnUpdate((f) =>
                        {
                            c.anchoredPosition = new Vector3(f * deltaX, 0f);
                            if (tabShow.canvasGroup != null)
                                tabShow.canvasGroup.alpha = 1f - f;
                        }).OnComplete(() =>
                            {
                                if (tabShow.completeShow != null)
                                    tabShow.completeShow.Invoke();
                                
                                // The old tab's completeHide fires only after the new tab's
                                // completeShow.
                                if (oldTab >= 0)
                                    if (tabs[oldTab].completeHide != null)
                                        tabs[oldTab].completeHide.Invoke();

                                if (es != null)
                                    es.enabled = true;
                            }).Ease(Tween.Ease.easeOutQuart).RealTime.Start();
                });
            
            if (tabs[index].beginShow != null)
                tabs[index].beginShow.Invoke();
            // If a tab is already shown, its beginHide fires, its panel moves by f * deltaX and
            // fades as 1 - f, and show runs after the panel is deactivated. If no tab is shown
            // yet, show runs at once.
            if (currentTab >= 0)
            {
                var tabHide = tabs[currentTab];
                if (tabHide.beginHide != null)
                    tabHide.beginHide.Invoke();
                var c = tabs[currentTab].content;

                if (swipeSound != null)
                    this.PlaySound(swipeSound, 1f);
                
                Tween.Value(0.3f, 0.012f).OnUpdate((f) =>
                    {
                        c.localPosition = new Vector3(f * deltaX, 0f);
                        if (tabHide.canvasGroup != null)
                            tabHide.canvasGroup.alpha = 1f - f;
                    }).OnComplete(() =>
                        {
                            c.gameObject.SetActive(false);
                            show();
                        }).Ease(Tween.Ease.easeInQuart).RealTime.Start();
            }
            else
                show();
        }
    }
}
