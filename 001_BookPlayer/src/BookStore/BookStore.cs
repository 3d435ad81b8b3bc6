/*
 * Runs the store scene. On Awake it registers itself as the shared instance, pulls preferences and
 * parsed store data from singletons that are already running, starts background music, then chains
 * delayed tweens so that the books view is preloaded before the loading screen is dismissed and
 * the prompts and analytics fire after it. The login alert, account registration and version
 * metrics read and write UserPreferences, storing flags so that each event is sent once per
 * condition. Preferences are saved when the app pauses or quits, and bonuses are rechecked when it
 * resumes.
 */
using System;
using System.Collections;
using UnityEngine;
using BookStore.AD;
using BookStore.Structure;
using BookStore.EVMETOR;
using BookStore.Misc;
using I2.Loc;
namespace BookStore
{
	public class BookStore : MonoBehaviour
	{
		/// <summary>
		/// Static handle set in Awake and cleared in OnDestroy. It is null before the scene wakes
		/// and after it is destroyed.
		/// </summary>
		public static BookStore instance;

		/// <summary>
		/// Taken from ScenesManager in Awake rather than serialized, so it refers to the same Data
		/// object that ScenesManager holds.
		/// </summary>
		[NonSerialized]
		public Data data;

		public EVMETOR.CoversData coversData;

		public Canvas canvas;
		public Canvas canvasPopups;
		public Tabs tabs;

		public BooksM4 booksM4View;
		public BonusRewardController bonusRewardController;


        [HideInInspector]
        public Preferences preferences;

		public BackgroundMusic backgroundMusic;		

        [NonSerialized]
        public Book currentBook;

        private bool deleteMode;
		/// <summary>
		/// Plain wrapper over deleteMode with no side effects; it starts as false.
		/// </summary>
		public bool isDeletingBook
		{
			get{return deleteMode;}
			set{deleteMode = value;}
		}

        public Canvas storeCanvas;

        public RateUs[] rateUs;
        void Awake()
        {
            instance = this;
            preferences = Preferences.instance;
            data = ScenesManager.instance.data;

            if (backgroundMusic != null)
                backgroundMusic.Play();

            // Each delay starts only after the previous one fires. The books view is therefore
            // preloaded half a second before the loading screen stops, and the prompts and metrics
            // below run only after that. The native rate prompt follows a further second later,
            // about two seconds after Awake in total.
            Tween.Delay(0.5f, () => {
                booksM4View.Preload();

                Tween.Delay(0.5f, () => {

                    ScenesManager.instance.StopLoading();

                    // Passed false on launch, whereas the resume path in OnApplicationPause passes
                    // true.
                    bonusRewardController.CheckBonuses(false);

                    ShowMessage();

                    VersionMetrics();

                    UserPreferences.instance.metricEvents.SendDeviceInfo();


                    Tween.Delay(1f, () => {
                        AccountManager.instance.ShowNativeRateInAvailable();
                    }).Start();

                }).Start();
            }).Start();

        }

        void ShowMessage()
        {
            // UseLoginAlert runs before the window is shown, so whatever it records is recorded
            // regardless of which button the user picks.
            if (UserPreferences.instance.CanShowAlertLogin)
            {
                UserPreferences.instance.UseLoginAlert();
                // The arguments are the OK label, cancel label, body text and title. The OK action
                // records the choice, hides the coin purchase popup and opens the settings view,
                // while cancel only records the choice.
                WindowsController.instance.alertMeassageLogin.Show( LocalizationManager.GetTermTranslation("alert_message_login_ok"),
                                                                    LocalizationManager.GetTermTranslation("alert_message_login_cancel"),
                                                                    LocalizationManager.GetTermTranslation("alert_message_login_text"),
                                                                    LocalizationManager.GetTermTranslation("alert_message_login_title"),
                                                                    () => {
                                                                        UserPreferences.instance.SetEvent("message/login", null, null, null, new Hashtable().AddValue("res", "ok"));
                                                                        WindowsController.instance.buyCoinsPopup.Hide();
                                                                        instance.booksM4View.ShowSettings(true);
                                                                    },
                                                                    () => {
                                                                        UserPreferences.instance.SetEvent("message/login", null, null, null, new Hashtable().AddValue("res", "cancel"));
                                                                    }
                                                                    );
            }
        }

