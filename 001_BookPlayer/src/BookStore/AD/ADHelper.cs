/*
 * Gives the ad layer one way to reach user preferences and the store's bonus manager. Language,
 * sign-in state and the buying-user flag are read from UserPreferences on every access. Bonus
 * queries and uses are forwarded to the bonus manager on the store instance. SaveValue and
 * GetValue add an "ADHelper_" prefix to their keys, so those keys stay apart from other preference
 * keys.
 */
using System;
using BookStore;
using UnityEngine;

namespace BookStore.AD
{
    public class ADHelper
    {

		/// <summary>
		/// Only the IsBuyingUser setter writes this field; the getter reads the pref instead.
		/// </summary>
		bool isBuyingUser;
     

		/// <summary>
		/// True only when the longer screen side is at least 1300 pixels and system memory is at
		/// least 1000 MB. For example, a 1280x720 screen gives false whatever the memory.
		/// </summary>
		public static bool IsRetina
		{
			get
			{
				if (Mathf.Max(Screen.width, Screen.height) < 1300 || SystemInfo.systemMemorySize < 1000)
				{
					return false;
				}
				return true;
			}
		}

		public string Language
		{
			get
			{
				return UserPreferences.instance.Language;
			}
		}

		public bool IsLogined
		{
			get
			{
				return UserPreferences.instance.isSignedIn;
			}
		}

		/// <summary>
		/// The getter reads the stored pref, and the setter compares against that stored pref
		/// before writing.
		/// </summary>
		public bool IsBuyingUser
		{
			get
			{
				return UserPreferences.instance.prefs.Get<bool>("isBuyingUser", false);
			}
			set
			{
                // Writes and saves only when the value differs from the stored pref, so repeated
                // sets of the same value cost no disk write.
                if (value != IsBuyingUser)
                {
                    isBuyingUser = value;
                    UserPreferences.instance.prefs.Set("isBuyingUser", isBuyingUser);
                    UserPreferences.instance.prefs.dirty = true;
                    UserPreferences.instance.Save();
                }

			}
		}

        public bool BonusAvailable(string bonusId)
        {
            return BookStore.instance.data.bonusManager.CheckAvailable(bonusId);
        }

        /// <summary>
        /// The null check lets callers pass no callback; the bonus manager's result is passed
        /// through unchanged.
        /// </summary>
        public void BonusUse(string bonusId,Action<bool> onComplete)
        {
            BookStore.instance.data.bonusManager.UseBonus(bonusId, res =>
            {
                if (onComplete != null)
                {
                    onComplete(res);
                }
            });
        }

        public bool BonusUsed(string bonusId)
        {
            return BookStore.instance.data.bonusManager.BonusUsed(bonusId);
        }

        public int GetCoinsCount(string bonusId)
        {
            return BookStore.instance.data.bonusManager.GetCoins(bonusId);
        }

        /// <summary>
        /// Each call marks prefs dirty and saves at once. For example, key "x" is stored as
        /// "ADHelper_x".
        /// </summary>
        public void SaveValue<T>(string key, T value)
        {
            var k = string.Format("ADHelper_{0}", key);
            UserPreferences.instance.prefs.Set(k, value);
            UserPreferences.instance.prefs.dirty = true;
            UserPreferences.instance.Save();
        }


        public T GetValue<T>(string key)
        {
            var k = string.Format("ADHelper_{0}", key);
            return UserPreferences.instance.prefs.Get<T>(k);
        }

        public void CheckReward()
        {
            BookStore.instance.bonusRewardController.CheckBonuses();
        }

    }

}
