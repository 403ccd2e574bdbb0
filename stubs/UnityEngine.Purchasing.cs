// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): a store that initializes with the
// configured products and answers every purchase unpaid, as a declined payment. It reports itself
// as Google Play.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        UserCancelled,
        PaymentDeclined
    }

    // Never raised: the stand-in store always initializes.
    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        /// <summary>
        /// Makes a new module on each call, where Unity hands out one shared instance;
        /// ConfigurationBuilder.Instance ignores it either way.
        /// </summary>
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    /// <summary>Store-specific product ids: store name to id.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                _ids[store] = id;
            }
        }

        internal string Get(string store)
        {
            string id;
            return _ids.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        // A product id already added keeps its first definition.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (_products.Exists(p => p.id == id))
            {
                return this;
            }
            // The store id comes from the GooglePlay entry whatever the device, where Unity takes
            // the entry of the store in use: IDs holding an Apple id and a Google Play id give the
            // Google Play one, and with no GooglePlay entry the product's own id is used.
            string storeId = storeIDs != null ? storeIDs.Get(GooglePlay.Name) : null;
            _products.Add(new ProductDefinition(id, storeId ?? id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    // The stand-in store lists no prices.
    public class ProductMetadata
    {
        public string localizedPriceString { get { return string.Empty; } }
        public decimal localizedPrice { get { return 0m; } }
        public string isoCurrencyCode { get { return string.Empty; } }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Every configured product is offered, where a real store marks products it does not sell
        /// as unavailable.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        // Nothing is ever paid here, so no product carries a transaction or a receipt.
        public string transactionID { get; }
        public string receipt { get; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }
    }

    public class ProductCollection
    {
        private readonly Product[] _all;

        internal ProductCollection(Product[] all)
        {
            _all = all;
        }

        public Product[] all { get { return _all; } }

        public Product WithID(string id)
        {
            return Array.Find(_all, p => p.definition.id == id);
        }
    }

    // The store never hands on a purchase (every one is declined), so none is made.
    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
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
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore store = new StandInStore(listener, builder._products.ConvertAll(d => new Product(d)).ToArray());
            LaterFrame.Run(() => listener.OnInitialized(store, store));
        }
    }

    /// <summary>
    /// The stand-in store. Every purchase is declined.
    /// </summary>
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener _listener;
        private readonly ProductCollection _products;

        internal StandInStore(IStoreListener listener, Product[] products)
        {
            _listener = listener;
            _products = new ProductCollection(products);
        }

        public ProductCollection products { get { return _products; } }

        public void InitiatePurchase(string productId)
        {
            InitiatePurchase(_products.WithID(productId));
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.Log("Stand-in store: unknown product");
                return;
            }

            LaterFrame.Run(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
        }

        public T GetExtension<T>()
        {
            return this is T ? (T)(object)this : default(T);
        }

        // Nothing was bought, so nothing is restored.
        public void RestoreTransactions(Action<bool> callback)
        {
            LaterFrame.Run(() => callback(false));
        }
    }
}
