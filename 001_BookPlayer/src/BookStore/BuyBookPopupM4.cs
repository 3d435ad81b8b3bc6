/*
 * Shows a store popup for one book. Show builds empty preview slots and then loads screenshot
 * textures into them one after another. UpdateButtons chooses which of Buy, Download, Read,
 * Continue and the progress bar are visible, based on purchase and download state. Buy spends
 * coins through the coins manager and then starts a download. Download goes through mobile
 * registration when there is no user ID, and otherwise queues or resumes the book in
 * BooksDownloadManager, whose events are handled only while the popup is enabled and refresh
 * progress, buttons and finally open the book.
 */
using System;
using System.Collections;
using I2.Loc;
using Bradevia.ExtendedForm.Bind;
using UnityEngine;
using UnityEngine.UI;
namespace BookStore
{
    public class BuyBookPopupM4 : BasePopupM4
    {
        /// <summary>
        /// Minimum width and height given to the LayoutElement of every preview slot that Show
        /// creates.
        /// </summary>
        public int previewWidth = 1955;
        public int previewHeight = 1096;

        public GameObject buttonsGo;
        public GameObject progressGo;
        public Slider progressSlider;
        public Text progressText;
        public Text buyText;
        public Text downloadText;
        public Text titleText;
        public Text loadingText;
        public GameObject buyButton;
        public GameObject downloadButton;
        public GameObject readButton;
        public GameObject continueButton;
        public CustomScrollRect screensScrollRect;
        public Transform screensTransform;
        public Transform screenDotsTransform;
        
        /// <summary>
        /// The book currently shown. Show sets it and the Hide callback sets it back to null. Async
        /// callbacks compare its key to drop results that belong to a book no longer shown.
        /// </summary>
        Structure.Book bookData = null;
        /// <summary>
        /// Screenshot textures loaded for the current book, indexed like the preview slots. The
        /// popup owns them, and Hide destroys each one that is not null.
        /// </summary>
        Texture2D[] screens;
        /// <summary>
        /// Keeps Buy from starting a second coin purchase while the first one's callback is still
        /// pending. The callback resets it.
        /// </summary>
        bool IsBuying = false;

        /// <summary>
        /// These subscriptions are paired with OnDisable, so the popup reacts to download events
        /// only while it is active and is not left on the manager's delegates after it is disabled.
        /// </summary>
        void OnEnable()
        {
            BooksDownloadManager.instance.onProgress += OnBookdownloadProgress;
            BooksDownloadManager.instance.onStartDownload += BooksDownloadManager_instance_onStartDownload;
            BooksDownloadManager.instance.OnBookDownloaded += BooksDownloadManager_instance_OnBookDownloaded;
            BooksDownloadManager.instance.onUpdateButtons += UpdateButtons;
        }

        void OnDisable()
        {
            BooksDownloadManager.instance.onProgress -= OnBookdownloadProgress;
            BooksDownloadManager.instance.onStartDownload -= BooksDownloadManager_instance_onStartDownload;
            BooksDownloadManager.instance.OnBookDownloaded -= BooksDownloadManager_instance_OnBookDownloaded;
            BooksDownloadManager.instance.onUpdateButtons -= UpdateButtons;

            // Stops tweens targeted at this popup, including the per-screen fade-ins started in
            // LoadScreens, so none keep running while the popup is disabled.
            Tween.Stop(this);
        }

        public void Show(Structure.Book bookData)
        {
            this.bookData = bookData;
            screensScrollRect.ScrollTo(0,0,0);

            // The bar starts from any partial progress already stored for this book, so a resumed
            // download does not look empty. P1 formats the fraction as a percentage with one
            // decimal, for example 0.425 as about 42.5 percent.
            float p = AssetsManager.instance.PartiallyDownloadedProgress(bookData);
            progressSlider.value = p;
            progressText.text = p.ToString("P1");

            var images = new RawImage[bookData.screensCount];
            // Slots from a previous book are destroyed before new ones are added. Unity's Destroy
            // takes effect at the end of the frame.
            foreach (Transform child in screensTransform)
                Destroy(child.gameObject);
            screens = new Texture2D[bookData.screensCount];
            for (int i = 0; i < bookData.screensCount; i++)
            {
                GameObject go = new GameObject("Screen-" + i);
                go.transform.SetParent(screensTransform);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                RawImage ri = go.AddComponent<RawImage>();
                // Slots start fully transparent, with their size taken from previewWidth and
                // previewHeight, so the layout space is reserved before any texture arrives.
                // LoadScreens later fades each slot in.
                ri.color = new Color(0.5f, 0.5f, 0.5f, 0f);
                ri.raycastTarget = false;
                LayoutElement le = go.AddComponent<LayoutElement>();
                le.minWidth = previewWidth;
                le.minHeight = previewHeight;
                images[i] = ri;
            }

            screenDotsTransform.gameObject.SetActive(true);

            if (titleText != null)
                titleText.text = bookData.title;
            buyText.text = BookStore.instance.data.coinsManager.GetPrice(bookData.inapp).ToString();
            // With no user ID and no connection, the text_screens_need_internet message is shown
            // in a smaller font instead of the usual loading text.
            if (string.IsNullOrEmpty(UserPreferences.instance.UserID) && !EVMETOR.Misc.InternetAvailable())
            {
                loadingText.text = LocalizationManager.GetTermTranslation("text_screens_need_internet");
                loadingText.fontSize = 120;
            }
            else
            {
                loadingText.text = LocalizationManager.GetTermTranslation("loading_text");
                loadingText.fontSize = 166;
            }
            loadingText.gameObject.SetActive(true);
            // Buttons are set before the popup appears, so they already match the book's state
            // when it opens.
            UpdateButtons();

            // Screenshot loading starts at index 0 only when the base Show runs this callback, not
            // immediately.
            Show(() =>
                {
                    LoadScreens(images, 0);
                });
        }

