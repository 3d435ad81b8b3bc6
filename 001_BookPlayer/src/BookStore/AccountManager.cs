using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using BookStore.EVMETOR;
using GALNOTIA;

namespace BookStore
{
	// The client of the store server's account: device registration, sign-in, coins and receipts,
	// bonuses, book links, ratings, favourites, analytics events and logs. It is the one writer of
	// the user's id, key, sign-in state and server time.
	//
	// Every request is one JSON POST to <store root>/api:
	//   {"user_id": ..., "key": ..., "calls": [{"method": "user/info", "params": {...}}, ...]}
	// and the answer holds one entry a call, in order, and the server's clock in Unix seconds:
	//   {"time": ..., "results": [{"result": ...} or {"error": {"code": -32005, "message": "..."}}]}
	// An error reaches the callers as "<message> (<code>)"; a failed connection as "connection_error".
	public class AccountManager : MonoBehaviour
	{
		public static AccountManager instance;

		public string platform = "android";
		public float eventsSyncInterval = 60f;

		[NonSerialized] public AppVersions appVersions = new AppVersions();
		[NonSerialized] public UserPreferences userPreferences;

		bool syncingEvents;

		// The user's group in the server's VAT price test ("a" sees prices as the store gives them).
		public string TestABNds
		{
			get { return userPreferences.prefs.Get<string>("test_ab_nds", string.Empty); }
		}

		string ApiUrl
		{
			get { return ScenesManager.instance.Url + "/" + ScenesManager.instance.storeName + "/api"; }
		}

		void Awake()
		{
			instance = this;
			userPreferences = UserPreferences.instance;
		}

		IEnumerator Start()
		{
			while (true)
			{
				yield return new WaitForSeconds(eventsSyncInterval);
				SyncEvents();
			}
		}

		void OnApplicationPause(bool paused)
		{
			if (paused)
				SyncEvents();
		}

		// Registers the device when it has no user yet, carries an old install's coins and books
		// over once, then loads the versions and the user's data and sends the queued events.
		public void Initialize(Action<bool> onComplete)
		{
			if (!string.IsNullOrEmpty(userPreferences.UserID))
			{
				AfterRegistration(onComplete);
				return;
			}
			var query = new Hashtable().AddValues("device_id", userPreferences.GetDeviceID(), "platform", platform, "version", Application.version, "os", userPreferences.OperationSystemInfo);
			SendDataRequestToServer(new[] { "user/register" }, new[] { query }, false, data =>
			{
				var result = (data as Hashtable).Get<Hashtable>("result");
				SetUser(result);
				userPreferences.prefs.Set("test_ab_nds", result.Get<string>("test_ab", string.Empty));
				userPreferences.isSignedIn = false;
				userPreferences.Save();
				userPreferences.metricEvents.Mobile_Register(BookStorePrefs.Instance.HasKey("userIntId"));
				AfterRegistration(onComplete);
			}, error => onComplete(false));
		}

		void AfterRegistration(Action<bool> onComplete)
		{
			MigrateOldBookstore(() =>
			{
				appVersions.LoadVersions();
				GetAllData(success =>
				{
					SyncEvents();
					onComplete(success);
				});
			});
		}

		// An install of the old store keeps its user id, coins and books in PlayerPrefs and the
		// encrypted books.xml: they are read once and handed to the server, which credits them.
		void MigrateOldBookstore(Action onComplete)
		{
			if (userPreferences.UserM4Updated || !BookStorePrefs.Instance.HasKey("userIntId"))
			{
				onComplete();
				return;
			}
			UserDataM4.LoadCoinsBooks();
			var query = new Hashtable().AddValues("old_user_id", UserDataM4.UserID, "coins", UserDataM4.UserCoins, "spent_coins", UserDataM4.SpentCoins, "books", new ArrayList(UserDataM4.listBooksWithNewID));
			SendDataRequestToServer(new[] { "user/migrate" }, new[] { query }, true, data =>
			{
				userPreferences.UserM4Updated = true;
				onComplete();
			}, error => onComplete());
		}

