// Stand-in for the billing service (UnityEngine.Purchasing), written for this project: products from the configuration, purchases answer unpaid unless a test switched it to paid.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }
	public enum InitializationFailureReason { PurchasingUnavailable }
	public enum PurchaseFailureReason { PaymentDeclined, DuplicateTransaction }
	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
	}

	public class StandardPurchasingModule
	{
		// set only by a test: purchases then succeed instead of being declined
		public static bool PaidForTests;

		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		/// <summary>
		/// Drops the product type, which the library keeps in the product's definition.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new Product(new ProductDefinition(id)));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Always succeeds on a later frame and never calls OnInitializeFailed; the library can
		/// fail, for example when purchasing is unavailable.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StoreController controller = new StoreController(listener, builder.products);
			EngineLoop.RunOnMainThread(() => listener.OnInitialized(controller, controller));
		}
	}

	class StoreController : IStoreController, IExtensionProvider
	{
		readonly IStoreListener listener;
		public ProductCollection products { get; private set; }

		public StoreController(IStoreListener listener, List<Product> list)
		{
			this.listener = listener;
			products = new ProductCollection(list.ToArray());
		}

		public void InitiatePurchase(Product product)
		{
			bool paid = StandardPurchasingModule.PaidForTests;
			HostSettings.Print("Store: " + product.definition.id + (paid ? " paid" : " payment declined"));
			EngineLoop.RunOnMainThread(() =>
			{
				if (paid)
				{
					// The returned Complete or Pending is ignored here; the library keeps a
					// Pending purchase and delivers it again.
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
				else
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			});
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }

		public ProductDefinition(string id) { this.id = id; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public decimal localizedPrice { get; private set; }
		public string isoCurrencyCode { get; private set; }

		public ProductMetadata(string priceString, decimal price, string currencyCode)
		{
			localizedPriceString = priceString;
			localizedPrice = price;
			isoCurrencyCode = currencyCode;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		// every product has the same fixed price in the stand-in
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true here; the library reports the store's availability for each product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }

		public Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata("99 руб.", 99m, "RUB");
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }

		public ProductCollection(Product[] all) { this.all = all; }

		public Product WithID(string id)
		{
			foreach (Product p in all)
			{
				if (p.definition.id == id) return p;
			}
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		public PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}
}
