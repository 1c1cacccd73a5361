/*
 * Wraps Unity IAP for buying products with real money. Initialize registers every product id as a
 * consumable and starts the store setup, which finishes later, when the listener stores the
 * controller. Until that happens, IsInitialized is false and Products is empty. Each successful
 * purchase goes to the PurchaseSucceded handler, which decides whether the purchase is complete.
 * Each failure goes to PurchaseFailed, with the reason as text.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// The store (Unity IAP): products for real money and their purchase.
    /// </summary>
    public static class Purchasing
    {
        private static IStoreController _controller;
        /// <summary>
        /// Stored at Initialize and passed into every PurchaseSuccededEventArgs.
        /// </summary>
        private static int _applicationId;

        public static event Action<Product, string> PurchaseFailed;
        public static event Func<PurchaseSuccededEventArgs, PurchaseProcessingResult> PurchaseSucceded;

        public static bool IsInitialized
        {
            get { return _controller != null; }
        }

        public static IEnumerable<Product> Products
        {
            get { return _controller == null ? new Product[0] : _controller.products.all; }
        }

        public static void Initialize(IEnumerable<string> productIds, int applicationId)
        {
            _applicationId = applicationId;
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var productId in productIds)
                builder.AddProduct(productId, ProductType.Consumable);
            // Returns at once; the store calls OnInitialized or OnInitializeFailed on the listener
            // later.
            UnityPurchasing.Initialize(new StoreListener(), builder);
        }

        public static void Purchase(string productId)
        {
            // Requires IsInitialized, because _controller is set only in OnInitialized.
            _controller.InitiatePurchase(productId);
        }

        private class StoreListener : IStoreListener
        {
            public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
            {
                _controller = controller;
            }

            public void OnInitializeFailed(InitializationFailureReason error)
            {
                LogHelper.LogError(new InvalidOperationException("Store initialization failed: " + error));
            }

            public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
            {
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot leave it null.
                var handler = PurchaseSucceded;
                // With no subscriber the purchase is completed at once. With several subscribers,
                // only the last handler's result counts. If the handler returns Pending, Unity IAP
                // keeps the purchase unconfirmed.
                return handler == null ? PurchaseProcessingResult.Complete : handler(new PurchaseSuccededEventArgs(args, _applicationId));
            }

            public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
            {
                var handler = PurchaseFailed;
                if (handler != null)
                    handler(product, reason.ToString());
            }
        }
    }
}