        /// <summary>
        /// Loads screenshot number index and, on success, calls itself with index + 1, so
        /// screenshots arrive in order with one request at a time. The chain stops when the book
        /// has no screenshot list, the texture is null, the popup now shows another book, the
        /// texture is narrower than 20 pixels, or the popup object is inactive. Example: with three
        /// screens, index 0 starts 1, 1 starts 2, and 2 hides the loading text.
        /// </summary>
        void LoadScreens(RawImage[] image, int index)
        {
            // Captured at call time so the callback can tell whether the popup still shows the
            // same book when the texture arrives.
            string id = bookData.key;

            if (bookData.screens == null || bookData.screens.Length == 0)
                return;

            AssetsManager.instance.Load(bookData.screens[index], bookData.imagesVersion,
                (wwwTexture) =>
                {
                    if (wwwTexture != null)
                        if (bookData != null)
                            if (bookData.key == id)
                            {
                                // Returning here also ends the chain, so no later screenshots are
                                // requested.
                                if (wwwTexture.width < 20) //placeholder
                                    return;

                                if (this.gameObject.activeSelf)
                                {
                                    if (image != null)
                                        if (image.Length > index)
                                            if (image[index] != null)
                                            {
                                                // The texture is stored in screens as well as
                                                // displayed, so Hide can destroy it later.
                                                image[index].texture = screens[index] = wwwTexture;
                                                if (index < image.Length - 1)
                                                    LoadScreens(image, index + 1);
                                                else
                                                    loadingText.gameObject.SetActive(false);
                                                
                                                // Fades the slot from transparent to opaque white.
                                                // The tween targets this popup, so Tween.Stop in
                                                // OnDisable ends it. The null check covers a slot
                                                // destroyed in the meantime.
                                                Tween.Value(0.25f, 0f).From(0f).To(1f).OnUpdate(
                                                    (float f) =>
                                                    {
                                                        if (image[index] != null)
                                                            image[index].color = new Color(1, 1, 1, f);
                                                    }).Target(this).Start();
                                            }
                                }
                            }
                });
        }

        /// <summary>
        /// Cleanup runs inside the callback passed to base.Hide. After it, the caller's onComplete
        /// is invoked if it is not null.
        /// </summary>
        public override void Hide(Action onComplete)
        {
            base.Hide(() =>
            {
                // release screens
                foreach (Transform child in screensTransform)
                    Destroy(child.gameObject);

                bookData = null;

                screenDotsTransform.gameObject.SetActive(false);

                if (screens != null)
                {
                    
                    // Loaded textures are destroyed explicitly, because removing the slot objects
                    // does not free the textures assigned to them.
                    foreach (var t in screens)
                        if (t != null)
                            Destroy(t);
                    
                    screens = null;
                }

                if(onComplete != null)
                    onComplete();
            });
        }

        /// <summary>
        /// Besides its own callers, this is also reached from the download-finished handler. It
        /// switches to the player only when the current book is on disk.
        /// </summary>
        public void OpenBook()
        {
            Hide();

            if (AssetsManager.instance.IsBookDownloaded(bookData))
                ScenesManager.instance.SwitchToPlayer(bookData);
        }

