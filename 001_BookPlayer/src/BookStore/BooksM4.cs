/*
 * Builds and manages the store shelf. CreateBooks empties the grid and shelf containers, then
 * spawns one BookM4 tile per book of the current language. It may add a daily-bonus gift and an ad
 * banner, adds an empty slot when the grid fills whole rows of five, and adds one bottom and top
 * shelf per row with an owl on the last top shelf. listBooks holds only the tiles, and delete
 * mode, search, label refresh and the buy-all counter all iterate over it. A language change tears
 * the shelf down and rebuilds it after a short delay. Resuming with a newly restored connection
 * refreshes labels and the gift.
 */
using BookStore.AD;
using BookStore.EVMETOR;
using System;
using System.Collections;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.m4.Scripts.Book.AssetsPKs;

namespace BookStore
{
    public class BooksM4 : MonoBehaviour
    {
        #region Private Fields

        /// <summary>
        /// Holds book tiles only. The gift, banner, empty slot and owl are tracked separately or
        /// only as grid children.
        /// </summary>
        List<BookM4> listBooks = new List<BookM4>();
        #endregion

        #region Public Fields

        public BookM4 bookPrefab;
        /// <summary>
        /// Assigned in Awake and reset to null in OnDestroy.
        /// </summary>
        public static BooksM4 instance;

        public GameObject shelfPrefab;          
        public GameObject shelfPrefabTop;
                
        public AnimatedGridLayoutGroup booksGridLayout;
        public VerticalLayoutGroup shelvesVertical;
        public VerticalLayoutGroup shelvesTopVertical;
        public Transform shelvesContainer;
        public Transform shelvesContainerTop;
        public InputField searchField;
        public TopMenu deleteMenu;
        public TopMenu topMenu;
        public TopMenu topSettings;
        public SettingsView settingsView;

        public Button buttonBuyAll;
        public Text lblBuyAll;
        public Text lblBuyAllDiscount;

        public Text coinsText;
        public Text deleteText;

        public Gift giftPrefab;

        public GameObject prefabOwl;

        public CustomScrollRect booksScrool;

        public GameObject owlEmptyGo;
        public GameObject owl;
        public AD.ADBanner adBannerPrefab;
        #endregion

        #region Private Properties
        ADBanner adBanner;
        Gift gift;

        /// <summary>
        /// Once DestroyGift has run, CreateGift does nothing for the rest of this component's life,
        /// even across shelf rebuilds.
        /// </summary>
        bool _isGiftUsedInSession = false;

        /// <summary>
        /// A connection snapshot taken when the app pauses or loses focus. NeedRefreshBonuses
        /// compares against it on resume.
        /// </summary>
        bool hasConnection;

        #endregion
        BookStore bookStore;

        Tween.Base tweenOnLangChange;

        bool deleteMode;
        public bool DeleteMode
        {
            get
            {
                return deleteMode;
            }
            set
            {
                // Switches the menus and pushes the flag to every tile. The same 190 top padding
                // goes on the grid and both shelf layouts, so books and shelves shift together.
                if (deleteMode != value)
                {
                    deleteMode = value;
                    if (deleteMode)
                    {
                        deleteMenu.Show(null);
                        topMenu.Hide(null);
                        topSettings.Hide(null);
                        settingsView.Hide(null);
                        listBooks.ForEach(book =>
                        {
                            book.DeleteMode = true;
                        });
                    }
                    else
                    {
                        topMenu.Show(null);
                        deleteMenu.Hide(null);
                        listBooks.ForEach(book => {
                            book.DeleteMode = false;
                        });
                    }

                    deleteText.gameObject.SetActive(deleteMode);
                    shelvesVertical.padding.top = deleteMode ? 190 : 0;
                    shelvesTopVertical.padding.top = deleteMode ? 190 : 0;
                    booksGridLayout.padding.top = deleteMode ? 190 : 0;
                }
            }
        }

