/*
 * Drives a ScreenFlip found in the scene through the switch. PreProcess has it prepare a forward
 * flip, or a backward one using the new scene's render camera when there is one, before the base
 * PreProcess. Process flips after 0.1 s, passing whether an old scene exists. PostProcess lets the
 * flip finish, then runs the base PostProcess.
 */
using BookPlayer.UI;
using UnityEngine;

namespace BookPlayer.SceneSwitchEffects {
	public class ScreenFlipEffect : BaseEffect {

		private ScreenFlip screenFlip;
		
		public override void PreProcess(System.Action onComplete) {
			// Without a ScreenFlip in the scene no flip is prepared and the switch proceeds
			// directly.
			screenFlip = FindObjectOfType<ScreenFlip>();
			if (screenFlip != null) {
				if (direction == SceneSwitch.Direction.Forward) {
					screenFlip.PrepareForward(delegate() {
						base.PreProcess(onComplete);
					});
				} else {
					if (newScene != null && newScene.sceneCamera != null) {
						screenFlip.PrepareBackward(newScene.sceneCamera.renderCamera, delegate() {
							base.PreProcess(onComplete);
						});
					} else {
						screenFlip.PrepareBackward(null, delegate() {
							base.PreProcess(onComplete);
						});
					}
				}
			} else {
				base.PreProcess(onComplete);
			}
		}

		public override void PostProcess(System.Action onComplete) {
			if (screenFlip != null) {
				screenFlip.PostFlip();
			}
			base.PostProcess(onComplete);
		}
		
		/// <summary>
		/// Unlike the base, this leaves the flip book's visibility alone. onComplete comes from the
		/// flip, or at once when there is no ScreenFlip.
		/// </summary>
		public override void Process(System.Action onComplete) {
			if (player.flipBook != null) {
				player.flipBook.cover.progress = 0;
				player.flipBook.SetLeftPage(newScene.LeftPage);
				player.flipBook.SetRightPage(newScene.RightPage);
			}
			if (screenFlip != null) {
				Tween.Delay(0.1f, delegate() {
					if (direction == SceneSwitch.Direction.Forward) {
						screenFlip.FlipForward(onComplete, oldScene != null);
					} else {
						screenFlip.FlipBackward(onComplete, oldScene != null);
					}
				}).Start();	
			} else {
				onComplete();
			}
		}
	}
}
