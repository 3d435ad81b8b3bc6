/*
 * Loads preferences before base.Initialize runs: from app-<uuid> when the data holds a non-empty
 * uuid, otherwise or on a null result from book-player. Saves them when the app pauses, on
 * destroy, or through UnloadSettings.
 */
using UnityEngine;

namespace BookPlayer {
	public class SettingsBehaviour : BaseBehaviour {
		[System.NonSerialized] public Prefs.Data settings;
		
		protected override void Initialize() {
			if (data != null) {
				string uuid = data["uuid"] as string;
				if (!string.IsNullOrEmpty(uuid)) {
					settings = Prefs.Load("app-" + uuid);
				}
			}
			if (settings == null) {
				settings = Prefs.Load("book-player");
			}
			base.Initialize();
		}
		
		protected virtual void UnloadSettings() {
			if (settings != null) {
				settings.Save();
				settings = null;
			}
		}
		
		private void OnApplicationPause(bool paused) {
			if (paused && settings != null) {
				settings.Save();
			} 
		}

		private void OnDestroy() {
			if (settings != null) {
				settings.Save();
			}
		}
	}
}
