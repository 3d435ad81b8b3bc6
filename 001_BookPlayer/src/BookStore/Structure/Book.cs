/*
 * Models one catalog book parsed from a server Hashtable and exposes its per-user state. The
 * constructor copies the fields, maps the type string to the Type enum and builds screenshot paths
 * from the current language. Most properties read and write the shared UserPreferences.bookPrefs
 * store under keys ending in the book key, so every Book object with the same key sees the same
 * state. Trial and full versions are linked through language.trialBooks, which maps a trial key to
 * its full book key, and resolved through language.booksCache. Several setters also log events or
 * call AccountManager.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using BookStore;
using System.Linq;

namespace BookStore.Structure
{
    public class Book
    {
        public string key;
        public string title;
        public string description;
        public bool isFree;
        public int screensCount;
        public Type type;
        public string author;
        public string keywords;
        public int version;
        public int imagesVersion;
        public string inapp;
        public bool is_webp;
        public Language language;

        public string[] screens;
        public string[] screensLite;

        /// <summary>
        /// Keys that IsFree reports as free whatever the server flag or stored flag says.
        /// </summary>
        private string[] _freeBooks = new string[]{
            "1242", "383", "1228", "507"
        };

        /// <summary>
        /// All per-book state shares one store owned by UserPreferences, so
        /// UserPreferences.instance must exist before any property here is read.
        /// </summary>
        public Prefs.Data BookPrefs
        {
            get
            {
                return UserPreferences.instance.bookPrefs;
            }
        }

        /// <summary>
        /// List of platform names from the server data; IsAvailable checks it for "android", "ios"
        /// or "web".
        /// </summary>
        ArrayList _platforms;

        public event System.Action<float> OnBookDownloadProgress;

        public event System.Action onLikeChange;

        public enum Type
        {
            Book3D,
            Book2D,
            InteractiveСartoon,
            AllBooks,
            AudioBook,
            Undefined
        }

        public Book()
        {
        }

        /// <summary>
        /// Needs UserPreferences.instance already set, because the screenshot paths use its
        /// Language and the new-flag check uses FirsTimeBooksLoaded.
        /// </summary>
        public Book(Hashtable data)
        {
            key = data.Get<string>("key");
            title = data.Get<string>("title");
            isFree = data.Get<bool>("is_free", false);
            screensCount = data.GetInt("screens_count", 0);
            imagesVersion = data.GetInt("images_version", 0);
            version = data.GetInt("version", 0);
            description = data.Get<string>("description", null);
            author = data.Get<string>("author", null);
            inapp = data.Get<string>("inapp", null);
            keywords = data.Get<string>("keywords");
            is_webp = data.Get<bool>("is_webp", false);
            _platforms = data["platforms"] as ArrayList;

            // A missing or unknown type string falls to Undefined; AllBooks is never chosen here.
            switch (data["type"] as string)
            {
                case "2d_book":
                    type = Type.Book2D;
                    break;
                case "3d_book":
                    type = Type.Book3D;
                    break;
                case "audiobook":
                    type = Type.AudioBook;
                    break;
                case "interactive_cartoon":
                    type = Type.InteractiveСartoon;
                    break;
                default:
                    type = Type.Undefined;
                    break;
            }

            // One path per screen index, e.g. key "12" with 2 screens gives "/screens/<lang>/12-0"
            // and "12-1", each with the retina suffix and ".jpg".
            screens = new string[screensCount];

            for (int i = 0; i < screensCount; i++)
            {
                screens[i] = "/screens/" + UserPreferences.instance.Language + "/" + key + "-" + i + Data.RetinaSuffix + ".jpg";
            }

            screensLite = new string[screensCount];

            for (int i = 0; i < screensCount; i++)
            {
                screensLite[i] = "/screens/" + UserPreferences.instance.Language + "/thumb-" + key + "-" + i + Data.RetinaSuffix + ".jpg";
            }
            // Books seen during the first catalog load are marked not new, so only books arriving
            // in later loads can show as new.
            if (!UserPreferences.instance.FirsTimeBooksLoaded)
            {
                IsNew = false;
            }
        }

        /// <summary>
        /// True if any of three sources says so: the server flag, a stored per-user grant, or the
        /// _freeBooks list.
        /// </summary>
        public bool IsFree
        {
            get
            {
                return isFree || BookPrefs.Get<bool>("book-is-free-" + key, false) || _freeBooks.Contains<string>(key);
            }
        }

        /// <summary>
        /// macOS editor and player count as "ios"; every platform other than Android, iPhone and
        /// macOS is checked against "web".
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                    return _platforms.Contains("android");
                else if (Application.platform == RuntimePlatform.IPhonePlayer ||
                    Application.platform == RuntimePlatform.OSXEditor ||
                    Application.platform == RuntimePlatform.OSXPlayer)
                    return _platforms.Contains("ios");
                else
                    return _platforms.Contains("web");
            }
        }

        /// <summary>
        /// Stored progress defaults to 0 until a download reports any.
        /// </summary>
        public float DownloadProgress
        {
            get
            {
                float downloadProgress = BookPrefs.Get<float>("book-download-progress-" + key, 0);
                if (HasTrial)
                {
                    // A book with a trial reports the larger of its own and its trial's progress,
                    // e.g. own 0.2 and trial 1 give 1; this branch does not cap at 1.
                    return Mathf.Max(downloadProgress, GetTrialVersion.DownloadProgress);
                }
                else
                {
                    // Without a trial the value is capped at 1, e.g. a stored 1.3 reads as 1.
                    return Mathf.Min(downloadProgress, 1f);
                }
            }
            // Stores the raw value and forwards it to OnBookDownloadProgress listeners.
            set
            {
                BookPrefs.Set("book-download-progress-" + key, value);
                if (OnBookDownloadProgress != null)
                {
                    OnBookDownloadProgress(value);
                }
            }
        }

        public string CoverPath
        {
            get
            {
                return "/covers/" + UserPreferences.instance.Language + "/" + key + Data.RetinaSuffix + ".jpg";
            }
        }

        public bool IsPurchased
        {
            get
            {
                return BookPrefs.Get<bool>("is-purchased-" + key, false);
            }
            set
            {
                // On any change, including a reset to false, the purchase time is overwritten with
                // the current Unix time.
                if (BookPrefs.Get<bool>("is-purchased-" + key, false) != value)
                {
                    BookPrefs.Set("is-purchased-" + key, value);
                    BookPrefs.Set("purchase-time-" + key, UserPreferences.instance.UnixTimeNow());
                }
            }
        }

        public int PurchaseTime
        {
            get
            {
                return BookPrefs.Get<int>("purchase-time-" + key, 0);
            }
        }

        public bool IsLowQuality
        {
            get
            {
                return BookPrefs.Get<bool>("is-lowres-" + key, false);
            }
            set
            {
                if (IsLowQuality != value)
                {
                    BookPrefs.Set("is-lowres-" + key, value);
                }
            }
        }

        public float Rate
        {
            get
            {
                return BookPrefs.Get<float>("book-rate-" + key, 0);
            }
        }

        public float UserRate
        {
            get
            {
                // -1 means the user has not rated the book.
                return BookPrefs.Get<float>("book-user-rate-" + key, -1);
            }
            set
            {
                // On change it stores the rating and its time, logs a "book/rate" event and sends
                // the rating via RateBook, which sends only when online and truncates it to an
                // int.
                if (BookPrefs.Get<float>("book-user-rate-" + key, -1) != value)
                {
                    BookPrefs.Set("book-user-rate-" + key, value);
                    BookPrefs.Set("book-user-rate-time-" + key, UserPreferences.instance.UnixTimeNow());
                    UserPreferences.instance.SetEvent("book/rate", key, null, null, new Hashtable().AddValues("rate", value));
                    UserPreferences.instance.RateBook(key, value);
                }
            }
        }

        /// <summary>
        /// True while the stored expiry time lies ahead of now; with no expiry stored it reads 0,
        /// which is in the past.
        /// </summary>
        public bool IsTempFree
        {
            get
            {
                return BookPrefs.Get<int>("expires-at-" + key, 0) > UserPreferences.instance.UnixTimeNow();
            }
        }

        public int TempFreeDaysLeft
        {
            get
            {
                if (!IsTempFree)
                    return 0;
                // Rounds partial days up and caps at 7, e.g. 90000 seconds left gives 90000/86400
                // ≈ 1.04, rounded up to 2 days.
                return Mathf.Min(7, Mathf.CeilToInt((BookPrefs.Get<int>("expires-at-" + key, 0) - UserPreferences.instance.UnixTimeNow()) / (24*60*60f)));
            }
        }

        public bool IsReadBook
        {
            get
            {
                return BookPrefs.Get<bool>("is-read-" + key, false);
            }
            set
            {
                BookPrefs.Set("is-read-" + key, true);
                BookPrefs.Set("read-time-" + key, UserPreferences.instance.UnixTimeNow());
            }
        }

        public int ReadTime
        {
            get
            {
                return BookPrefs.Get<int>("read-time-" + key, 0);
            }
        }

        public bool IsLiked
        {
            get
            {
                return BookPrefs.Get<bool>("is-liked-" + key, false);
            }
            set
            {
                // A change stores the flag and its time, updates the favorite on the account,
                // notifies onLikeChange listeners and logs a "book/favorite" event.
                if (BookPrefs.Get<bool>("is-liked-" + key, false) != value)
                {
                    BookPrefs.Set("is-liked-" + key, value);
                    BookPrefs.Set("liked-time-" + key, UserPreferences.instance.UnixTimeNow());
                    AccountManager.instance.SetFavorite(key, value, null);

                    if (onLikeChange != null)
                    {
                        onLikeChange();
                    }
                    UserPreferences.instance.SetEvent("book/favorite", key, null, null, new Hashtable().AddValues("favorite", value));
                }
            }
        }

        public int LikedTime
        {
            get
            {
                return BookPrefs.Get<int>("liked-time-" + key, 0);
            }
        }

        public bool IsUpdated
        {
            get
            {
                // The stored version defaults to the current version, so a never-downloaded book
                // is not reported updated; e.g. version 5 with stored 4 reads true.
                return !(BookPrefs.Get<int>("book-version-" + key, version) == version);
            }
        }

        public int DownloadedVersion
        {
            get
            {
                return BookPrefs.Get<int>("book-version-" + key, -1);
            }
            // Also records the download time and saves bookPrefs at once, unlike most setters
            // here.
            set
            {
                BookPrefs.Set("book-version-" + key, value);
                BookPrefs.Set("book-download-time-" + key, UserPreferences.instance.UnixTimeNow());
                BookPrefs.Save();
            }
        }

        public int DownloadedTime
        {
            get
            {
                return BookPrefs.Get<int>("book-download-time-" + key, 0);
            }
        }
        /// <summary>
        /// Adds the page to the stored set of seen pages and returns how many distinct pages it
        /// holds, e.g. pages 3, 5, 3 give 2.
        /// </summary>
        public int GetReadPagesCount(int currentReadPage) // also writes current screen
        {
            List<int> saveListWithPage = BookPrefs.Get<List<int>>("book-savedPages-" + key, null);
            
            if (saveListWithPage == null)
            {
                saveListWithPage = new List< int>();
            }

            if (!saveListWithPage.Contains(currentReadPage))
            {
                saveListWithPage.Add(currentReadPage);
                BookPrefs.Set("book-savedPages-" + key, saveListWithPage);
            }

            return saveListWithPage.Count;
        }
        
        public bool IsNew
        {
            get
            {
                // Defaults to true, so a book with nothing stored counts as new.
                return BookPrefs.Get<bool>("book-is-new-" + key, true);
            }
            set
            {
                if (IsNew != value)
                {
                    BookPrefs.Set("book-is-new-" + key, value);
                }
            }
        }

        public bool IsClicked
        {
            get
            {
                return BookPrefs.Get<bool>("is_clicked_" + key, false);
            }
            set
            {
                if (IsClicked != value)
                {
                    BookPrefs.Set("is_clicked_" + key, value);
                }
            }
        }

        public bool CanTryRead
        {
            get
            {
                // Only books that are not free, not purchased and have a trial version qualify.
                return !IsFree && !IsPurchased && HasTrial;
            }
            set
            {
                if (IsNew != value)
                {
                    BookPrefs.Set("book-can-try-read" + key, value);
                }
            }
        }

        public int ReadsCount
        {
            get
            {
                return BookPrefs.Get<int>("book-reads-count-" + key, 0);
            }
            set
            {
                BookPrefs.Set("book-reads-count-" + key, value);
            }
        }

        /// <summary>
        /// This key appears as a trial key in trialBooks; HasTrial checks the other side, where
        /// this key is the full book of some trial.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                if (language != null && language.trialBooks.ContainsKey(key))
                {
                    return true;
                }
                return false;
            }
        }

        public bool HasTrial
        {
            get
            {
                if (language != null && language.trialBooks.ContainsValue(key))
                {
                    return true;
                }
                return false;
            }
        }

        public Book GetFullVersion
        {
            get
            {
                // Indexes booksCache with the full book key from trialBooks; a full book key
                // absent from booksCache would throw.
                if (IsTrial)
                {
                    return language.booksCache[language.trialBooks[key]];
                }
                else
                {
                    return this;
                }
            }
        }

        public Book GetTrialVersion
        {
            get
            {
                if (HasTrial)
                {
                    // Scans trialBooks for the first entry whose full key is this book and returns
                    // that trial from booksCache; null when no trial exists.
                    foreach (var item in language.trialBooks)
                    {
                        if (item.Value == key)
                        {
                            return language.booksCache[item.Key];
                        }
                    }
                }
                return null;
            }
        }
    }
}