		void SetUser(Hashtable result)
		{
			userPreferences.UserID = result.Get<string>("user_id");
			userPreferences.userKey = result.Get<string>("key");
		}

		// One call a method, params[i] its parameters (null: none); withAuth sends the user's id
		// and key. One method gives its entry ({"result": ...}), several the list of entries.
		public void SendDataRequestToServer(string[] methods, Hashtable[] parameters, bool withAuth, Action<object> onSuccess, Action<string> onError)
		{
			StartCoroutine(Post(methods, parameters, withAuth, answer =>
			{
				if (answer.ContainsKey("time"))
					userPreferences.ServerTime = answer.Get<double>("time");
				var results = answer.Get<ArrayList>("results", new ArrayList());
				foreach (Hashtable entry in results)
					if (entry.ContainsKey("error"))
					{
						if (onError != null)
							onError(ErrorText(entry.Get<Hashtable>("error")));
						return;
					}
				if (onSuccess != null)
					onSuccess(results.Count == 1 ? results[0] : results);
			}, onError));
		}

		IEnumerator Post(string[] methods, Hashtable[] parameters, bool withAuth, Action<Hashtable> onAnswer, Action<string> onError)
		{
			var calls = new ArrayList();
			for (int i = 0; i < methods.Length; i++)
				calls.Add(new Hashtable().AddValues("method", methods[i], "params", (parameters != null && i < parameters.Length ? parameters[i] : null) ?? new Hashtable()));
			var body = new Hashtable().AddValue("calls", calls);
			if (withAuth)
				body.AddValues("user_id", userPreferences.UserID, "key", userPreferences.userKey);
			var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
			var www = new WWW(ApiUrl, Encoding.UTF8.GetBytes(JSON.JsonEncode(body)), headers);
			yield return www;
			var answer = www.error == null ? JSON.JsonDecode(www.text) as Hashtable : null;
			if (answer != null)
				onAnswer(answer);
			else if (onError != null)
				onError("connection_error: " + www.error);
		}

		static string ErrorText(Hashtable error)
		{
			return error.Get<string>("message", string.Empty) + " (" + error.GetInt("code") + ")";
		}

		// Reloads the user's coins and the state of each book (purchased, free, expiry, rating,
		// favourite) into the catalogue.
		public void GetAllData(Action<bool> onComplete)
		{
			SendDataRequestToServer(new[] { "user/data" }, null, true, data =>
			{
				var result = (data as Hashtable).Get<Hashtable>("result");
				userPreferences.Coins = result.GetInt("coins");
				if (ScenesManager.instance.data != null)
					ScenesManager.instance.data.UpdateBooksData(result.Get<ArrayList>("books"));
				userPreferences.Save();
				if (onComplete != null)
					onComplete(true);
			}, error =>
			{
				if (onComplete != null)
					onComplete(false);
			});
		}

		// A store receipt (its Payload) for productId, or with no receipt a purchase of productId
		// with the user's coins. Answers (isSuccess, isChecked: the server judged it, receiptId).
		public void CheckReceipt(string receipt, string productId, Action<bool, bool, int> onComplete, bool checkUser = true, bool getAllData = false)
		{
			Action send = () => SendDataRequestToServer(new[] { "purchase/check" }, new[] { new Hashtable().AddValues("receipt", receipt, "product", productId) }, true, data =>
			{
				int receiptId = (data as Hashtable).Get<Hashtable>("result").GetInt("receipt_id");
				if (getAllData)
					GetAllData(success => onComplete(true, true, receiptId));
				else
					onComplete(true, true, receiptId);
			}, error => onComplete(false, !error.StartsWith("connection_error"), 0));

			if (checkUser && string.IsNullOrEmpty(userPreferences.UserID))
				Initialize(success =>
				{
					if (success)
						send();
					else
						onComplete(false, false, 0);
				});
			else
				send();
		}

