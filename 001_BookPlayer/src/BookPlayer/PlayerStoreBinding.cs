/*
 * Connects the player to a host store app through delegates that the host assigns. Each query or
 * request method calls its delegate when set and otherwise returns a default (false or an empty
 * string) or calls the completion callback itself, so the player can run without a store. The
 * volume properties keep their own values and pass changes on to the player's AudioManager when
 * one exists. A static instance is set in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using System;

namespace BookPlayer
{
    public class PlayerStoreBinding : MonoBehaviour
    {
        public enum PurchaseType
        {
            Coins,
            Money,
            Subscription
        }
        /// <summary>
        /// Query delegates; when one is unset its wrapper answers false, or an empty string for the
        /// price.
        /// </summary>
        public Func<bool> isRated;
        public Func<bool> isBookPurchased;
        public Func<string, bool> isPurchased;
        public Func<string> currentBookPrice;

        /// <summary>
        /// Request delegates; when one is unset its wrapper calls the completion callback itself so
        /// callers still continue.
        /// </summary>
        public Action<Action> onRate;
        public Action<string, int, int> onOpenScene;
        public Action<string, Action> onOpenSocialPage;
        public Action<string> onOpenUrl;
        public Action<PurchaseType, Action> onPurchaseBook;
        public Action<string, Action<bool>> onPurchase;
        public Action<Action<bool>> onRestorePurchases;
        public Action onSwitchBackToStore;
        public Action<string> onScreenshot;

        public static PlayerStoreBinding instance;

        /// <summary>
        /// Must be assigned before the volume setters run, since they read player.audioManager.
        /// </summary>
        public Player player;

        float soundFxVolume = 1.0f;
        float musicVolume = 1.0f;

        /// <summary>
        /// Only a changed value is stored and forwarded; it stays stored even when no AudioManager
        /// exists yet.
        /// </summary>
        public float SoundFXVolume
        {
            get { return soundFxVolume; }
            set
            {
                if (soundFxVolume != value)
                {
                    soundFxVolume = value;
                    if (player.audioManager != null)
                        player.audioManager.SoundFXVolume = value;
                }
            }
        }

        public float MusicVolume
        {
            get { return musicVolume; }
            set
            {
                if (musicVolume != value)
                {
                    musicVolume = value;
                    if (player.audioManager != null)
                        player.audioManager.MusicVolume = value;
                }
            }
        }

        public bool IsRated
        {
            get
            {
                if (isRated != null)
                    return isRated();
                else
                    return false;
            }
        }

        public void Rate(Action onComplete)
        {
            if (onRate != null)
                onRate(onComplete);
            else if (onComplete != null)
                onComplete();
        }

        /// <summary>
        /// Called from Player.SetCurrentScene with the project id, page index (-1 for non-page
        /// scenes) and page count.
        /// </summary>
        public void OpenScene(string id, int page, int totalPages)
        {
            if (onOpenScene != null)
                onOpenScene(id, page, totalPages);
        }

        public void OpenSocialPage(string url, Action onComplete)
        {
            if (onOpenSocialPage != null)
                onOpenSocialPage(url, onComplete);
            else if (onComplete != null)
                onComplete();
        }

        public void OpenURL(string url)
        {
            if (onOpenUrl != null)
                onOpenUrl(url);
        }

        public bool IsBookPurchased()
        {
            if (isBookPurchased != null)
                return isBookPurchased();
            else
                return false;
        }

        public string GetCurrentBookPrice()
        {
            if (currentBookPrice != null)
                return currentBookPrice();
            else
                return string.Empty;
        }

        public void PurchaseBook(PurchaseType purchaseType, Action onComplete)
        {
            if (onPurchaseBook != null)
                onPurchaseBook(purchaseType, onComplete);
            else if (onComplete != null)
                onComplete();
        }

        public bool IsPurchased(string key)
        {
            if (isPurchased != null)
                return isPurchased(key);
            else
                return false;
        }

        /// <summary>
        /// Without a bound handler the purchase reports false.
        /// </summary>
        public void Purchase(string key, Action<bool> onComplete)
        {
            if (onPurchase != null)
                onPurchase(key, onComplete);
            else if (onComplete != null)
                onComplete(false);
        }

        /// <summary>
        /// Without a bound handler the restore reports false.
        /// </summary>
        public void RestorePurchases(Action<bool> onComplete)
        {
            if (onRestorePurchases != null)
                onRestorePurchases(onComplete);
            else
                onComplete(false);
        }

        /// <summary>
        /// Player.SwitchToMainMenu uses this when the project has no main menu scene.
        /// </summary>
        public void SwitchBackToStore()
        {
            if (onSwitchBackToStore != null)
                onSwitchBackToStore();
        }

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            instance = null;
        }

        void OnEnable()
        {
            OnStoreVolumeChange();
        }

        void OnDisable()
        {
            
        }

        void OnStoreVolumeChange()
        {
            
        }
    }
}
