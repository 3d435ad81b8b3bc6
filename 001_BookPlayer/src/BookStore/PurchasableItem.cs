/*
 * Represents one coin pack in the shop. On enable it shows its badges, the coin amount from the
 * store data, and a price taken from the billing product. Its buy action logs a click, checks the
 * connection and a parental gate, and then starts a billing purchase whose success marks the user
 * as a buyer.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.Purchasing;

namespace BookStore
{
    public class PurchasableItem : MonoBehaviour
    {
        public bool takeInAd = true;
        public GameObject goPopular;
        public GameObject goProfitably;
        public Text coinsText;
        public Text priceText;
        public string inapID;
        public string InapID
        {
            get
            {
                // Whitespace around the serialized id is ignored in every lookup that uses this
                // property.
                return inapID.Trim();
            }
        }

        public bool isPopular;
        public bool isProfitably;

        void OnEnable()
        {
            goPopular.gameObject.SetActive(isPopular);
            goProfitably.gameObject.SetActive(isProfitably);
            RefreshCost();
        }

        public void RefreshCost()
        {
            // The coins text is set only when the store data knows this id; otherwise it keeps its
            // previous value.
            if (BookStore.instance.data.inApps.ContainsKey(InapID))
            {
                coinsText.text = BookStore.instance.data.inApps[InapID].coins.ToString();
            }

            var product = Billing.instance.GetProduct(InapID);
            // The translated buy_coins text stays in place when billing has no product for this
            // id.
            priceText.text = LocalizationManager.GetTermTranslation("buy_coins");
            if (product != null)
            {
                // For RUB prices, unless TestABNds equals "a" after lowering case and trimming,
                // the price is raised by 18 percent, rounded up to two decimals and shown with the
                // suffix p. Example: 99 gives CeilToInt(11682) / 100 = 116.82.
                if (product.metadata.isoCurrencyCode == "RUB" && AccountManager.instance.TestABNds.ToLower().Trim() != "a")
                {
                    var price = (float)product.metadata.localizedPrice;
                    price = Mathf.CeilToInt(price * 118f) / 100f;
                    priceText.text = price.ToString("F") + " p.";
                }
                else
                {
                    // Other prices use the store's localized string with ",00" removed, so "99,00"
                    // becomes "99".
                    priceText.text = product.metadata.localizedPriceString.Replace(",00", string.Empty);
                }
            }
        }

        public void BuyCoins()
        {
            // The click event is sent before any check, so it is logged even when offline or when
            // the gate is failed.
            UserPreferences.instance.SetEvent("inap/click", eventParams: new System.Collections.Hashtable().AddValue("InapID", InapID));
            if (!EVMETOR.Misc.InternetAvailable())
            {
                EVMETOR.WindowsController.ShowConnectionError(() =>
                    { // ТРАЙ
                    }
                , () =>
                    { // КОНТИНЬЮ
                    });
            }
            else if (string.IsNullOrEmpty(InapID))
            {
            }
            else
            {
                // The purchase starts only after the parental gate passes. The failure and cancel
                // callbacks only log.
                EVMETOR.WindowsController.ShowParenGate((res) =>
                    {
                        if (res)
                        {
                            Billing.instance.Purchase(
                                InapID,
                                () =>
                                { // Success !!!
                                    // takeInAd decides whether the ad helper is also told that the
                                    // user has bought something.
                                    if (takeInAd)
                                    {
                                        AD.ADManager.instance.adHelper.IsBuyingUser = true;
                                    }
                                    UserPreferences.instance.IsBuyingUser = true;
                                    NDebug.Log("inapp: SUCCESS");
                                    UserPreferences.instance.metricEvents.BuyCoins(InapID);
                                },
                                () =>
                                { // Failed !!!
                                    NDebug.Log("inapp: FAILED");
                                },
                                () =>
                                { // Canceled !!!
                                    NDebug.Log("inapp: CANCELED");
                                }
                            );
                        }
                    });
            }
        }
    }
}
