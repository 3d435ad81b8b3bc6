/*
 * Sends analytics events through UserPreferences and keeps one-shot markers and counters in its
 * prefs store. It records first and second app starts stamped with the day of the year, the first
 * book ever clicked, per-product and total in-app purchase counts, and a single device-information
 * report. Each write sets a key, marks prefs dirty and saves. This lets the counts and "first"
 * flags survive restarts.
 */
using System.Collections;
using BookStore.Structure;

namespace BookStore
{
	public class MetricEvents 
	{
		public MetricEvents() 
		{

		}

        /// <summary>
        /// The first call ever records the first start. The next call records the second start and
        /// checks whether it fell on the same day. Every later call only logs.
        /// </summary>
        public void StartBookStore()
        {
            NDebug.Log("StartBookStore");
            if(!FirstStarted)
            {
                FirstStarted = true;
                UserPreferences.instance.SetEvent("app/first_start");
            }
            else if(!SecondStarted)
            {
                SecondStarted = true;
                UserPreferences.instance.SetEvent("app/second_start");
                CheckSecondStart();
            }
        }

        /// <summary>
        /// True whenever the key exists. The stored value is the day of the year, not a flag.
        /// </summary>
        public bool FirstStarted
        {
            get 
            { 
                if(UserPreferences.instance.prefs.HasKey("first_start_mertic"))
                {
                    return true;
                }
                return false; 
            }
            set
            { 
                // Writes only on a false-to-true change. Assigning false does nothing, so the
                // marker is never removed here.
                if(value != FirstStarted && value)
                {
                    // DayOfYear is 1–366 and carries no year; CheckSecondStart compares these
                    // numbers directly.
                    int date = System.DateTime.Now.DayOfYear;
                    UserPreferences.instance.prefs.Set("first_start_mertic", date);
                    UserPreferences.instance.prefs.dirty = true;
                    UserPreferences.instance.Save();
                }
            }
        }

        /// <summary>
        /// Mirrors FirstStarted, using its own key.
        /// </summary>
        public bool SecondStarted
        {
            get 
            { 
                if(!UserPreferences.instance.prefs.HasKey("second_start_mertic"))
                {
                    return false;
                }
                return true;
            }
            set
            { 
                if(value != SecondStarted && value)
                {
                    int date = System.DateTime.Now.DayOfYear;
                    UserPreferences.instance.prefs.Set("second_start_mertic", date);
                    UserPreferences.instance.prefs.dirty = true;
                    UserPreferences.instance.Save();
                }
            }
        }

        /// <summary>
        /// Both markers must exist. For example, a first start on day 45 and a second start on day
        /// 45 produce the "second start in day" event, while days 45 and 46 produce nothing.
        /// </summary>
        public void CheckSecondStart()
        {
            if(SecondStarted && FirstStarted)
            {
                int date1 = UserPreferences.instance.prefs.Get<int>("first_start_mertic");
                int date2 = UserPreferences.instance.prefs.Get<int>("second_start_mertic");
                NDebug.Log("date1:"+date1+ " date2:"+date2);
                if(date1 == date2)
                {
                    UserPreferences.instance.SetEvent("app/second_start_in_day");
                }
            }

        }

        /// <summary>
        /// Only the very first click stores the book key and sends click_first. Every click,
        /// including the first, sends book/click.
        /// </summary>
        public void BookClick(Book data)
        {
            if(!UserPreferences.instance.prefs.HasKey("first_book_click"))
            {
                UserPreferences.instance.prefs.Set("first_book_click", data.key);
                UserPreferences.instance.SetEvent("book/click_first", data.key);

                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.Save();
            }

            UserPreferences.instance.SetEvent("book/click", data.key);
        }

		public void Mobile_Register(bool oldUser)
		{
			// Goes through SendEvent rather than SetEvent, carrying oldUser as "value".
			UserPreferences.instance.SendEvent("user/m4_updated", new Hashtable().AddValue("value", oldUser));
		}

