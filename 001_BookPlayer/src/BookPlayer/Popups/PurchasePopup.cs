/*
 * Shows the canvas's purchase object while the popup plays and hides it on stop; both steps are
 * skipped when the canvas has no purchase object.
 */
using UnityEngine;

namespace BookPlayer.Popups {
	public class PurchasePopup : BasePopup {

		public override void PreparePlaying() {
			base.PreparePlaying();
			
			var purchase = scene.player.popupCanvas.purchase;
			if (purchase != null) {
				purchase.gameObject.SetActive(true);
			}
		}
		
		public override void StopPlaying() {
			base.StopPlaying();
			
			var purchase = scene.player.popupCanvas.purchase;
			if (purchase != null) {
				purchase.gameObject.SetActive(false);
			}
		}
	}	
}
