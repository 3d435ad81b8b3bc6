/*
 * Keeps a saved queue of coin rewards waiting to be shown under "reward_to_show" in preferences,
 * and decides when to claim bonuses and open award windows. CheckBonuses claims the first-time
 * bonus or ad rewards and queues what was granted. TryShowReward takes the newest queued entry and
 * shows it only when no other window is open. RewardShowed removes the entry and, for every bonus
 * except the daily one, leaves a "_used" mark that makes later copies be dropped. Methods that
 * reach the bonus manager rely on Start having cached the store.
 */
using System.Collections;
using BookStore;
using UnityEngine;
namespace BookStore
{
    public class BonusRewardController : MonoBehaviour
    {
        const string PREFS_KEY = "reward_to_show";
        BookStore bookstore;
        void Start()
        {
            bookstore = BookStore.instance;
        }

        /// <summary>
        /// Converts between a queue entry and its stored Hashtable with keys "bonusId" and "coins";
        /// missing fields read as an empty id and 0 coins.
        /// </summary>
        public class RewardToShow
        {
            public int coins;
            public string bonusId;
            public RewardToShow()
            {
            }
            public RewardToShow(Hashtable ht)
            {
                SetHashtable(ht);
            }
            public Hashtable GetHashtable()
            {
                var ht = new Hashtable();
                ht.Add("bonusId", bonusId);
                ht.Add("coins", coins);

                return ht;
            }

            public void SetHashtable(Hashtable ht)
            {
                coins = ht.Get<int>("coins", 0);
                bonusId = ht.Get<string>("bonusId", string.Empty);
            }
        }


        /// <summary>
        /// Does nothing if an entry for the same bonus id is already queued, so a repeat call does
        /// not update the stored coins.
        /// </summary>
        public void SetRewardToShow(string bonusID, int coins)
        {
            var arrRewardShowed = UserPreferences.instance.prefs.Get<ArrayList>(PREFS_KEY, new ArrayList());
            foreach (Hashtable item in arrRewardShowed)
            {

                RewardToShow rwrd = new RewardToShow(item);

                if (rwrd.bonusId == bonusID)
                {
                    return;
                }
            }
            RewardToShow newReward = new RewardToShow();
            newReward.coins = coins;
            newReward.bonusId = bonusID;
            arrRewardShowed.Add(newReward.GetHashtable());
            UserPreferences.instance.prefs.Set(PREFS_KEY, arrRewardShowed);
            UserPreferences.instance.prefs.Save();
        }

        /// <summary>
        /// Returns the most recently queued entry, so rewards are shown last-in, first-out.
        /// </summary>
        public RewardToShow GetNextRewardToShow()
        {
            var arrRewardShowed = UserPreferences.instance.prefs.Get<ArrayList>(PREFS_KEY, new ArrayList());
            if (arrRewardShowed.Count == 0)
            {
                return null;
            }

            return new RewardToShow(arrRewardShowed[arrRewardShowed.Count - 1] as Hashtable);
        }

		public void RewardShowed(string bonusId)
		{
			var arrRewardShowed = UserPreferences.instance.prefs.Get<ArrayList>(PREFS_KEY, new ArrayList());
			// Walks backwards so that RemoveAt does not shift entries still to be checked; every
			// entry with this id is removed.
			for (int i = arrRewardShowed.Count-1; i >= 0; i--) 
			{
                Hashtable rwrdHT = arrRewardShowed[i] as Hashtable;
                RewardToShow rwrd = new RewardToShow(rwrdHT);
                if (rwrd.bonusId == bonusId)
                {
					arrRewardShowed.RemoveAt (i);
				}
			}
            if (bonusId != bookstore.data.bonusManager.GetKey(BonusManager.BonusType.DailyBonus))
            {
                UserPreferences.instance.prefs.Set(bonusId + "_used", true);
            }
			UserPreferences.instance.prefs.Set(PREFS_KEY, arrRewardShowed);
			UserPreferences.instance.prefs.Save();
		}

		public void CheckBonuses(bool  tryShowReward = true)
		{
		    if (!EVMETOR.Misc.InternetAvailable())
		    {
				return;
		    }
            var bonusManager = bookstore.data.bonusManager;

            // The first-time bonus takes priority: while the user is not marked updated and the
            // bonus is available, this call checks nothing else. Its reward is queued and shown
            // only after the server confirms the use.
            if (!UserPreferences.instance.UserM4Updated && bonusManager.CheckAvailable(BonusManager.BonusType.FirstTime))
            {
                bookstore.data.bonusManager.UseBonus(BonusManager.BonusType.FirstTime, val =>
                {
                    if (val)
                    {
                        Debug.Log("First time bonus was granted!");
                        SetRewardToShow(bonusManager.GetKey(BonusManager.BonusType.FirstTime), bonusManager.GetCoins(BonusManager.BonusType.FirstTime));
                        TryShowReward();
                    }
                    else
                    {
                        Debug.LogError("Fail to grand first time bonus!");
                    }
                });
                return;
            }

            // The books award window is shown at most once, because the flag is set before
            // showing, and showing it also ends this call.
            if (UserPreferences.instance.UserM4Updated && !UserPreferences.instance.UserM4UpdatedAwardShowed)
            {
                UserPreferences.instance.UserM4UpdatedAwardShowed = true;
                EVMETOR.WindowsController.ShowBooksAward();
                return;
            }

			if (AD.ADManager.instance != null) 
			{
				// Each ad reward callback calls TryShowReward, so during one check the queue may
				// be tried several times as callbacks arrive.
				AD.ADManager.instance.CheckReward(
					(bool res, AD.ADConfig ads) =>
					{
						if (res && ads != null)
						{
							SetRewardToShow(ads.BonusID, ads.Coins);
						}   
                        TryShowReward();
					});
			}

            
			// This try covers rewards queued earlier; newly claimed ad rewards are tried from
			// their own callbacks.
			if (tryShowReward) 
			{
				TryShowReward ();
			}
		}

        public void TryShowReward()
		{

            var bonusManager = bookstore.data.bonusManager;
            RewardToShow reward = GetNextRewardToShow();

            if (reward == null)
            {
                return;
            }

            int coins = reward.coins;
            string bonusId = reward.bonusId;



            // A non-daily reward whose "_used" mark exists is never shown; it is dropped from the
            // queue and the next one is tried.
            if (bonusId != bookstore.data.bonusManager.GetKey(BonusManager.BonusType.DailyBonus) 
				&& UserPreferences.instance.prefs.HasKey(bonusId+"_used")) 
			{
				RewardShowed(bonusId);
				TryShowReward();
				return;
			}

            // With another window open, the reward stays queued for a later try; zero-coin rewards
            // are dropped.
            if (coins > 0 && !EVMETOR.WindowBase.windowIsActive && !BasePopupM4.windowIsActive)
            {


                // The first-time bonus uses its own award window; all other bonuses share the
                // generic coins window.
                if (bonusId == bonusManager.GetKey(BonusManager.BonusType.FirstTime))
                {
                    EVMETOR.WindowsController.ShowCoinsAwardFirst(coins);
                }
                else
                {
                    EVMETOR.WindowsController.ShowCoinsAward(coins);
                }
        
				RewardShowed(bonusId);
                bookstore.booksM4View.RefreshCoins();
            }
            else
            {
                if (coins <= 0)
                {
                    Debug.LogError("Can't reward bonus with zero coins");
                    RewardShowed(bonusId);
                }
            }
        }
    }
}
