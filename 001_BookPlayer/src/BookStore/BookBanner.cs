/*
 * Shows an ad banner among the books and rechecks it each time the app resumes. If no "book" ad
 * config is available, it puts an empty item in the store view and destroys itself. Clicks go
 * through a parental gate unless adBanner.IsLogin is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore {
	public class BookBanner : MonoBehaviour {
		
        public AD.ADBanner adBanner;
		
		private void OnApplicationPause(bool pauseStatus) {
			if(!pauseStatus)
				CheckBanner();
		}
		
		private void CheckBanner() {
			if(AD.ADManager.instance.HasNextConfig("book"))
				adBanner.LoadBanner();
			else {
				BookStore.instance.booksM4View.CreateEmpty();
				Destroy(gameObject);
			}
		}
		
		public void BannerClick() {
			if(adBanner.IsLogin)
				adBanner.OnClick();
			else {
				EVMETOR.WindowsController.ShowParenGate(delegate(bool res) {
					if(res) {
						adBanner.OnClick();
                        BookStore.instance.bonusRewardController.CheckBonuses(true);
					}
				});
			}
		}
    }
}
