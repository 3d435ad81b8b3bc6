/*
 * Holds app-wide user settings and the queue of analytics events as a scene singleton. Awake
 * publishes the instance and loads four Prefs stores: general settings, per-book state used by
 * Book, events waiting to sync, and a temporary copy used for upload. SetEvent appends events to
 * the sync store under fresh GUID keys; GetSyncEvents copies a batch into the temporary store, and
 * RemoveSyncedEvents drops the uploaded keys. Lifecycle callbacks log open, pause, resume and
 * close events and save dirty stores, while helpers convert between DateTime values and integer
 * Unix seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using BookStore.EVMETOR;


namespace BookStore
{
    public class UserPreferences : MonoBehaviour
    {
        /// <summary>
        /// Saved immediately on every set, even when the value is unchanged.
        /// </summary>
        public bool privacyPolicyAccepted
        {
            get { return prefs.Get("privacy_Policy_Accepted", false); }
            set { prefs.Set("privacy_Policy_Accepted", value); Save(); }
        }

        private string curLanguage = string.Empty;
        
        /// <summary>
        /// Preffered app language
        /// </summary>
        /// <value>The language.</value>
        public string Language
        {
            get { 
                return "ru"; }
            set
            {
                if (curLanguage != value)
                {
                    curLanguage = "ru";
                    Prefs.Set("language", curLanguage);
                    if (onLanguageChange != null)
                        onLanguageChange();
                }
            }
        }

        public bool FirsTimeBooksLoaded
        {
            get { return prefs.Get<bool>("firs_time_books_loaded", false); }
            set { prefs.Set("firs_time_books_loaded", value); }
        }

        /// <summary>
        /// How many coins user has
        /// </summary>
        /// <value>The coins.</value>
        public int Coins
        {
            get { return prefs.Get<int>("coins", 0); }
            set { prefs.Set("coins", value); Save(); }
        }

        public string Avatar
        {
            // A user with nothing stored gets the avatars_3 image path.
            get { return prefs.Get<string>("avatar", "avatars/avatars_3.png"); }
            // Writes and saves only when the value changes.
            set { if (Avatar != value) { prefs.Set("avatar", value); Save(); } }
        }

        public int rateShowCount
        {
            get { return prefs.Get<int>("rate_show_count", 0); }
            set { prefs.Set("rate_show_count", value); }
        }

        public static UserPreferences instance;
        public MetricEvents metricEvents;

        /// <summary>
        /// Makes the first OnApplicationPause call of the session log "open" instead of "pause" or
        /// "resume".
        /// </summary>
        private bool isFirst = true;

        public string userKey
        {
            get { return prefs.Get<string>("user_key", null); }
            set { prefs.Set("user_key", value); Save(); }
        }

        [NonSerialized]
        public Prefs.Data prefs;
        [NonSerialized]
        public Prefs.Data bookPrefs;
        /// <summary>
        /// Events waiting to be uploaded, each stored under its own GUID key.
        /// </summary>
        [NonSerialized]
        public Prefs.Data prefsToSync;
        /// <summary>
        /// Scratch copy rebuilt by PrepareToSync; Save does not write it.
        /// </summary>
        [NonSerialized]
        public Prefs.Data tmpPrefs;

        public event Action onLanguageChange;

        void Awake()
        {
            instance = this;
            // Init runs before MetricEvents is created, so any code that reads stores or logs
            // events from then on finds the stores loaded.
            Init();
            metricEvents = new MetricEvents();
        }

        public void Save()
        {
            if (prefs.dirty)
                prefs.Save();
            if (prefsToSync.dirty)
                prefsToSync.Save();
            if (bookPrefs.dirty)
                bookPrefs.Save();
        }

        /// <summary>
        /// The null check lets other code call Init before Awake without reloading or replacing the
        /// stores.
        /// </summary>
        public void Init()
        {
            if(prefs == null)
            {
                prefs = Prefs.Load("user-prefs");
                prefsToSync = Prefs.Load("user-prefs-sync");
                bookPrefs = Prefs.Load("user-book-prefs");
                // Only the temporary store is loaded with the extra true argument.
                tmpPrefs = Prefs.Load("user-prefs-tmp", true);
            }
        }

        void OnDisable()
        {
            Save();
            Prefs.Save(false);
        }

        void OnApplicationQuit()
        {
            SetEvent("close");
            Save();

            Prefs.Save(false);
        }

        void OnApplicationPause(bool paused)
        {
            // Each call logs an event, and only a pause also saves, so resuming writes nothing to
            // disk.
            if (isFirst)
            {
                SetEvent("open");
            }
            else
            {
                SetEvent(paused ? "pause" : "resume");
            }
            isFirst = false;
            if (paused)
            {
                Save();
                Prefs.Save(false);
            }
        }

        public void RateBook(string bookId, float rate)
        {
            if (EVMETOR.Misc.InternetAvailable())
            {
                AccountManager.instance.RateBook(bookId, (int)rate, null);
            }
        }

        /// <summary>
        /// Rebuilds tmpPrefs from scratch so that events already removed from prefsToSync do not
        /// linger in the batch.
        /// </summary>
        void PrepareToSync()
        {
            // clear tmp pref
            tmpPrefs.DeleteAll();

            Hashtable hashTable = prefsToSync.GetData();
            // store to tmp pref
            int counter = 0;
            foreach (DictionaryEntry element in hashTable)
            {
                // The check runs before each copy, so at most 901 events go into one batch
                // (counters 0 to 900); the choice depends on Hashtable order, and the rest wait
                // for a later sync.
                if (counter > 900)
                    break;
                tmpPrefs.Set(element.Key as string, element.Value);
                counter++;
            }
        }

        /// <summary>
        /// The returned keys are the GUID keys of prefsToSync, which lets the caller hand the same
        /// table to RemoveSyncedEvents after a successful upload.
        /// </summary>
        public Hashtable GetSyncEvents()
        {
            PrepareToSync();
            return tmpPrefs.GetData();
        }

        /// <summary>
        /// Only the listed keys are deleted, so events logged while an upload was running stay
        /// queued.
        /// </summary>
        public void RemoveSyncedEvents(Hashtable syncedData)
        {
            foreach (DictionaryEntry element in syncedData)
            {
                prefsToSync.DeleteKey(element.Key as string);
            }
            Save();
        }

        public void SendEvent(string evenName, Hashtable eventParams = null)
        {
            SetEvent(evenName, null, null, null, eventParams);
        }

        /// <summary>
        /// Builds an event with name, timestamp and UserID, adding book, collection and purchasable
        /// keys only when non-empty and params only when given.
        /// </summary>
        public void SetEvent(string eventName, string bookKey = null, 
                             string collectionKey = null, string purchasableKey = null, Hashtable eventParams = null)
        {
            NDebug.Log("eventName = " + eventName);
            Hashtable evnt = new Hashtable();
            evnt.Add("event", eventName);
            evnt.Add("timestamp", UnixTimeNow());
            evnt.Add("userID", UserID);
            if(!string.IsNullOrEmpty(bookKey))
                evnt.Add("book", bookKey);
            if(!string.IsNullOrEmpty(collectionKey))
                evnt.Add("collection", collectionKey);
            if (!string.IsNullOrEmpty(purchasableKey))
                evnt.Add("purchasable", purchasableKey);
            if (eventParams != null)
                evnt.Add("params", eventParams);
            // A new GUID key per event keeps identical events from overwriting each other in the
            // store.
            prefsToSync.Set(Guid.NewGuid().ToString(), evnt);

            string[] skippedEvents = new string[] { "pause", "resume", "close", "fir_token" };
            foreach (var item in skippedEvents)
            {
                if (item == eventName)
                {
                    return;
                }
            }
        }

        public string GetDeviceID()
        {
            string deviceId = SystemInfo.deviceUniqueIdentifier;
            // On Android the ID comes from the Settings.Secure "android_id" value, read through
            // JNI from the current activity's content resolver.
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject actObject = actClass.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject contResolver = actObject.Call<AndroidJavaObject>("getContentResolver");
                AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
                deviceId = secure.CallStatic<string>("getString", contResolver, "android_id");
            }
            return deviceId;
        }

        public string GetOperationSystemInfo()
        {
            string osInfo = SystemInfo.operatingSystem;
            // Cuts the text before the character preceding the first "/", e.g. "Android OS 10 /
            // API-29" becomes "Android OS 10"; with no "/" the index is -2 and the text is kept
            // whole.
            int endIndex = osInfo.IndexOf("/") - 1;
            if (endIndex > 0)
            {
                osInfo = osInfo.Substring(0, endIndex);
            }
            return osInfo;
        }

        public int UnixTimeNow()
        {
            int t = UnixTime(DateTime.Now);
            return t;
        }

        /// <summary>
        /// Whole seconds since 1970-01-01, with the fraction dropped by the int cast, e.g. 90.9
        /// seconds gives 90.
        /// </summary>
        public int UnixTime(DateTime date)
        {
            TimeSpan t = date - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (int)t.TotalSeconds;
        }

        public DateTime UnixDateTime(int seconds)
        {
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            d = d.AddSeconds(seconds);
            return d;
        }

        /// <summary>
        /// Formats as day, Russian genitive month name and year, e.g. 0 seconds gives "1 Января
        /// 1970 года".
        /// </summary>
        public string DateString(int seconds)
        {
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            d = d.AddSeconds(seconds);

            string dateText = d.Day + " ";

            int month = d.Month;

            switch (month)
            {
                case 1: dateText += "Января "; break;
                case 2: dateText += "Февраля "; break;
                case 3: dateText += "Марта "; break;
                case 4: dateText += "Апреля "; break;
                case 5: dateText += "Мая "; break;
                case 6: dateText += "Июня "; break;
                case 7: dateText += "Июля "; break;
                case 8: dateText += "Августа "; break;
                case 9: dateText += "Сентября "; break;
                case 10: dateText += "Октября "; break;
                case 11: dateText += "Ноября "; break;
                case 12: dateText += "Декабря "; break;
            }

            dateText += d.Year + " года";

            return dateText;
        }

        public int Session
        {
            get
            {
                return prefs.Get<int>("app-session", 0);
            }
            set
            {
                prefs.Set("app-session", value);
            }
        }

        // Store last daily bonus send time
        public double LastDailyBonusReceive
        {
            get
            {
                double dailyTime = prefs.Get<double>("last_daily_bonus_received", 0);
                Debug.Log("Last daily bonus receive: " + dailyTime);
                return dailyTime;
            }
            set
            {
                prefs.Set("last_daily_bonus_received", value);
            }
        }

        public string OperationSystemInfo
        {
            get
            {
                return GetOperationSystemInfo();
            }
        }

        public double ServerTime
        {
            get
            {
                double serverTime = prefs.Get<double>("server_time", 0);
                Debug.Log("Get server time " + serverTime);
                return serverTime;
            }
            set
            {
                NDebug.Log("Set server time " + value);
                prefs.Set("server_time", value);
                // Pairs the stored server time with the device time at which it was received;
                // CurrentServerTime needs both.
                ServerSyncTime = UnixTimeNow();
                Save();
            }
        }

        public double ServerSyncTime
        {
            get
            {
                double serverSyncTime = prefs.Get<double>("device_sync_time", 0);
                Debug.Log("Get server sync time " + serverSyncTime);
                return serverSyncTime;
            }
            set
            {
                NDebug.Log("Set server sync time " + value);
                prefs.Set("device_sync_time", UnixTimeNow());
                Save();
            }
        }

        /// <summary>
        /// Advances the stored server time by the device time elapsed since sync, e.g. server 1000
        /// received at device 500, now 800, gives 800 - 500 + 1000 = 1300.
        /// </summary>
        public double CurrentServerTime
        {
            get
            {
                double currentServerTime = UnixTimeNow() - ServerSyncTime + ServerTime;
                Debug.Log("Current server time " + currentServerTime);
                return currentServerTime;
            }
        }


        public string UserID
        {
            get
            {
                return prefs.Get<string>("user_id", string.Empty);
            }
            set
            {
                prefs.Set("user_id", value);
            }
        }
        public int AppVersion
        {
            get
            {
                return 1;
            }
        }

        public bool NeedToUpdateApp
        {
            get
            {
                return prefs.Get<bool>("need_to_update_app", false);
            }
            set
            {
                prefs.Set("need_to_update_app", value);
                Save();
            }
        }

        public bool LikeApp
        {
            get
            {
                return prefs.Get<bool>("like_app", true);
            }
            set
            {
                prefs.Set("like_app", value);
            }
        }



        public bool isSignedIn
        {
            get
            {
                return prefs.Get<bool>("user_sign_in", false);
            }
            set
            {
                prefs.Set("user_sign_in", value);
            }
        }

        public string UserEmail
        {
            get
            {
                return prefs.Get<string>("user_email", string.Empty);
            }
            set
            {
                prefs.Set("user_email", value);
            }
        }

        public bool isSignedWithSocialNetwork
        {
            get
            {
                return prefs.Get<bool>("signed_with_social_network", false);
            }
            set
            {
                prefs.Set("signed_with_social_network", value);
            }
        }

        public int BooksReadCount
        {
            get
            {
                return prefs.Get<int>("books_read_count", 0);
            }
            set
            {
                // Counts every assignment in this session's counter, whatever value is assigned.
                booksReadCountInSession++;
                prefs.Set("books_read_count", value);
            }
        }

        [HideInInspector] public int booksReadCountInSession = 0;


        public bool IsBuyingUser
        {
            get
            {
                return prefs.Get<bool>("is_buying_user", false);
            }
            set
            {
                prefs.Set("is_buying_user", value);
            }
        }

        public bool IsSpendPurchasedCoins
        {
            get
            {
                return prefs.Get<bool>("is_spend_purchased_coins", false);
            }
            set
            {
                prefs.Set("is_spend_purchased_coins", value);
            }
        }

        public bool UserM4Updated
        {
            get
            {
                return prefs.Get<bool>("user_m4_updated", false);
            }
            set
            {
                prefs.Set("user_m4_updated", value);
                // Marked dirty explicitly so the following Save writes the store.
                prefs.dirty = true;
                Save();
            }
        }

        public bool UserM4UpdatedAwardShowed
        {
            get
            {
                return prefs.Get<bool>("user_m4_updated_award_showed", false);
            }
            set
            {
                prefs.Set("user_m4_updated_award_showed", value);
                prefs.dirty = true;
                Save();
            }
        }

        public bool isStartFromBook = false;

        /// <summary>
        /// True once more than 86400 seconds have passed since the stored receive time; with
        /// nothing stored the time is 0, so it is true.
        /// </summary>
        public bool ShowOfflineDailyBonus
        {
            get
            {
                // Проверяем время показа. Прошло более 24 часов
                double lastDailyBonusReceive = LastDailyBonusReceive;
                double now = UnixTimeNow();
                return now - lastDailyBonusReceive > (24 * 60 * 60);
            }
        }
        public bool BuyAllUsed
        {
            get
            {
                return prefs.Get<bool>("buy_all_used", false);
            }
            set
            {
                prefs.Set("buy_all_used", value);
                prefs.dirty = true;
                Save();
            }
        }

        public bool CanShowAlertLogin
        {
            get
            {
                if (!EVMETOR.Misc.InternetAvailable())
                    return false;

                // Needs all of: not shown on today's day of year, fewer than 3 shows so far, not
                // signed in, and started from a book.
                if ((DateTime.Now.DayOfYear != AlertLoginShowDate) && AlertLoginShowCount < 3 && !isSignedIn && isStartFromBook)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Together with CanShowAlertLogin this allows at most one login alert per day and 3 in
        /// total; each set saves at once.
        /// </summary>
        public void UseLoginAlert()
        {
            AlertLoginShowCount++;
            AlertLoginShowDate = DateTime.Now.DayOfYear;
        }

        public int AlertLoginShowCount
        {
            get { return prefs.Get<int>("alert_login_show_count", 0); }
            set { prefs.Set("alert_login_show_count", value); Save(); }
        }

        public int AlertLoginShowDate
        {
            get { return prefs.Get<int>("alert_login_show_date", -1); }
            set { prefs.Set("alert_login_show_date", value); Save(); }
        }
    }
}
