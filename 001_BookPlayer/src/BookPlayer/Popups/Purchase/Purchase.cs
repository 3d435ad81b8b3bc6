/*
 * Shows the current book price when the popup opens. The buy button sets the player's loading flag
 * and requests a coin purchase, whose callback clears the flag and hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.Popups.Purchase
{
    public class Purchase : MonoBehaviour
    {
        public Text coinsText;
        public Player player;

        private void OnEnable()
        {
            coinsText.text = PlayerStoreBinding.instance.GetCurrentBookPrice();
        }

        public void OnBuyButtonTap()
        {
            player.loading = true;
            player.playerStoreBinding.PurchaseBook(PlayerStoreBinding.PurchaseType.Coins, () =>
            {
                player.loading = false;
                player.HidePopup(() => {}, false);
            });
        }
    }
}
