/*
 * Keeps the list of app versions reported by the server, caches it in user preferences, and
 * compares the running build against the entries for its platform. LoadVersions fills the list
 * from the cache first and then from the server reply. The reply also overwrites the cache and
 * sets VersionsLoaded. Entries and the running build are both turned into comparable integers by
 * AppVersion.Digits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BookStore {
	/// <summary>
	/// A version entry from the server. It compares as an integer of its first three parts, three
	/// digits each, so "1.2.3" becomes 1002003 and "1.10" (1010000) is above "1.9.5" (1009005); an
	/// unparsable value gives 0.
	/// </summary>
	public class AppVersion {
		public AppVersion(Hashtable ht) {
			SetHashtable(ht);
		}
		public int GetIntVersion() {
			string str = Digits(version);
			int res = 0;
			int.TryParse(str, out res);
			return res;
		}
		public static string Digits(string version) {
			// Appending ".0.0" fills in missing parts, so "2" becomes "002000000". PadLeft never
			// truncates, so a part longer than three digits makes the string longer and shifts the
			// other parts.
			return string.Concat((version + ".0.0").Split('.').Take(3).Select(part => part.PadLeft(3, '0')));
		}
		public void SetHashtable(Hashtable ht) {
			version = ht.Get<string>("version", "0");
			platform = ht.Get<string>("platform", string.Empty);
			deviceId = ht.Get<string>("deviceId", string.Empty);
		}
		public string version;
		public string platform;
		public string deviceId;
	}

	public class AppVersions {
		public AppVersions() {
		}

		private bool versionsLoaded = false;
		private string current_platform = "android";
		/// <summary>
		/// This is recomputed on every read. It uses int.Parse, which throws instead of giving 0
		/// when the digits cannot be parsed.
		/// </summary>
		private static int app_version { get { return int.Parse(AppVersion.Digits(Application.version)); } }
		public bool VersionsLoaded { get { return versionsLoaded; } }

		public List<AppVersion> list = new List<AppVersion>();

		public static int CurrentAppVersion { get { return app_version; } }
		public bool VersionThisOrGreater { get { return CheckVersionThisOrGreater(); } }
		
		public static bool VersionRegistred {
			get {
				// The key includes the numeric version, so each build has its own flag, and a new
				// build starts at false.
				return UserPreferences.instance.prefs.Get<bool>("VersionRegistred"+app_version, false);
			}
			set {
				UserPreferences.instance.prefs.Set("VersionRegistred"+app_version, value);
				UserPreferences.instance.prefs.dirty = true;
				UserPreferences.instance.Save();
			}
		}

		/// <summary>
		/// Загрузка списка версий с сервера
		/// </summary>
		public void LoadVersions() {
			// Cached entries are loaded first so that GetMinVersion has data while the request is
			// pending. They are replaced only when the reply carries a result list.
			LoadSavedVersions();
			AccountManager.instance.SendDataRequestToServer(new string[] { "user/get_versions" }, null, true,
			(object objectData) => {
				Hashtable hash = objectData as Hashtable;
				ArrayList resultObject = hash["result"] as ArrayList;
				if (resultObject == null)
					return;
				SaveVersions(resultObject);
				FillVersions(resultObject);
				versionsLoaded = true;
			}, null);
		}

		private void FillVersions(ArrayList arrayList) {
			list.Clear();
			foreach (Hashtable ht in arrayList) {
				list.Add(new AppVersion(ht));
			}
		}

		private void SaveVersions(ArrayList arrayList) {
			UserPreferences.instance.prefs.Set("AppVersions", arrayList);
			UserPreferences.instance.prefs.dirty = true;
			UserPreferences.instance.Save();
		}

		private void LoadSavedVersions() {
			if(!UserPreferences.instance.prefs.HasKey("AppVersions"))
				return;
			ArrayList data = UserPreferences.instance.prefs.Get<ArrayList>("AppVersions", new ArrayList());
			FillVersions(data);
		}

		/// <summary>
		/// Проверка минимальной версии 
		/// </summary>
		public bool CheckVersionThisOrGreater() {
			int min_version = GetMinVersion();
			// GetMinVersion never returns more than the current version, so this is true only when
			// no entry for the platform is below the running build, including when the list is
			// empty. For example, a running 1.2.0 (1002000) with an android entry 1.1.0 (1001000)
			// gives false.
			return (min_version >= app_version);
		}

		public int GetMinVersion() {
			int min_version = CurrentAppVersion;
			foreach (AppVersion av in list) {
				if(av.platform == current_platform) {
					int v = av.GetIntVersion();
					if(v < min_version)
						min_version = v;
				}
			}
			return min_version;
		}
	}
}
