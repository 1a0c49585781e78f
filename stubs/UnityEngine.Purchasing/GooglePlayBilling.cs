// Stand-in for Unity IAP (UnityEngine.Purchasing) over Google Play billing: the store controller, the
// device's pending purchases, Google-format receipts signed with a key only the stand-ins know, and the
// test switch UnityPurchasingStandIn.PayNextPurchase -- without it every purchase is declined.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasingStandIn
    {
        /// <summary>The next purchase the player starts is paid, once, at that price; Engine.Reset disarms it.</summary>
        public static void PayNextPurchase(string isoCurrencyCode = "USD", decimal localizedPrice = 0.99m)
        {
            if (string.IsNullOrEmpty(isoCurrencyCode)) throw new ArgumentException("A currency code is required.", nameof(isoCurrencyCode));
            if (localizedPrice < 0) throw new ArgumentOutOfRangeException(nameof(localizedPrice));
            GooglePlayBilling.PayNext(isoCurrencyCode, localizedPrice);
        }
    }

    /// <summary>Stands in for Google's signing key pair: the billing signs purchase JSON, PlayFab checks it.</summary>
    internal static class GooglePlaySigning
    {
        /// <summary>
        /// A random HMAC key is made once per process. Google Play signs with an RSA key pair
        /// instead, so only Verify in this class can check these signatures.
        /// </summary>
        private static readonly byte[] key = RandomNumberGenerator.GetBytes(32);

        internal static string Sign(string purchaseJson) =>
            Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(purchaseJson)));

        internal static bool Verify(string purchaseJson, string signature)
        {
            if (purchaseJson == null || string.IsNullOrEmpty(signature)) return false;
            byte[] given;
            try { given = Convert.FromBase64String(signature); }
            catch (FormatException) { return false; }
            return CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(purchaseJson)), given);
        }
    }

    internal static class GooglePlayBilling
    {
        private const string PackageName = "com.example.game";

        private static readonly List<Product> pending = new List<Product>();
        private static (string currency, decimal price)? payNext;
        /// <summary>
        /// The generator has a fixed seed and is reseeded on Reset, so order IDs repeat from run to
        /// run, unlike real Google Play order IDs, which are unique.
        /// </summary>
        private static System.Random random = new System.Random(7);

        static GooglePlayBilling() => Engine.OnReset(Reset);

        private static void Reset()
        {
            pending.Clear();
            payNext = null;
            random = new System.Random(7);
        }

        internal static void PayNext(string currency, decimal price) => payNext = (currency, price);

        /// <summary>Hands the listener a controller; purchases left pending on the device are delivered again.</summary>
        internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
        {
            Engine.Post(() =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var controller = new StoreController(listener, definitions);
                listener.OnInitialized(controller, controller);
                foreach (Product open in pending.Where(p => definitions.Any(d => d.id == p.definition.id)).ToList())
                    Engine.Post(() => Deliver(listener, open));
            });
        }

        private static void Deliver(IStoreListener listener, Product product)
        {
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) Finish(product);
        }

        private static void Finish(Product product)
        {
            if (!pending.Remove(product)) return;
            Engine.Show("purchase confirmed: " + product.definition.id + " (" + product.metadata.localizedPriceString + ")");
        }

        private static Product Pay(ProductDefinition definition, string currency, decimal price)
        {
            string orderId = "GPA.33" + random.Next(10, 100) + "-" + random.Next(1000, 10000) + "-" + random.Next(1000, 10000) + "-" + random.Next(10000, 100000);
            string token = Guid.NewGuid().ToString("N") + "." + Guid.NewGuid().ToString("N");
            var purchase = new JObject
            {
                ["orderId"] = orderId,
                ["packageName"] = PackageName,
                ["productId"] = definition.storeSpecificId,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = token
            };
            string json = purchase.ToString(Formatting.None);
            string payload = new JObject { ["json"] = json, ["signature"] = GooglePlaySigning.Sign(json) }.ToString(Formatting.None);
            string receipt = new JObject { ["Store"] = "GooglePlay", ["TransactionID"] = token, ["Payload"] = payload }.ToString(Formatting.None);
            string priceString = price.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency;
            var product = new Product(definition, new ProductMetadata(priceString, currency, price))
            {
                receipt = receipt,
                transactionID = token
            };
            pending.Add(product);
            return product;
        }

        private sealed class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;
            private readonly Dictionary<string, Product> products;

            public StoreController(IStoreListener listener, List<ProductDefinition> definitions)
            {
                this.listener = listener;
                // Every product gets an empty price string, an empty currency and a zero price.
                // Unity IAP fills in the store's localized prices on initialization.
                products = definitions.ToDictionary(d => d.id, d => new Product(d, new ProductMetadata("", "", 0m)));
            }

            /// <summary>
            /// Declined unless PayNextPurchase armed the switch; a product with a purchase still pending
            /// answers DuplicateTransaction with that purchase.
            /// </summary>
            public void InitiatePurchase(string productId)
            {
                if (productId == null || !products.TryGetValue(productId, out Product product))
                {
                    var unknown = new Product(new ProductDefinition(productId, ProductType.Consumable), new ProductMetadata("", "", 0m));
                    Failed(unknown, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                Product open = pending.FirstOrDefault(p => p.definition.id == productId);
                if (open != null)
                {
                    Failed(open, PurchaseFailureReason.DuplicateTransaction);
                    return;
                }
                // Without the test switch the purchase fails at once with PaymentDeclined, where a
                // real store would show its purchase dialog.
                if (!payNext.HasValue)
                {
                    Failed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                var (currency, price) = payNext.Value;
                payNext = null;
                Product bought = Pay(product.definition, currency, price);
                Engine.Post(() => Deliver(listener, bought));
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product == null) throw new ArgumentNullException(nameof(product));
                Product open = pending.FirstOrDefault(p => p.definition.id == product.definition.id &&
                    (string.IsNullOrEmpty(product.transactionID) || p.transactionID == product.transactionID));
                if (open == null)
                {
                    Debug.Log("Unity IAP: no pending purchase of " + product.definition.id + " to confirm");
                    return;
                }
                Finish(open);
            }

            private void Failed(Product product, PurchaseFailureReason reason) => Engine.Post(() => listener.OnPurchaseFailed(product, reason));
        }
    }
}
