/*
 * Manages book content on disk and over the network: it picks where book folders live, loads the
 * catalog and cached assets, and downloads, resumes and unpacks book archives. A book download
 * goes from DownloadBook to DownloadZip. From there it runs either through the Android plugin,
 * started by _startDownloadBook and answered through the public BroadCast methods via the shared
 * fallback fields, or through DownloadCoroutine in 1 MB ranged chunks followed by UnzipCoroutine
 * on a worker thread. Progress and version markers live in a Prefs store so partial downloads can
 * resume. Initialize, run from Awake, must precede any path or URL method, and
 * ScenesManager.instance must already exist.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System;
using BookStore.Structure;
using SimpleDiskUtils;
using BookStore.EVMETOR;
using System.Text;
using System.Net;


namespace BookStore {
    public class AssetsManager : MonoBehaviour {
        /// <summary>
        /// Status codes the native plugin sends as strings to OnCompleteLoadingBroadCast.
        /// </summary>
        public static int COMPLETE = 1;
        public static int PAUSE = 2;
        public static int ERROR = 3;

        // For Android Download
        public static AssetsManager instance;
        /// <summary>
        /// The one book tracked by the native download route and by OnNotEnoughSpace. DownloadBook
        /// sets it and each of its end callbacks clears it, so a second concurrent download
        /// overwrites it.
        /// </summary>
        public Book downloadingBook;
        /// <summary>
        /// Size in megabytes from getWebAssetSize, or -1 when the size lookup failed;
        /// HasSpaceForBook treats -1 as no space.
        /// </summary>
        private float downloadingBookSize;
        /// <summary>
        /// Keys of books shipped inside the build. HasBookStreamingAssetsData matches them exactly,
        /// so these books count as downloaded and never need an update.
        /// </summary>
        public string[] streamingAssetsBooks;
        //---

        private const int SIMULTANEOUS_DOWNLOADS_COUNT = 10;

        /// <summary>
        /// Reasons handed to onFail callbacks: QUEUE_IS_FULL from DownloadBook,
        /// NOT_ENOUGH_DISK_SPACE and DISK_WRITE_ERROR from the data move, INVALID_CONNECTION for a
        /// failed book download.
        /// </summary>
        public enum Error {
            INVALID_CONNECTION, QUEUE_IS_FULL, NOT_ENOUGH_DISK_SPACE, DISK_WRITE_ERROR
        }

        /// <summary>
        /// Multiplier on the archive size that must be free before a download starts: with 2.2, a
        /// 100 MB archive needs 220 MB free. After a non-native download finishes, the check runs
        /// again with 1.
        /// </summary>
        [TooltipAttribute("Book Size * DELTA_RESERVED_SIZE")]
        public float DELTA_RESERVED_SIZE = 2.2f;

        /// <summary>
        /// Store base URL, built in Initialize as ScenesManager's Url, then '/', then the store
        /// name.
        /// </summary>
        private string url;
        private string streamingPath;
        /// <summary>
        /// Folder under the temporary cache where Load writes server files; prefs records the
        /// version of each cached file under the file's name.
        /// </summary>
        private string cachePath;
        /// <summary>
        /// Root holding data.bor, data.time and the files folder of book content; set by
        /// ResetDataPath.
        /// </summary>
        private string dataPath;
        private Prefs.Data prefs;
        private int _downloadsInProgress;
        /// <summary>
        /// Count of running book downloads. DownloadBook refuses new ones at
        /// SIMULTANEOUS_DOWNLOADS_COUNT, and each of its end callbacks decrements it.
        /// </summary>
        public int DownloadsInProgress {
            get {
                return _downloadsInProgress;
            }
            set {
                if (_downloadsInProgress != value) {
                    // Stores the absolute value of the assignment. The sleep timeout follows the
                    // assigned value, and the screen never sleeps while that value is above zero.
                    _downloadsInProgress = Mathf.Abs(value);
                    // Disable screen locking if downloads in progress
                    Screen.sleepTimeout = value > 0 ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
                }
            }
        }

        /// <summary>
        /// Java download manager created in Awake; used when
        /// Preferences.instance.AndroidNativeDownload is on.
        /// </summary>
        private AndroidJavaObject mPlugin;

        public static int DOWNLOADING = 0;

        /// <summary>
        /// Hands the native plugin one download task for downloadingBook. The book key is parsed as
        /// an int, so it must be numeric. The localized texts are passed in ready-made. The value
        /// saved under 'book_&lt;key&gt;' by _OnDownloadDissmissed when an earlier task stopped
        /// goes along too, or an empty string if there is none.
        /// </summary>
        private void _startDownloadBook(string file ,string dest) {

            // Marks a native task live; OnCompleteLoadingBroadCast ignores statuses while this is
            // false.
            isStarted = true;

            string downloadedComplete = I2.Loc.LocalizationManager.GetTermTranslation ("download_completed");
            string downloadedError = I2.Loc.LocalizationManager.GetTermTranslation ("download_error");

            mPlugin.Call("startTask", 
                int.Parse(downloadingBook.key),
                downloadingBook.title,
                downloadedComplete,
                downloadedError,
                file,
                dest,
                PlayerPrefs.GetString ("book_" + downloadingBook.key,string.Empty)
            );
        }


        /// <summary>
        /// Receives native progress as a percent string; for example, '85' becomes 0.85. Free space
        /// is rechecked only when the fraction equals 0.5 or 0.85 exactly, and against the full
        /// size (delta 1). A set cancel flag or a failed check stops the task; otherwise the
        /// fraction goes to the stored progress callback.
        /// </summary>
        public void OnUpdateLoadingBroadCast(string f) {
            float p = float.Parse(f)/100;

            // if on 50% or on 85%
            bool hasEnoughtSpace = true;
            if ((p == 0.5f || p == .85f) && !HasSpaceForBook(delta: 1f)) {
                hasEnoughtSpace = false;
            }

            if (fallbackMutableParams.Get<bool>("cancel", false) || !hasEnoughtSpace)
            {
                _pauseDownloadBook ();

                if (!hasEnoughtSpace) {
                    // Keeps the stored progress; here only the pause-all and the alert happen.
                    OnNotEnoughSpace(resetProgress: false);
                }

            }
            else if (fallbackOnProgress != null) {
                fallbackOnProgress(p);
            }
        }
        /// <summary>
        /// Stops the native task and takes the value the plugin returns. _OnDownloadDissmissed
        /// saves that value for the next _startDownloadBook of this book and reports the stop as a
        /// cancel.
        /// </summary>
        private void _pauseDownloadBook() {
            isStarted = false;
            string lastMod = mPlugin.Call<string>("stopTask");

            _OnDownloadDissmissed(lastMod);
        }
        private bool isStarted = false;
        private Action<float> fallbackOnProgress;
        private Action fallbackOnComplete;
        private Action fallbackOnFail;
        private Action fallbackOnCancel;
        private Hashtable fallbackMutableParams;
        /// <summary>
        /// Final status from the native plugin: COMPLETE, PAUSE or ERROR. It is dropped when no
        /// task is marked started. So after _pauseDownloadBook has already fired the cancel
        /// callback, a late PAUSE does not fire it again. Each accepted status clears the mark.
        /// </summary>
        public void OnCompleteLoadingBroadCast(string status) {
            int p = int.Parse(status);
            Debug.Log ("OnCompleteLoadingBroadCast: " + status + " / " + isStarted);
            if (!isStarted) {
                return;
            }
            if (p == COMPLETE) {
                if (fallbackOnComplete != null) {
                    fallbackOnComplete();
                }
            } else if (p == PAUSE) {
                if (fallbackOnCancel != null) {
                    fallbackOnCancel();
                }
            } else if (p == ERROR) {
                if (fallbackOnFail != null) {
                    fallbackOnFail();
                }
            }
            isStarted = false;
        }

        /// <summary>
        /// Runs the cancel handling first, which pauses the book in BooksDownloadManager and calls
        /// the stored cancel callback. It then calls the stored fail callback, so both callbacks
        /// fire for one error.
        /// </summary>
        public void OnErorLoadingBroadCast(string msg = "")
        {
            OnCancelledLoadingBroadCast (string.Empty);
            if (fallbackOnFail != null)
            {
                fallbackOnFail();
            }
            Debug.Log ("OnErorLoadingBroadCast");
        }

        /// <summary>
        /// Native cancellation: pauses the book in BooksDownloadManager, then saves lastMod and
        /// fires the cancel callback.
        /// </summary>
        public void OnCancelledLoadingBroadCast(string lastMod) {
            Debug.Log ("OnCancelledLoadingBroadCast");
            if (downloadingBook != null) {
                BooksDownloadManager.instance.PauseDownload (downloadingBook);
            }
            _OnDownloadDissmissed(lastMod);
        }

        /// <summary>
        /// Number of network loads running in LoadRemoteCoroutine. New ones wait while it exceeds
        /// 5, so at most six run at once.
        /// </summary>
        int activeLoadingCount = 0;

        /// <summary>
        /// Common end of a stopped native task. A non-empty lastMod is written and saved at once
        /// under 'book_&lt;key&gt;', so it survives a restart; an empty one leaves the earlier
        /// value in place.
        /// </summary>
        void _OnDownloadDissmissed(string lastMod) {
            Debug.Log ("_OnDownloadDissmissed");
            isStarted = false;
            if (downloadingBook != null && !string.IsNullOrEmpty(lastMod)) {
                PlayerPrefs.SetString("book_" + downloadingBook.key, lastMod);
                PlayerPrefs.Save();
            }

            if (fallbackOnCancel != null)
            {
                fallbackOnCancel();
            }
        }

        /// <summary>
        /// Sets the singleton, creates the Java loader from the current activity and this
        /// GameObject's name, then sets up paths through Initialize.
        /// </summary>
        void Awake() {
            instance = this;
            AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
            mPlugin = new AndroidJavaObject("com.alsanix.BookLoader.LoadManager", activity, transform.name);
            Initialize();
            // The callback is process-wide, so it applies to every ServicePointManager request,
            // such as the HEAD request in getWebAssetSize.
            ServicePointManager.ServerCertificateValidationCallback = Validator;
        }


        /// <summary>
        /// Accepts a server certificate only when the platform reported no policy errors; comparing
        /// the certificate with the first chain element only logs.
        /// </summary>
        static bool Validator(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {

            NDebug.Log("Validator!");
         
            NDebug.Log ("certificate: " + certificate);
            NDebug.Log ("chain[0]: " + chain.ChainElements[0].Certificate);
            string a = certificate.ToString();
            string b = chain.ChainElements[0].Certificate.ToString();

            if (a == b)
            {
                Debug.Log("equal!");
            }

            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Loads prefs once, makes sure the cache folder exists, picks dataPath and resets the
        /// download count. Calling it again keeps the prefs already loaded.
        /// </summary>
        public void Initialize() {
            if (prefs == null) {
                prefs = Prefs.Load("assets");
            }


            streamingPath = Application.streamingAssetsPath;
            cachePath = Application.temporaryCachePath + "/cache";
            if (!Directory.Exists(cachePath)) {
                Directory.CreateDirectory(cachePath);
            }

            ResetDataPath();
            DownloadsInProgress = 0;
            url = ScenesManager.instance.Url + "/" + ScenesManager.instance.storeName;
        }

        /// <summary>
        /// Chooses the storage root. It takes the second DiskUtils2 path when there are two or more
        /// and external storage is chosen, otherwise the first, and persistentDataPath when none
        /// are reported. Every book path derives from dataPath, so call this again after the
        /// storage preference changes.
        /// </summary>
        public void ResetDataPath() {
            string[] paths = DiskUtils2.GetFilesPaths();
            dataPath = Application.persistentDataPath;
            if (paths.Length > 1 && Preferences.instance.UseExternalStorage) {
                dataPath = paths[1];
            } else if (paths.Length > 0) {
                dataPath = paths[0];
            } else {
                dataPath = Application.persistentDataPath;
            }

            // GetBookPath and the data move write into '/files', so the folder is created up
            // front.
            if (!Directory.Exists(dataPath + "/files")) {
                Directory.CreateDirectory(dataPath + "/files");
            }
        }

        /// <summary>
        /// Starts moving book content from every other storage root into the current dataPath. The
        /// returned cancel action only sets a flag, which the coroutine reads each frame. The move
        /// ends with one of onSuccess, onFail or onCancel.
        /// </summary>
        public void MoveDataToDataPath(Action onSuccess, Action<Error> onFail, Action<float> onProgress, Action onCancel, out Action cancelCallback) {
            Hashtable mutableParams = new Hashtable();
            cancelCallback = () => {
                mutableParams["cancel"] = true;
            };

            StartCoroutine(MoveDataToDataPathCoroutine (onSuccess, onFail, onProgress, onCancel, mutableParams));
        }


        IEnumerator MoveDataToDataPathCoroutine(Action onSuccess, Action<Error> onFail, Action<float> onProgress, Action onCancel, Hashtable mutableParams) {
            // Snapshot of the target, so a ResetDataPath during the run does not change the
            // destination.
            string dataPath = this.dataPath;
            string[] paths = DiskUtils2.GetFilesPaths();
            long availableDiskSpace = DiskUtils2.GetFreeDiskSpace (dataPath);
            
            // Sums the whole size of each other existing root, not only the book entries later
            // chosen, and fails early when the total exceeds free space on the target.
            long needToMove = 0;
            for (int pi = 0; pi < paths.Length; pi++) {
                string path = paths [pi];
                Debug.Log ("path =>" + path + " === " + dataPath);
                if (path == dataPath || !Directory.Exists (path)) {
                    continue;
                }
                needToMove += DiskUtils2.GetDirectorySize (path);
            }

            NDebug.Log("AssetsManager: Free disk space available: " + availableDiskSpace + ". Needed disk space: " + needToMove + ".");


            if (needToMove > availableDiskSpace) {
                NDebug.LogError("AssetsManager: Not enough disk space on path " + dataPath + ".");
                if (onFail != null) {
                    onFail(Error.NOT_ENOUGH_DISK_SPACE);
                }

                yield break;
            }


            // Shared between this coroutine and the worker thread. The worker writes progress,
            // failed, canceled and done; the coroutine writes cancel from the mutable params.
            float progress = 0.01f;
            bool failed = false;
            bool done = false;
            bool cancel = false;
            bool canceled = false;
            // Copying runs on a pool thread. On Android the thread is attached to the Java VM for
            // its whole run and detached before done is set.
            System.Threading.ThreadPool.QueueUserWorkItem((state) => {
                if (Application.platform == RuntimePlatform.Android) {
                    AndroidJNI.AttachCurrentThread();
                }
                // Source-to-destination maps of everything copied so far, across all roots. They
                // drive both the rollback and the deletion of the originals.
                System.Collections.Generic.Dictionary<string, string> copiedDirectories = new System.Collections.Generic.Dictionary<string, string>();
                System.Collections.Generic.Dictionary<string, string> copiedFiles = new System.Collections.Generic.Dictionary<string, string>();
                // Rollback deletes the copies, meaning the destination side, and ignores single
                // failures while progress counts down from 1 to 0. With 2 folders and 2 files,
                // progress reads 0.75, 0.5, 0.25 and then 0.
                Action privateDeleteCallback = () => {
                    int length = copiedDirectories.Count + copiedFiles.Count;

                    int indexA = 0;
                    foreach (KeyValuePair<string, string> copiedDirectory in copiedDirectories) {
                        try {
                            NDebug.Log("AssetsManager: Deleting " + copiedDirectory.Value + ".");
                            Directory.Delete(copiedDirectory.Value, true);
                        } catch (Exception) {
                            NDebug.LogWarning("AssetsManager: Failed to delete " + copiedDirectory.Value + ".");
                        }
                        progress = 1f - Mathf.Clamp01(1f * (indexA + 1) / length);
                        indexA++;
                    }

                    indexA = 0;
                    foreach (KeyValuePair<string, string> copiedFile in copiedFiles) {
                        try {
                            NDebug.Log("AssetsManager: Deleting " + copiedFile.Value + ".");
                            File.Delete(copiedFile.Value);
                        } catch (Exception) {
                            NDebug.LogWarning("AssetsManager: Failed to delete " + copiedFile.Value + ".");
                        }
                        progress = 1f - Mathf.Clamp01(1f * (copiedDirectories.Count + (indexA + 1)) / length);
                        indexA++;
                    }
                };


                try {
                    for (int pi = 0; pi < paths.Length; pi++) {
                        string path = paths [pi];
                        if (path == dataPath || !Directory.Exists (path)) {
                            continue;
                        }

                        // Only entries whose name contains the key of any book in any language,
                        // ignoring case, are moved; other content stays where it is.
                        string[] innerPaths = Directory.GetDirectories(path + "/files");
                        string[] innerFiles = Directory.GetFiles(path + "/files");
                        List<DirectoryInfo> validInnerPaths = new List<DirectoryInfo>();
                        for (int j = 0; j < innerPaths.Length; j++) {

                            DirectoryInfo dir = new DirectoryInfo(innerPaths[j]);
                            foreach (KeyValuePair <string,Language> lang in ScenesManager.instance.data.languages)
                            {                            
                                if (lang.Value!=null && lang.Value.books!=null && System.Array.Exists<Book>(lang.Value.books,x =>dir.Name.ToLower().Contains(x.key.ToLower() )) ) {
                                    validInnerPaths.Add(dir);
                                    break;
                                }
                            }


                        }


                        List<FileInfo> validInnerFiles = new List<FileInfo>();
                        for (int j = 0; j < innerFiles.Length; j++) {

                            FileInfo file = new FileInfo(innerFiles[j]);
                            foreach (KeyValuePair <string,Language> lang in ScenesManager.instance.data.languages)
                            {                            
                                if (lang.Value!=null && lang.Value.books!=null && System.Array.Exists<Book>(lang.Value.books,x =>file.Name.ToLower().Contains(x.key.ToLower() )) ) {
                                    validInnerFiles.Add(file);
                                    break;
                                }
                            }

                        }

                        // Copy progress fills 0 to 0.9 and is counted per root, so it restarts for
                        // each one. With 3 folders and 1 file, the second folder gives 0.9 × 2 / 4
                        // = 0.45.
                        int length = validInnerPaths.Count + validInnerFiles.Count;
                        // Cancel is checked before each root and after each copied entry; once
                        // canceled, later roots skip copying.
                        if (cancel) {
                            canceled = true;
                        }

                        // Move Directories
                        if (!canceled) {
                            for (int j = 0; j < validInnerPaths.Count; j++) {

                                DirectoryInfo oldDir = validInnerPaths[j];
                                DirectoryInfo newDir = new DirectoryInfo(Path.Combine(dataPath + "/files", oldDir.Name));

                                if (!Directory.Exists(dataPath + "/files")) {
                                    Directory.CreateDirectory(dataPath + "/files");
                                }

                                try {
                                    // Recorded before copying, so a copy that throws halfway is
                                    // also removed by the rollback in the outer catch.
                                    copiedDirectories.Add(oldDir.FullName, newDir.FullName);
                                    // The cancel flag is passed by reference so the recursive copy
                                    // sees it change.
                                    DiskUtils2.CopyFilesRecursively(oldDir, newDir, ref cancel);
                                } catch (Exception) {
                                    throw;
                                }

                                progress = 0.9f * Mathf.Clamp01(1f * (j + 1) / length);
                                if (cancel) {
                                    privateDeleteCallback ();
                                    canceled = true;
                                    break;
                                }

                            }

                        }


                        // Move Files
                        if (!canceled) {
                            for (int j = 0; j < validInnerFiles.Count; j++) {

                                FileInfo oldFile = validInnerFiles[j];

                                string destPath = Path.Combine(dataPath + "/files", oldFile.Name);

                                try {
                                    copiedFiles.Add(oldFile.FullName, destPath);
                                    oldFile.CopyTo(destPath, true);
                                } catch (Exception) {
                                    throw;
                                }

                                progress = 0.9f * Mathf.Clamp01(1f * (validInnerPaths.Count + (j + 1)) / length);
                                if (cancel) {
                                    privateDeleteCallback ();
                                    canceled = true;
                                    break;
                                }

                            }
                        }
                        // Originals are deleted only after an uncanceled copy, and only where
                        // source and destination differ ignoring case. Delete failures are
                        // ignored, and progress fills 0.9 to 1.0.
                        if (!canceled) {
                            int lengthB = copiedDirectories.Count + copiedFiles.Count;
                            int indexB = 0;
                            foreach (KeyValuePair<string, string> copiedDirectory in copiedDirectories) {
                                if (copiedDirectory.Key.ToLower() != copiedDirectory.Value.ToLower()) {
                                    try {
                                        Directory.Delete(copiedDirectory.Key, true);
                                    } catch (Exception) {
                                        
                                    }
                                    progress = 0.9f + 0.1f * Mathf.Clamp01(1f * (indexB + 1) / lengthB);
                                    indexB++;
                                }
                            }

                            indexB = 0;
                            foreach (KeyValuePair<string, string> copiedFile in copiedFiles) {
                                if (copiedFile.Key.ToLower() != copiedFile.Value.ToLower()) {
                                    try {
                                        File.Delete(copiedFile.Key);
                                    } catch (Exception) {
                                        
                                    }
                                    progress = 0.9f + 0.1f * Mathf.Clamp01(1f * (copiedDirectories.Count + (indexB + 1)) / lengthB);
                                    indexB++;
                                }
                            }
                        }
                    }

                } catch (Exception) {
                    // Any exception removes every copy made so far; the coroutine then reports
                    // DISK_WRITE_ERROR.
                    failed = true;
                    privateDeleteCallback ();
                }

                if (Application.platform == RuntimePlatform.Android) {
                    AndroidJNI.DetachCurrentThread();
                }

                done = true;
            }, null);

            // Polls once per frame: it reports progress and copies the cancel flag to where the
            // worker reads it.
            while (!done) {
                yield return null;

                if (onProgress != null) {
                    onProgress(progress);
                }

                cancel = mutableParams.Get<bool>("cancel", false);
            }

            if (failed) {
                if (onFail != null) {
                    onFail(Error.DISK_WRITE_ERROR);
                }
            } else if (canceled) {
                if (onCancel != null) {
                    onCancel();
                }
            } else {
                if (onSuccess != null) {
                    onSuccess();
                }
            }
        }



        /// <summary>
        /// Saving on disable, pause and quit keeps cache versions and download markers across
        /// restarts.
        /// </summary>
        void OnDisable() {
            if (prefs != null) {
                prefs.Save();
            }
        }

        void OnApplicationQuit() {
            if (prefs != null) {
                prefs.Save();
            }
        }

        /// <summary>
        /// Saves only when the app goes to the background.
        /// </summary>
        void OnApplicationPause(bool paused) {
            if (paused && prefs != null) {
                prefs.Save();
            }
          
        }

        /// <summary>
        /// Uses the catalog that LoadData saved in dataPath; without one, it reads the copy packed
        /// in the build. The false argument tells onUpdate the data did not come from the server.
        /// </summary>
        void LoadLocalData(Action<Data, bool> onUpdate) {
            string catalogPath = dataPath + "/data.bor";
            if (!File.Exists(catalogPath)) {
                StartCoroutine(LinkStreamingFolder(onUpdate));
                return; 
            }

            byte[] data = File.ReadAllBytes(catalogPath);
            onUpdate(Data.Parse(data), false);
        }

        /// <summary>
        /// Reads data.bor from the assets folder inside the Android package through a jar URL; on
        /// error, onUpdate gets null.
        /// </summary>
        IEnumerator LinkStreamingFolder(Action<Data, bool> onUpdate) {
            string filePath = "jar:file://" + Application.dataPath + "!/assets/" + "data.bor";
            WWW www = new WWW(filePath);

            yield return www;

            if (!string.IsNullOrEmpty(www.error)) {
                onUpdate(null, false);
                yield break;
            }

            onUpdate(Data.Parse(www.bytes),false);
        }

        /// <summary>
        /// Refreshes the catalog only when the server's data.time text differs from the stamp saved
        /// in dataPath. Both requests carry a '?t=' tick value so no cached response is reused. The
        /// new stamp is saved before the catalog request. A parsed catalog is then written to
        /// dataPath and passed with true, and an unparsable one passes null with true. An error in
        /// the stamp request, a matching stamp or no internet falls back to LoadLocalData.
        /// </summary>
        public void LoadData(Action<Data, bool> onUpdate) {
            string catalogName = "/data.bor";
            string stampName = "/data.time";
            string stampPath = dataPath + stampName;
            string pathSuffix = "?t=" + DateTime.UtcNow.Ticks;


            

            if (EVMETOR.Misc.InternetAvailable()) {
                LoadRemote(url + stampName + pathSuffix, (www) => {
                    if (www.error == null) {
                        string cachedStamp = null;
                        if (File.Exists(stampPath)) {
                            cachedStamp = File.ReadAllText(stampPath);
                        }

                        if (www.text != cachedStamp) {
                            File.WriteAllText(stampPath, www.text);

                            LoadRemote(url + catalogName + pathSuffix, (updatedWWW) => {
                                if (updatedWWW.error == null) {
                                    byte[] data = updatedWWW.bytes;
                                    Data catalog = Data.Parse(data);

                                    if (catalog != null) {
                                        File.WriteAllBytes(dataPath + catalogName, data);
                                        onUpdate(catalog, true);

                                    } else {
                                        onUpdate(null, true);
                                    }
                                }
                            });
                        } else {
                            LoadLocalData(onUpdate);
                        }
                    } else {
                        LoadLocalData(onUpdate);
                    }
                });
            } else {
                LoadLocalData(onUpdate);
            }
        }


        /// <summary>
        /// Shorthand for loading from the store URL with the time suffix.
        /// </summary>
        void Load(string file, int version, Action<WWW> onComplete, bool forceReload = false, bool ignoreStreamingPath = false) {
            Load(url, file, version, onComplete, forceReload, true, ignoreStreamingPath);
        }

        /// <summary>
        /// Unless forceReload is set, resolves a file in this order: the cache copy when it exists
        /// and its prefs version equals version, then the build's StreamingAssets copy, then the
        /// server. Only server responses with data are cached, and prefs then records version.
        /// Example: the cache holds 'a.png' at version 2 and version 3 is asked, so the
        /// StreamingAssets copy is used if present; otherwise the server copy is fetched, cached
        /// and marked 3. A failed load gives onComplete null.
        /// </summary>
        public void Load(string serverURl, string file, int version, Action<WWW> onComplete, bool forceReload = false, bool useTime = true, bool ignoreStreamingPath = false) {
            string path = null;
            bool saveToCache = false;

            Action loadRemote = () => {
                Debug.Log("Load remote file: " + path);
                LoadRemote(path, (www) => {

                    if (www.error != null) {
                        onComplete(null);
                    }
                    else {
                        // Empty responses are not cached, so a later call asks the server again.
                        if (saveToCache && www.bytes.Length > 0) {
                            path = cachePath + "/" + file;
                            if (!Directory.Exists(Path.GetDirectoryName(path))) {
                                Directory.CreateDirectory(Path.GetDirectoryName(path));
                            }
                            File.WriteAllBytes(path, www.bytes);
                            prefs.Set(file, version);
                        }

                        onComplete(www);
                    }

                }); 
            };
			

            if (!forceReload) {
                path = cachePath + "/" + file;
                if (!File.Exists(path) || prefs.Get(file, 0) != version) {
                    path = streamingPath + "/" + file;
                    
                    // A StreamingAssets path with a scheme, as in the packed Android build, cannot
                    // be tested with File.Exists. So it is requested directly, with the server as
                    // fallback.
                    if (path.Contains("://")) {
                        LoadRemote(path, (www) => {
                            if (www.error == null) {
                                onComplete(www);

                            } else {
                                path = serverURl + file;
                                saveToCache = true;
                                loadRemote();
                            }
                            
                        }); 
                        return;
                    }


                    // ignoreStreamingPath skips a local StreamingAssets copy; useTime adds a '?t='
                    // tick suffix so no cached response is reused.
                    if (!File.Exists(path) || ignoreStreamingPath) {
                        if (useTime) {
                            path = serverURl + file + "?t=" + DateTime.UtcNow.Ticks;
                            saveToCache = true;
                        } else {
                            path = serverURl + file;
                            saveToCache = true;
                        }
                    }
                }
            }
            else {
                // forceReload skips the cache and StreamingAssets and fetches without the time
                // suffix, then refreshes the cache.
                path = serverURl + file;
                saveToCache = true;
            }

            loadRemote();
        }


        /// <summary>
        /// Image variant: decodes the bytes into a texture with clamped edges, then frees the
        /// request. LoadImage replaces the 2×2 placeholder size with the image's own. On a failed
        /// load, action is not called.
        /// </summary>
        public void Load(string path, int version, Action<Texture2D> action, bool forceReload = false, bool ignoreStreamingPath = false) {
            Load(path, version, (www) => {
                if (www != null) {
                    var texture = new Texture2D(2, 2, TextureFormat.RGB24, false) {
                        wrapMode = TextureWrapMode.Clamp
                    };
                    texture.LoadImage(www.bytes);
                    action(texture);

                    www.Dispose();
                }
            }, forceReload, ignoreStreamingPath); 
        }

        /// <summary>
        /// Fetches the current time from a remote timestamp service and parses it as a double; a
        /// request error or unparsable text calls onFail.
        /// </summary>
        public void GetCurrentTimestamp(Action<double> onTimestamp, Action onFail) {
            string serverURl = "https://get-current-timestamp.appspot.com";

            var request = new WWW(serverURl + "/timestamp" + "?t=" + DateTime.UtcNow.Ticks);
            StartCoroutine(MakeServerRequest (request, () => {
                double timestamp;
                if (request.error == null && double.TryParse(request.text, out timestamp)) {
                    onTimestamp(timestamp);
                } else {
                    onFail ();
                }
            }));
        }

        /// <summary>
        /// Waits for the request to end, with or without error, then runs onComplete.
        /// </summary>
        IEnumerator MakeServerRequest(WWW www, Action onComplete) {
            yield return www;
            onComplete ();
        }

        /// <summary>
        /// Percent-encodes a string. ASCII letters, digits, the characters from apostrophe to
        /// period, underscore, '!', '"' and code 127 stay as they are, and a space becomes '+'. Any
        /// other character becomes '%' plus two uppercase hex digits of its low byte. Example: '/'
        /// is 0x2F, so d1 = 2 gives '2' and d2 = 15 gives 15 + 0x37 = 'F', producing '%2F'.
        /// </summary>
        string EscapeURL(string url) {
            StringBuilder builder = new StringBuilder();
            foreach (char c in url) {
                if ((c > 64 && c < 91)
                    || (c > 96 && c < 123)
                    || (c > 47 && c < 58)
                    || (c > 38 && c < 47)
                    || c == 95 || c == 127 || c == 33 || c == 34
                    )
                    builder.Append(c);
                else if (c == ' ')
                    builder.Append("+");
                else {
                    builder.Append("%");
                    var d1 = (c >> 4) & 0xF;
                    builder.Append((char)(d1 > 9 ? d1 + 0x37 : d1 + 0x30));
                    var d2 = c & 0xF;
                    builder.Append((char)(d2 > 9 ? d2 + 0x37 : d2 + 0x30));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Starts a coroutine load; onComplete runs later, on the main thread.
        /// </summary>
        void LoadRemote(string path, Action<WWW> onComplete) {

            StartCoroutine(LoadRemoteCoroutine(path, onComplete));
        }

        IEnumerator LoadRemoteCoroutine(string path, Action<WWW> onComplete) {
            bool loadFromNet = path [0] != '/' && path [1] != ':';

            if (!loadFromNet) {
                path = "file://" + path;
            } else if (path.StartsWith("jar:")) {
                loadFromNet = false;
                path = path.Replace("assets//", "assets/");
            }


            if (loadFromNet) {
                while (activeLoadingCount > 5) {
                    yield return null;
                }

                activeLoadingCount++;
            }


            int triesCount = 0;

            while (true) {
                WWW www = new WWW(path);
                yield return www;

                // Local results are passed on at once, errors included; a network slot is released
                // before onComplete runs.
                if (www.error == null || !loadFromNet || triesCount > 3) {
                    if (loadFromNet) {
                        activeLoadingCount--;
                    }

                    onComplete(www);

                    break;
                }

                triesCount++;
            }
        }


        public bool IsBookDownloaded(Book bookData) {

            if (bookData == null) {
                return false;
            }

            // Counts as downloaded when its folder exists, of any version (IsBookNeedToUpdate
            // tells an old one), or when the book ships inside StreamingAssets.
            return Directory.Exists(GetBookPath(bookData)) || HasBookStreamingAssetsData(bookData);
        }

        /// <summary>
        /// True only for a downloaded folder whose recorded DownloadedVersion differs from the
        /// catalog version; books shipped in StreamingAssets never need an update.
        /// </summary>
        public bool IsBookNeedToUpdate(Book bookData) {
            if (bookData == null)
            {
                return false;
            }
            if (this.HasBookStreamingAssetsData(bookData))
            {
                return false;
            }
            return bookData.DownloadedVersion != bookData.version && Directory.Exists(this.GetBookPath(bookData));
        }

        /// <summary>
        /// Also counts a leftover archive, so a partly downloaded book qualifies.
        /// </summary>
        public bool HasDownloadedContent(Book bookData) {
            if (bookData == null) {
                return false;
            }

            string path = GetBookPath(bookData);
            return Directory.Exists(path) || File.Exists(path + ".zip");
        }

        /// <summary>
        /// Same layout as GetBookPath, but under StreamingAssets. Folder names join key and current
        /// language; for example, key '12' and language 'en' give '/files/12-en'.
        /// </summary>
        public string GetBookStreamingPath(Book bookData) {
            return  streamingPath + "/files/" + bookData.key + "-" + UserPreferences.instance.Language;
        }

        public bool HasBookStreamingAssetsData(Book bookData)
        {
            for (int i = 0; i < streamingAssetsBooks.Length; i++)
            {
                if (streamingAssetsBooks[i] == bookData.key)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Each language has its own folder, so changing the language in UserPreferences changes
        /// which folder every check looks at.
        /// </summary>
        public string GetBookPath(Book bookData) {
            return dataPath + "/files/" + bookData.key + "-" + UserPreferences.instance.Language;
        }

        public string GetBookPath(string bookKey)
        {
            return dataPath + "/files/" + bookKey + "-" + UserPreferences.instance.Language;
        }

        /// <summary>
        /// A book counts as partly downloaded when its archive exists and the version marker
        /// DownloadBook stored equals the catalog version. A success deletes that marker, so a
        /// finished book reads false.
        /// </summary>
        public bool IsPartiallyDownloaded(Book bookData) {
            if (bookData == null) {
                return false;
            }

            string path = GetBookPath(bookData);
            string downloadingKey = "downloading-version-" + bookData.key;

            return File.Exists(path + ".zip") && prefs.Get <int>(downloadingKey, 0) == bookData.version;
        }

        /// <summary>
        /// The last fraction the download progress callback stored, from 0 to 1; 0 when there is
        /// none.
        /// </summary>
        public float PartiallyDownloadedProgress(Book bookData) {
            if (bookData == null) {
                return 0;
            }

            string downloadingProgressKey = "downloading-version-" + bookData.key + "-progress";
            return prefs.Get <float>(downloadingProgressKey, 0);
        }

        public bool IsDownloadingBook() {
            return DownloadsInProgress > 0;
        }

        /// <summary>
        /// Removes the folder and any partial archive and resets the stored progress; the version
        /// marker stays.
        /// </summary>
        public void DeleteBook(Book bookData) {
            string path = GetBookPath(bookData);
            if (Directory.Exists(path)) {
                Directory.Delete(path, true);
            }
            if (File.Exists(path + ".zip")) {
                File.Delete(path + ".zip");
            }

            prefs.Set("downloading-version-" + bookData.key + "-progress", 0);
        }


        /// <summary>
        /// Asks the server for the file size with a HEAD request, without downloading the body.
        /// Returns megabytes unless inBytes is set; for example, 5,242,880 bytes give 5. Any
        /// exception returns -1.
        /// </summary>
        public float getWebAssetSize(string url,bool inBytes = false ){
            System.Net.WebRequest webRequest = System.Net.WebRequest.Create(url);
            webRequest.Method = "HEAD";
            float fileSize ;
            try
            {
                using (System.Net.WebResponse webResponse = webRequest.GetResponse())
                {
                    float.TryParse(webResponse.ContentLength.ToString(), out fileSize);
                    
                }
                
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return -1;  // In Error
            }
            if (inBytes)
                return fileSize;
            else
                return fileSize / (1024.0f * 1024.0f);
        }
        

        /// <summary>
        /// Waits one fixed-update step, then pauses all downloads in BooksDownloadManager.
        /// </summary>
        IEnumerator PauseAllDownloading() {
            yield return new WaitForFixedUpdate();
            BooksDownloadManager.instance.PauseAll(false);            
        }

        /// <summary>
        /// Compares the book size in megabytes, times delta, with free space. With external
        /// storage, the free bytes of dataPath are turned into megabytes of 1048576 bytes;
        /// otherwise SimpleDiskUtils reports external space. A size of -1 from a failed lookup
        /// always counts as no space.
        /// </summary>
        bool HasSpaceForBook(float delta = 1) {
            long space = 0;
            if (Preferences.instance.UseExternalStorage) {
                space = DiskUtils2.GetFreeDiskSpace(dataPath)/1048576;
            }else{
                space = SimpleDiskUtils.DiskUtils.CheckAvailableSpace (external: true);
            }
            
            if (downloadingBookSize * delta > space || downloadingBookSize == -1) {                
                return false;
            }
            return true;

        }

        /// <summary>
        /// Handles a failed space check. It can zero the stored progress and report 0, then runs
        /// onCancel, pauses all downloads on the next fixed update and shows an alert. The alert
        /// shows the no-space text, or the no-connection text when the size lookup failed.
        /// </summary>
        void OnNotEnoughSpace(Action<float> onProgress = null, Action onCancel=null, bool resetProgress = true) {
            if (resetProgress) {
                // Reads downloadingBook, so the book must be set.
                prefs.Set(downloadingBook.key + "-progress", 0);
                if (onProgress != null) {
                    onProgress(0);
                }
            }
            if (onCancel != null) {
                onCancel();
            }
            StartCoroutine(PauseAllDownloading());
            ScenesManager.instance.alertInfo.Show(I2.Loc.LocalizationManager.GetTermTranslation("alert_btn_okay"), null, I2.Loc.LocalizationManager.GetTermTranslation("error_error_text"), I2.Loc.LocalizationManager.GetTermTranslation(downloadingBookSize!=-1? "alert_no_free_space_msg":"error_no_internet_connection_popup_text"));
        }



        /// <summary>
        /// Starts one book download. It reports the stored progress, refuses when 10 downloads
        /// already run, and throws away an archive left by another version so resumed data never
        /// mixes versions. The version marker is saved before any data arrives. Example: token
        /// 'abc/' and language 'en' give url + 'abc/android-en-lowres.zip', with 'android-' dropped
        /// for webp books. cancelCallback is null only when the queue is full.
        /// </summary>
        public void DownloadBook(Book bookData, string token, Action<Book, float> onProgress, Action<Book> onSuccess, Action<Book, Error> onFail, Action<Book> onCancel, out Action cancelCallback) {

            string path = GetBookPath(bookData);
            string downloadingKey = "downloading-version-" + bookData.key;

            if (onProgress != null)
            {
                onProgress(bookData, prefs.Get<int>(downloadingKey + "-progress", 0));
            }

            if (DownloadsInProgress >= SIMULTANEOUS_DOWNLOADS_COUNT) {
                cancelCallback = null;
                onFail(bookData, Error.QUEUE_IS_FULL);
                return;
            }
            // Counted before the space check; the no-space route undoes it in its cancel callback.
            DownloadsInProgress++;
            downloadingBook = bookData;
            

            if (File.Exists(path + ".zip") && prefs.Get<int>(downloadingKey, 0) != bookData.version) {
                File.Delete(path + ".zip");
            }

            prefs.Set(downloadingKey, bookData.version);
            prefs.Save();
            
            Hashtable mutableParams = new Hashtable();
            cancelCallback = () => {
                mutableParams["cancel"] = true;
            };

            string system = "android-";

            if (bookData.is_webp) {
                system = string.Empty;
            }

            string type = "-lowres";
            bookData.IsLowQuality = true;
            string downloadUrl = url + token + system + UserPreferences.instance.Language + type + ".zip";
            // Blocking HEAD request on the calling thread; its result feeds both the space check
            // and the alert text.
            downloadingBookSize = getWebAssetSize(downloadUrl);
            bool hasSpace = HasSpaceForBook(DELTA_RESERVED_SIZE);

            if (!hasSpace) {
                OnNotEnoughSpace(onProgress: (f) => {
                    prefs.Set(downloadingKey + "-progress", f);
                    onProgress(bookData,f);                        
                }, onCancel: () => {
                    DownloadsInProgress--;
                    downloadingBook = null;
                    onCancel(bookData);
                }, resetProgress: true);

                return;
            }
            // An installed older version keeps its folder and its version until the new one has
            // room to download; DownloadZip's PrepareBookFolder then removes the folder.
            bookData.DownloadedVersion = bookData.version;

            DownloadZip(downloadUrl, path, (f) => {
                prefs.Set(downloadingKey + "-progress", f);
                onProgress(bookData , f);
            }, () => {
                // Removing the marker makes IsPartiallyDownloaded false for the finished book.
                prefs.DeleteKey(downloadingKey);
                bookData.DownloadedVersion = bookData.version;
                prefs.Save();
                DownloadsInProgress--;
                downloadingBook = null;

                onSuccess(bookData);
            }, () => {
                DownloadsInProgress--;

                downloadingBook = null;
                onFail(bookData, Error.INVALID_CONNECTION);
            }, () => {
                DownloadsInProgress--;
                downloadingBook = null;
                onCancel(bookData);
            }, mutableParams);
        }


        /// <summary>
        /// Removes the final folder and the '-tmp' extraction folder but keeps the '.zip', so an
        /// interrupted archive can be continued.
        /// </summary>
        void PrepareBookFolder(string path) {
            if (Directory.Exists(path)) {
                Directory.Delete(path, true);
            }

            string path2 = path + "-tmp";

            if (Directory.Exists(path2)) {
                Directory.Delete(path2, true);
            }
        }

        /// <summary>
        /// With native download on, the callbacks go into the shared fallback fields read by the
        /// broadcast methods, so one native download is tracked at a time. Otherwise the archive
        /// downloads with progress scaled to 0–0.9 and free space is checked again at 1× size. It
        /// is then unzipped into '-tmp' with progress at 0.9–1.0. The folder takes its final name
        /// only after extraction, so IsBookDownloaded never sees a half-extracted book.
        /// </summary>
        void DownloadZip(string url, string path, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams) {
            NDebug.Log("Download", url);
            PrepareBookFolder(path);

            if (Preferences.instance.AndroidNativeDownload)
                        {
                            NDebug.Log("UNITY_ANDROID && !UNITY_EDITOR && ANDROID_NATIVE_DOWNLOAD");
                            fallbackOnProgress = onProgress;
                            fallbackOnComplete = () =>
                                        {
                                            if (onComplete != null)
                                            {
                                                onComplete();
                                            }
                                        };
                            fallbackOnFail = onFail;
                            fallbackOnCancel = onCancel;
                            fallbackMutableParams = mutableParams;

                            _startDownloadBook(url,path);
                        } else
                         {
                             NDebug.Log("NOT ---- UNITY_ANDROID && !UNITY_EDITOR && ANDROID_NATIVE_DOWNLOAD");
                            Download(url, path+".zip", onProgress: (f) => {
                                    onProgress (f * 0.9f);
                                }, onComplete: () => {
                                    // When space ran out, stored progress is reset and the folder
                                    // cleared; the downloaded archive stays in place.
                                    if (!HasSpaceForBook(delta: 1))
                                    {
                                        OnNotEnoughSpace(onProgress, onCancel);
                                        PrepareBookFolder(path);
                                    }
                                    else
                                    {
                                        StartCoroutine(UnzipCoroutine(path + ".zip", path + "-tmp", (f) => {
                                            onProgress(f * 0.1f + 0.9f);
                                        }, () => {
                                        Directory.Move(path + "-tmp", path);
                                        onComplete();
                                    }, onFail, onCancel, mutableParams));
                        }
                            }, onFail: onFail, onCancel: onCancel, mutableParams: mutableParams);
                        }
        }

        /// <summary>
        /// Retries a failed download up to tries more times, four attempts in all with the default.
        /// Each attempt appends to the same file and continues from its current length.
        /// </summary>
        void Download(string url, string file, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams, int tries = 3) {
            StartCoroutine(DownloadCoroutine(url, file, onProgress: onProgress, onComplete: onComplete, onFail: () => {
                    if (tries > 0) {
                        Download(url, file, onProgress, onComplete, onFail, onCancel, mutableParams, tries - 1);
                    } else {
                        onFail();
                    }
                }, onCancel: onCancel, mutableParams: mutableParams));
        }

        /// <summary>
        /// Extraction runs on a pool thread. The zip is deleted only after it succeeds, and a
        /// failure removes the partial output. The coroutine polls at each frame end and reads the
        /// progress UnzipProgressCallback stored under outDirectory. It ends with onFail or
        /// onComplete.
        /// </summary>
        IEnumerator UnzipCoroutine(string zipFile, string outDirectory, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams) {
            if (Directory.Exists(outDirectory)) {
                Directory.Delete(outDirectory, true);
            }

            float progress = 0f;
            bool done = false;
            bool failed = false;
            bool cancel = false;
            bool canceled = false;

            ZipUtil.Prepare();

			System.Threading.ThreadPool.QueueUserWorkItem((state) => {
                try {
                    // It's necessary for calling from another Thread
                    AndroidJNI.AttachCurrentThread();
					try {
						ZipUtil.Unzip(zipFile, outDirectory);
					} finally {
						AndroidJNI.DetachCurrentThread();
					}


                    File.Delete(zipFile);

                    progress = 1f;
                } catch (Exception e) {
                    NDebug.LogError(e);
                    failed = true;
                    if (Directory.Exists(outDirectory)) {
                        Directory.Delete(outDirectory, true);
                    }
                } finally {
                    done = true;
                }
			}, null);

            while (!done) {
                yield return new WaitForEndOfFrame();
                if (mutableParams.Get<bool>("cancel", false)) {
                    cancel = true;
                }

                if (canceled) {
                    onCancel();
                    yield break;
                }
                if (unzipProgressMap != null) {
                    unzipProgressMap.TryGetValue(outDirectory, out progress);
                }

                onProgress(progress);
            }

            if (failed) {
                onFail();
            } else {
                onComplete();
            }
        }



        /// <summary>
        /// Extraction progress per output folder, from 0 to 1, written by UnzipProgressCallback and
        /// read by UnzipCoroutine; created with the first message.
        /// </summary>
        Dictionary<string, float> unzipProgressMap;
        /// <summary>
        /// Parses messages of the form '&lt;folder&gt;|&lt;percent&gt;'. Splitting on the last '|'
        /// lets the folder name contain '|'. Example: '/d/files/12-en-tmp|40' stores 0.4 for
        /// '/d/files/12-en-tmp'. A message with no '|', a '|' in first place or a non-integer
        /// percent is ignored.
        /// </summary>
        public void UnzipProgressCallback(string message) {          
            #region init
            if (message == null) {
                return;
            }

            if (unzipProgressMap == null) {
                unzipProgressMap = new Dictionary<string, float>();
            }

            #endregion 
            #region predata
            var indexPointer = message.LastIndexOf('|');
            if (indexPointer <= 0) {
                return;
            }
            #endregion
            #region data
            var key = message.Substring(0, indexPointer);

            int progress;
            if (int.TryParse(message.Substring(indexPointer + 1), out progress)) {

                unzipProgressMap [key] = progress / 100f;
            }
            #endregion
        }


        /// <summary>
        /// First requests the 2049-byte range 0–2048 and reads the total size after '/' in
        /// Content-Range; for example, 'bytes 0-2048/5000000' gives 5000000. It then appends 1 MB
        /// ranges to the file from its current length, so a partial file is continued rather than
        /// restarted. Cancel is checked every frame while a chunk loads.
        /// </summary>
        IEnumerator DownloadCoroutine(string url, string file, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams) {
            string requestUrl = url;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Range", "bytes=0-2048");
            WWW www = new WWW(requestUrl, null, headers);

            yield return www;


            if (www.error != null) {
                NDebug.Log(url);
                NDebug.LogError(www.error);
                onFail();
                yield break;
            }

            string contentRange;
            if (www.responseHeaders.TryGetValue("CONTENT-RANGE", out contentRange) && contentRange.StartsWith("bytes 0-")) {
                www.Dispose();

                int size = int.Parse(contentRange.Split('/')[1]);

                if (size <= 0) {
                    onFail();
                    yield break;
                } else {
                    // FileMode.Append creates a missing file, and the seek to the end yields its
                    // length as the resume offset.
                    using (FileStream f = File.Open(file, FileMode.Append)) {
                        using (BinaryWriter writer = new BinaryWriter(f)) {
                            long index = writer.Seek(0, SeekOrigin.End);

                            while (index < size) {
                                requestUrl = url + "?index=" + (index);
                                headers = new Dictionary<string, string>();
                                headers.Add("Range", "bytes=" + (index) + "-" + (index + 1048576 - 1));   // 1 MB: 1024 * 1024
                                www = new WWW(requestUrl, null, headers);


                                while (!www.isDone) {
                                    yield return null;
                                    if (mutableParams.Get<bool>("cancel", false)) {
                                        onCancel();
                                        yield break;
                                    }
                                    if (www.error == null && www.progress != 0.5f) {
                                        // Bytes done plus the loaded share of the current chunk,
                                        // over the total. Example: total 3 MB, index at 1 MB, a
                                        // quarter of the chunk loaded: (1048576 + 0.25 × 1048576)
                                        // / 3145728 ≈ 0.42.
                                        onProgress((index + www.progress * Mathf.Min(1048576, size - index)) / size);
                                    }
                                }

                                if (www.error != null) {
                                    onFail();
                                    yield break;
                                }

                                // The offset advances by the bytes actually received, so a short
                                // response is followed by a request for the rest.
                                writer.Write(www.bytes);
                                index += www.bytes.Length;
                            }
                        }
                    }

                }
            }
            onComplete();
        }

    }
}
