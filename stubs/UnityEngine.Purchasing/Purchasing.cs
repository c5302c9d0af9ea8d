// Stand-in for Unity IAP (UnityEngine.Purchasing): a store with the configured products and no payment.
// A purchase fails as cancelled by the user, unless a test's own call set it to succeed with
// StandInStore.NextPurchaseSucceeds; the listener then processes it with that receipt, or with the purchase data the
// store signs as Google Play does (the game's server checks the signature with the store's public key).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public enum PurchaseFailureReason
	{
		ExistingPurchasePending,
		ProductUnavailable,
		UserCancelled
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		StandardPurchasingModule() { }

		public static StandardPurchasingModule Instance() { return instance; }
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		public string id { get; private set; }

		public ProductType type { get; private set; }

		public override bool Equals(object obj) { return obj is ProductDefinition other && other.id == id; }

		public override int GetHashCode() { return id.GetHashCode(); }
	}

	// The store's listing. With no store account behind it, it is what Unity's own fake store lists: one cent each.
	public class ProductMetadata
	{
		internal ProductMetadata(string id)
		{
			localizedTitle = "Fake title for " + id;
			localizedDescription = "Fake description for " + id;
			localizedPriceString = "$0.01";
			isoCurrencyCode = "USD";
			localizedPrice = 0.01m;
		}

		public string localizedPriceString { get; private set; }

		public string localizedTitle { get; private set; }

		public string localizedDescription { get; private set; }

		public string isoCurrencyCode { get; private set; }

		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata(definition.id);
		}

		public ProductDefinition definition { get; private set; }

		public ProductMetadata metadata { get; private set; }

		public string transactionID { get; internal set; }

		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		readonly Product[] products;

		internal ProductCollection(IEnumerable<Product> products) { this.products = products.ToArray(); }

		public Product[] all { get { return products; } }

		public Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id); }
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

		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);

		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(string productId);

		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		ConfigurationBuilder() { }

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			var definition = new ProductDefinition(id, type);
			if (!definitions.Contains(definition))
				definitions.Add(definition);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		// The store answers on the next frame, as a real store answers later.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener, builder.definitions);
			Engine.RunOnMainThread(() =>
			{
				if (store.products.all.Length == 0)
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else
					listener.OnInitialized(store, store);
			});
		}
	}

	public class StandInStore : IStoreController, IExtensionProvider
	{
		static string nextReceiptPayload;
		readonly IStoreListener listener;
		readonly HashSet<Product> pending = new HashSet<Product>();

		internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
		{
			this.listener = listener;
			products = new ProductCollection(definitions.Select(d => new Product(d)));
		}

		// The next purchase is paid: the listener gets a receipt whose Payload is the given store receipt.
		public static void NextPurchaseSucceeds(string receiptPayload) { nextReceiptPayload = receiptPayload; }

		// Google Play's signing key of this app's purchases; the game's server holds its public half.
		static readonly System.Security.Cryptography.RSA playKey = System.Security.Cryptography.RSA.Create(2048);

		public static byte[] PublicKey => playKey.ExportSubjectPublicKeyInfo();

		// The next purchase is paid: its receipt holds the purchase data (order id, product) and the store's signature of it.
		public static void NextPurchaseSucceeds() { nextReceiptPayload = ""; }

		public ProductCollection products { get; }

		public void InitiatePurchase(string productId)
		{
			Product product = products.WithID(productId);
			string receiptPayload = nextReceiptPayload;
			nextReceiptPayload = null;
			Engine.RunOnMainThread(() => Purchase(product ?? new Product(new ProductDefinition(productId, ProductType.Consumable)), receiptPayload));
		}

		void Purchase(Product product, string receiptPayload)
		{
			if (products.WithID(product.definition.id) != product)
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
			else if (pending.Contains(product))
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
			else if (receiptPayload == null)
				listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
			else
			{
				product.transactionID = Guid.NewGuid().ToString("N");
				if (receiptPayload == "")
				{
					string json = JsonConvert.SerializeObject(new { orderId = "GPA." + product.transactionID, productId = product.definition.id, purchaseToken = product.transactionID });
					string signature = Convert.ToBase64String(playKey.SignData(System.Text.Encoding.UTF8.GetBytes(json), System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1));
					receiptPayload = JsonConvert.SerializeObject(new { json, signature });
				}
				product.receipt = JsonConvert.SerializeObject(new { Store = "fake", TransactionID = product.transactionID, Payload = receiptPayload });
				if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
					pending.Add(product);
			}
		}

		public void ConfirmPendingPurchase(Product product) { pending.Remove(product); }
	}
}
