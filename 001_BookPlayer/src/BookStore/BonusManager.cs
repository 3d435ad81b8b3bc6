/*
 * Holds the server's bonus catalogue in a dictionary keyed by bonus name and answers availability,
 * coin and used-state queries against it. The constructor starts a fetch of all bonuses, and each
 * successful use starts another, so the dictionary fills and refreshes asynchronously. Until the
 * first fetch returns, queries log an error and report unavailable, zero coins or unused.
 * BonusType values map to fixed server keys through GetKey. A separate "win_to_show" queue in
 * preferences holds the keys of bonus windows waiting to be shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BookStore.Structure;
using BookStore.EVMETOR;
namespace BookStore
{

    public class BonusManager
    {
        /// <summary>
        /// Entries are only added, never replaced, so a bonus keeps the config it was first built
        /// from for the life of this manager.
        /// </summary>
        Dictionary<string, Bonus> dictBonus = new Dictionary<string, Bonus>();
        Data data;
        /// <summary>
        /// GetKey maps Rate to "rateonstore", Register to "register", DailyBonus to "dailybonus"
        /// and FirstTime to "install".
        /// </summary>
        public enum BonusType
        {
            Rate,
            Register,
            DailyBonus,
            FirstTime
        }
        public BonusManager(Data data)
        {
            this.data = data;

			GetAllBonuses(res =>
			{
				NDebug.Log("GetAllBonuses : " + res);
			});
        }

        public Action<bool> checkUrlAction;

        public bool IsBonusesEmpty
        {
            get
            {
                return dictBonus.Count == 0;
            }
        }

		/// <summary>
		/// Set while a bonuses/all request is in flight and cleared on both success and error.
		/// </summary>
		public bool inUpdate;

        bool _isUsingBonus;

        ~BonusManager()
        {
        }
        /// <summary>
        /// Overlapping calls return at once without invoking onComplete, so a caller gets no
        /// callback while a fetch is already running. onComplete receives true when the dictionary
        /// holds at least one bonus after the response, not whether this response added any.
        /// </summary>
        public void GetAllBonuses(Action<bool> onComplete)
        {
            if (inUpdate)
            {
                return;
            }
            if (this._isUsingBonus)
            {
                return;
            }
            this._isUsingBonus = true;
            var query = new Hashtable();
            query.Add("platform", AccountManager.instance.platform);
            inUpdate = true;
            AccountManager.instance.SendDataRequestToServer(new string[] { "bonuses/all" }, new Hashtable[] { query }, true, objectData =>
            {
                var htData = objectData as Hashtable;
                var htResult = htData["result"] as Hashtable;
                if (htResult != null)
                {
                    var htAvailableBonuses = htResult["available_bonuses"] as Hashtable;
                    if (htAvailableBonuses != null)
                    {
                        foreach (var pair in htAvailableBonuses.ToDictionary())
                        {
                            var arr = (ArrayList)pair.Value;
                            // A key may carry several configs, but only the first creates a Bonus;
                            // later ones fail the ContainsKey check.
                            foreach (Hashtable bonusConfig in arr)
                            {
                                if (!dictBonus.ContainsKey(pair.Key))
                                {
                                    var bonus = new Bonus(pair.Key, bonusConfig, data);
                                    dictBonus.Add(pair.Key, bonus);
                                }
                            }
                        }
                    }
                    var htUserBonuses = htResult["user_bonuses"] as Hashtable;
                    if (htUserBonuses != null)
                    {
                        foreach (var pair in htUserBonuses.ToDictionary())
                        {
                            // "dailybonus" supplies the last-use time that drives its interval
                            // check, and a missing time field sets 0. Any other key listed here
                            // means that bonus was already taken, so it is marked used.
                            if (pair.Key=="dailybonus")
                            {
                                var time = pair.Value as Hashtable;
                                if (dictBonus.ContainsKey(pair.Key))
                                {
                                    var bonus = dictBonus[pair.Key];
                                    if (time != null)
                                    {
                                        bonus.SetTime(time.Get<int>("time", 0));
                                    }
                                }
                            }
                            else 
                            {
                                if (dictBonus.ContainsKey(pair.Key))
                                {
                                    dictBonus[pair.Key].SetUsed();
                                }
                                if (pair.Key=="rateonstore")
                                {
                                    //поставили оценку, проверяем далее, показывать, или нет вкладку для рейтинга
                                    Preferences.instance.RateUs = true;
                                    Preferences.instance.Save();
                                }

                                    
                            }
                        }
                    }
                }

                inUpdate = false;
                this._isUsingBonus = false;
                if (onComplete != null)
                {
                    onComplete(dictBonus.Count > 0);
                }
            }, error =>
            {
                this._isUsingBonus = false;
                inUpdate = false;
                if (onComplete != null)
                {
                    onComplete(false);
                }
            });
        }

        /// <summary>
        /// Any key other than the three listed maps to DailyBonus, and GetKey is the reverse
        /// mapping.
        /// </summary>
        BonusType GetBonusTypesByKey(string key)
        {
            if (key == "register")
            {
                return BonusType.Register;
            }
            else if (key == "rateonstore")
            {
                return BonusType.Rate;
            }
            else if (key == "install")
            {
                return BonusType.FirstTime;
            }
            return BonusType.DailyBonus;
        }
        public string GetKey(BonusType type)
        {
            if (type == BonusType.Register)
            {
                return "register";
            }
            else if (type == BonusType.Rate)
            {
                return "rateonstore";
            }
            else if (type == BonusType.FirstTime)
            {
                return "install";
            }
            return "dailybonus";
        }

        /// <summary>
        /// Reports the type and coin count of the first queued window, or DailyBonus with 0 when
        /// the queue is empty. The queued key must already be in the dictionary, since it is
        /// indexed directly.
        /// </summary>
        public int GetBonusRewardToShow(out BonusType type)
        {
            var winToShow = UserPreferences.instance.prefs.Get<ArrayList>("win_to_show", new ArrayList());
            if (winToShow.Count > 0)
            {
                var k = winToShow[0] as string;
                type = GetBonusTypesByKey(k);
                return dictBonus[k].Coins;
            }
			type = BonusType.DailyBonus;
            return 0;

        }

		/// <summary>
		/// Adds the type's key only if it is not already queued, so each type appears at most once.
		/// </summary>
		public void SetWindowToShow(BonusType type)
		{
            string k = GetKey(type);
			var winToShow = UserPreferences.instance.prefs.Get<ArrayList>("win_to_show", new ArrayList());

			foreach (string t in winToShow) 
			{
				if (t == k) 
				{
					return;
				}
			}

			winToShow.Add (k);
			UserPreferences.instance.prefs.Set("win_to_show", winToShow);
			UserPreferences.instance.Save();
		}

		public void SetWindowShowed(BonusType type)
		{
			string k = GetKey(type);
			var winToShow = UserPreferences.instance.prefs.Get<ArrayList>("win_to_show", new ArrayList());
			// Removes only the first matching entry, and the list is saved back even when nothing
			// matched.
			for (int i = 0; i < winToShow.Count; i++) 
			{
				if((string)winToShow[i] == k)
				{
					winToShow.RemoveAt (i);
					break;
				}
			}
			UserPreferences.instance.prefs.Set("win_to_show", winToShow);
			UserPreferences.instance.Save();
		}
        public bool CheckAvailable(BonusType type, bool force = false)
        {
            string k = GetKey(type);
            return CheckAvailable(k, force);
        }

        public bool CheckAvailable(string bonusId, bool force = false)
        {
            // Without internet a bonus is reported unavailable unless force is set; with force,
            // the cached dictionary answers.
            if (!EVMETOR.Misc.InternetAvailable() && !force)
            {
                UnityEngine.Debug.LogError("Bonus not available without internet!");
                return false;
            }
            if (dictBonus.ContainsKey(bonusId))
            {
                UnityEngine.Debug.Log("Bonus with id " + bonusId + " is " + (dictBonus[bonusId].Available?string.Empty:" not") + "available");
                return dictBonus[bonusId].Available;
            }
		
			if (dictBonus.Count > 0) {
				UnityEngine.Debug.LogError ("Bonus with id " + bonusId + " not found!");
			} else {
				UnityEngine.Debug.LogError ("There is no bonuses in dictionary!");
			}
            return false;
        }

        /// <summary>
        /// The caller's callback runs before the analytics event. The Rate, Register or DailyBonus
        /// event is sent whether or not the use succeeded, and FirstTime sends none here.
        /// </summary>
        public void UseBonus(BonusType type,Action<bool> onComplete)
        {
            string k = GetKey(type);
            this.UseBonus(k, res =>
                {
                    if (onComplete != null)
                    {
                        onComplete(res);
                    }
                    if (type == BonusType.Rate)
                    {
						UserPreferences.instance.SetEvent("bonus/rate", null, null, null, null);
                    }
                    if (type == BonusType.Register)
                    {
						UserPreferences.instance.SetEvent("bonus/login", null, null, null, null);
                    }
                    if (type == BonusType.DailyBonus)
                    {
						UserPreferences.instance.SetEvent("bonus/day", null, null, null, null);
                    }
                });
        }

        public void UseBonus(string bonusId, Action<bool> onComplete)
        {
            // Availability is checked without force, so a use fails with false while offline or
            // before the bonus is loaded.
            if (this.CheckAvailable(bonusId))
            {
                dictBonus[bonusId].UseBonus(res =>
                {
                    if (res)
                    {
						UserPreferences.instance.SetEvent("bonus/"+bonusId, null, null, null, null);
                        //после того, как какой-то бонус был сконвертирован, получаем новые данные о всех бонусах на счете пользователя, чтобы не было неприятных сюрпризов при следующей попытке конвертации.
                        GetAllBonuses(val =>
                        {
                        });
                        // The refetch above is skipped silently if another fetch is already
                        // running. The coin refresh runs at once without waiting for it.
                        BookStore.instance.booksM4View.RefreshCoins(true);
                    }
                    if (onComplete != null)
                    {
                        onComplete(res);
                    }
                });
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete(false);
                }
            }
        }

        public int GetCoins(BonusType type)
        {

            string k = GetKey(type);
            return GetCoins(k);

        }

		/// <summary>
		/// Unknown ids yield 0, and the log tells a missing id apart from an empty dictionary.
		/// BonusUsed follows the same pattern and yields false.
		/// </summary>
		public int GetCoins(string bonusID)
		{
			if (dictBonus.ContainsKey(bonusID)) {
				return dictBonus[bonusID].Coins;
			}

			if (dictBonus.Count > 0) {
				UnityEngine.Debug.LogError ("Bonus with id " + bonusID + " not found!");
			} else {
				UnityEngine.Debug.LogError ("There is no bonuses in dictionary!");
			}
			return 0;
		}

        public bool BonusUsed(string bonusID)
        {
            if (dictBonus.ContainsKey(bonusID))
            {
                return dictBonus[bonusID].Used;
            }

            if (dictBonus.Count > 0)
            {
                UnityEngine.Debug.LogError("Bonus with id " + bonusID + " not found!");
            }
            else
            {
                UnityEngine.Debug.LogError("There is no bonuses in dictionary!");
            }
            return false;
        }
        public bool BonusUsed(BonusType type)
        {
            string k = GetKey(type);
            return this.BonusUsed(k);
        }
    }
}
