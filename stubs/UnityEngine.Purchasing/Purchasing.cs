// Stands in for Unity IAP (UnityEngine.Purchasing), answering unpaid: the store initializes at once,
// no product is owned, every purchase fails (PaymentDeclined), restore finds nothing. No store,
// receipt or price is real. Only a test's own StandardPurchasingModule.TestOwn(id) makes a product
// owned (hasReceipt; a restore then hands it to ProcessPurchase); Host.Reset forgets that.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Initialize answers at once: it fills a Store with one Product per builder definition and
    /// calls OnInitialized before returning, passing that same Store as both controller and
    /// extension provider. hasReceipt reads the static owned set, so a product counts as owned from
    /// TestOwn on. A restore calls ProcessPurchase for each owned product, ignores what it returns,
    /// then reports true.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public bool hasReceipt { get { return StandardPurchasingModule.owned.Contains(definition.id); } }
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();
        public Product WithID(string id) { return list.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public class StandardPurchasingModule
    {
        internal static readonly HashSet<string> owned = new HashSet<string>();
        static StandardPurchasingModule() { Host.OnReset += owned.Clear; }
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
        /// <summary>Stand-in only, for tests: the store reports this product as bought.</summary>
        public static void TestOwn(string productId) { owned.Add(productId); }
    }

    public class ConfigurationBuilder
    {
        public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store(listener);
            foreach (ProductDefinition d in builder.products)
            {
                store.products.list.Add(new Product(d));
            }
            listener.OnInitialized(store, store);
        }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        public ProductCollection products { get; } = new ProductCollection();
        public Store(IStoreListener listener) { this.listener = listener; }
        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

        public void InitiatePurchase(string productId)
        {
            Debug.Log("IAP: purchase of " + productId + " declined");
            listener.OnPurchaseFailed(products.WithID(productId), PurchaseFailureReason.PaymentDeclined);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product p in products.list.FindAll(p => p.hasReceipt))
            {
                listener.ProcessPurchase(new PurchaseEventArgs(p));
            }
            callback(true);
        }
    }
}