        #region MonoBehaviour Messages
        /// <summary>
        /// Builds the shelf first, so RefreshBuyAll counts the new tiles.
        /// </summary>
        public void Preload()
        {
            if (bookStore == null)
            {
                bookStore = BookStore.instance;
            }

            CreateBooks();
            RefreshCoins(true);
            RefreshBuyAll();

        }
        void Awake()
        {
            instance = this;
            // Subscribes here and unsubscribes in OnDestroy.
            UserPreferences.instance.onLanguageChange += LanguageChange;

            buttonBuyAll.onClick.AddListener(() =>
            {
                // The purchase needs a connection and then a passed parent gate. A failed gate
                // does nothing.
                if (!EVMETOR.Misc.InternetAvailable())
                {
                    WindowsController.ShowConnectionError(() =>
                    {
                    }, () => { });
                }
                else
                {
                    WindowsController.ShowParenGate(res =>
                    {
                        if (res)
                        {
                            BuyAll();
                        }
                    });
                }
            });
        }
        
        

        void OnDestroy()
        {
            // Stops a pending delayed rebuild, so CreateBooks cannot run after this object is
            // gone.
            if (tweenOnLangChange != null)
            {
                tweenOnLangChange.Stop();
                tweenOnLangChange = null;
            }
            UserPreferences.instance.onLanguageChange -= LanguageChange;

            instance = null;
        }
        #endregion // Unity Events


        /// <summary>
        /// Shows the cached coin count at once. With requestToServer, it asks the server and
        /// updates the text only on success. onCompleate runs whatever the result.
        /// </summary>
        public void RefreshCoins(bool requestToServer = false, Action onCompleate = null)
        {
            NDebug.Log("RefreshCoins" );
            coinsText.text = string.Format("{0}", BookStore.instance.data.coinsManager.CurentCoins);
            if (requestToServer)
            {
                
                BookStore.instance.data.coinsManager.RefreshCoinsCount(res =>
                {
                    if (res == true)
                    {
                        coinsText.text = string.Format("{0}", BookStore.instance.data.coinsManager.CurentCoins);
                    }

                    if (onCompleate != null)
                        onCompleate();
                });
            }
        }

        public void RefreshBuyAll()
        {
            if (listBooks == null)
                return;

            // Counts locked tiles. The button also needs at least one book read.
            int notOpenCount = listBooks.Where(b => !b.IsOpen).Count();

            int readedCount = ScenesManager.instance.ReadsBookCount;


            NDebug.Log("readedCount" + readedCount);


            string postFix = "a";
            int discount = 30;
            string id = "com.alsanix.allbooks." + postFix;

            // For example, 5 locked books with one read show the button in any language but
            // English, where more than 6 locked books are required.
            if (UserPreferences.instance.Language == "en")
            {
                buttonBuyAll.gameObject.SetActive(notOpenCount > 6 && readedCount > 0);
            }
            else
            {
                buttonBuyAll.gameObject.SetActive(notOpenCount > 3 && readedCount > 0);
            }


            string discountString = LocalizationManager.GetTermTranslation("menu_buy_all2_discount");

            if (BookStore.instance.data.inApps.ContainsKey(id))
            {
                // The label takes its coin amount from the bundle's in-app entry. If that entry is
                // missing, an error is logged and the label keeps its previous text.
                lblBuyAll.text = string.Format(LocalizationManager.GetTermTranslation("menu_buy_all"), BookStore.instance.data.inApps[id].coins);
            }
            else
            {
                NDebug.LogError("There is no inApp with id " + id);
            }

            // The discount is fixed at 30 and formatted as "30%" into the localized template.
            lblBuyAllDiscount.text = string.Format(discountString, string.Format("{0}%", discount));
        }

        void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus counts as paused, and regaining it as resumed.
            NeedRefreshBonuses(!hasFocus);
        }

        void OnApplicationPause(bool pauseStatus)
        {
            NeedRefreshBonuses(pauseStatus);
        }

