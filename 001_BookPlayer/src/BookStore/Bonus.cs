/*
 * Represents one bonus defined by the server, keyed by name, whose used state is kept in user
 * preferences. A bonus is either one-shot, available until it is marked used, or repeating,
 * available once server time passes its last-use time plus an interval. UseBonus sends the action
 * to the server behind the Busy guard. On success it records an analytics event and saves the used
 * mark.
 */
using System;
using System.Collections;
using UnityEngine;
using BookStore.Structure;

namespace BookStore
{
    public class Bonus
    {
        public string Key { get; private set; }
        /// <summary>
        /// For key "install" this gives "bonus_install", the pref that Used reads and SetUsed
        /// writes.
        /// </summary>
        public string PrefsKey
        {
            get
            {
                return string.Format("bonus_{0}", Key);
            }
        }

        bool once;

        public bool Used
        {
            get
            {
                var result = UserPreferences.instance.prefs.Get<bool>(PrefsKey, false);
                NDebug.Log("Bonus with key " + Key + " is " + (result?string.Empty:" not ") + " used!");
                
                return result;
            }
        }

        string purchasable;

        public int Coins { get; private set; }

        double interval;
        double time;

        /// <summary>
        /// For a one-shot bonus this is just !Used. Otherwise, with time 1000 and interval 86400,
        /// the bonus becomes available once CurrentServerTime exceeds 87400. time stays 0 until
        /// SetTime is called, so before that only the interval has to be exceeded.
        /// </summary>
        public bool Available
        {
            get
            {
                if (once)
                {
                    return !Used;
                }
                Debug.Log("Current server time "+UserPreferences.instance.CurrentServerTime);
                var localTime = time + interval;
                Debug.Log("Time (" + time + ")+ interval("+interval+") " + localTime);
                var result =  UserPreferences.instance.CurrentServerTime > localTime;
                Debug.Log("Server time > localTime " + result);
                return result;
            }
        }

        public bool Busy { get; private set; }

        public Bonus(string key, Hashtable ht, Data data)
        {
            Key = key;
            Busy = false;
            UserPreferences.instance.prefs.Set(key+"_bonus_is_used",false);
            if (ht != null)
            {
                // Missing fields default to one-shot, no purchasable id and a zero interval. Coins
                // stays 0 unless the purchasable id names a known in-app entry.
                once = ht.Get<bool>("once", true);
                purchasable = ht.Get<string>("purchasable", string.Empty);
                interval = ht.Get<int>("interval",0);
                if (!string.IsNullOrEmpty(purchasable))
                {
                    if (data.inApps.ContainsKey(purchasable))
                    {
                        Coins = data.inApps[purchasable].coins;
                    }
                }
            }
        }

        public void SetTime(double time)
        {
            this.time = time;
        }

        public void SetUsed()
        {
            UserPreferences.instance.prefs.Set(PrefsKey,true);
            UserPreferences.instance.prefs.dirty = true;
            UserPreferences.instance.Save();
        }

        /// <summary>
        /// A call made while a request is pending fails at once with false instead of sending
        /// again. Busy is cleared before onComplete runs, so a callback may start another use.
        /// </summary>
        public void UseBonus(Action<bool> onComplete)
        {
            if (Busy)
            {
                if (onComplete!=null)
                {
                    onComplete(false);
                }
                return;
            }
            NDebug.Log("UseBonus "+Key);
            Busy = true;
            SendBonusToServer(res =>
            {
                if (res)
                {
                    var analyticsParams = new Hashtable();
                    analyticsParams.AddValue("key", Key);
                    analyticsParams.AddValue("coins", Coins);
                    UserPreferences.instance.SetEvent("bonus/used", null, null, null, analyticsParams);
                    SetUsed();
                }
                Busy = false;
                if (onComplete != null)
                {
                    onComplete(res);
                }
            });
        }

        void SendBonusToServer(Action<bool> onComplete)
        {
            var query = new Hashtable();
            query.Add("platform", AccountManager.instance.platform);
            query.Add("action", Key);
            // Sends seconds since local midnight, not a Unix time; 13:00 local time gives 46800.
            query.Add("time", (int)DateTime.Now.TimeOfDay.TotalSeconds);
            AccountManager.instance.SendDataRequestToServer(new string[] { "bonuses/action" }, new Hashtable[] { query }, true, objectData =>
            {
                // For the daily bonus, a "dailybonus" key in the response result stamps
                // LastDailyBonusReceive with the current Unix time.
                if (Key == "dailybonus")//daily bonuse!
                {
                    var htData = objectData as Hashtable;
                    var htResult = htData["result"] as Hashtable;
                    if (htResult != null)
                    {
                        foreach (var pair in htResult.ToDictionary())
                        {
                            if (pair.Key == "dailybonus" )
                            {
                                UserPreferences.instance.LastDailyBonusReceive = UserPreferences.instance.UnixTimeNow();
                            }
                        }
                    }
                }
                // Any success response counts as true, whatever it contains; only the error path
                // reports false.
                if (onComplete != null)
                {
                    onComplete(true);
                }
            }, error =>
            {
                if (onComplete != null)
                {
                    onComplete(false);
                }
            });
        }
    }
}
