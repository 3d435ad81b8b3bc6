/*
 * A MonoBehaviour that routes social login requests by SocialType and reports results through
 * callbacks. Awake stores the component in the static instance field, and Start then calls Init
 * with no callback. IsLoggedIn always returns false and IsInitialized always returns true, so
 * GetSocialID hands null to any non-null callback on every call.
 */
using UnityEngine;

using System.Collections.Generic;
using System;

namespace BookStore.Social
{
    public class SocialMain : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake, so each newly awakened SocialMain overwrites it; other code reaches the
        /// component through it.
        /// </summary>
        public static SocialMain instance;
        public SocialType socialType;

        #region Propertes
        /// <summary>
        /// app is loggedin and initialized. means every thing is ready
        /// </summary>
        public static bool IsLoggedIn
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// modules are initialized
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Unity Methods
        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            Init();
        }

        #endregion

        #region General Methods

        public void Init(Action onComplete = null)
        {
        }

		public void LoginWithSocial(SocialType type, Action<bool> onComplete)
		{
			switch (type)
			{
                case SocialType.facebook:
                    LoginWithFB(onComplete);
                    break;
				case SocialType.odnoklassniki:
					LoginWithOK(onComplete);
					break;
				case SocialType.vkontakte:
					LoginWithVK(onComplete);
					break;
				// SocialType.unknown and any other unmatched value report failure immediately
				// through a non-null callback.
				default:
                    if (onComplete != null)
                        onComplete(false);
					break;
			}
		}

		public void LoginWithOK(Action<bool> onComplete = null)
        {
        }

        public void LoginWithVK(Action<bool> onComplete = null)
        {
        }

        public void LoginWithFB(Action<bool> onComplete = null)
        {
        }

        public void Logout()
        {
        }

		/// <param name="onComplete">On complete.</param>
		public void GetSocialID(Action<Dictionary<string, string>> onComplete)
        {
            // Because IsLoggedIn is constant false, this branch always runs and a non-null
            // callback receives null.
            if (!IsLoggedIn) {
                if (onComplete != null)
                    onComplete(null);
                return;
            }
        }
        #endregion

    }

}