        /// <summary>
        /// On pause it records whether the app was online. On resume it refreshes only if the app
        /// was offline then and is online now, with the gift removal delayed.
        /// </summary>
        void NeedRefreshBonuses(bool paused)
        {
            if (paused)
            {
                hasConnection = EVMETOR.Misc.InternetAvailable();
            }

            if (!paused && !hasConnection && EVMETOR.Misc.InternetAvailable())
            {
                RefreshBooks(true);
            }
        }

        /// <summary>
        /// Only updates the gift's coin amount and never creates or removes the gift.
        /// </summary>
        public void RefreshBonuses()
        {
            BookStore.instance.data.bonusManager.GetAllBonuses(res =>
            {
                if (gift != null)
                {
                    gift.coins = bookStore.data.bonusManager.GetCoins(BonusManager.BonusType.DailyBonus);
                    NDebug.Log("1) Gift coins set to " + gift.coins);
                }
                else
                {
                    NDebug.LogError("Gift is null!");
                }
            });
        }

        /// <summary>
        /// Labels refresh at once. The gift is handled after the bonus request returns: it is
        /// removed (immediately, or after 10 seconds when delayedDestroy is set) if the daily bonus
        /// is unavailable, otherwise its coins are updated.
        /// </summary>
        public void RefreshBooks(bool delayedDestroy = false, Action onComplete = null)
        {
            listBooks?.ForEach(book =>
            {
                book.UpdateLabel();
            });

            BookStore.instance.data.bonusManager.GetAllBonuses(res =>
            {
                if (!bookStore.data.bonusManager.CheckAvailable(BonusManager.BonusType.DailyBonus, true))
                {
                    if (gift != null)
                    {
                        if (delayedDestroy == false)
                        {
                            DestroyGift();
                        }
                        else
                        {
                            Tween.Delay(10f, () =>
                            {
                                DestroyGift();
                            }).Start();
                        }
                    }
                }
                else
                {
                    if (gift != null)
                    {
                        gift.coins = bookStore.data.bonusManager.GetCoins(BonusManager.BonusType.DailyBonus);
                        NDebug.Log("2) Gift coins set to " + gift.coins);
                    }
                    else
                    {
                        NDebug.LogError("Gift is null!");
                    }
                }
            });

            // Runs without waiting for the bonus callback.
            RefreshBuyAll();
        }

        /// <summary>
        /// Destroys every tile, the owl, every grid child (gift, banner, empty slot) and both shelf
        /// containers, then forgets the gift and banner references.
        /// </summary>
        void ClearBooksShelf()
        {
            foreach (var item in listBooks)
            {
                Destroy(item.gameObject);
            }

            if (owl != null)
            {
                Destroy(owl);
                owl = null;
            }

            listBooks.Clear();

           foreach (Transform shelf in shelvesContainer)
                Destroy(shelf.gameObject);

            foreach (Transform item in booksGridLayout.transform)
            {
                Destroy(item.gameObject);
            }
            foreach (Transform shelf in shelvesContainerTop)
                Destroy(shelf.gameObject);

            gift = null;
            adBanner = null;
        }
        public void DestroyGift()
        {
            // Set even when there is no gift, which blocks any later CreateGift.
            _isGiftUsedInSession = true;

            if (gift != null)
            {
                Destroy(gift.gameObject);
                gift = null;
            }
        }

        void CreateGift()
        {
            if (_isGiftUsedInSession)
            {
                return;
            }
            var giftCoins = bookStore.data.bonusManager.GetCoins(BonusManager.BonusType.DailyBonus);

            gift = Gift.Create(giftPrefab, giftCoins);
            gift.transform.SetParent(booksGridLayout.transform);
            gift.transform.localPosition = Vector3.zero;
            gift.transform.localScale = Vector3.one;

            // Unity's integer Range excludes its maximum, so the gift never sits first. With 4
            // books, it lands at index 1, 2 or 3.
            int giftHandPos = UnityEngine.Random.Range(1, listBooks.Count);
            gift.transform.SetSiblingIndex(giftHandPos);
        }

