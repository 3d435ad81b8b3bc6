/*
 * Drives one book tile on the store shelf. It binds a Book model, mirrors that model's download
 * progress and like changes into the tile's title, badges and progress bar, and shows the cover
 * once it is loaded. CreateBook instantiates the prefab, assigns bookData (which clears the tile
 * and subscribes to the model) and calls PreLoad. The destroyed flag is true while no cover is
 * applied and false once one is, and it gates every cover load. Clicking leads either to the
 * player scene or to the buy window, depending on ownership, download and update state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BookStore.UI;
using BookStore.Structure;
using I2.Loc;
using BookStore.EVMETOR;
using BookStore.Animeear;

namespace BookStore
{
    public class BookM4 : MonoBehaviour
    {
        public enum BookItemType
        {
            Book,
            More
        }

        #region Public Fields

        public BookGlow bookGlow;
        public RawImage coverImage;
        public Text titleText;
        public GameObject downloadProgressBar;
        public Image downloadProgress;
        public Toggle checkBox;
        public ObserverOnCanvas observerOnCanvas;

        public CanvasGroup coverGroup;
        public CanvasGroup itemsGroup;
        public GameObject bgGo;
        public GameObject lockGo;
        public GameObject allowDownloadGo;
        public GameObject newGoText;
        public GameObject updateGoText;
        public GameObject presentAnimator;

        public AudioClip likeSound;
        public AudioClip freeSound;
        #endregion

        #region Private Fields
        /// <summary>
        /// Starts true, so a new tile counts as coverless. RefreshImage and the LoadData callback
        /// set it false when they apply a texture, and Clear sets it back to true.
        /// </summary>
        bool destroyed = true;

        BookStore bookStore;

        Canvas itemsCanvas;

        Book _bookData;
        bool deleteMode;

        [NonSerialized] public Category curentCategory;
        [NonSerialized] public int listingOrder;
        [NonSerialized] public bool isShelfBook;
        #endregion

        #region Events

        public event Action<BookM4> OnChecked;
        public event Action<BookM4> OnLikeChanged;

        #endregion

        Tween.Base tween;

        BookItemType bookItemType;
        /// <summary>
        /// Book shows the background object. More hides it and clears the tile, so a More item
        /// never keeps an old cover.
        /// </summary>
        public BookItemType ItemType
        {
            get { return bookItemType; }
            set
            {
                bookItemType = value;

                bgGo.SetActive(bookItemType == BookItemType.Book);
                if (bookItemType == BookItemType.More)
                {
                    Clear();
                }
            }
        }

        public Book bookData
        {
            get
            {
                return _bookData;
            }

            // Null detaches from the current model and its trial version. A model with a different
            // key swaps all subscriptions over. A model with the same key is ignored, so handlers
            // are never attached twice.
            set
            {
                if (value == null)
                {
                    Clear();

                    if (_bookData != null)
                    {
                        _bookData.OnBookDownloadProgress -= UpdateDownloadProgress;
                        if (_bookData.HasTrial)
                        {
                            Book trialBook = _bookData.GetTrialVersion;
                            if (trialBook != null)
                            {
                                trialBook.OnBookDownloadProgress -= UpdateDownloadProgress;
                            }
                        }
                        _bookData.onLikeChange -= UpdateLabel;
                    }
                    _bookData = null;
                }
                else if (_bookData == null || _bookData.key != value.key)
                {
                    if (_bookData != null)
                    {
                        _bookData.OnBookDownloadProgress -= UpdateDownloadProgress;
                        if (_bookData.HasTrial)
                        {
                            Book trialBook = _bookData.GetTrialVersion;
                            if (trialBook != null)
                            {
                                trialBook.OnBookDownloadProgress -= UpdateDownloadProgress;
                            }
                        }
                        _bookData.onLikeChange -= UpdateLabel;
                    }

                    _bookData = value;

                    // Cleared before subscribing, so the previous book's cover and event listeners
                    // do not carry over to the new model.
                    Clear();
                    _bookData.OnBookDownloadProgress += UpdateDownloadProgress;
                    if (_bookData.HasTrial)
                    {
                        Book trialBook = _bookData.GetTrialVersion;
                        if (trialBook != null)
                        {
                            trialBook.OnBookDownloadProgress += UpdateDownloadProgress;
                        }
                    }
                    _bookData.onLikeChange += UpdateLabel;
                    // Queued books start from their real progress. Any other book passes 2, which
                    // fails the (-1, 1) range check and hides the bar. UpdateLabel then runs, and
                    // its last step resets the bar from the pause state.
                    UpdateDownloadProgress(BooksDownloadManager.instance.InDownloadQueue(_bookData) ? _bookData.DownloadProgress : 2);
                }
            }
        }

        public bool DeleteMode
        {
            get
            {
                return deleteMode;
            }
            // The checkbox appears only in delete mode, and only when the book has downloaded
            // content or is queued. It is always unticked on a change, and UpdateLabel then hides
            // or restores the badges.
            set
            {
                if (deleteMode != value)
                {
                    if (deleteMode != value)
                    {
                        checkBox.isOn = false;
                    }
                    bool deleteAvailable = AssetsManager.instance.HasDownloadedContent(bookData) || BooksDownloadManager.instance.InDownloadQueue(bookData);
                    deleteMode = value;
                    checkBox.transform.parent.gameObject.SetActive(deleteAvailable && value);
                    checkBox.isOn = false;

                    UpdateLabel();
                }
            }
        }

        public bool EnableObserver
        {
            get
            {
                return observerOnCanvas.enabled;
            }
            set
            {
                observerOnCanvas.enabled = value;
            }
        }

        /// <summary>
        /// A book counts as open when purchased, free, temporarily free, or priced at zero coins.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (bookData == null)
                    return false;

                return bookData.IsPurchased || bookData.IsFree || bookData.IsTempFree || (BookStore.instance.data.coinsManager.GetPrice(bookData.inapp) == 0);
            }
        }

        /// <summary>
        /// Runs the bookData setter before parenting. The fill set here then overrides the setter's
        /// value, e.g. partial progress 0.25 gives a fill of 0.75.
        /// </summary>
        public static BookM4 CreateBook(BookM4 bookPrefab, Book book, Transform parent)
        {
            var b = Instantiate<BookM4>(bookPrefab);

            b.bookData = book; 
            b.transform.SetParent(parent);
            b.transform.localScale = Vector3.one;
            b.transform.localPosition = Vector3.zero;

            b.PreLoad();
            b.downloadProgress.fillAmount = 1 - AssetsManager.instance.PartiallyDownloadedProgress(book);
            return b;
        }

        /// <summary>
        /// Once the tile enters the canvas, it loads the cover, but only for Book items that have
        /// no cover yet.
        /// </summary>
        public void PreLoad()
        {
            observerOnCanvas.canvas = BookStore.instance.canvas;
            observerOnCanvas.onStatusChange = status =>
            {
                if (ItemType != BookItemType.More)
                {
                    if (status == ObserverOnCanvas.Status.Inside)
                    {

                        if (destroyed && coverImage.texture == null)
                        {
                            UpdateLabel();
                            LoadData();
                        }
                    }
                }
            };
        }
        #region MonoBehaviour Methods
        void Awake()
        {
            bookStore = BookStore.instance;
        }

        void OnDestroy()
        {
            // Assigning null runs the setter's unsubscribe path, so the model stops calling into a
            // destroyed tile.
            bookData = null;
        }
        #endregion

        #region Public Methods

        public void Clear()
        {
            // Already cleared, so there is nothing to undo.
            if (destroyed)
                return;

            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }

            destroyed = true;

            coverImage.texture = null;
            coverGroup.gameObject.SetActive(false);
            itemsGroup.alpha = 0;
            coverGroup.alpha = 0;

            // Clearing drops every external listener of both events.
            OnChecked = null;
            OnLikeChanged = null;
        }

        public void OpenBook()
        {
            // Read before StopAll runs, so the glow's state from before the click decides whether
            // the present animation plays.
            bool isPresent = bookGlow.presentImage.gameObject.activeSelf;

            bookData.IsClicked = true;
            bookGlow.StopAll();
            bookData.IsNew = false;

            UpdateLabel();

            // In delete mode the click still marks the book clicked and not new, but it opens
            // nothing.
            if (DeleteMode)
                return;

            UserPreferences.instance.metricEvents.BookClick(bookData);

            if(isPresent)
            {
                this.PlaySound(freeSound, 1f);

                presentAnimator.SetActive(true);
                // Shows the present animation for 1.2 seconds before continuing. The tween is
                // targeted at this tile.
                Tween.Delay(1.2f, () =>
                {
                    presentAnimator.SetActive(false);
                    OpenBookRun();

                }).Target(this).Start();
            }
            else
            {
                OpenBookRun();
            }
        }

        /// <summary>
        /// Uses the same state rules as UpdateLabel. Only an open, fully downloaded, up-to-date
        /// book goes to the player. For example, a purchased but partially downloaded book gets
        /// download true and goes to the buy window.
        /// </summary>
        void OpenBookRun()
        {
            var open = IsOpen;
            var download = open && (!AssetsManager.instance.IsBookDownloaded(bookData) || AssetsManager.instance.IsPartiallyDownloaded(bookData));
            var needUpdate = !download && AssetsManager.instance.IsBookNeedToUpdate(bookData);

            if (!needUpdate && !download && open)
            {
                ScenesManager.instance.SwitchToPlayer(bookData);
            }
            else
            {
                WindowsController.instance.buyBookWindow.Show(bookData);
            }
        }

        public void DeleteBook()
        {
            // Acts only when the checkbox is visible and ticked. Leaving delete mode afterwards
            // resets the checkbox and badges.
            if (checkBox.gameObject.activeSelf && checkBox.isOn)
            {
                BooksDownloadManager.instance.DeleteBook(bookData);
                DeleteMode = false;
            }
        }
        #endregion

        /// <summary>
        /// The bar shows only for -1 &lt; progress &lt; 1. Zero returns early and leaves the fill
        /// unchanged. The fill is inverted, e.g. progress 0.3 gives 0.7.
        /// </summary>
        void UpdateDownloadProgress(float progress)
        {
            downloadProgressBar.SetActive(progress < 1 && progress > -1);
            if (progress == 0)
                return;

            downloadProgress.fillAmount = 1 - progress;
            UpdateLabel();
        }

        public void UpdateLabel()
        {
            if (bookData == null)
                return;

            titleText.text = bookData.title;

            var open = IsOpen;
            var download = open && (!AssetsManager.instance.IsBookDownloaded(bookData) || AssetsManager.instance.IsPartiallyDownloaded(bookData));
            var needUpdate = !download && AssetsManager.instance.IsBookNeedToUpdate(bookData);
            var isNew = bookData.IsNew;

            // Every badge is suppressed in delete mode.
            lockGo.SetActive(!open && !DeleteMode);
            allowDownloadGo.SetActive(download && !DeleteMode);
            updateGoText.SetActive(needUpdate && !DeleteMode);
            newGoText.SetActive(isNew && !DeleteMode);

            // Overrides the range-based visibility set by UpdateDownloadProgress. The bar stays
            // shown unless this book's download is paused.
            downloadProgressBar.SetActive(!BooksDownloadManager.instance.IsPaused(bookData));
        }

        /// <summary>
        /// Synchronous path: it takes an already available texture and shows it at full alpha
        /// without fading. If no texture is returned, the tile stays coverless.
        /// </summary>
        public void RefreshImage()
        {
            if (bookData == null)
                return;

            if (destroyed && coverImage.texture == null)
            {
                UpdateLabel();

                var cover = bookStore.coversData.GetTexture2D(bookData.CoverPath, bookData.imagesVersion);
                if (cover != null)
                {
                    destroyed = false;

                    coverImage.texture = cover;

                    coverGroup.alpha = 1;
                    itemsGroup.alpha = 1;
                    coverGroup.gameObject.SetActive(true);
                    itemsGroup.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Asynchronous path: it hides both groups, then requests the cover.
        /// </summary>
        public void LoadData()
        {
            if (destroyed && coverImage.texture == null)
            {
                coverGroup.alpha = 0;
                itemsGroup.alpha = 0;

                bookStore.coversData.LoadImage(bookData.CoverPath, bookData.imagesVersion, texture =>
                {

                    // Checked again in the callback because the tile may have been filled or
                    // cleared while the load was pending.
                    if (destroyed && texture != null && coverImage.texture == null)
                    {
                        Debug.Log($"--Cover texture width: {texture.width}, height: {texture.height}");
                        coverImage.texture = texture;
                        destroyed = false;

                        CoverAnimate();

                        // The observer is switched off after a successful load, so it triggers no
                        // further loads.
                        observerOnCanvas.enabled = false;
                    }

                });
            }
        }

        /// <summary>
        /// Fades the cover and items from 0 to 1 over 0.25 seconds. The tween is kept so Clear can
        /// stop it.
        /// </summary>
        void CoverAnimate()
        {
            coverGroup.alpha = 0;
            itemsGroup.alpha = 0;
            coverGroup.gameObject.SetActive(true);
            itemsGroup.gameObject.SetActive(true);
            tween = Tween.Value(0.25f, 0f).From(0).To(1).OnUpdate(f =>
            {
                coverGroup.alpha = f;
                itemsGroup.alpha = f;
            }).Start();
        }

        /// <summary>
        /// Glows only books that have never been clicked. OpenBook stops the glow on the first
        /// click.
        /// </summary>
        public void CheckGlow()
        {
            if (bookData == null)
                return;

            if (bookData.IsClicked)
                return;

            bookGlow.SetGlowColor(EVMETOR.Misc.HexToColor("1CC6FFFF"));
            bookGlow.StartAll();
        }

        #region Unity Events
        /// <summary>
        /// Listens for global button refreshes only while the tile is active.
        /// </summary>
        void OnEnable()
        {
            BooksDownloadManager.instance.onUpdateButtons += UpdateLabel;
        }

        void OnDisable()
        {
            BooksDownloadManager.instance.onUpdateButtons -= UpdateLabel;
        }
        #endregion

    }
}