        /// <summary>
        /// Shows the loading overlay and initializes the account, then reports the boolean result
        /// to onComplete before the overlay is hidden. On success it also asks ADManager to load
        /// its list. onComplete may be null.
        /// </summary>
        public void MobileRegistr(Action<bool> onComplete = null)
        {
            WindowsController.instance.loading.Show();
            AccountManager.instance.Initialize((res) =>
            {
                if (onComplete != null)
                    onComplete(res);

                if (res)
                {
                    ADManager.instance.LoadPList(false);
                }
                WindowsController.instance.loading.Hide();
            });
        }

        void VersionMetrics()
        {
            // Without a connection nothing is sent or recorded, so every check below waits for a
            // later call.
            if (!EVMETOR.Misc.InternetAvailable())
                return;

            // The UserM4UpdatedEvent key makes this a one-shot event: once it is saved, later
            // calls skip it.
            if (UserPreferences.instance.UserM4Updated && !UserPreferences.instance.prefs.HasKey("UserM4UpdatedEvent"))
            {
                UserPreferences.instance.SetEvent("UserM4Updated");
                UserPreferences.instance.prefs.Set("UserM4UpdatedEvent", true);
                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.prefs.Save();

                Debug.Log("UserM4UpdatedEvent");
            }

            // The version flags below depend on the version list, so nothing is recorded until it
            // has loaded.
            if (!AccountManager.instance.appVersions.VersionsLoaded)
                return;

            // One flag per app build: for a CurrentAppVersion of 57 the key is user_isNewSet_57,
            // so each new version re-evaluates and reports the user once.
            string isNewKey = string.Format("user_isNewSet_{0}", AppVersions.CurrentAppVersion.ToString());
            bool versionThisOrGreater = AccountManager.instance.appVersions.CheckVersionThisOrGreater();

            // First check for this version with a known user key: report user_isNew or user_notNew
            // together with the current and minimum versions, then store the outcome under the
            // per-version key.
            if (!UserPreferences.instance.prefs.HasKey(isNewKey) && !string.IsNullOrEmpty(UserPreferences.instance.userKey))
            {
                int currentVersion = AppVersions.CurrentAppVersion;
                int minVersion = AccountManager.instance.appVersions.GetMinVersion();

                Hashtable hashTable = new Hashtable();
                hashTable.AddValue("CurrentAppVersion", currentVersion);
                hashTable.AddValue("MinVersion", minVersion);

                if (versionThisOrGreater)
                {
                    UserPreferences.instance.SetEvent("user_isNew", null, null, null, hashTable);
                }
                else
                {
                    UserPreferences.instance.SetEvent("user_notNew", null, null, null, hashTable);
                }

                UserPreferences.instance.prefs.Set(isNewKey, versionThisOrGreater);
                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.prefs.Save();

                Debug.Log("versionThisOrGreater1" + versionThisOrGreater);
            }
            else if (UserPreferences.instance.prefs.HasKey(isNewKey) && !string.IsNullOrEmpty(UserPreferences.instance.userKey)
                     && UserPreferences.instance.prefs.Get<bool>(isNewKey, true) != versionThisOrGreater)
            {
                // Reached only when a stored outcome exists for this version and differs from the
                // current check. The change event is sent and the new outcome is stored, so a flip
                // is reported once.
                int currentVersion = AppVersions.CurrentAppVersion;
                int minVersion = AccountManager.instance.appVersions.GetMinVersion();

                Hashtable hashTable = new Hashtable();
                hashTable.AddValue("CurrentAppVersion", currentVersion);
                hashTable.AddValue("MinVersion", minVersion);

                if (versionThisOrGreater)
                {
                    UserPreferences.instance.SetEvent("user_change_to_isNew", null, null, null, hashTable);
                }
                else
                {
                    UserPreferences.instance.SetEvent("user_change_to_notNew", null, null, null, hashTable);
                }

                UserPreferences.instance.prefs.Set(isNewKey, versionThisOrGreater);
                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.Save();

                Debug.Log("versionThisOrGreater2" + versionThisOrGreater + "  == " + UserPreferences.instance.prefs.Get<bool>(isNewKey, false));
            }
        }

        void OnDestroy()
        {
            instance = null;
        }

        void OnApplicationQuit()
        {
            Prefs.Save(false);
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Pausing flushes Prefs. Resuming rechecks bonuses, passing true unlike the launch
            // check in Awake.
            if (pauseStatus)
            {
                Prefs.Save(false);
            }
            else
            {
                bonusRewardController.CheckBonuses(true);
            }
        }
	}
}