        /// <summary>
        /// Derives button visibility from purchase and download state. Example: a paid book that is
        /// downloaded and needs no update shows only Read; if its download is paused, only Continue shows.
        /// </summary>
        void UpdateButtons()
        {
            // The book counts as paid when it is free, already bought, temporarily free for a
            // signed-in user, or priced at zero coins. Example: an unbought book priced at 0
            // counts as paid, so Buy is hidden and Download can show.
            bool isPaid = bookData.IsFree || bookData.IsPurchased || (UserPreferences.instance.isSignedIn && bookData.IsTempFree) || BookStore.instance.data.coinsManager.GetPrice(bookData.inapp) == 0;
            // A book with only part of its files counts as not downloaded. An update is considered
            // only for a fully downloaded book.
            bool isDownloaded = AssetsManager.instance.IsBookDownloaded(bookData) && !AssetsManager.instance.IsPartiallyDownloaded(bookData);
            bool needToUpdate = isDownloaded && AssetsManager.instance.IsBookNeedToUpdate(bookData);
            bool inQueue = false;
            bool isPaused = false;
            // Queue state and the active download are read separately, and the visibility rules
            // below combine both.
            BooksDownloadManager.instance.BookDownloadingStatus(bookData, out inQueue, out isPaused);
            bool isDownloading = BooksDownloadManager.instance.IsDownloadingBook(bookData);

            // Example: an unpaid book that is not queued shows only Buy. A paid book that is
            // downloading shows only the progress bar; once paused, the bar hides and Continue
            // shows.
            downloadButton.SetActive((!isDownloaded || needToUpdate) && !isDownloading && isPaid && !inQueue);
            progressGo.SetActive((isDownloading || inQueue) && !isPaused);
            buyButton.SetActive(!isPaid);
            readButton.SetActive(isDownloaded && !needToUpdate && isPaid && !isDownloading && !inQueue && !isPaused);
            continueButton.SetActive(isPaused && isPaid);

        }

        public void Buy()
        {
            if (IsBuying)
                return;

            // When offline, only the connection error window appears, and both callbacks passed to
            // it are empty.
            if (!EVMETOR.Misc.InternetAvailable())
            {
                EVMETOR.WindowsController.ShowConnectionError(() =>
                    { // ТРАЙ
                    }
                , () =>
                    { // КОНТИНЬЮ
                    });
            }
            else if (!string.IsNullOrEmpty(bookData.inapp)) // only for coins books
            {
                // If the price exceeds the coin balance, the popup hides and the coin shop opens
                // instead. Example: a price of 30 with 20 coins opens the shop, while 30 coins is
                // enough, since only a strictly greater price is refused.
                int price = BookStore.instance.data.coinsManager.GetPrice(bookData.inapp);
                if (price > BookStore.instance.data.coinsManager.CurentCoins)
                {
                    Hide();
                    BookStore.instance.booksM4View.ShowBuyCoinsWindow();
                }
                else
                {
                    IsBuying = true;
                    // The book is captured because Show may replace bookData, or Hide may clear
                    // it, before the purchase callback runs.
                    var bookDataForBuy = bookData;
                    BookStore.instance.data.coinsManager.BuyBookByCoins(bookDataForBuy.inapp, (res) =>
                        {
                            if (res)
                            {
                                // IsSpendPurchasedCoins is set only for users already marked as
                                // buying users.
                                if (UserPreferences.instance.IsBuyingUser)
                                    UserPreferences.instance.IsSpendPurchasedCoins = true;
                                // The captured book is marked bought even if the popup has moved
                                // on, then the coin count and book list are refreshed.
                                bookDataForBuy.IsPurchased = true;
                                BookStore.instance.booksM4View.RefreshCoins(true);
                                BookStore.instance.booksM4View.RefreshBooks();
                                // Buttons are refreshed only if the popup still shows the book
                                // that was bought.
                                if (bookData != null && bookData.key == bookDataForBuy.key)
                                {
                                    UpdateButtons();
                                }

                                // The download starts for the bought book regardless of which book
                                // is shown now. A buy_for_coins event records its key and title.
                                Download(bookDataForBuy);
                                var properties = new Hashtable();
                                properties.Add("book_name", bookDataForBuy.title);
                                UserPreferences.instance.SetEvent("book/buy_for_coins", bookDataForBuy.key, eventParams: properties);
                            }
                            else
                            {
                                // On failure, the error appears only if the popup still shows this
                                // book and it has not been marked bought in the meantime.
                                if (bookData != null && bookData.key == bookDataForBuy.key)
                                    if (!bookDataForBuy.IsPurchased)
                                        EVMETOR.WindowsController.ShowConnectionError();
                            }

                            // Reset for both outcomes, so a failed purchase can be tried again.
                            IsBuying = false;
                        });
                }
            }
        }

        public void TryForFree()
        {
        }

