/*
 * Starts a store purchase for key and follows the "Success" or "Fail" relations when the store
 * reports back.
 */
using UnityEngine;
using System.Collections;

using BookPlayer;

namespace BookPlayer.Actions 
{
	[System.Serializable]
	public class InappPurchaseAction : BaseAction
	{
		private string key;

		public InappPurchaseAction ()
		{

		}
		
		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);

			key = data.Get<string>("key", string.Empty);
		}
		
		public override void Start()
		{
			base.Start();
			
			// Start does not call Complete; this callback only invokes relations.
			System.Action<bool> recieveCallback = delegate(bool success) {
				this.InvokeRelations(success ? "Success" : "Fail");
			};

			player.playerStoreBinding.Purchase(key, recieveCallback);
		}
	}
}
