// Stand-in for Unity IAP: a store that offers every product asked for and answers unpaid: each purchase fails (PaymentDeclined), so no product has a receipt and a restore finds nothing. Answers come on the next frame, as a store's do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
		/// <summary>
		/// This is always true here, whereas Unity IAP reports what the store says about the
		/// product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get { return null; } }
		public string receipt { get { return null; } }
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
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return instance; }
		internal readonly StandInStore store = new StandInStore();
	}

	public class ConfigurationBuilder
	{
		readonly IPurchasingModule module;
		ConfigurationBuilder(IPurchasingModule module) { this.module = module; }
		/// <summary>
		/// Only the first module is kept and the rest are ignored, whereas Unity IAP's builder
		/// takes every module given.
		/// </summary>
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
				else listener.OnInitialized(new StandInController(listener, definitions), store);
			});
		}
	}

	internal class StandInStore : IAppleConfiguration, IAmazonConfiguration, IAppleExtensions, IAmazonExtensions, IExtensionProvider
	{
		public string appReceipt { get { return null; } }
		public bool canMakePayments { get { return true; } }
		public void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback) { }
		/// <summary>
		/// This writes nothing, unlike Unity IAP, which writes the Amazon sandbox product file.
		/// </summary>
		public void WriteSandboxJSON(HashSet<ProductDefinition> products) { }
		public string amazonUserId { get { return ""; } }
		public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
		public void ContinuePromotionalPurchases() { }
		/// <summary>
		/// This always answers through the error callback and never gives a receipt, unlike Unity
		/// IAP, which passes the refreshed receipt on success.
		/// </summary>
		public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback) { Background.Post(errorCallback); }
		// Nothing was bought, so nothing comes back.
		public void RestoreTransactions(Action<bool> callback) { Background.Post(() => callback(true)); }
	}

	internal class StandInController : IStoreController
	{
		// The stand-in store's one price, in roubles, for every product.
		const decimal Price = 99;
		readonly IStoreListener listener;
		public ProductCollection products { get; private set; }

		internal StandInController(IStoreListener listener, ProductDefinition[] definitions)
		{
			this.listener = listener;
			var priceString = Price.ToString("C", CultureInfo.GetCultureInfo("ru-RU"));
			products = new ProductCollection(definitions.Select(d => new Product(d, new ProductMetadata(priceString, d.id, "", "RUB", Price))).ToArray());
		}

		public void InitiatePurchase(Product product) { Background.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined)); }

		// No purchase is ever pending here.
		public void ConfirmPendingPurchase(Product product) { }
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
