/*
 * Reads the user's coin balance from UserPreferences and looks up coin prices in the in-app data
 * given to the constructor. Purchases with coins go through AccountManager's receipt check. The
 * constructor starts a balance refresh from the server right away.
 */
using System.Collections;

namespace BookStore {
	public class CoinsManager {
		public CoinsManager(Structure.Data data) {
			this.data = data;
			RefreshCoinsCount((bool res) => {});
		}
		
		Structure.Data data;
		public int CurentCoins {
			get {
				return UserPreferences.instance.Coins;
			}
		}
		public int GetPrice(string id) {
			if(!string.IsNullOrEmpty(id) && data.inApps.ContainsKey(id)) {
				return data.inApps[id].coins;
			}
			// An empty or unknown id has a price of 0.
			return 0;
		}
		
		public void RefreshCoinsCount(System.Action<bool> onComplete) {
			AccountManager.instance.SendDataRequestToServer(new string[] { "user/info" }, null, true,
			(object obj) => {
				Hashtable hash = obj as Hashtable;
				if(hash != null && hash.ContainsKey("result")) {
					Hashtable result = hash["result"] as Hashtable;
					int c = result.Get<int>("coins", 0);
					NDebug.Log("RefreshCoinsCount : "+c);
					UserPreferences.instance.Coins = c;
					if(onComplete != null) onComplete(true);
				} else {
					// onComplete gets true whenever the request succeeds, even when the reply has
					// no result. Only the error callback passes false.
					if(onComplete != null) onComplete(true);
				}
			},(string error) => {
				NDebug.Log("RefreshCoinsCount false");
				if(onComplete != null) onComplete(false);
			});
		}
		
		public void BuyBookByCoins(string inapID, System.Action<bool> onComplete) {
			NDebug.Log("ByBookByCoins : "+inapID);
			AccountManager.instance.CheckReceipt(null, inapID, delegate (bool isSuccess, bool isChecked, int receiptId) {
				if(onComplete != null) onComplete(isSuccess);
				NDebug.Log("isSuccess : "+isSuccess+" isChecked : "+isChecked+" receiptId : "+receiptId);
			}, true, true);
		}
    }
}