		// Answers the JSON text {"link": ...} of the book's zip, or the error text.
		public void GetBookLink(string key, Action<string, bool> onComplete)
		{
			SendDataRequestToServer(new[] { "book/link" }, new[] { new Hashtable().AddValue("key", key) }, true,
				data => onComplete(JSON.JsonEncode((data as Hashtable)["result"]), true),
				error => onComplete(error, false));
		}

		public void SignIn(string email, string password, Action<string, bool> onComplete)
		{
			SendDataRequestToServer(new[] { "user/sign_in" }, new[] { new Hashtable().AddValues("email", email, "password", password) }, true, data =>
			{
				SetUser((data as Hashtable).Get<Hashtable>("result"));
				SignedIn(email);
				GetAllData(success => onComplete(string.Empty, true));
			}, error => onComplete(error, false));
		}

		public void SignUp(string email, string password, Action<string, bool> onComplete)
		{
			SendDataRequestToServer(new[] { "user/sign_up" }, new[] { new Hashtable().AddValues("email", email, "password", password) }, true, data =>
			{
				SignedIn(email);
				onComplete(string.Empty, true);
			}, error => onComplete(error, false));
		}

		void SignedIn(string email)
		{
			userPreferences.isSignedIn = true;
			userPreferences.UserEmail = email;
			userPreferences.Save();
		}

		public void ForgotPassword(string email, Action<string, bool> onComplete)
		{
			SendDataRequestToServer(new[] { "user/forgot_password" }, new[] { new Hashtable().AddValue("email", email) }, true,
				data => onComplete(string.Empty, true), error => onComplete(error, false));
		}

		public bool IsValidEmail(string email)
		{
			return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		public void RateBook(string key, int rate, Action<bool> onComplete)
		{
			SendDataRequestToServer(new[] { "book/rate" }, new[] { new Hashtable().AddValues("key", key, "rate", rate) }, true,
				data => { if (onComplete != null) onComplete(true); }, error => { if (onComplete != null) onComplete(false); });
		}

		public void SetFavorite(string key, bool favorite, Action<bool> onComplete)
		{
			SendDataRequestToServer(new[] { "book/favorite" }, new[] { new Hashtable().AddValues("key", key, "favorite", favorite) }, true,
				data => { if (onComplete != null) onComplete(true); }, error => { if (onComplete != null) onComplete(false); });
		}

		// The rate dialog after the user has come back from a book, until the app is rated, at
		// most three times and never over another window.
		public void ShowNativeRateInAvailable()
		{
			if (Preferences.instance.RateUs || !userPreferences.isStartFromBook || userPreferences.rateShowCount >= 3
				|| WindowsController.instance == null || WindowBase.windowIsActive || BasePopupM4.windowIsActive)
				return;
			userPreferences.rateShowCount++;
			WindowsController.instance.ratePopup.Show();
		}

		// Log lines go out as they come, without touching the server time, so sending them logs
		// nothing itself.
		public void LogDebug(Hashtable[] logs)
		{
			var query = new Hashtable().AddValue("logs", new ArrayList(logs));
			StartCoroutine(Post(new[] { "debug/log" }, new[] { query }, true, answer => { }, null));
		}

		// Sends the queued analytics events in one batch; the sent ones leave the queue once the
		// server has them.
		public void SyncEvents()
		{
			if (syncingEvents || string.IsNullOrEmpty(userPreferences.UserID))
				return;
			var events = new Hashtable(userPreferences.GetSyncEvents());
			if (events.Count == 0)
				return;
			syncingEvents = true;
			var query = new Hashtable().AddValue("events", new ArrayList(events.Values));
			StartCoroutine(Post(new[] { "events/add" }, new[] { query }, true, answer =>
			{
				syncingEvents = false;
				var results = answer.Get<ArrayList>("results");
				if (results != null && results.Count == 1 && !(results[0] as Hashtable).ContainsKey("error"))
					userPreferences.RemoveSyncedEvents(events);
			}, error => syncingEvents = false));
		}
	}
}
