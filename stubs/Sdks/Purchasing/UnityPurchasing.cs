// Stand-in for UnityEngine.Purchasing (Unity IAP): the listener/controller contract that
// IAPManager uses, over a store that charges nothing. Initialisation succeeds with the products
// the builder was given (each priced "$0.99" USD, so the shop can show a price); every purchase
// answers unpaid through the listener's OnPurchaseFailed (PurchasingUnavailable). Only a test's
// own call to StandInStoreController.PayNextPurchaseForTest() makes the next purchase reach
// ProcessPurchase, and its receipt carries an empty signature, so it never verifies.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        /// <summary>
        /// Consumable is the only product type in this stub, while Unity IAP also has NonConsumable
        /// and Subscription.
        /// </summary>
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        /// <summary>
        /// Unity IAP also has Complete, which finishes the purchase at once, but this stub names
        /// only Pending.
        /// </summary>
        Pending
    }

    /// <summary>
    /// No failure reason is named in this stub, unlike Unity IAP, which names
    /// PurchasingUnavailable, NoProductsAvailable and AppNotKnown.
    /// </summary>
    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        Unknown
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : class;
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public string storeSpecificId { get; private set; }

        public ProductDefinition(string storeSpecificId)
        {
            this.storeSpecificId = storeSpecificId;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get; private set; }

        public ProductMetadata(string localizedPriceString, decimal localizedPrice, string isoCurrencyCode)
        {
            this.localizedPriceString = localizedPriceString;
            this.localizedPrice = localizedPrice;
            this.isoCurrencyCode = isoCurrencyCode;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }

        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        public ProductCollection(Product[] all)
        {
            this.all = all;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> productIds = new List<string>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The product type is ignored in this stub and only the id is kept, unlike Unity IAP,
        /// whose builder keeps the type with each product definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            productIds.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers on the engine loop with OnInitialized and the builder's products.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StandInStoreController(listener, builder.productIds);
            EngineLoop.Post(() => listener.OnInitialized(controller, controller));
        }
    }

    /// <summary>
    /// The store behind UnityPurchasing.Initialize: it charges nothing and reports every purchase
    /// as failed, unless a test has called PayNextPurchaseForTest.
    /// </summary>
    public class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static bool payNextPurchase;

        readonly IStoreListener listener;

        public ProductCollection products { get; private set; }

        internal StandInStoreController(IStoreListener listener, List<string> productIds)
        {
            this.listener = listener;
            var all = new Product[productIds.Count];
            for (int i = 0; i < all.Length; i++)
                all[i] = new Product(new ProductDefinition(productIds[i]), new ProductMetadata("$0.99", 0.99m, "USD"));
            products = new ProductCollection(all);
        }

        /// <summary>
        /// Test hook: the next InitiatePurchase reaches the listener's ProcessPurchase as if paid
        /// (its receipt has an empty signature, so a server never verifies it).
        /// </summary>
        public static void PayNextPurchaseForTest()
        {
            payNextPurchase = true;
        }

        public void InitiatePurchase(string productId)
        {
            Product product = Array.Find(products.all, p => p.definition.storeSpecificId == productId);
            if (product == null)
            {
                var unknown = new Product(new ProductDefinition(productId), new ProductMetadata(string.Empty, 0m, string.Empty));
                EngineLoop.Post(() => listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            if (!payNextPurchase)
            {
                Debug.Log("Store stand-in: purchase of " + productId + " not paid");
                EngineLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable));
                return;
            }
            payNextPurchase = false;
            string transactionId = "standin-" + Guid.NewGuid().ToString("N");
            string purchaseData = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string> { { "orderId", transactionId }, { "productId", productId } });
            string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string> { { "json", purchaseData }, { "signature", string.Empty } });
            product.transactionID = transactionId;
            product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string> { { "Store", "StandIn" }, { "TransactionID", transactionId }, { "Payload", payload } });
            EngineLoop.Post(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
        }

        /// <summary>
        /// This stub's body is empty. In Unity IAP, this call tells the store that the pending
        /// purchase has been processed, so the transaction is finished.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : class
        {
            return this as T;
        }

        /// <summary>
        /// Nothing was ever bought, so nothing is restored.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            EngineLoop.Post(() => callback(false));
        }
    }
}
