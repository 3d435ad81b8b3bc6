/*
 * Schedules local re-engagement notifications on start and on every resume, and reports on
 * notifications scheduled by the previous run. Each pass checks notification permission and logs
 * changes to it. It measures the time since the last run; if the earliest saved notification
 * should have fired, it reports the saved ones after a delay and advances the variant. It then
 * schedules one notification for each remaining entry of times from the variant onward, pushing
 * any that land before deltaHours to that hour, and saves them for the next run. State persists in
 * prefs as last_time_start, notification_variant and saved_notifications.
 */
using System.Collections;
using System.Collections.Generic;
using BookStore.EVMETOR;
using UnityEngine;

namespace BookStore.Notification
{
	public class NotificationManager : MonoBehaviour
	{
        private const int SECONDS_DAY = 24 * 60 * 60;
        private const int SECONDS_HOUR = 60 * 60;
        private const int NOTIFICATIONS_COUNT = 3;
		private const float HOUR_START = 8.5f;//время начала показов нотификаций
		private const float HOUR_END = 22;//время конца показа нотификаций
		/// <summary>
		/// Notifications due before this hour are moved forward to it by GetCurrentDelta.
		/// </summary>
		private static int deltaHours = 9;
        bool initialized = false;
        Tween.Base tweenEvent;
        bool isNotificationOpen;
        /// <summary>
        /// Compared with each saved id in SendEvent to mark that notification as opened.
        /// </summary>
        int notificationIDClicked;
        /// <summary>
        /// Delays in hours, and each also serves as its notification's id. termsCount gives how
        /// many localized text variants exist for text indices 0–2; the fourth delay, 168 h, reuses
        /// text index 2.
        /// </summary>
        int[] times = new int[]{25, 48, 72,168};
        int[] termsCount = new int[]{1, 3,2};

        /// <summary>
        /// Defaults to 0. After an advance it is stored modulo NOTIFICATIONS_COUNT, so it stays in
        /// 0–2.
        /// </summary>
        public int NotificationVariant
        {
            get { return UserPreferences.instance.prefs.Get<int>("notification_variant", 0); }
            set 
            { 
                Debug.Log("notification_variant : "+value);
                UserPreferences.instance.prefs.Set("notification_variant", value);
                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.prefs.Save();
            }
        }

        /// <summary>
        /// Unix seconds of the previous run; 0 means no run has been recorded.
        /// </summary>
        public int LastStartTime
        {
            get { return UserPreferences.instance.prefs.Get<int>("last_time_start", 0); }
            set 
            { 
                UserPreferences.instance.prefs.Set("last_time_start", value);
                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.prefs.Save();
            }
        }

		/// <summary>
		/// Awake clears pending notifications and sets initialized, which ClearNotification
		/// requires.
		/// </summary>
		void Awake()
		{
			initialized = true;
            LocalNotification.ClearNotifications();
		}

		void Start()
		{
            ClearNotification();
            SendLocalNotifications();
        }

