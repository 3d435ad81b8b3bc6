/*
 * A settings screen that slides in from the left and back out again. It exposes preference toggles
 * and offers purchase restore, book deletion, links and contact mail. The static instance points
 * to the live screen between Awake and OnDestroy. On each enable the toggles are set from
 * Preferences before their listeners are attached, and all listeners are removed on disable.
 */
namespace BookStore
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using EVMETOR;

    public class SettingsView : MonoBehaviour
    {
        public static SettingsView instance = null;

        public CustomScrollRect scroll;
        public Toggle useExternalStorageToggle;
        public Toggle useAndroidNativeDownload;
        public Text versionNumber;
        public GameObject blocker;

        /// <summary>
        /// Off-screen to the left; Show always starts from here.
        /// </summary>
        private readonly Vector3 hidePosition = new Vector3(-2732, 0);
        private readonly Vector3 showPosition = Vector3.zero;

        #region Functions

        public bool BlockBooks
        {
            get
            {
                return blocker.gameObject.activeSelf;
            }
            set
            {
                blocker.SetActive(!value);
            }
        }

        /// <summary>
        /// Resets to the off-screen position before activating, so the slide always starts from the
        /// left even if an earlier slide was interrupted.
        /// </summary>
        public void Show(Action onComplete = null)
        {
            transform.localPosition = hidePosition;
            gameObject.SetActive(true);
            MoveView(hidePosition, showPosition, onComplete);
        }

        public void Hide(Action onComplete = null)
        {
            MoveView(showPosition, hidePosition,
                () =>
                {
                    // Deactivation waits for the slide to finish, so the screen stays visible
                    // while it moves out.
                    gameObject.SetActive(false);
                    if (onComplete != null) onComplete();
                });
        }

        public void RestorePurchases()
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                EVMETOR.WindowsController.ShowConnectionError();
                return;
            }
			ScenesManager.instance.processingScreen.Show();
            // The processing screen is hidden on both outcomes. On success the Apple receipt check
            // runs first, and books and coins are refreshed after it.
            Billing.instance.RestorePurchases((success) =>
            {
                if (success)
                {
                    Billing.instance.CheckAppleReceipt(()=> {
						ScenesManager.instance.processingScreen.Hide();
                        BookStore.instance.booksM4View.RefreshBooks(false);
                        BookStore.instance.booksM4View.RefreshCoins(false);
                    });
                }
                else
                {
					ScenesManager.instance.processingScreen.Hide();
                }
            });
        }

        public void UseExternalStorageChange(bool value)
        {
            Preferences.instance.UseExternalStorage = value;
        }

        public void AndroidNativeDownload(bool value)
        {
            Preferences.instance.AndroidNativeDownload = value;
        }

        #endregion
        #region Unity callbacks

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            instance = null;
        }

        private void Start()
        {
            versionNumber.text = String.Format("Player version: {0}", BookPlayer.Player.REVISION);
        }

        private void OnEnable()
        {
            scroll.ScrollTo(0, 0, 0);

            // The external storage option appears only when more than one storage path is
            // reported.
            useExternalStorageToggle.gameObject.SetActive(DiskUtils2.GetFilesPaths().Length > 1);
            // isOn is set before the listener is added, so loading the saved value does not write
            // back into Preferences.
            useExternalStorageToggle.isOn = Preferences.instance.UseExternalStorage;
            useExternalStorageToggle.onValueChanged.AddListener(UseExternalStorageChange);

            useAndroidNativeDownload.gameObject.SetActive(true);
            useAndroidNativeDownload.isOn = Preferences.instance.AndroidNativeDownload;
            useAndroidNativeDownload.onValueChanged.AddListener(AndroidNativeDownload);
        }

        private void OnDisable()
        {
            // Removing the listeners here pairs with OnEnable adding them, so each enable leaves
            // exactly one listener per toggle.
            useExternalStorageToggle.onValueChanged.RemoveAllListeners();
            useAndroidNativeDownload.onValueChanged.RemoveAllListeners();
        }

        private void MoveView(Vector3 from, Vector3 to, Action onComplete)
        {
            // Stopping the tweens on this view lets a new slide replace one that is still running.
            // BlockBooks is set false during the move, which activates the blocker, and true on
            // completion, which deactivates it.
            Tween.Stop(this);
            BlockBooks = false;
            Tween.Move(this, 0.8f).From(from).To(to).OnComplete(() =>
            {
                BlockBooks = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }).Start();
        }

        public void DeleteBooks()
        {
            BookStore.instance.booksM4View.DeleteMode = true;
        }


        public void OpenURL(string url)
        {
            Application.OpenURL(url.Trim());
        }

        public void PrivacyPolicyClicked()
        {
            Application.OpenURL("http://www.publisher.example/privacy/");
        }

        public void SendEmail()
        {
            Mail.OpenContactUs();
        }

        #endregion
    }
}
