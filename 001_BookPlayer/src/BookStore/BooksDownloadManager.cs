/*
 * Keeps a queue of book downloads keyed by book key and lets only one run at a time. DownloadBook
 * either starts the download or records the book as a queued, unpaused entry. To start one, it
 * asks AccountManager for a link and hands it to AssetsManager with progress, complete, error and
 * cancel callbacks. When the running download ends, the shared finalize step clears the current
 * book and starts the first unpaused entry it finds. Pausing and deleting invoke the cancel action
 * stored for an entry, UI listeners learn of changes through the start, progress, finished and
 * button-update callbacks, and trial versions are handled alongside their full books.
 */
using System;
using System.Collections.Generic;

namespace BookStore {

    public class BooksDownloadManager : UnityEngine.MonoBehaviour {
        /// <summary>
        /// Set in Awake to the last instance awakened; other code reaches the manager through it.
        /// </summary>
        public static BooksDownloadManager instance;
        public UnityEngine.AudioClip completeSound;

        public event Action<Structure.Book> OnBookDownloaded;
        public Action<Structure.Book, float> onProgress;
        public event Action<Structure.Book> onStartDownload;    // downloadStart
        public Action onUpdateButtons;

        /// <summary>
        /// Non-null from the moment DownloadBook starts a download, even while the link request is
        /// still pending, until finalize clears it.
        /// </summary>
        Structure.Book currentDownloadingBook = null;

        /// <summary>
        /// Holds queued and running books by key. The running book's entry is only added once
        /// AssetsManager has been handed the link, and paused books stay here until resumed or
        /// deleted.
        /// </summary>
        Dictionary<string, DownloadingStatus> downloadingBooks = new Dictionary<string, DownloadingStatus>();

        void Awake() {
            instance = this;
        }

        public Structure.Book DownloadingBook {
            get { return currentDownloadingBook; }
        }

        public int BooksCountInQueue {
            get { return downloadingBooks.Count; }
        }

        /// <summary>
        /// A book with no queue entry counts as paused.
        /// </summary>
        public bool IsPaused(Structure.Book bookData) {
            if (!downloadingBooks.ContainsKey(bookData.key))
                return true;
            return downloadingBooks[bookData.key].isPaused;
        }

        /// <summary>
        /// True also when the running download is this book's trial version.
        /// </summary>
        public bool IsDownloadingBook(Structure.Book b) {
            if (currentDownloadingBook == null)
                return false;
            return b.key == currentDownloadingBook.key || (b.HasTrial && b.GetTrialVersion.key == currentDownloadingBook.key);
        }

        /// <summary>
        /// The full book's entry takes precedence; the trial's entry is checked only when the full
        /// book is not queued.
        /// </summary>
        public void BookDownloadingStatus(Structure.Book data, out bool inQueue, out bool isPaused) {
            inQueue = false;
            isPaused = false;
            if (downloadingBooks.ContainsKey(data.key)) {
                inQueue = true;
                isPaused = downloadingBooks[data.key].isPaused;
            }
            if (!inQueue && data.HasTrial && downloadingBooks.ContainsKey(data.GetTrialVersion.key)) {
                inQueue = true;
                isPaused = downloadingBooks[data.GetTrialVersion.key].isPaused;
            }
        }

        /// <summary>
        /// Only an existing entry is resumed, full book first. If another download is running,
        /// DownloadBook just marks it unpaused so finalize can pick it up later.
        /// </summary>
        public void ResumeDownloading(Structure.Book b) {
            if (downloadingBooks.ContainsKey(b.key))
                DownloadBook(b);
            else if (b.HasTrial && downloadingBooks.ContainsKey(b.GetTrialVersion.key))
                DownloadBook(b.GetTrialVersion);
        }

        public bool InDownloadQueue(Structure.Book b) {
            if (b == null)
                return false;
            bool c = downloadingBooks.ContainsKey(b.key);
            if (b.HasTrial)
                c |= downloadingBooks.ContainsKey(b.GetTrialVersion.key);
            return c;
        }