        void CreateBooks()
        {
            // Grid animation is disabled while the shelf is rebuilt and enabled again at the end.
            booksGridLayout.animate = false;
            ClearBooksShelf();

            if (bookStore.data.CurrentLanguageData == null)
            {
                return;
            }

            var Books = bookStore.data.CurrentLanguageData.books;

            if (Books == null)
                return;

            foreach (var book in Books)
            {
                var item = BookM4.CreateBook(bookPrefab, book, booksGridLayout.transform);
                // Each cover starts loading immediately, so the tile's canvas observer is switched
                // off.
                item.LoadData();
                item.UpdateLabel();
                item.EnableObserver = false;
                listBooks.Add(item);
            }

            // The offline bonus flag forces a gift. Otherwise a gift appears only if the daily
            // bonus is available.
            if (UserPreferences.instance.ShowOfflineDailyBonus)
            {
                CreateGift();

                NDebug.Log("Create gift for offline mode!");

            }
            else if (bookStore.data.bonusManager.CheckAvailable(BonusManager.BonusType.DailyBonus, true))
            {
                NDebug.Log("Create gift!");
                CreateGift();
            }

            if (ADManager.instance.HasNextConfig("book"))
            {

                adBanner = Instantiate<ADBanner>(adBannerPrefab);

                adBanner.transform.SetParent(booksGridLayout.transform);
                adBanner.transform.localPosition = Vector3.zero;
                adBanner.transform.localScale = Vector3.one;
                adBanner.transform.SetAsLastSibling();

                adBanner.LoadBanner();
            }

            // A child count that fills whole rows gets one extra empty slot.
            if (booksGridLayout.transform.childCount % 5 == 0)
                CreateEmpty();

            Transform lastTopShelf = null;

            // For example, 12 books plus gift and banner make 14 children: 14 % 5 is not 0, so
            // rows = 14 / 5 + 1 = 3. With 10 children, an empty slot brings the count to 11, and
            // rows = 11 / 5 + 1 = 3.
            int rows = booksGridLayout.transform.childCount / 5 + 1;

            for (int i = 0; i < rows; i++)
            {
                GameObject go = Instantiate(shelfPrefab);
                go.transform.SetParent(shelvesContainer);

                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                GameObject goTop = Instantiate(shelfPrefabTop);
                goTop.transform.SetParent(shelvesContainerTop);

                goTop.transform.localPosition = Vector3.zero;
                goTop.transform.localScale = Vector3.one;

                // Only the last row's top shelf is kept, so the owl sits on it.
                if (i == (rows - 1))
                {
                    lastTopShelf = goTop.transform;
                }
            }
            if (lastTopShelf != null)
            {
                owl = Instantiate(prefabOwl);
                owl.transform.SetParent(lastTopShelf);
                owl.transform.localPosition = new Vector3(1000, 20, 0);
                owl.transform.localScale = Vector3.one;
            }

            booksGridLayout.animate = true;

            int bookCount = listBooks.Count;
            // Free books glow unless they have already been clicked, which CheckGlow checks
            // itself.
            for (int i = 0; i < bookCount; i++)
            {
                if (listBooks[i].bookData.IsFree)
                {
                    listBooks[i].CheckGlow();
                }
            }
        }

        void CreateOwl()
        {
        }

        #region Public Methods

        public void ShowLanguageWindow()
        {
            WindowsController.instance.languagesPopup.Show();
        }

        /// <summary>
        /// Without a connection, it shows the error dialog with no-op callbacks and stops before
        /// the analytics event.
        /// </summary>
        public void ShowBuyCoinsWindow()
        {
            // Special check if there is no internet connection
            if (!EVMETOR.Misc.InternetAvailable())
            {
                WindowsController.ShowConnectionError(
                    delegate
                    {
                        
                    },
                    delegate { });

                return;
            }

            UserPreferences.instance.SetEvent("store/plus_clicked", null, null, null, null);

            WindowsController.instance.buyCoinsPopup.Show();
        }

