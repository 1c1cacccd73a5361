// Plain stand-in of the Unity IAP store for the Player: it answers unpaid unless a test approves the next purchase.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public sealed class StandInStore : IStoreController, IExtensionProvider
	{
		public const string PriceText = "$0.99";
		static bool _approveNext;
		readonly IStoreListener _listener;

		internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
		{
			_listener = listener;
			products = new ProductCollection(definitions
				.Select(d => new Product(d, new ProductMetadata(PriceText, d.id, "", "USD", 0.99m))).ToArray());
		}

		/// <summary>
		/// Test hook: the next InitiatePurchase succeeds (ProcessPurchase with a receipt) instead of being declined.
		/// </summary>
		public static void ApproveNextPurchase()
		{
			_approveNext = true;
		}

		internal static void Reset()
		{
			_approveNext = false;
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(string productId)
		{
			InitiatePurchase(products.WithID(productId));
		}

		public void InitiatePurchase(Product product)
		{
			var approved = _approveNext && product != null;
			_approveNext = false;
			EngineHost.NextFrame(() =>
			{
				if (!approved)
				{
					_listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = Guid.NewGuid().ToString("N");
				product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
				_listener.ProcessPurchase(new PurchaseEventArgs(product));
			});
		}

		public void ConfirmPendingPurchase(Product product)
		{
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return default(T);
		}
	}
}