        private void SendLocalNotifications()
        {
			bool notification_enable = NativeHelper.CheckNotificationSettings();
            SendEventNotificationPermission(notification_enable);
            // Without permission the saved list is dropped and nothing is scheduled, so the next
            // permitted run has nothing to report.
            if(!notification_enable)
            {
                ClearNotificationsList();
                return;
            }

            int lastStartTime = LastStartTime;
            int timeNow = EVMETOR.Misc.UnixTimeNow();
            int deltatime = timeNow - lastStartTime;
            int lastVariant = NotificationVariant;
            // Overwritten only after deltatime was taken from the old value.
            LastStartTime = timeNow;

            List<NotificationSave> savedNotifications = LoadNotificationsList();
            // Skipped on the first recorded run and when nothing was saved.
            if(lastStartTime != 0 && savedNotifications.Count > 0)
            {
                // The first saved entry is the earliest one scheduled. For example, if it was due
                // after 90000 s and 100000 s have passed, the saved notifications are reported.
                if(deltatime > savedNotifications[0].deltaTime)
                {
                    SendEventAfterDelay(savedNotifications, lastVariant,deltatime);

                    // The local variant runs ahead of the stored one. From 2 it becomes 3 here
                    // while 0 is stored, so this pass schedules only times[3], which is 168 h.
                    lastVariant++;
                    NotificationVariant = lastVariant%NOTIFICATIONS_COUNT;//чтобы нотификации не повторялись
                }
            }


            List<NotificationSave> saveNotifications = new List<NotificationSave>();
            for(int i = lastVariant; i < times.Length ; i++)//lastVariant - который отправился последним. отправляем все последующие
            {
                int secondTime = times[i]*SECONDS_HOUR;

                // Index 3 maps to text index 2, because termsCount has only three entries.
                int textIndex = (i==NOTIFICATIONS_COUNT)?NOTIFICATIONS_COUNT-1:i;
                // The integer Random.Range excludes its upper bound, so index runs from 0 to
                // termsCount-1 and selects terms like notification_title_1_2.
                int index = Random.Range(0, termsCount[textIndex]);
                string title = I2.Loc.LocalizationManager.GetTermTranslation("notification_title_"+textIndex+"_"+index);
                string text = I2.Loc.LocalizationManager.GetTermTranslation("notification_text_"+textIndex+"_"+index);

                int id = times[i];
                secondTime += GetCurrentDelta(timeNow, secondTime);
                long millisecondTime = (long)secondTime * 1000;
                LocalNotification.SendNotification(id, millisecondTime, title, text, new Color32(0xff, 0x44, 0x44, 255), true, true, true, "app_icon", null,  "default");

                NotificationSave saveData = new NotificationSave();
                saveData.id = id;
                // The saved delay includes the morning shift, so later comparisons use the real
                // firing delay.
                saveData.deltaTime = secondTime;
                saveData.textID = index;
                saveData.variant = lastVariant;

                saveNotifications.Add(saveData);
            }
            SaveNotificationsList(saveNotifications);
        }

		/// <summary>
		/// Converts the firing moment to a date. If its hour is below deltaHours, it returns the
		/// seconds needed to reach that hour, keeping minutes. For example, 03:40 moves six hours
		/// to 09:40 and returns 21600; 10:15 returns 0.
		/// </summary>
		static int GetCurrentDelta(int curentTime, int deltaNotification)
		{
            System.DateTime dt = EVMETOR.Misc.ConvertFromUnixTimestamp(curentTime + deltaNotification);

			if (dt.Hour < deltaHours)
			{
				System.DateTime dt9 = dt.AddHours(deltaHours - dt.Hour);
				return EVMETOR.Misc.UnixTime(dt9) - EVMETOR.Misc.UnixTime(dt);
			}
			
			return 0;
		}
		
		private void ClearNotification()
		{
            if (!initialized) return;
            LocalNotification.ClearNotifications();
		}

        /// <summary>
        /// pauseStatus false means the app resumed: pending notifications are cleared and
        /// rescheduled from now.
        /// </summary>
        void OnApplicationPause(bool pauseStatus) 
        {
            if(!pauseStatus)//app is running
            {
                ClearNotification();
                SendLocalNotifications();
            }
            else
            {
                isNotificationOpen = false;
            }
        }

        /// <summary>
        /// The first run only stores the firstStart marker and sends nothing. Later runs send an
        /// event when no state is stored or the stored state differs. For example, a stored true
        /// followed by a current false sends notification_enable = false, then stores false.
        /// </summary>
        private void SendEventNotificationPermission(bool notification_enable)
        {
            if(!UserPreferences.instance.prefs.HasKey("notification_enable_firstStart"))
            {
                UserPreferences.instance.prefs.Set("notification_enable_firstStart", true);
                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.prefs.Save();

                return;
            }

            if(!UserPreferences.instance.prefs.HasKey("notification_enable") || UserPreferences.instance.prefs.Get<bool>("notification_enable", true) != notification_enable)
            {
                Hashtable data = new Hashtable();
                data.Add("notification_enable", notification_enable);
                UserPreferences.instance.SetEvent("notification_enable", null, null, null, data);

                UserPreferences.instance.prefs.Set("notification_enable_firstStart", true);
                UserPreferences.instance.prefs.Set("notification_enable", notification_enable);
                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.prefs.Save();
            }
        }