		/// <summary>
		/// The counters are incremented before the event is built, so the reported counts include
		/// this purchase. For example, the third purchase of a product and the seventh overall
		/// report inap_count {id: 3} and inap_total 7.
		/// </summary>
		public void BuyCoins(string inapID)
		{
			UseInap(inapID);

			Hashtable data = new Hashtable();
			data.AddValue("InapID", inapID);

			Hashtable inapData = new Hashtable();
			inapData.Add(inapID,GetInapUseCount(inapID));
			data.Add("inap_count", inapData);

			data.AddValue("inap_total", GetInapUseCount());
			data.AddValue("user", UserPreferences.instance.UserID);
			UserPreferences.instance.SetEvent("inap/purchased", null,null, null, data);
		}

		public void BuyCoinsLog(string inapID, string eventName, string storeSpecificId = null, string result = null)
		{
			Hashtable data = new Hashtable();
			// Empty or null identifiers are left out of the payload; the event name is always
			// prefixed with "inap/".
			if (!string.IsNullOrEmpty(inapID)) data.AddValue("InapID", inapID);
			if (!string.IsNullOrEmpty(storeSpecificId)) data.AddValue("StoreSpecificId", storeSpecificId);
			UserPreferences.instance.SetEvent("inap/" + eventName,null,null, null, data);
		}

		/// <summary>
		/// Per-product counts live under "inap_use-" plus the product id, and the running total
		/// lives under "inap_use".
		/// </summary>
		void UseInap(string inapID)
		{
			int inap_count = GetInapUseCount(inapID);
			inap_count++;
			UserPreferences.instance.prefs.Set("inap_use-" + inapID, inap_count);

			int all_inap = GetInapUseCount();
			all_inap++;
			UserPreferences.instance.prefs.Set("inap_use", all_inap);

			UserPreferences.instance.prefs.dirty = true;
			UserPreferences.instance.Save();
		}

		/// <summary>
		/// A product never bought has no key and counts as 0.
		/// </summary>
		int GetInapUseCount(string inapID)
		{
			if(UserPreferences.instance.prefs.HasKey("inap_use-" + inapID))
			{
				return UserPreferences.instance.prefs.Get<int>("inap_use-" + inapID);
			}

			return 0;
		}

		int GetInapUseCount()
		{
			if(UserPreferences.instance.prefs.HasKey("inap_use"))
			{
				return UserPreferences.instance.prefs.Get<int>("inap_use");
			}

			return 0;
		}

		public void SendDeviceInfo()
		{
			// The SystemInfoEvent marker makes this report go out once per prefs store; later
			// calls do nothing.
			if (!UserPreferences.instance.prefs.HasKey("SystemInfoEvent"))
			{
				Hashtable data = new Hashtable();
				data.AddValue("operatingSystem",UnityEngine.SystemInfo.operatingSystem);
				data.AddValue("deviceType",UnityEngine.SystemInfo.deviceType.ToString());
				data.AddValue("deviceName",UnityEngine.SystemInfo.deviceName);
				data.AddValue("deviceModel",UnityEngine.SystemInfo.deviceModel);
				data.AddValue("deviceUniqueIdentifier",UnityEngine.SystemInfo.deviceUniqueIdentifier);
				data.AddValue("graphicsDeviceID", UnityEngine.SystemInfo.graphicsDeviceID);
				data.AddValue("graphicsDeviceName",UnityEngine.SystemInfo.graphicsDeviceName);
				data.AddValue("graphicsDeviceType",UnityEngine.SystemInfo.graphicsDeviceType.ToString());
				data.AddValue("graphicsDeviceVendor",UnityEngine.SystemInfo.graphicsDeviceVendor);
				data.AddValue("graphicsDeviceVendorID",UnityEngine.SystemInfo.graphicsDeviceVendorID);
				data.AddValue("graphicsDeviceVersion",UnityEngine.SystemInfo.graphicsDeviceVersion);
				data.AddValue("graphicsMemorySize",UnityEngine.SystemInfo.graphicsMemorySize);
				data.AddValue("processorType",UnityEngine.SystemInfo.processorType);
				data.AddValue("processorCount",UnityEngine.SystemInfo.processorCount);
				data.AddValue("systemMemorySize",UnityEngine.SystemInfo.systemMemorySize);
				data.AddValue("Screen", UnityEngine.Screen.width + "/" + UnityEngine.Screen.height);

				UserPreferences.instance.SetEvent("SystemInfo", null, null, null, data);

				UserPreferences.instance.prefs.Set("SystemInfoEvent", true);
				UserPreferences.instance.prefs.dirty = true;
				UserPreferences.instance.prefs.Save();
			}
		}
    }
}
