/*
 * Asks the store binding whether the item under key is purchased, follows the "Yes" or "No"
 * relations, then completes at once.
 */
using UnityEngine;
using System.Collections;

using BookPlayer;

namespace BookPlayer.Actions 
{
	[System.Serializable]
	public class InappIsPurchasedAction : BaseAction
	{
		private string key;

		public InappIsPurchasedAction ()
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

			// A missing key is checked as an empty string.
			this.InvokeRelations(player.playerStoreBinding.IsPurchased(key) ? "Yes" : "No");

			Complete();
		}
	}
}
