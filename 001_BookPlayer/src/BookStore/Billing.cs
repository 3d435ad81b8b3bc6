/*
 * Wraps Unity IAP as a scene-wide singleton. Init turns the shared in-app catalog into product
 * definitions keyed by platform-specific store ids and starts store initialization. The
 * OnInitialized callback then fills availableInApps with localized prices and starts restore and
 * receipt checks for the current platform. Purchase runs one purchase at a time, guarded by the
 * processing flag and the processing screen, and the store answers through ProcessPurchase or
 * OnPurchaseFailed. A bought product's receipt goes to AccountManager.CheckReceipt before the
 * stored success or fail callback runs, and ProcessingDone resets the shared purchase state. Until
 * initialization succeeds, Purchase, GetProduct and RestorePurchases only report failure or return
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using BookStore;
using System.Linq;
using BookStore.Structure;

namespace BookStore
{
    public class Billing : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Set in Awake, so the last Billing to wake is the one other code reaches.
        /// </summary>
        public static Billing instance;

        /// <summary>
        /// On Android, true picks each entry's amazonId and the Amazon user id event; false picks
        /// googleplayId and the Google Play receipt refresh.
        /// </summary>
        public bool isAmazon;
        /// <summary>
        /// Only with isAmazon on Android: Init writes the product list as the Amazon sandbox JSON.
        /// </summary>
        public bool isSandbox;

        public string amazonUserId;
        /// <summary>
        /// Null until OnInitialized, which fills it with only the catalog entries the store
        /// returned, prices included.
        /// </summary>
        [NonSerialized]
        public InAppPurchase[] availableInApps;

        /// <summary>
        /// Set together with m_StoreExtensionProvider in OnInitialized; IsInitialized checks these
        /// two rather than the initialized flag.
        /// </summary>
        IStoreController controller;
        IExtensionProvider m_StoreExtensionProvider;
        private IStoreController m_Controller;
        /// <summary>
        /// Set in OnInitialized and used by OnPromotionalPurchase to resume a held promotional
        /// purchase.
        /// </summary>
        private IAppleExtensions m_AppleExtensions;

        /// <summary>
        /// Callbacks of the current Purchase call; ProcessingDone clears the success and fail ones.
        /// </summary>
        private Action onPurchaseSuccess;
        private Action onPurchaseFail;
        private Action onPurchaseCancel;

        private bool initialized;
        /// <summary>
        /// Blocks a second Init while one runs; OnInitializeFailed and the empty-catalog branch
        /// clear it so Init can run again.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// True from the start of a purchase until ProcessingDone; while set, Purchase fails at
        /// once and GetProduct returns null.
        /// </summary>
        private bool processing;

        void Awake()
        {
            instance = this;
        }

        public void Init()
        {
            if (initialized || initializing)
                return;
            initializing = true;

            if (ScenesManager.instance.data.inApps == null) {
                return;
            }
            var config = new List<ProductDefinition>();
            HashSet<string> ids = new HashSet<string>();
            // Each entry's store id depends on the platform; any platform other than Android and
            // iPhone, the editor included, uses the generic id.
            foreach (KeyValuePair<string, InAppPurchase> product in ScenesManager.instance.data.inApps)
            {
                InAppPurchase inApp = product.Value;
                string id = inApp.id;

                if (Application.platform == RuntimePlatform.Android) {
                    id = isAmazon ? inApp.amazonId : inApp.googleplayId;
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    id = inApp.iosId;
                }

                // Empty ids and repeated store ids are skipped and the first entry wins: two
                // entries whose googleplayId is "x" give one Google Play product, defined with the
                // first entry's id.
                if (!string.IsNullOrEmpty(id) && !ids.Contains(id))
                {
                    ids.Add(id);

                    // Any type text other than these two, null included, gives NonConsumable.
                    ProductType type = ProductType.NonConsumable;
                    if (inApp.type == "consumable")
                        type = ProductType.Consumable;
                    else if (inApp.type == "subscription")
                        type = ProductType.Subscription;

                    // The generic catalog id is the product id that OnInitialized and Purchase
                    // look up; the platform id is what the store sees.
                    config.Add(new ProductDefinition(inApp.id, id, type));
                }
            }

            // With no product to register the store is never initialized, and clearing
            // initializing lets a later Init try again.
            if (config.Count > 0)
            {
                var module = StandardPurchasingModule.Instance();
                ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
                builder.AddProducts(config);

                // Promotional purchases started from the App Store are held and handed to
                // OnPromotionalPurchase instead of completing at once.
                builder.Configure<IAppleConfiguration>().SetApplePromotionalPurchaseInterceptorCallback(OnPromotionalPurchase);

                if (Application.platform == RuntimePlatform.Android && isAmazon && isSandbox) {
                    builder.Configure<IAmazonConfiguration>().WriteSandboxJSON(builder.products);
                }
                // The store answers asynchronously with OnInitialized or OnInitializeFailed.
                UnityPurchasing.Initialize(this, builder);
            }
            else {
                initializing = false;
            }
        }

        void OnPromotionalPurchase(Product item) {
            Debug.Log("Attempted promotional purchase: " + item.definition.id);
            // The held purchase resumes only when the parent gate reports success; otherwise
            // nothing here resumes it.
            ScenesManager.instance.parentGate.Show((success) => {
                if (success)
                    m_AppleExtensions.ContinuePromotionalPurchases();
            });
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.m_StoreExtensionProvider = extensions;

            List<InAppPurchase> inApps = new List<InAppPurchase>();

            foreach (KeyValuePair<string, InAppPurchase> inApp in ScenesManager.instance.data.inApps)
            {
                InAppPurchase result = inApp.Value;

                // Lookup uses the generic id; entries Init skipped for an empty or repeated store
                // id return null and are left out of availableInApps.
                Product product = controller.products.WithID(result.id);
                if (product == null)
                    continue;

                result.localizedPriceString = product.metadata.localizedPriceString;
                result.localizedPrice = product.metadata.localizedPrice;
                inApps.Add(result);
            }

            m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
            availableInApps = inApps.ToArray();

			initializing = false;
            initialized = true;

			Debug.Log("Billing initialization successfully!");

            // RestorePurchases reports success only on iPhone or OSX, so the receipt check runs
            // here only after a successful Apple restore.
            RestorePurchases(success => {
                if (success) {
                    CheckAppleReceipt();
                }
            });

            // On Google Play the stored receipts are re-checked; on Amazon the store's user id is
            // sent as an event.
            if (Application.platform == RuntimePlatform.Android) {
                if (!isAmazon) {
                    RefreshGooglePlayPurchases();
                }
                else {
                    amazonUserId = extensions.GetExtension<IAmazonExtensions>().amazonUserId;
                    UserPreferences.instance.SendEvent("amazonUserId", new Hashtable().AddValues("id", amazonUserId));
                }
            }
        }

        /// <summary>
        /// Calls onComplete exactly once on every branch, at once when not on iPhone.
        /// </summary>
        public void CheckAppleReceipt(Action onComplete = null) {
            if (Application.platform != RuntimePlatform.IPhonePlayer) {
                if (onComplete != null)
                    onComplete();
                return;
            }

            var module = StandardPurchasingModule.Instance();
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
            var appleConfig = builder.Configure<IAppleConfiguration>();
            var receipt = appleConfig.appReceipt;

            NDebug.Log("UserID" + AccountManager.instance.userPreferences.UserID);
            string buyAllProductId = "com.alsanix.book.buyall.restore";
            string buyAllReceipt = string.Empty;
            // buyAllReceipt gets this product's generic id only when the store lists it as
            // available and holding a receipt; otherwise it stays empty.
            var product = controller.products.WithID(buyAllProductId);
            if (product != null && product.availableToPurchase && product.hasReceipt)
            {
                buyAllReceipt = product.definition.id;
            }

            // On success all account data is reloaded before onComplete; on failure onComplete
            // runs without a reload.
            AccountManager.instance.CheckReceipt(receipt, buyAllReceipt, (isSuccess, isChecked, receiptId) => {
                if (isSuccess) {
                    AccountManager.instance.GetAllData(success => {
                        if (onComplete != null)
                            onComplete();
                    });
                }
                else {
                    if (onComplete != null)
                        onComplete();
                }
            }, checkUser: false);
        }

        public void RefreshGooglePlayPurchases() {
            if (Application.platform != RuntimePlatform.Android)
                return;

            Product[] products = controller.products.all;
            // All callbacks share this one local, which counts checks still outstanding. With
            // three receipted products it is 3 after the loop and the third answer brings it to 0
            // and triggers one reload; with none, no check and no reload happen.
            int counter = 0;

            for (int i = 0; i < products.Length; i++) {
                if (products[i] != null && products[i].hasReceipt) {
                    counter++;
                    // The Unity IAP receipt is a JSON wrapper whose Payload field carries the
                    // store's own receipt data.
                    Hashtable receipt = (Hashtable)JSON.JsonDecode(products[i].receipt);
                    AccountManager.instance.CheckReceipt(receipt["Payload"] as string, products[i].definition.id, (isSuccess, isChecked, receiptId) => {
                        counter--;
                        if (counter == 0) {
                            AccountManager.instance.GetAllData(success => { });
                        }
                    }, checkUser: false);
                }
            }
        }

        /// <summary>
        /// onComplete gets the refreshed receipt, or null when not on iPhone or when the refresh
        /// fails.
        /// </summary>
        public void RefreshAppleReceipts(Action<string> onComplete = null) {
            if (Application.platform != RuntimePlatform.IPhonePlayer) {
                if (onComplete != null)
                    onComplete(null);
                return;
            }

            var extension = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            extension.RefreshAppReceipt((receipt) => {
                if (onComplete != null)
                    onComplete(receipt);
            }, () => {
                if (onComplete != null)
                    onComplete(null);
            });
        }

        /// <summary>
        /// initialized stays false, so Purchase and GetProduct keep refusing until a later Init
        /// succeeds.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("Billing initialization failed cause: " + error);
            initializing = false;
        }

        /// <summary>
        /// A user cancel runs the cancel callback; every other reason, including the two
        /// ProcessPurchasedProduct passes after a failed check, runs the fail callback.
        /// ProcessingDone then ends the purchase.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            if (p == PurchaseFailureReason.UserCancelled)
            {
                if (onPurchaseCancel != null) {
                    onPurchaseCancel();
                }
            }
            else
            {
                if (onPurchaseFail != null) {
                    onPurchaseFail();
                }
            }
            ProcessingDone();
        }

        /// <summary>
        /// Reads the Apple configuration's canMakePayments through a fresh configuration builder.
        /// </summary>
        public bool CanMakePayments()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            var canMakePayments = builder.Configure<IAppleConfiguration>().canMakePayments;

            return canMakePayments;
        }

        /// <summary>
        /// Returning Pending leaves the transaction open; ProcessPurchasedProduct confirms it only
        /// after the receipt check answers.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            UserPreferences.instance.metricEvents.BuyCoinsLog(e.purchasedProduct.definition.id, "ProcessingResult", e.purchasedProduct.definition.storeSpecificId);
            ProcessPurchasedProduct(e.purchasedProduct);
            return PurchaseProcessingResult.Pending;
        }

        private void ProcessPurchasedProduct(Product product)
        {
            NDebug.Log(product.metadata.localizedTitle, product.receipt, product.transactionID);

            // Decodes the JSON receipt wrapper so only its Payload goes to the check.
            Hashtable receiptData = (Hashtable)JSON.JsonDecode(product.receipt);
            UserPreferences.instance.metricEvents.BuyCoinsLog(product.definition.id, "ProcessPurchasedProductBegin", product.definition.storeSpecificId);
            AccountManager.instance.CheckReceipt(receiptData["Payload"] as string, product.definition.id, (isSuccess, isChecked, receiptId) => {
                if (isSuccess)
                {
                    UserPreferences.instance.metricEvents.BuyCoinsLog(product.definition.id, "ProcessPurchasedProductSuccess", product.definition.storeSpecificId);

                    if (onPurchaseSuccess != null)
                        onPurchaseSuccess();

                    // The coin display is refreshed only while the store screen exists.
                    if (BookStore.instance != null)
                    {
                        BookStore.instance.booksM4View.RefreshCoins(true, null);
                    }
                    ProcessingDone();
                }
                else
                {
                    UserPreferences.instance.metricEvents.BuyCoinsLog(product.definition.id, "ProcessPurchasedProductFailure", product.definition.storeSpecificId);

                    // isChecked picks the failure reason: true gives SignatureInvalid, false
                    // PurchasingUnavailable.
                    if (isChecked) {
                        OnPurchaseFailed(product, PurchaseFailureReason.SignatureInvalid);
                    }
                    else {
                        OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                    }
                }
                // Runs after success and failure alike, so the store transaction is finished once
                // the check answers.
                controller.ConfirmPendingPurchase(product);
            }, true);
        }

        /// <summary>
        /// Returns null while uninitialized, during a purchase, or when the generic id is not
        /// registered.
        /// </summary>
        public Product GetProduct(string purchasableId)
        {
            if (!initialized || processing)
                return null;

            Product p = controller.products.WithID(purchasableId);

            return p;
        }

        public void Purchase(string purchasableId, Action onSuccess, Action onFail, Action onCancel)
        {
            NDebug.Log("Purchase: " + purchasableId);
            NDebug.Log("initialized: " + initialized + " / processing: " + processing);
            // Fails without touching the processing flag, so a running purchase keeps its own
            // callbacks.
            if (!initialized || processing) {
                if (onFail != null)
                    onFail();
                return;
            }

            Product p = controller.products.WithID(purchasableId);

            if (p == null) {
                NDebug.LogError("Product with id " + purchasableId + " not found!");
                // An unknown id fails, as a purchase that cannot start does.
                if (onFail != null)
                    onFail();
                return;
            }

            string storeSpecificId = null;
            storeSpecificId = p.definition.storeSpecificId;
            UserPreferences.instance.metricEvents.BuyCoinsLog(purchasableId, "beginPurchase", storeSpecificId);

            Debug.Log("===>" + p.transactionID);
            Debug.Log("===>product.definition.id : " + p.definition.id);

            if (p.availableToPurchase)
            {
                processing = true;
                ScenesManager.instance.processingScreen.Show();

                // An Android non-consumable that already holds a receipt skips a new store
                // purchase and goes straight to the receipt check.
                if (p.hasReceipt && p.definition.type == ProductType.NonConsumable && Application.platform == RuntimePlatform.Android)
                {
                    ProcessPurchasedProduct(p);
                }
                else
                {
                    controller.InitiatePurchase(p);
                    // Stored for ProcessPurchase and OnPurchaseFailed, which answer after the
                    // store flow.
                    onPurchaseSuccess = onSuccess;
                    onPurchaseFail = onFail;
                    onPurchaseCancel = onCancel;

                    // In the editor, success is reported at once and processing ends without
                    // waiting for the store.
                    if (Application.isEditor)
                    {
                        if (onSuccess != null)
                            onSuccess();
                        ProcessingDone();
                    }
                }
            }
            else
            {
                // An unavailable product fails without ever setting processing or showing the
                // processing screen.
                NDebug.LogError("Product with id " + purchasableId + " not available to purchase!");
                if (onFail != null)
                    onFail();

                UserPreferences.instance.metricEvents.BuyCoinsLog(purchasableId, "beginPurchaseFail", storeSpecificId);
            }
        }

        public void RestorePurchases(Action<bool> onComplete = null)
        {
            if (!IsInitialized()) {
                if (onComplete != null)
                    onComplete(false);
                return;
            }

            // Only Apple platforms restore, passing the store's result through; every other
            // platform reports false.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                IAppleExtensions apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions(
                    (result) => {
                        if (onComplete != null)
                            onComplete(result);
                    });
            }
            else {
                if (onComplete != null)
                    onComplete(false);
            }
        }

        /// <summary>
        /// Ends a purchase so Purchase can start another and the processing screen goes away.
        /// </summary>
        private void ProcessingDone()
        {
            onPurchaseSuccess = null;
            onPurchaseFail = null;
            processing = false;
            ScenesManager.instance.processingScreen.Hide();
        }

        private bool IsInitialized()
        {
            // True once OnInitialized has stored both, independent of the initialized flag.
            return (controller != null && m_StoreExtensionProvider != null);
        }
    }
}
