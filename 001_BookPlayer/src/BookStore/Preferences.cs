/*
 * Keeps store-level settings (coins, badge count, audio volumes, storage and download options) for
 * the book store as a scene singleton. Awake loads the "store-prefs" Prefs store and publishes the
 * instance. Property setters write only when the value changes and then raise the matching event.
 * Some values live in that instance store, while the volumes, rate-us flag and external-storage
 * flag go through the static Prefs API. The dirty store is saved on disable, quit and pause, and a
 * download-manager subscription raises the badge count when a book finishes downloading.
 */
using System;
using System.Linq;
using UnityEngine;
using BookStore.Structure;

namespace BookStore
{
	public class Preferences : MonoBehaviour
	{
		public event Action<int> onCoinsChange;
        public event Action onAudioVolumeChange;
        public event Action onBookTypeSettingsChanged;
        public event Action<bool> onUseExternalStorageChange;

        /// <summary>
        /// Loaded in Awake, so it is null until then; other components must not read these
        /// properties earlier.
        /// </summary>
        [NonSerialized]
        public Prefs.Data prefs;
        /// <summary>
        /// Held only in memory: BookType is not written to any Prefs store and resets when the
        /// object is recreated.
        /// </summary>
        int _bookType;

		public static Preferences instance;

        public int Coins
        {
            get
            {
                return 0;
            }
            // Negative input is raised to 0 before the compare, e.g. -5 becomes 0; a change is
            // written, saved at once and then passed to onCoinsChange.
            set
            {
                value = Mathf.Max(value, 0);
                if (Coins != value)
                {
                    prefs.Set("coins", value);
                    Save();
                    if (onCoinsChange != null)
                    {
                        onCoinsChange(value);
                    }
                }
            }
        }

        public int BookType
        {
            get
            {
                return _bookType;
            }
            set
            {
                if (_bookType != value)
                {
                    _bookType = value;
                    if (onBookTypeSettingsChanged != null)
                        onBookTypeSettingsChanged();
                }
            }
        }

        /// <summary>
        /// The setter marks the store changed but does not save; the new count is written by the
        /// next Save, for example from a lifecycle callback.
        /// </summary>
        public int BadgeCount
        {
            get
            {
                return prefs.Get<int>("badge_count", 0);
            }
            set
            {
                if (BadgeCount != value)
                {
                    prefs.Set("badge_count", value);
                }
            }
        }

        /// <summary>
        /// Stored through the static Prefs API rather than the instance store, with a default of 1
        /// when nothing is stored.
        /// </summary>
        public float MusicVolume
        {
            get
            {
                return Prefs.Get<float>("music_volume", 1);
            }
            set
            {
                if (MusicVolume != value)
                {
                    // Stored clamped to [0, 1], e.g. 1.5 is stored as 1 and -0.2 as 0; both volume
                    // setters raise the same onAudioVolumeChange event.
                    Prefs.Set("music_volume", Mathf.Clamp01(value));
                    if (onAudioVolumeChange != null)
                        onAudioVolumeChange();
                }
            }
        }

        public float SoundFXVolume
        {
            get
            {
                return Prefs.Get<float>("sfx_volume", 1);
            }
            set
            {
                if (SoundFXVolume != value)
                {
                    Prefs.Set("sfx_volume", Mathf.Clamp01(value));
                    if (onAudioVolumeChange != null)
                        onAudioVolumeChange();
                }
            }
        }

        public bool RateUs
        {
            get
            {
                return Prefs.Get<bool>("rate_us", false);
            }
            set
            {
                if (RateUs != value)
                {
                    Prefs.Set("rate_us", value);
                }
            }
        }

        /// <summary>
        /// The new value is passed to onUseExternalStorageChange so listeners need not read it
        /// back.
        /// </summary>
        public bool UseExternalStorage
        {
            get
            {
                return Prefs.Get<bool>("use_external_storage", false);
            }
            set
            {
                if (UseExternalStorage != value)
                {
                    Prefs.Set("use_external_storage", value);
                    if (onUseExternalStorageChange != null)
                        onUseExternalStorageChange(value);
                }
            }
        }

		public bool AndroidNativeDownload
		{
			get
			{
				// On every platform except Android this reads false without touching the store; on
				// Android it defaults to true until set.
				return (Application.platform == RuntimePlatform.Android) ? prefs.Get<bool>("android_native_download", true) : false;
			}
			set
			{
				if (AndroidNativeDownload != value)
				{
					prefs.Set("android_native_download", value);
					Save();
				}
			}
		}

        /// <summary>
        /// Must run before any property that uses prefs; instance is published only after the store
        /// exists.
        /// </summary>
        void Awake()
        {
            prefs = Prefs.Load("store-prefs");
            instance = this;
        }

        /// <summary>
        /// Writes only when the store reports changes, so repeated calls from lifecycle callbacks
        /// cost nothing when idle.
        /// </summary>
        public void Save()
        {
            if (prefs.dirty)
                prefs.Save();
        }

        /// <summary>
        /// Subscribed in Start rather than Awake so that BooksDownloadManager.instance has been
        /// assigned by its own Awake.
        /// </summary>
        public void Start()
        {
            BooksDownloadManager.instance.OnBookDownloaded += OnDownloadBook;
        }
        
        /// <summary>
        /// Disable, quit and pause each save this store and then call the static Prefs.Save(false).
        /// </summary>
        void OnDisable()
		{
			Save();
			Prefs.Save(false);
		}

		void OnApplicationQuit()
		{
			Save();
			Prefs.Save(false);
		}

		void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				Save();
				Prefs.Save(false);
			}
		}

        /// <summary>
        /// Counts a finished download toward the badge only while no BookStore instance exists, and
        /// stops at 99, e.g. a count of 99 stays 99.
        /// </summary>
        private void OnDownloadBook(Structure.Book d)
        {
            if (BookStore.instance != null)
                return;
            if (d != null)
            {
                if (BadgeCount < 99)
                    BadgeCount++;
            }
        }
    }
}
