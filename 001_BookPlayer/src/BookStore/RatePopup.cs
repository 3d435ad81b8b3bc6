/*
 * Rating prompt with several views, one shown at a time. Show must run first, because it sets the
 * shelf owl and the current view that the other methods use. Each exit path (rating, writing a
 * letter, or closing) sends an event, shows the shelf owl again and hides the popup.
 */
using Bradevia.ExtendedForm.Bind;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
    public class RatePopup : BasePopupM4
    {
        public RateView[] views;
        public OwlAnimator owlAnimator;

        GameObject _owlOnShelter;
        RateView _currentRateView;

        /// <summary>
        /// Hides the previously shown view and shows the given one. _currentRateView must not be
        /// null; Show ensures this.
        /// </summary>
        public void SwitchView(RateView view)
        {
            _currentRateView.Hide();
            view.Show();

            _currentRateView = view;
        }

        public void Rate()
        {
            SendEvent("rate_rateapp");
            ScenesManager.instance.GoToStore();
            // Opens the store and claims the rate bonus. On success, the reward key and its coins
            // are handed to the reward controller, the books and coins views refresh, and
            // TryShowReward is called.
            BookStore.instance.data.bonusManager.UseBonus(BonusManager.BonusType.Rate, (res) =>
                    {
                        if(res)
                        {
                            string key = BookStore.instance.data.bonusManager.GetKey(BonusManager.BonusType.Rate);
                            int coins = BookStore.instance.data.bonusManager.GetCoins(key);
                            BookStore.instance.bonusRewardController.SetRewardToShow(key, coins);
                            BookStore.instance.booksM4View.RefreshBooks();
                            BookStore.instance.booksM4View.RefreshCoins(true);
                            BookStore.instance.bonusRewardController.TryShowReward();
                        }
                    });
            _owlOnShelter.SetActive(true);
            Hide();
        }

        public void LikeApp(bool like)
        {
            UserPreferences.instance.LikeApp = like;

            // Both answers set isSecondRateAnimation and play Jump followed by a second animation
            // that differs by answer.
            owlAnimator.isSecondRateAnimation = true;
            if (like)
            {
                SendEvent("rate_likeapp");
                owlAnimator.ShowAnimations(new[] {"Jump", "Jump2"});
            }
            else
            {
                SendEvent("rate_dontlikeapp");
                owlAnimator.ShowAnimations(new[] {"Jump", "Wings"});
            }
        }

        public void ContactUs()
        {
            SendEvent("rate_writeletter");
            Mail.OpenContactUs();
            _owlOnShelter.SetActive(true);
            Hide();
        }

        public void Close()
        {
            // The close event name comes from the current view, so the event records which view
            // was closed.
            SendEvent(_currentRateView.closeEvent);
            _owlOnShelter.SetActive(true);
            Hide();
        }

        public void Show ()
        {
            _owlOnShelter = BookStore.instance.booksM4View.owl;
            _owlOnShelter.SetActive(false);

            // On the first show there is no current view yet, so views[0] is set as current, and
            // SwitchView then hides and re-shows it.
            if (_currentRateView == null)
                _currentRateView = views[0];
            SwitchView(views[0]);

            base.Show();

            owlAnimator.ShowAnimations(new[]{"Jump"});
            owlAnimator.isFirstRateAnimation = true;
            int times = UserPreferences.instance.rateShowCount;
            // The rate_show event carries the number of times the prompt has been shown, read from
            // rateShowCount.
            SendEvent("rate_show", new System.Collections.Hashtable().AddValue("times", times));
        }

        public void SendEvent (string eventName, System.Collections.Hashtable hashtable = null)
        {
            UserPreferences.instance.SendEvent(eventName, hashtable);
        }
    }
}