        private void SendEventAfterDelay(List<NotificationSave> listSaved, int variant, int delta)
        {
            // Sending is delayed two seconds, presumably to let notificationIDClicked be set
            // first.
            tweenEvent = Tween.Delay(2, () => { SendEvent(listSaved, variant, delta); }).Start();
        }

        /// <summary>
        /// Reports every saved entry whose delay has elapsed. With 50 hours passed, the 25 h and 48
        /// h entries are sent and the 72 h and 168 h entries are not.
        /// </summary>
        private void SendEvent(List<NotificationSave> listSaved, int variant, int delta)
        {
            Debug.Log("isNotificationOpen = "+ isNotificationOpen +" notificationIDClicked = "+ notificationIDClicked);
            foreach(NotificationSave save in listSaved)
            {
                if(delta >= save.deltaTime)
                {
                    bool used = save.id == notificationIDClicked;
                    Debug.Log("SendEvent = "+ save.id +" == "+used);
                    save.SendEvent(used);
                }
            }
            
        }

        private void ClearNotificationsList()
        {
            if(UserPreferences.instance.prefs.HasKey("saved_notifications"))
            {
                UserPreferences.instance.prefs.DeleteKey("saved_notifications");
                UserPreferences.instance.prefs.dirty = true;
                UserPreferences.instance.Save();
            }
        }

        /// <summary>
        /// Stored as an ArrayList of the Hashtables built by GetHashtable, which
        /// LoadNotificationsList reads back.
        /// </summary>
        private void SaveNotificationsList(List<NotificationSave> listSaveNotifications)
        {
            ArrayList listNotificationsSaved = new ArrayList();
            foreach(NotificationSave notificationSave in listSaveNotifications)
            {
                listNotificationsSaved.Add(notificationSave.GetHashtable());
            }
            UserPreferences.instance.prefs.Set("saved_notifications", listNotificationsSaved);
            UserPreferences.instance.prefs.dirty = true;
            UserPreferences.instance.Save();
        }

        public List<NotificationSave> LoadNotificationsList()
        {
            // A missing key yields an empty list.
            ArrayList listNotificationsSaved = UserPreferences.instance.prefs.Get<ArrayList>("saved_notifications", new ArrayList());
            List<NotificationSave> listSavedNotifications = new List<NotificationSave>();
            foreach(Hashtable htNotificationsSave in listNotificationsSaved)
            {
                listSavedNotifications.Add(new NotificationSave(htNotificationsSave));
            }
            return listSavedNotifications;
        }
	}

    /// <summary>
    /// A scheduled notification's id, text variant, delay in seconds and variant, serialized to a
    /// Hashtable for prefs.
    /// </summary>
    public class NotificationSave
    {
        public int id;
        public int textID;
        public int deltaTime;
        public int variant;
        public bool opened;

        public NotificationSave(){}
        public NotificationSave(Hashtable ht)
        {
            SetHashtable(ht);
        }

        public void SendEvent(bool used)
        {
            // Updates opened only on this instance; the event carries the same flag as
            // notification_open.
            opened = used;
            Hashtable data = new Hashtable();
            data.Add("notification_id", id);
            data.Add("text_id", textID);
            data.Add("notification_open", used);
            data.Add("delta_time", deltaTime);
            data.Add("variant", variant);
            UserPreferences.instance.SetEvent("notification_metric_data", null, null, null, data);
        }

        public Hashtable GetHashtable()
        {
            Hashtable ht = new Hashtable();
            ht.Add("id",id);
            ht.Add("textID",textID);
            ht.Add("deltaTime",deltaTime);
            ht.Add("opened",opened);
            ht.Add("variant",variant);
            return ht;
        }

        public void SetHashtable(Hashtable ht)
        {
            // A missing id or textID reads as -1; missing delays and variants read as 0.
            id = ht.Get<int>("id",-1);
            textID = ht.Get<int>("textID",-1);
            deltaTime = ht.Get<int>("deltaTime",0);
            variant = ht.Get<int>("variant",0);
            opened = ht.Get<bool>("opened",false);
        }
    }
}
