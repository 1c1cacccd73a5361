/*
 * Copies the purchased product's definition id and receipt out of a Unity IAP purchase event into
 * an object whose properties only the constructor sets.
 */
using UnityEngine.Purchasing;

namespace Assets.Scripts.UnityHelpers
{
    public class PurchaseSuccededEventArgs
    {
        public string ProductTypeId { get; private set; }
        public string Receipt { get; private set; }

        public PurchaseSuccededEventArgs(PurchaseEventArgs args, int applicationId)
        {
            ProductTypeId = args.purchasedProduct.definition.id;
            Receipt = args.purchasedProduct.receipt;
        }
    }
}
