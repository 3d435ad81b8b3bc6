// Stand-in for Unity IAP: a store that offers every product asked for and answers unpaid: each purchase fails (PaymentDeclined) unless a test has set StandardPurchasingModule.TestApproves; only approved purchases get receipts. Answers come on the next frame, as a store's do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
		public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
		public override bool Equals(object obj) { return obj is ProductDefinition d && d.id == id; }
		public override int GetHashCode() { return id.GetHashCode(); }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString; localizedTitle = title; localizedDescription = description; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
		}
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get; internal set; }
		// The unified receipt: JSON with Store, TransactionID and the store's Payload.
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		readonly Product[] products;
		internal ProductCollection(Product[] products) { this.products = products; }
		public Product[] all { get { return products; } }
		public Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id) ?? products.FirstOrDefault(p => p.definition.storeSpecificId == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
		void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
		void ContinuePromotionalPurchases();
	}
	public interface IAmazonExtensions : IStoreExtension { string amazonUserId { get; } }
	public interface IAppleConfiguration : IStoreConfiguration
	{
		string appReceipt { get; }
		bool canMakePayments { get; }
		void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback);
	}
	public interface IAmazonConfiguration : IStoreConfiguration { void WriteSandboxJSON(HashSet<ProductDefinition> products); }

	public class StandardPurchasingModule : IPurchasingModule
	{
		// The test hook: while true, purchases are approved. Only a test sets it; EngineLoop.Reset clears it.
		public static bool TestApproves;
		static StandardPurchasingModule() { EngineLoop.OnReset += () => { TestApproves = false; StandInStore.owned.Clear(); }; }
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return instance; }
		internal readonly StandInStore store = new StandInStore();
	}

	public class ConfigurationBuilder
	{
		readonly IPurchasingModule module;
		ConfigurationBuilder(IPurchasingModule module) { this.module = module; }
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(first); }
		public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();
		public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions) { foreach (var d in definitions) products.Add(d); return this; }
		public T Configure<T>() where T : IStoreConfiguration { return (T)(object)((StandardPurchasingModule)module).store; }
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = StandardPurchasingModule.Instance().store;
			var definitions = builder.products.ToArray();
			Background.Post(() =>
			{
				if (definitions.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(new StandInController(store, listener, definitions), store);
			});
		}
	}

	internal class StandInStore : IAppleConfiguration, IAmazonConfiguration, IAppleExtensions, IAmazonExtensions, IExtensionProvider
	{
		// Receipts of the non-consumables a test's purchases approved, by store id: they come back with the next initialization.
		internal static readonly Dictionary<string, (string transaction, string receipt)> owned = new Dictionary<string, (string, string)>();
		internal StandInController controller;
		public string appReceipt { get { return null; } }
		public bool canMakePayments { get { return true; } }
		public void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback) { }
		public void WriteSandboxJSON(HashSet<ProductDefinition> products) { }
		public string amazonUserId { get { return ""; } }
		public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
		public void ContinuePromotionalPurchases() { }
		public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback) { Background.Post(errorCallback); }
		// Owned purchases go through ProcessPurchase again.
		public void RestoreTransactions(Action<bool> callback)
		{
			Background.Post(() =>
			{
				if (controller != null) foreach (var p in controller.products.all) if (p.hasReceipt && p.definition.type != ProductType.Consumable) controller.Process(p);
				callback(true);
			});
		}
	}

	internal class StandInController : IStoreController
	{
		// The stand-in store's one price, in roubles, for every product.
		const decimal Price = 99;
		static int transactions;
		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		readonly IStoreListener listener;
		readonly HashSet<Product> pending = new HashSet<Product>();
		public ProductCollection products { get; private set; }

		internal StandInController(StandInStore store, IStoreListener listener, ProductDefinition[] definitions)
		{
			this.listener = listener;
			store.controller = this;
			var priceString = Price.ToString("C", CultureInfo.GetCultureInfo("ru-RU"));
			products = new ProductCollection(definitions.Select(d =>
			{
				var p = new Product(d, new ProductMetadata(priceString, d.id, "", "RUB", Price));
				if (StandInStore.owned.TryGetValue(d.storeSpecificId, out var o)) { p.transactionID = o.transaction; p.receipt = o.receipt; }
				return p;
			}).ToArray());
		}

		public void InitiatePurchase(Product product)
		{
			Background.Post(() =>
			{
				if (pending.Contains(product)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
				if (!StandardPurchasingModule.TestApproves) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
				product.transactionID = "stand-in." + ++transactions;
				var payload = JsonSerializer.Serialize(new Dictionary<string, string> { { "orderId", product.transactionID }, { "productId", product.definition.storeSpecificId } }, Json);
				product.receipt = JsonSerializer.Serialize(new Dictionary<string, string> { { "Store", "StandIn" }, { "TransactionID", product.transactionID }, { "Payload", payload } }, Json);
				if (product.definition.type != ProductType.Consumable) StandInStore.owned[product.definition.storeSpecificId] = (product.transactionID, product.receipt);
				Process(product);
			});
		}

		internal void Process(Product product)
		{
			if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) pending.Add(product);
		}

		public void ConfirmPendingPurchase(Product product) { pending.Remove(product); }
	}
}

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
	public interface IStoreConfiguration { }
	public interface IStoreExtension { }
}

namespace UnityEngine.Purchasing.Security
{
	// Receipt validation is the server's; the namespace is imported by the store's billing code.
	public interface IPurchaseReceipt
	{
		string productID { get; }
		string transactionID { get; }
		DateTime purchaseDate { get; }
	}
}
