// Plain stand-in of the Unity IAP store for the Player: it answers unpaid, every purchase fails as declined.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public sealed class StandInStore : IStoreController, IExtensionProvider
	{
		public const string PriceText = "$0.99";
		readonly IStoreListener _listener;

		internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
		{
			_listener = listener;
			products = new ProductCollection(definitions
				.Select(d => new Product(d, new ProductMetadata(PriceText, d.id, "", "USD", 0.99m))).ToArray());
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(string productId)
		{
			InitiatePurchase(products.WithID(productId));
		}

		public void InitiatePurchase(Product product)
		{
			// No purchase succeeds, unlike a real store: unknown ids fail as unavailable, others
			// as declined.
			EngineHost.NextFrame(() => _listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined));
		}
	}
}
