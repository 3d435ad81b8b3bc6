/*
 * Shows one ad banner of bannerType. LoadBanner takes the next config from ADManager, fills in the
 * texts, loads the image asynchronously, and cross-fades from the loading group to the banner.
 * OnDisable clears the config, texture and tween, so a re-enabled banner needs LoadBanner again.
 * OnClick opens settings for login banners and opens the target URL for all others.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.AD {
	public class ADBanner : MonoBehaviour {
		public string bannerType = "buycoins";
		public RawImage imgNormal;
		public Text descriptionText;
		public Text coinsText;
		public Text buyText;
		public CanvasGroup groupLoading;
		public CanvasGroup groupBanner;
		private ADConfig config;
		private Tween.Base animateTween;

		private Texture2D normal;

		public bool ConfigLoaded {
			get { return config != null; }
		}

		public bool IsLogin {
			get {
				return (config != null && config.IsLogin);
			}
		}

		// Use this for initialization
		void Start () {
		}

		public void LoadBanner() {
			config = ADManager.instance.GetNextConfig(this.bannerType);

			if (config != null) {

				if (descriptionText != null) {
					descriptionText.text = config.Description;
				}
			
				if (coinsText != null) {
					coinsText.text = config.Coins.ToString();
				}

				if (buyText != null) {
					buyText.text = config.BuyText;
				}

				groupLoading.alpha = 1f;
				groupBanner.alpha = 0f;
				groupLoading.gameObject.SetActive(true);

				// If the image fails to load, the loading group stays visible and the banner is
				// never shown.
				ADManager.instance.adLoader.LoadImage(config.ImagePath, res => {
					if (res != null) {
						normal = res;
						groupBanner.gameObject.SetActive(true);
						imgNormal.texture = normal;

						animateTween = Tween.Value(0.5f, 0f)
						 .From(0).To(1)
						 .OnUpdate(f => {
							groupLoading.alpha = 1 - f;
							groupBanner.alpha = f;
						})
						 .OnComplete(() => {
							groupLoading.gameObject.SetActive(false);
						})
						 .Start();
					}
				});
			} 
		}

		void OnDisable() {
			config = null;

			imgNormal.texture = null;
			if (normal != null) {
				// The loaded texture is destroyed explicitly because it is not released when the
				// banner is disabled.
				Destroy(normal);
				normal = null;
			}

			if (animateTween != null) {
				animateTween.Stop();
				animateTween = null;
			}
		}

		public void OnClick() {
			if (config == null) {
				return;
			}

			if (config.IsLogin) {
				Tween.Delay(0.5f, () => { BookStore.instance.booksM4View.ShowSettings(true); }).Start();
				return;
			} 

			Debug.Log(config.TargetURL);
			Application.OpenURL(config.TargetURL);

			// The clicked flag is persisted through ADConfig, so an open-URL ad can then count as
			// completed.
			config.IsClicked = true;
		}
	}
}