        /// <summary>
        /// The cancel action filled in by AssetsManager is kept with the running book's entry so
        /// PauseDownload and DeleteBook can stop it.
        /// </summary>
        public void DownloadBook(Structure.Book data) {
            Action cancelCallback = null;
            if (currentDownloadingBook == null) {
                currentDownloadingBook = data;

                // Runs for every outcome. Completion, a failed link request and a download error
                // remove the entry and set progress to 2, while a cancel keeps the entry so a
                // paused book stays queued.
                Action<Structure.Book, bool, bool> finalize = (Structure.Book d, bool complete, bool canceled) => {
                    if (complete || !canceled) {
                        downloadingBooks.Remove(d.key);
                        d.DownloadProgress = 2;
                    }
                    currentDownloadingBook = null;

                    // Starts at most one further download; breaking right away also keeps the loop
                    // from advancing after DownloadBook may have written into the dictionary.
                    foreach (KeyValuePair<string, DownloadingStatus> db in downloadingBooks)
                        if (!db.Value.isPaused) {
                            DownloadBook(db.Value.bookData);
                            break;
                        }
                };

                AccountManager.instance.GetBookLink(data.key, (string result, bool success) => {
                    string link = string.Empty;

                    if (success) {
                        System.Collections.Hashtable responce = (System.Collections.Hashtable)JSON.JsonDecode(result);
                        link = responce.Get<string>("link");
                    }

                    // A failed request or a response without a link ends this attempt through
                    // finalize so the next queued book can start.
                    if (!success || string.IsNullOrEmpty(link)) {
                        EVMETOR.WindowsController.ShowConnectionErrorWithFindText(null, null, result);
                        finalize(data, false, false);
                        return;
                    }
                    UserPreferences.instance.SetEvent("book/download", data.key, null, null, new System.Collections.Hashtable().AddValues("status", "start"));

                    AssetsManager.instance.DownloadBook(data, link,
                        // progress
                        (Structure.Book d, float f) => {
                            if (onProgress != null)
                                onProgress(d, f);
                            d.DownloadProgress = f;
                        },
                        // complete
                        (Structure.Book d) => {
                            UserPreferences.instance.SetEvent("book/download", d.key, null, null, new System.Collections.Hashtable().AddValues("status", "complete"));
                            // finalize runs before OnBookDownloaded, so the next queued download
                            // may already be starting when listeners are told.
                            finalize(d, true, false);
                            if (OnBookDownloaded != null)
                                OnBookDownloaded(d);
                            // Overwrites the 2 written by finalize, so a book finished here ends
                            // at 1.1 while other finalized books end at 2.
                            d.DownloadProgress = 1.1f;
                            // The completion sound plays only when no player is open.
                            if (ScenesManager.instance.player == null)	// if player is not open
                                this.PlaySound(completeSound);
                        },
                        // error
                        (Structure.Book d, AssetsManager.Error e) => {
                            EVMETOR.WindowsController.ShowConnectionError(null, null);
                            UserPreferences.instance.SetEvent("book/download", d.key, null, null, new System.Collections.Hashtable().AddValues("status", "failed: " + e.ToString()));
                            finalize(d, false, false);
                        },
                        // canceled
                        (Structure.Book d) => {
                            UserPreferences.instance.SetEvent("book/download", d.key, null, null, new System.Collections.Hashtable().AddValues("status", "canceled"));
                            finalize(d, false, true);
                        },
                        out cancelCallback
                    );
                    downloadingBooks[data.key] = new DownloadingStatus(data, false, cancelCallback);

                    if (onStartDownload != null)
                        onStartDownload(data);
                });
            } else {
                // Queued behind the running book with no cancel action; finalize will start it
                // when its turn comes.
                downloadingBooks[data.key] = new DownloadingStatus(data, false, null);
                data.DownloadedVersion = data.version;
                // Clamps a negative progress, such as the -1 written by DeleteBook, up to 0.
                data.DownloadProgress = UnityEngine.Mathf.Max(data.DownloadProgress, 0);
                if (onStartDownload != null)
                    onStartDownload(data);
            }
        }