        /// <summary>
        /// With the parent gate, the settings open only when the gate passes.
        /// </summary>
        public void ShowSettings(bool useParentGate = true)
        {
            if (useParentGate)
            {
                WindowsController.instance.parentGate.Show(
                    res =>
                       {
                           if (res)
                           {
                               topMenu.Hide(null);
                               topSettings.Show(null);
                               settingsView.Show(null);
                           }
                       });
            }
            else
            {
                topMenu.Hide(null);
                topSettings.Show(null);
                settingsView.Show(null);
            }
        }

        public void HideSettings()
        {
            topSettings.Hide(null);
            topMenu.Show(null);
            settingsView.Hide(delegate
            {
            });
        }

        /// <summary>
        /// Hides the settings view before the delete-mode menus are shown.
        /// </summary>
        public void SetDeleteMode(bool value)
        {
            settingsView.Hide(null);
            DeleteMode = value;
        }

        /// <summary>
        /// Each tile deletes only if its checkbox is ticked. Turning delete mode off afterwards
        /// restores all tiles.
        /// </summary>
        public void DeleteBooks()
        {
            listBooks.ForEach(book =>
                              {
                                  book.DeleteBook();
                              });

            DeleteMode = false;
        }

        /// <summary>
        /// Does a case-insensitive substring match on titles after trimming. An empty query shows
        /// every tile. The gift, banner and empty slot are never filtered.
        /// </summary>
        public void Search()
        {
            if (listBooks == null || searchField == null)
                return;

            booksGridLayout.animate = true;

            var searchStr = searchField.text.Trim().ToLower();

            foreach (var book in listBooks)
            {
                book.gameObject.SetActive(book.bookData.title.ToLower().Contains(searchStr));
            }
        }

        #endregion

        /// <summary>
        /// Cancels any pending rebuild and clears at once. Rebuilding after 0.2 seconds means rapid
        /// changes produce one rebuild.
        /// </summary>
        void LanguageChange()
        {
            if (tweenOnLangChange != null)
            {
                tweenOnLangChange.Stop();
                tweenOnLangChange = null;
            }
            ClearBooksShelf();
            tweenOnLangChange = Tween.Delay(0.2f, () =>
            {
                CreateBooks();

                RefreshBuyAll();
            }).Start();
        }

        /// <summary>
        /// Without a connection, it shows the error dialog and returns before logging the purchase
        /// event.
        /// </summary>
        public void BuyAll()
        {
            NDebug.Log("BuyAll");
            // Special check if there is no internet connection
            if (!EVMETOR.Misc.InternetAvailable())
            {
                WindowsController.ShowConnectionError(
                    delegate
                    {
                    },
                    delegate { });

                return;
            }
                       
            string postFix = "a";
            string inapID = "com.alsanix.allbooks." + postFix;

            Hashtable hashTable = new Hashtable();
            hashTable.AddValue("inapID", inapID);
            UserPreferences.instance.SetEvent("buy_all/clicked", null, null, null, hashTable);

            // On success, the user is flagged as buying both for ads and preferences, the purchase
            // is reported, and the books are refreshed so tiles show new ownership. Failure and
            // cancel are only logged.
            Billing.instance.Purchase(inapID,
                () =>
                {
                    NDebug.Log("inapp: SUCCESS");

                    ADManager.instance.adHelper.IsBuyingUser = true;

                    UserPreferences.instance.IsBuyingUser = true;
                    UserPreferences.instance.metricEvents.BuyCoins(inapID);
                    RefreshBooks();
                    UserPreferences.instance.BuyAllUsed = true;
                },
                () =>
                {
                    NDebug.Log("inapp: FAILED");
                },
                () =>
                {
                    NDebug.Log("inapp: CANCELED");
                });
        }

        /// <summary>
        /// Appends the placeholder as the last grid child, or does nothing if no prefab is set.
        /// </summary>
        public void CreateEmpty()
        {
            if (owlEmptyGo == null)
            {
                return;
            }
            GameObject go = Instantiate(owlEmptyGo);
            go.transform.SetParent(booksGridLayout.transform);
            go.transform.SetAsLastSibling();
        }
    }
}