        /// <summary>
        /// Without a user ID, this first runs mobile registration and, on success, refreshes the
        /// books and calls itself again, which then takes the download branch. With an ID, a book
        /// not yet queued is started through Download(Structure.Book).
        /// </summary>
        public void Download()
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                EVMETOR.WindowsController.ShowConnectionError();
            }
            else
            {
                if (string.IsNullOrEmpty(UserPreferences.instance.UserID))
                {
                    Debug.Log("beginMobileReg");
                    BookStore.instance.MobileRegistr(res =>
                    {
                        if (res)
                        {
                            BookStore.instance.booksM4View.RefreshBooks();
                            Download();
                        }
                        else
                        {
                            EVMETOR.WindowsController.ShowConnectionError(() =>
                                { // ТРАЙ
                                }
                            , () =>
                                { // КОНТИНЬЮ
                                });
                        }
                    });
                }
                else
                {
                    bool inQueue = false;
                    bool isPaused = false;
                    BooksDownloadManager.instance.BookDownloadingStatus(bookData, out inQueue, out isPaused);
                    if (!inQueue)
                    {
                        Download(bookData);
                    }
                    else
                    {
                        // A queued book, whether paused or not, is resumed rather than queued
                        // again.
                        BooksDownloadManager.instance.ResumeDownloading(bookData);
                    }
                }
            }
        }

        /// <summary>
        /// Starts downloading the given book, or bookData when null; returns early if it is already
        /// fully downloaded and current, or queued and not paused.
        /// </summary>
        public void Download(Structure.Book book)
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                EVMETOR.WindowsController.ShowConnectionError();
            }
            else
            {
                if (string.IsNullOrEmpty(UserPreferences.instance.UserID))
                {
                    Debug.Log("beginMobileReg");
                    BookStore.instance.MobileRegistr(res =>
                        {
                            if (res)
                            {
                                BookStore.instance.booksM4View.RefreshBooks();

                                // After registration, this retries the parameterless Download,
                                // which acts on bookData.
                                Download();
                            }
                            else
                            {
                                EVMETOR.WindowsController.ShowConnectionError(() =>
                                    { // ТРАЙ
                                    }
                                , () =>
                                    { // КОНТИНЬЮ
                                    });
                            }
                        });
                }
                else
                {
                    if (book == null)
                        book = bookData;
                    if (book == null)
                        return;
                    
                    bool isDownloaded = AssetsManager.instance.IsBookDownloaded(book) && !AssetsManager.instance.IsPartiallyDownloaded(book);
                    bool needToUpdate = isDownloaded && AssetsManager.instance.IsBookNeedToUpdate(book);

                    // A complete book that needs an update does not return here; it falls through
                    // and is passed to DownloadBook again.
                    if (isDownloaded && !needToUpdate)
                        return;

                    bool inQueue = false;
                    bool isPaused = false;
                    BooksDownloadManager.instance.BookDownloadingStatus(book, out inQueue, out isPaused);
                    // A queued but paused book does not return here, so DownloadBook is called for
                    // it again.
                    if (inQueue && !isPaused)
                        return;

                    BooksDownloadManager.instance.DownloadBook(book);
                }
            }
        }

        public void PauseDownload()
        {
            BooksDownloadManager.instance.PauseDownload(bookData);
        }

        public void RemoveFromDownloadQueue()
        {
            BooksDownloadManager.instance.RemoveFromDownloadQueue(bookData);
        }

        /// <summary>
        /// Progress events for the shown book and for its trial version both drive this bar. A
        /// value of exactly 0 is ignored, so the partial progress set in Show is not reset to empty
        /// when a download begins.
        /// </summary>
        void OnBookdownloadProgress(Structure.Book d, float f)
        {
            if (bookData != null)
                if (bookData.key == d.key
                    || (bookData.HasTrial && bookData.GetTrialVersion.key == d.key))
                {
                    if (f == 0f)
                        return;

                    progressSlider.value = f;
                    float p = Mathf.Clamp(f, 0, 100);
                    progressText.text = p.ToString("P1");
                }
        }

        /// <summary>
        /// Refreshes the buttons when a download starts for the shown book or its trial version.
        /// </summary>
        void BooksDownloadManager_instance_onStartDownload(Structure.Book d)
        {
            if (bookData != null)
                if (bookData.key == d.key
                    || (bookData.HasTrial && bookData.GetTrialVersion.key == d.key))
                {
                    UpdateButtons();
                }
        }

        /// <summary>
        /// When the shown book or its trial version finishes, the buttons are refreshed, and
        /// OpenBook hides the popup and opens the player if the book is on disk.
        /// </summary>
        void BooksDownloadManager_instance_OnBookDownloaded(Structure.Book d)
        {
            if (bookData != null)
                if (bookData.key == d.key
                    || (bookData.HasTrial && bookData.GetTrialVersion.key == d.key))
                {
                    UpdateButtons();
                    OpenBook();
                }
        }
    }
}
