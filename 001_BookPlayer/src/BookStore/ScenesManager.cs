/*
 * Persistent controller that moves the app between the store scene and the book player scene, with
 * a loading screen covering each switch. After the privacy policy is accepted, LoadData fetches
 * the store data, and Start waits for the init flag before it loads the store. SwitchToPlayer
 * loads the player scene additively, and LoadPlayer then connects the player's store callbacks
 * (rating, purchases, links, analytics) to methods in this class. SwitchBackToStore disconnects
 * those callbacks, saves the book state and reloads the store. The loading flag blocks new
 * switches and the Android back key while a transition runs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using I2.Loc;

using BookStore.Misc;
using BookStore.Structure;
using BookStore.EVMETOR;

using System.IO;
using BookStore;
using BookPlayer;

namespace BookStore
{
	public class ScenesManager : MonoBehaviour 
	{
		/// <summary>
		/// Set in Awake. Together with DontDestroyOnLoad, the single object stays reachable across
		/// the scene swaps below.
		/// </summary>
		public static ScenesManager instance;

		//Scenes
		static string BookstoreScene = "EVMETOR_Store";
		static string PlayerScene    = "EVMETOR_Player";

		//Settings versions

		public static readonly int AndroidVersion = 1;
		public static readonly int iOSVersion = 1;

		//Prefabs

		public SWF loadingScreen;
		public Player player;
		public PlayerStoreBinding playerStoreBinding;
		public Misc.LoadingScreen processingScreen;
		public EVMETOR.WindowAlert alertInfo;
		public EVMETOR.WindowAlert alertQuestion;
		public EVMETOR.WindowAlert privacyPolicyInfo;
		public EVMETOR.ParentGate parentGate;
		public AssetsManager assetManager;

		public bool developerMode = false;
		public string developerUrl = "http://203.0.113.21:8000";
		public string storeName;

		//Public variables

		[NonSerialized]
		public Structure.Data data;
		[NonSerialized]
		public Structure.Book currentBook;

		//Private variables

		bool loading = false;
		bool init = false;

        [HideInInspector]
        public string retinaSuffix = string.Empty;

        /// <summary>
        /// In developer mode requests go to developerUrl, set in the inspector. Otherwise they go
        /// to the fixed store address.
        /// </summary>
        public string Url
        {
            get
            {
                return developerMode
                    ?
                    developerUrl
                    : "https://store.example";
            }
        }

		void Awake ()
		{
			DontDestroyOnLoad (this);
			instance = this;

            NDebug.Log("SystemInfo:", Screen.width, Screen.height, SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, SystemInfo.deviceModel);

            // High-resolution assets are picked when the larger screen side exceeds 1300 px and
            // system memory exceeds 1000 MB. For example, 1920x1080 with 2048 MB gets "@2x", while
            // 1280x720 keeps the empty suffix.
            if (Mathf.Max(Screen.width, Screen.height) > 1300 && SystemInfo.systemMemorySize > 1000)
            {
                retinaSuffix = "@2x";
            }

            Application.targetFrameRate = 60;

            Input.multiTouchEnabled = false;

            // Store data is not loaded until the privacy policy has been accepted. Its acceptance
            // callback records the choice and then starts the same delayed load as the accepted
            // path.
            if (!UserPreferences.instance.privacyPolicyAccepted)
            {
                privacyPolicyInfo.Show(() =>
                {
                    UserPreferences.instance.privacyPolicyAccepted = true;
                    DelayLoadData();
                });
            }
            else
            {
                DelayLoadData();
            }
		}

        void DelayLoadData()
        {
            Tween.Delay(0.2f, () => LoadData()).Start();
        }

        void LoadData()
        {
            // The callback may run with fresh or with cached data, as the updated flag tells. Null
            // data means loading failed: a no-connection alert is shown, and pressing its button
            // retries after 0.5 s.
            assetManager.LoadData((data, updated) =>
            {
                if (data != null)
                {
                    // Existing data is replaced only while no book downloads are queued, so a
                    // refresh does not swap the book objects out from under running downloads. The
                    // session counter and its event are recorded only on the first load.
                    if (this.data == null || BooksDownloadManager.instance.BooksCountInQueue < 1)
                    {
                        if (this.data == null)
                        {
                            UserPreferences.instance.Session++;
                            UserPreferences.instance.SetEvent("session", null, null, null, new Hashtable().AddValue("session", UserPreferences.instance.Session));
                        }

                        this.data = data;
                        NDebug.Log("updated: " + updated);
                    }

                    UserPreferences.instance.onLanguageChange += onLanguageChange;
                    data.LanguageSuffix = UserPreferences.instance.Language;

                    Billing.instance.Init();

                    // Without an update, init is set at once. Either way, init is also set when
                    // account initialization reports back, whatever its result. Start polls this
                    // flag.
                    if (!updated)
                    {
                        init = true;
                    }

                    UserPreferences.instance.metricEvents.StartBookStore();
                    AccountManager.instance.Initialize(success => init = true);
                }
                else
                {
                    alertInfo.Show(LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_btn"), null,
                        LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_text"), () =>
                        {
                            Tween.Delay(0.5f, () => LoadData()).Start();
                        },
                        null,
                        null);
                }
            });
        }

		IEnumerator Start ()
		{
			LocalizationManager.SetLanguageAndCode("Russian", "ru", true, true);
			LocalizationManager.CurrentLanguageCode = "ru";

			// StartLoading sets loading to true, so the later call has to pass force = true, or
			// SwitchBackToStore(bool) would return without doing anything.
			StartLoading(2, false);

			while (init == false) 
			{
				yield return new WaitForEndOfFrame();
			}

			SwitchBackToStore(true);

			Preferences.instance.onUseExternalStorageChange += OnUseExternalStorageChange;
		}

		void onLanguageChange()
		{
			data.LanguageSuffix = UserPreferences.instance.Language;
		}

		void Update()
		{
			// Back-key handling runs only on Android and is ignored while a scene transition is
			// running.
			if (Application.platform != RuntimePlatform.Android || loading) {
				return;
			}

			if (Input.GetKeyUp (KeyCode.Escape)) {
				UserPreferences.instance.SetEvent ("back/click", null, null, null);

				// Order of precedence: an open book returns to the store, then open settings are
				// closed, and otherwise the user is asked to confirm quitting.
				if (currentBook != null) {
					SwitchBackToStore ();
				} 
				else if (SettingsView.instance != null && SettingsView.instance.isActiveAndEnabled && BooksM4.instance != null) {
					BooksM4.instance.HideSettings ();
				}
				else 
				{
					string text = LocalizationManager.GetTermTranslation ("are_you_sure_to_exit");
					string no = LocalizationManager.GetTermTranslation ("alert_btn_cancel");
					string yes = LocalizationManager.GetTermTranslation ("alert_btn_yes");

					alertQuestion.Show (yes, no, text, () => {
						Application.Quit ();
					}, null, null);
				}
			}
		}

		public void ShowWrongTimeError()
		{
		}

		public IEnumerator ShowNeedToUpdateAlert()
		{
			yield return new WaitForSeconds (1f);

			// Pressing OK starts this coroutine again, so after one second the same alert appears
			// again. The user cannot dismiss it for good.
			alertInfo.Show ("OK", null,
				LocalizationManager.GetTermTranslation ("you_need_to_update_app"), 
				() => {
					StartCoroutine (ShowNeedToUpdateAlert ());
				},
				null, 
				null);
		}

		public void StopLoading()
		{
			loadingScreen.Stop();

			loading = false;
		}
			
		/// <summary>
		/// A value of -1 leaves the choice of loading screen to the loading screen component. The
		/// loading flag stays set until StopLoading.
		/// </summary>
		public void StartLoading(int i = -1, bool disableEventSystem = true)
		{
			loadingScreen.Play(i, disableEventSystem);

			loading = true;
		}

		public void SwitchToPlayerByKey(string bookKey, int sceneIndex = -1)
		{
			if (loading)
			{
				return;
			}

			if (string.IsNullOrEmpty(bookKey))
			{
				return;
			}

			int bookIndex = -1;

			for (int i = 0; i < data.CurrentLanguageData.books.Length; i++)
			{
				var book = data.CurrentLanguageData.books[i];

				if (book.key == bookKey)
				{
					bookIndex = i;

					break;
				}
			}
		}

		/// <summary>
		/// Ignored while another transition is running. DownloadsInProgress is raised here and
		/// lowered again by the parameterless SwitchBackToStore, so the two calls must stay paired.
		/// </summary>
		public void SwitchToPlayer (Structure.Book bookData)
		{
			if (loading) {
				return;
			}

		    Save();

            currentBook = bookData;

            StartLoading (1);

			assetManager.DownloadsInProgress++;;

			StartCoroutine(LoadPlayerScene());
		}

		/// <summary>
		/// Used when leaving a book. It logs the return, marks that the store was reached from a
		/// book, and undoes the DownloadsInProgress increment from SwitchToPlayer. Start uses the
		/// bool overload instead, so no decrement happens at startup.
		/// </summary>
		public void SwitchBackToStore()
		{
			if (currentBook != null)
			{
				UserPreferences.instance.SetEvent ("switchBackToStore", currentBook.key);

				UserPreferences.instance.isStartFromBook = true;
			}

			Save();

			assetManager.DownloadsInProgress--;

			SwitchBackToStore (false);
		}

		public void SwitchBackToStore(bool force)
		{
			if (loading && force == false) {
				return;
			}

            // Removes every handler that LoadPlayer added. Without this, each book opened later
            // would add one more copy of each handler to the binding.
            if (playerStoreBinding != null)
            {
                playerStoreBinding.isRated = null;
                playerStoreBinding.isBookPurchased = null;
                playerStoreBinding.currentBookPrice = null;
                playerStoreBinding.onRate -= OnRate;
                playerStoreBinding.onOpenSocialPage -= OnOpenSocialPage;
                playerStoreBinding.onOpenUrl -= OnOpenUrl;
                playerStoreBinding.onPurchaseBook -= OnPurchaseBook;
                playerStoreBinding.isPurchased = null;
                playerStoreBinding.onPurchase -= OnPurchase;
                playerStoreBinding.onRestorePurchases -= Billing.instance.RestorePurchases;
                playerStoreBinding.onSwitchBackToStore -= SwitchBackToStore;
                playerStoreBinding.onOpenScene -= OnOpenScene;
            }

            // Must run before currentBook is cleared, because SaveBookState uses currentBook.key
            // for its preferences key.
            SaveBookState();

            currentBook = null;

            if (!loading) 
            {
                StartLoading(UnityEngine.Random.Range(0, 1) * 2);
            }

            // Stopping any tagged tween first means repeated calls within 0.5 s lead to one store
            // load, not several.
            Tween.Stop(this, "SwitchBackToStore");

            Tween.Delay(0.5f, () =>
            {
                if (player != null) 
                {
                    // The player is unloaded first, and the store scene loads only in its
                    // completion callback.
                    player.Unload(() =>
                    {
                        StartCoroutine(LoadBookStore());
                    });
                } 
                else 
                {
                    StartCoroutine(LoadBookStore());
                }
            }).Tags("SwitchBackToStore").Target(this).Start();
		}


		/// <summary>
		/// After a 2-second pause, the store object is hidden and the store scene unloaded. The
		/// player scene is then loaded additively, and the coroutine polls each frame until both
		/// Player and PlayerStoreBinding have registered their instances. LoadPlayer needs both of
		/// them.
		/// </summary>
		IEnumerator LoadPlayerScene()
		{
			yield return new WaitForSeconds(2);

			BookStore.instance.gameObject.SetActive (false);

			if (SceneManager.GetSceneByName(BookstoreScene).isLoaded) {
				SceneManager.UnloadScene (BookstoreScene);
			}

			AsyncOperation asyncOp = SceneManager.LoadSceneAsync (PlayerScene, LoadSceneMode.Additive);

			while (asyncOp.isDone == false) {
				yield return new WaitForEndOfFrame ();
			} 

			while (Player.instance == null || PlayerStoreBinding.instance == null) {
				yield return new WaitForEndOfFrame ();
			} 

			player = Player.instance;
			playerStoreBinding = PlayerStoreBinding.instance;

			LoadPlayer ();
		}

		/// <summary>
		/// Mirrors LoadPlayerScene for the return trip: it waits 1 s, swaps the player scene for
		/// the store scene, and hides the loading screen at the end.
		/// </summary>
		IEnumerator LoadBookStore()
		{
			yield return new WaitForSeconds (1f);

			if (SceneManager.GetSceneByName(PlayerScene).isLoaded) {
				SceneManager.UnloadScene (PlayerScene);
			}

			AsyncOperation asyncOp = SceneManager.LoadSceneAsync (BookstoreScene, LoadSceneMode.Additive);

			while (asyncOp.isDone == false) {
				yield return new WaitForEndOfFrame ();
			} 

			while (Player.instance == null || PlayerStoreBinding.instance) {
				yield return new WaitForEndOfFrame ();
			} 

			StopLoading();
		}

		void LoadPlayer()
		{
			// Each hook added here is removed in SwitchBackToStore(bool). A new hook needs a
			// matching removal there.
			playerStoreBinding.isRated = IsRated;
			playerStoreBinding.isBookPurchased = IsBookPurchased;
			playerStoreBinding.currentBookPrice = CurrentBookPrice;
			playerStoreBinding.onRate += OnRate;
			playerStoreBinding.onOpenSocialPage += OnOpenSocialPage;
			playerStoreBinding.onOpenUrl += OnOpenUrl;
			playerStoreBinding.onPurchaseBook += OnPurchaseBook;
			playerStoreBinding.isPurchased = data.GetIsPurchased;
			playerStoreBinding.onPurchase += OnPurchase;
			playerStoreBinding.onRestorePurchases += Billing.instance.RestorePurchases;
			playerStoreBinding.onSwitchBackToStore += SwitchBackToStore;
			playerStoreBinding.onOpenScene += OnOpenScene;

			player.locale = UserPreferences.instance.Language;

			string bookDataPath = AssetsManager.instance.GetBookPath(currentBook);

			// When no downloaded copy exists, the book is read from streaming assets. Its
			// downloaded version is then set to the catalogue version, so the bundled copy counts
			// as current.
			if (!Directory.Exists (bookDataPath)) {
				bookDataPath = assetManager.GetBookStreamingPath (currentBook);

			    currentBook.DownloadedVersion = currentBook.version;
			}

		    var parameters = new Hashtable();
		    parameters.Add("book_name", currentBook.title);
            UserPreferences.instance.SetEvent("book/open", currentBook.key, null, null, parameters);

		    currentBook.ReadsCount++;
		    ReadsBookCount++;

            Save();

		    // The last argument is the state saved under "book-state-" + key by SaveBookState, so
		    // reading resumes where it stopped. On a load error the loading screen is hidden and
		    // the app returns to the store.
		    player.Load(currentBook.key, bookDataPath, () =>
		    {
		        StopLoading();

                UserPreferences.instance.BooksReadCount++;
		        currentBook.IsReadBook = true;
		    }, error =>
		    {
		        NDebug.Log("Player load book error: " + error);

		        StopLoading();
                SwitchBackToStore();
		    }, UserPreferences.instance.prefs.Get<Hashtable>("book-state-" + currentBook.key));
		}

	    /// <summary>
	    /// Writes all three preference stores. It is called before each scene switch so that
	    /// nothing is lost if the app is killed mid-transition.
	    /// </summary>
	    void Save()
	    {
            Preferences.instance.Save();

	        UserPreferences.instance.Save();

	        Prefs.Save();
	    }

	    /// <summary>
	    /// Total of all book opens, stored in preferences and 0 when not yet set. LoadPlayer
	    /// increments it once per open.
	    /// </summary>
	    public int ReadsBookCount
	    {
            get { return UserPreferences.instance.prefs.Get<int>("book-reads-count-total", 0); }
            set { UserPreferences.instance.prefs.Set("book-reads-count-total", value); }
        }

		#region "PlayerStore"

		public bool IsRated()
		{
			return Preferences.instance.RateUs;
		}

		/// <summary>
		/// A trial is judged by its full version, so buying the full book unlocks the trial too.
		/// </summary>
		public bool IsBookPurchased()
		{
			var book = currentBook;

			if (book.IsTrial)
			{
				book = book.GetFullVersion;
			}

			return book.IsFree || book.IsPurchased;
		}

	    /// <summary>
	    /// Returns an empty string when there is no book or no in-app product. If the store has no
	    /// product data, it returns the plain buy label. Otherwise it returns the buy label plus
	    /// the localized price with ",00" removed, so "149,00" shows as "149".
	    /// </summary>
	    public string CurrentBookPrice()
	    {
            if (currentBook == null)
            {
                return string.Empty;
            }

            var book = currentBook;

            if (currentBook.IsTrial)
            {
                book = currentBook.GetFullVersion;
            }

            if (book.inapp != null)
            {
                var product = Billing.instance.GetProduct(book.inapp);

                return product != null 
                    ? LocalizationManager.GetTermTranslation("book_btn_buy_for") + " " + product.metadata.localizedPriceString.Replace(",00", string.Empty) 
                    : LocalizationManager.GetTermTranslation("book_btn_buy");
            }

            return string.Empty;
        }

        public void OnRate(Action onComplete)
		{
		    // onComplete runs whether or not the parent gate was passed, so the caller can always
		    // continue.
		    parentGate.Show(success =>
		    {
		        if (success)
		        {
		            GoToStore();
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            });
		}

		public void GoToStore()
		{
			// RateUs is saved before the store page opens, so IsRated reports true from then on.
			// On platforms other than iPhone, Android and the macOS editor, only the flag is set.
			Preferences.instance.RateUs = true;
			Preferences.instance.Save ();

		    if (Application.platform == RuntimePlatform.IPhonePlayer)
		    {
                Application.OpenURL("https://store.example/s/ge3dg");
		    }
		    else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
		    {
		        Application.OpenURL("https://store.example/s/ge3dg");
		    }
		}

		public void OnOpenScene(string id, int page, int totalPages)
		{
			// Each page open is sent as an analytics event with the page number, the pages read so
			// far and the total page count.
			var readTotalCount = currentBook.GetReadPagesCount(page);

			var placement = new Hashtable();
			placement.AddValues("page", page, "read_pages", readTotalCount, "total_pages", totalPages);

			UserPreferences.instance.SetEvent("book/scene", currentBook.key, null, null, placement);
		}

		public void OnOpenSocialPage(string url, Action onComplete)
		{
			parentGate.transform.localScale = new Vector3 (1, 1);

		    parentGate.Show(success =>
		    {
		        if (success)
		        {
		            Application.OpenURL(url.Trim());
		        }

		        if (onComplete != null)
		        {
		            onComplete();
                }
		    });
		}

		public void OnOpenUrl(string url)
		{
			parentGate.transform.localScale = new Vector3 (1, 1);

			parentGate.Show ((success) => {
				if (success)
				{
					Application.OpenURL (url.Trim());
				}
			});
		}

		/// <summary>
		/// Every path, including no book, no in-app product, success, failure and cancel, calls
		/// onComplete exactly once, so the player is never left waiting. Only success marks the
		/// resolved full-version book as purchased.
		/// </summary>
		public void OnPurchaseBook(PlayerStoreBinding.PurchaseType purchaseType, Action onComplete)
		{
			if (currentBook == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}

				return;
			}

			var book = currentBook;

			if (currentBook.IsTrial)
			{
				book = currentBook.GetFullVersion;
			}

			if (book.inapp == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}

				return;
			}

		    Billing.instance.Purchase(book.inapp,
		        () =>
		        {
		            NDebug.Log("inapp: SUCCESS");

                    UserPreferences.instance.SetEvent("book/purchase", book.key, null, book.inapp);

		            book.IsPurchased = true;

		            if (onComplete != null)
		            {
		                onComplete();
		            }
		        },
		        () =>
		        {
		            NDebug.Log("inapp: FAILED");

		            if (onComplete != null)
		            {
		                onComplete();
		            }
		        },
		        () =>
		        {
		            NDebug.Log("inapp: CANCELED");

		            if (onComplete != null)
		            {
		                onComplete();
		            }
		        });
		}

		// An in-book product: the store's answer is handed back, and a success kept in the data.
		public void OnPurchase(string key, Action<bool> onComplete)
		{
			// onComplete is invoked without a null check, so callers must always pass a callback.
			Billing.instance.Purchase(key, () =>
			{
				data.SetIsPurchased(key, true);
				onComplete(true);
			}, () => onComplete(false), () => onComplete(false));
		}

	    #endregion

        /// <summary>
        /// State is saved only while a book is open and the player has finished loading. This
        /// avoids storing state from a partly loaded player.
        /// </summary>
        void SaveBookState()
		{
			if (player != null && currentBook != null && player.Loaded)
			{
                UserPreferences.instance.prefs.Set("book-state-" + currentBook.key, player.state);
			}
		}

		/// <summary>
		/// Unity calls this on both pause and resume, so the reading position is saved whenever the
		/// app goes to the background.
		/// </summary>
		void OnApplicationPause (bool paused)
		{
			SaveBookState ();
		}

		/// <summary>
		/// Handles a change of storage location. Downloads are paused, the data path switches to
		/// the new location, and existing data is moved there behind a processing screen.
		/// </summary>
		void OnUseExternalStorageChange(bool value)
		{
            BooksDownloadManager.instance.PauseAll(true);

            AssetsManager.instance.ResetDataPath();

		    processingScreen.Show();

		    Action onComplete = () =>
		    {
		        processingScreen.Hide(0.25f, 0.0f);
		    };

		    // On failure, the preference is flipped back while this handler is unsubscribed, so
		    // the reversal does not start another move. The path and the settings toggle are then
		    // brought back in line, and the user is alerted.
		    Action onFail = () =>
		    {
		        Preferences.instance.onUseExternalStorageChange -= OnUseExternalStorageChange;

                Preferences.instance.UseExternalStorage = !Preferences.instance.UseExternalStorage;

		        Preferences.instance.onUseExternalStorageChange += OnUseExternalStorageChange;

                AssetsManager.instance.ResetDataPath();

                if (SettingsView.instance != null)
                {
                    SettingsView.instance.useExternalStorageToggle.isOn = Preferences.instance.UseExternalStorage;
                }

		        alertInfo.Show("OK", null, LocalizationManager.GetTermTranslation("alert_error"), LocalizationManager.GetTermTranslation("not_enough_space_card"), null, null, null);

		        onComplete();
		    };

		    Action cancelMove;

			AssetsManager.instance.MoveDataToDataPath (onComplete, error => {

				// Both error kinds are only logged and then go through the same rollback.
				switch (error)
				{
					case AssetsManager.Error.NOT_ENOUGH_DISK_SPACE:

						Debug.Log("NOT_ENOUGH_DISK_SPACE");

						break;

					case AssetsManager.Error.DISK_WRITE_ERROR:

						Debug.Log("DISK_WRITE_ERROR");

						break;
				}

				onFail();
			},
			progress => {
				
			}, onFail, out cancelMove);
		}
	}
}
