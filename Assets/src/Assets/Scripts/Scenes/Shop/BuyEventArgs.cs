/*
 * Carries the PurchaseType of a product the user clicked to buy, as raised through
 * MPProductsController.OnBuy.
 */
using CardGame.SharedClientServer;

namespace Assets.Scripts.Scenes.Shop
{
    public class BuyEventArgs : System.EventArgs
    {
        public BuyEventArgs(PurchaseType purchaseType)
        {
            PurcjaseType = purchaseType;
        }

        public PurchaseType PurcjaseType { get; private set; }
    }
}
