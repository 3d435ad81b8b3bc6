/*
 * Base behaviour for a scene's popup: lifecycle hooks that subclasses override, shared completion
 * handling, and audio-key lookup from scene data. Subclasses pass PopupComplete to their minigame
 * as its finish callback.
 */
using System;
using System.Collections;
using BookPlayer.Actions;
using UnityEngine;

namespace BookPlayer.Popups {
	public class BasePopup : MonoBehaviour {

		[System.NonSerialized] public Scene scene;

		public const int POPUP_RENDER_ORDER = 6;
		
		public virtual void Initialize() {
		}

		public virtual void Reset()	{
		}
		
		public virtual void PreparePlaying() {
		}
			
		public virtual void StartPlaying() {
		}
		
		public virtual void StopPlaying() {
		}

		public virtual void UpdateRenderOrder(int sortingOrder) {
		}
		
		/// <summary>
		/// Hands completion to the first active CustomCompleteAction in the scene; if there is
		/// none, the player hides the popup with an empty callback.
		/// </summary>
		protected virtual void PopupComplete() {
			CustomCompleteAction action = null;
			foreach (var a in scene.allSceneActions) {
				if (a is CustomCompleteAction customCompleteAction) {
					if (customCompleteAction.isActive) {
						action = customCompleteAction;
						break;
					}
				}
			}

			if (action == null) {
				scene.player.HidePopup(() => {}, true);
			} else {
				action.Complete();
			}
		}

		/// <summary>
		/// A string is used as is. A Hashtable maps locales to keys, so {en: a, default: b} with
		/// locale fr gives b, because a missing or empty locale entry falls back to default. Any
		/// other type gives null.
		/// </summary>
		protected string GetAudioKey(object o) {
			if (o == null) {
				return null;
			} else if (o is string) {
				return (string) o;
			} else if (o is Hashtable) {
				Hashtable d = (Hashtable) o;
				string r = d[scene.player.locale] as string;
				if (!string.IsNullOrEmpty(r)) {
					return r;
				}

				return d["default"] as string;
			}

			return null;
		}
	}
}
