/*
 * Animates the switch on the 3D flip book. If the cover's progress is nonzero, the book opens at
 * the new scene's page index after 0.5 s. Otherwise it flips from the old pages to the new ones,
 * right to left when going forward. Either path ends in the base Process.
 */
using System;
using UnityEngine;

namespace BookPlayer.SceneSwitchEffects {
	public class Flip3DBookEffect : BaseEffect {

		public override bool ObjectsRevealingRequired {
			get {
				return true;
			}
		}

		public override void Process(System.Action onComplete) {
			if (player.flipBook.cover.progress != 0) {
				Tween.Delay(0.5f, delegate() {
					player.flipBook.OpenBook(Array.IndexOf(player.project.pages, newScene), newScene.LeftPage, newScene.RightPage, delegate() {
						base.Process(onComplete);
					});
				}).Start();
			} else {
				player.flipBook.FlipPage(Array.IndexOf(player.project.pages, newScene), direction == SceneSwitch.Direction.Forward ? FlipBook.Cover.FlipSide.right2left : FlipBook.Cover.FlipSide.left2right, oldScene.LeftPage, oldScene.RightPage, newScene.LeftPage, newScene.RightPage, delegate() {
						base.Process(onComplete);
				});
			}
		}
	}
}
