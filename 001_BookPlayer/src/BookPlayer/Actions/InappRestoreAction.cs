/*
 * Requests that the store restore purchases and follows "Success" or "Fail" from the store's
 * callback.
 */
using UnityEngine;

using BookPlayer;

namespace BookPlayer.Actions 
{
	[System.Serializable]
	public class InappRestoreAction : BaseAction
	{
		public InappRestoreAction ()
		{

		}

		public override void Start()
		{
			base.Start();

			System.Action<bool> restoreCallback = delegate(bool success) {
				this.InvokeRelations(success ? "Success" : "Fail");
			};

			player.playerStoreBinding.RestorePurchases(restoreCallback);

			// Complete is called as soon as the request is made, without waiting for the callback.
			Complete();
		}
	}
}
