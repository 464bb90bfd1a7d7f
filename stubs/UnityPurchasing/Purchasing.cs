// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that lists the products with prices and answers every purchase unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, Subscription }
	public enum PurchaseProcessingResult { Complete }
	public enum InitializationFailureReason { }
	public enum PurchaseFailureReason { PurchasingUnavailable, UserCancelled }

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
		public string id { get; }
		public string storeSpecificId => id;
		public ProductType type { get; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, decimal price, string currencyCode)
		{
			localizedPriceString = priceString; localizedPrice = price; isoCurrencyCode = currencyCode;
		}
		public string localizedPriceString { get; }
		public decimal localizedPrice { get; }
		public string isoCurrencyCode { get; }
	}

	public class Product
	{
		internal Product(ProductDefinition d, ProductMetadata m) { definition = d; metadata = m; }
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		/// <summary>
		/// Always true here; in Unity IAP this comes from what the store reports for the product.
		/// </summary>
		public bool availableToPurchase => true;
		public string transactionID { get; internal set; }
		public bool hasReceipt { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] products) { all = products; }
		public Product[] all { get; }
		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		public PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> theProducts = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule module, params IPurchasingModule[] more) => new ConfigurationBuilder();
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			theProducts.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	// Test code only: set PayingStore to make purchases succeed; it returns the receipt of a paid product (null: the buyer
	// cancels), {"Store":"GooglePlay","TransactionID":..,"productId":..,"state":0 (purchased)}.
	public static class StoreStandIn
	{
		public static Func<Product, string> PayingStore;
		static StoreStandIn() { Engine.Resetting += () => PayingStore = null; }
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Calls OnInitialized before returning, with fixed EUR prices chosen only by product type;
		/// Unity IAP answers later, once the store has replied, with the store's own prices.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = builder.theProducts.Select(d => new Product(d, d.type == ProductType.Subscription
				? new ProductMetadata("€ 4,99", 4.99m, "EUR") : new ProductMetadata("€ 1,99", 1.99m, "EUR"))).ToArray();
			Engine.Print("[store] " + products.Length + " products listed");
			listener.OnInitialized(new Store(listener, new ProductCollection(products)), new Store(listener, null));
		}
	}

	class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		readonly IStoreListener theListener;
		public Store(IStoreListener listener, ProductCollection products) { theListener = listener; this.products = products; }
		public ProductCollection products { get; }
		public T GetExtension<T>() => this is T t ? t : default;

		public void RestoreTransactions(Action<bool> callback)
		{
			Engine.Print("[store] nothing to restore");
			callback(false);
		}

		/// <summary>
		/// Answers before returning and ignores what ProcessPurchase returns, whereas Unity IAP
		/// answers later and keeps a purchase pending until Complete is returned.
		/// </summary>
		public void InitiatePurchase(Product product)
		{
			string receipt = StoreStandIn.PayingStore?.Invoke(product);
			if (receipt == null)
			{
				var reason = StoreStandIn.PayingStore == null ? PurchaseFailureReason.PurchasingUnavailable : PurchaseFailureReason.UserCancelled;
				Engine.Print("[store] purchase of " + product.definition.id + " failed: " + reason);
				theListener.OnPurchaseFailed(product, reason);
				return;
			}
			try { product.transactionID = CrossPlatformValidator.Read(receipt).transactionID; }
			catch (IAPSecurityException) { product.transactionID = null; }
			product.receipt = receipt;
			product.hasReceipt = true;
			Engine.Print("[store] paid " + product.metadata.localizedPriceString + " for " + product.definition.id);
			theListener.ProcessPurchase(new PurchaseEventArgs(product));
		}
	}
}
