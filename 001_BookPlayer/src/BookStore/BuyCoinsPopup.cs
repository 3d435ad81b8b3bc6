/*
 * Coin shop popup whose layout depends on whether the ad banner's config has loaded. Banner clicks
 * from users who are not logged in go through a parental gate, and every hide sends a close
 * analytics event.
 */
using System;
using Bradevia.ExtendedForm.Bind;
using UnityEngine;

namespace BookStore
{
    public class BuyCoinsPopup : BasePopupM4
    {
        public PurchasableItem[] purchasableItems;
        public CanvasGroup canvasGroup;
        public GameObject pagePrefab;
        public RectTransform rectWindow;
        public GameObject backgroundLow;
        public GameObject background;
        public AD.ADBanner adBanner;

        void OnEnable()
        {
            RefreshBanner();
        }

        #region ADBanner

        /// <summary>
        /// Requests the banner and then reads ConfigLoaded immediately. With a config, the banner
        /// and the tall background show and the window is 1752 high; without one, the low
        /// background shows and the height is 1287.
        /// </summary>
        public void RefreshBanner()
        {
            adBanner.LoadBanner();
            var isBanner = adBanner.ConfigLoaded;
            adBanner.gameObject.SetActive(isBanner);
            backgroundLow.SetActive(!isBanner);
            background.SetActive(isBanner);
            rectWindow.SetHeight(isBanner ? 1752 : 1287);
        }

        public void BannerClick()
        {
            if(adBanner.IsLogin)
            {
                adBanner.OnClick();
                Hide();
            } else {
                // Users who are not logged in must pass the parental gate first. Bonuses are
                // checked only after the hide completes.
                EVMETOR.WindowsController.ShowParenGate((res) => {
                    if(res)
                    {
                        adBanner.OnClick();
                        Hide(delegate() {
                            BookStore.instance.bonusRewardController.CheckBonuses(true);
                        });
                    }
                });
            }
        }

        #endregion //ADBanner

        public override void Hide(Action onComplete)
        {
            UserPreferences.instance.SendEvent("buycoins/close");
            base.Hide(onComplete);
        }
    }
}
