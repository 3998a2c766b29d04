// Stand-in for Unity IAP (UnityEngine.Purchasing), billing: the store initialises with the products it was given and every
// purchase ends unpaid (OnPurchaseFailed). Only a test's own call to StandInStore.PayNextPurchase makes the next one paid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }

    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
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
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return _instance; }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    /// <summary>What the store tells of a product; the stand-in store knows no prices.</summary>
    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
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
            // Every product gets an empty price string, the currency code USD, a price of 0 and
            // its id as title, whereas Unity IAP fills these from the store's own product listing.
            metadata = new ProductMetadata(string.Empty, definition.id, string.Empty, "USD", 0m);
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        readonly Product[] _products;

        internal ProductCollection(IEnumerable<Product> products) { _products = products.ToArray(); }

        public Product[] all { get { return _products; } }

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }

        public Product WithStoreSpecificID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.storeSpecificId == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; private set; }
    }

    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        /// <summary>
        /// The modules passed in are ignored here, whereas Unity IAP uses them to choose and set up
        /// the store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public HashSet<ProductDefinition> products { get { return new HashSet<ProductDefinition>(_products); } }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (_products.All(p => p.id != id)) _products.Add(new ProductDefinition(id, type));
            return this;
        }

        internal IEnumerable<ProductDefinition> Definitions { get { return _products; } }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initialises the store with the builder's products; the listener hears OnInitialized on the next frame.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StandInStore(listener, builder.Definitions.Select(d => new Product(d)));
            StandInStore.Current = controller;
            EngineLoop.Post(() => listener.OnInitialized(controller, controller));
        }
    }

    /// <summary>The stand-in store: keeps its products and answers every purchase unpaid.</summary>
    public sealed class StandInStore : IStoreController, IExtensionProvider
    {
        static bool _payNext;
        static int _transactions;

        readonly IStoreListener _listener;

        internal StandInStore(IStoreListener listener, IEnumerable<Product> products)
        {
            _listener = listener;
            this.products = new ProductCollection(products);
        }

        /// <summary>The store made by the last UnityPurchasing.Initialize.</summary>
        public static StandInStore Current { get; internal set; }

        /// <summary>For tests only: the next purchase is paid (ProcessPurchase with a receipt) instead of failing.</summary>
        public static void PayNextPurchase()
        {
            _payNext = true;
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(string productId)
        {
            var product = products.WithID(productId);
            if (product == null)
            {
                EngineLoop.Post(() => _listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable));
                return;
            }
            InitiatePurchase(product);
        }

        public void InitiatePurchase(Product product)
        {
            if (_payNext)
            {
                _payNext = false;
                product.transactionID = "standin-" + (++_transactions);
                product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\",\"ProductID\":\"" + product.definition.id + "\",\"Payload\":\"test\"}";
                EngineLoop.Post(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
                return;
            }
            EngineLoop.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity IAP tells the store that a purchase left
        /// Pending is finished, and until then the store hands it over again.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (typeof(T) == typeof(IAppleExtensions)) return (T)(object)new AppleExtensions();
            return default(T);
        }

        sealed class AppleExtensions : IAppleExtensions
        {
            /// <summary>Nothing was ever bought, so nothing is restored.</summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                EngineLoop.Post(() => callback(true));
            }
        }
    }
}