        /// <summary>
        /// The trial version is paused first, then the book's own entry.
        /// </summary>
        public void PauseDownload(Structure.Book bookData) {
            if (bookData == null)
                return;
            if (bookData.HasTrial)
                PauseDownload(bookData.GetTrialVersion);
            if (!downloadingBooks.ContainsKey(bookData.key))
                return;
            if (downloadingBooks[bookData.key].callBack != null)
                downloadingBooks[bookData.key].callBack();
            // The entry is replaced by a paused one without a cancel action, so a later pause or
            // delete does not call the old action again.
            downloadingBooks[bookData.key] = new DownloadingStatus(bookData, true, null);
            UpdateButtons();
        }

        public void RemoveFromDownloadQueue(Structure.Book bookData) {
            if (bookData == null)
                return;
            DeleteBook(bookData);
            UpdateButtons();
        }

        /// <summary>
        /// Removes the trial first, stops a running transfer through its cancel action, drops the
        /// entry, marks progress -1 and then passes the book to AssetsManager.DeleteBook.
        /// </summary>
        public void DeleteBook(Structure.Book b) {
            if (b.HasTrial) DeleteBook(b.GetTrialVersion);
            if (downloadingBooks != null) {
                if (downloadingBooks.ContainsKey(b.key))
                    if (downloadingBooks[b.key].callBack != null)
                        downloadingBooks[b.key].callBack();
                downloadingBooks.Remove(b.key);
                b.DownloadProgress = -1f;
            }
            AssetsManager.instance.DeleteBook(b);
        }

        public void RemoveFromQueuePaidBooks() {
            // Books are collected first because DeleteBook removes dictionary entries, which would
            // break the enumeration.
            List<Structure.Book> toDelete = new List<Structure.Book>();
            foreach (KeyValuePair<string, DownloadingStatus> db in downloadingBooks) {
                if (db.Value == null || db.Value.bookData == null)
                    continue;
                Structure.Book b = db.Value.bookData;
                // Kept in the queue: free books, purchased books, and temporarily free ones while
                // the user is signed in; all others are deleted.
                if (b.IsFree || b.IsPurchased || (b.IsTempFree && UserPreferences.instance.isSignedIn))
                    continue;
                toDelete.Add(b);
            }
            for (int i = 0; i < toDelete.Count; i++)
                DeleteBook(toDelete[i]);
        }

        void UpdateButtons() {
            if (onUpdateButtons != null)
                onUpdateButtons();
        }

        /// <summary>
        /// Passing true deletes every queued book instead of pausing it.
        /// </summary>
        public void PauseAll(bool removeQueue = false) {
            List<Structure.Book> toPause = new List<Structure.Book>();
            foreach (KeyValuePair<string, DownloadingStatus> db in downloadingBooks) {
                if (db.Value == null || db.Value.bookData == null)
                    continue;
                // Marking every entry paused first means any finalize that runs during the loop
                // below finds no unpaused entry and starts nothing new.
                db.Value.isPaused = true;
                toPause.Add(db.Value.bookData);
            }
            for (int i = 0; i < toPause.Count; i++) {
                if (removeQueue)
                    DeleteBook(toPause[i]);
                else
                    PauseDownload(toPause[i]);
            }
            UpdateButtons();
        }

        /// <summary>
        /// Queue entry holding the book, its paused flag, and the cancel action of a running
        /// download, or null for a queued or paused one.
        /// </summary>
        public class DownloadingStatus {
            public Action callBack;
            public Structure.Book bookData;
            public bool isPaused;
            public float progress;

            public DownloadingStatus(Structure.Book data, bool status, Action callbackAction) {
                isPaused = status;
                bookData = data;
                callBack = callbackAction;
            }
        }
    }
}
