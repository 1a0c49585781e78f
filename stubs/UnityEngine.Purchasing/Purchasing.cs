// Stand-in for Unity IAP (UnityEngine.Purchasing): products, the store listener and controller, and
// UnityPurchasing.Initialize, backed by the billing stand-in (GooglePlayBilling), which never takes money
// unless a test calls UnityPurchasingStandIn.PayNextPurchase.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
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
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }

        /// <summary>
        /// The type is dropped and storeSpecificId always equals the id. Unity IAP's
        /// ProductDefinition keeps the type and can take a separate store ID.
        /// </summary>
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }

        public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
    }

    /// <summary>
    /// Only definition, metadata, receipt and transactionID are kept here. Unity IAP's Product also
    /// has members such as availableToPurchase and hasReceipt.
    /// </summary>
    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider { }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        private StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers on the frame loop: OnInitialized with a controller, or NoProductsAvailable for an empty builder.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            GooglePlayBilling.Initialize(listener, builder.products.ToList());
        }
    }
}
