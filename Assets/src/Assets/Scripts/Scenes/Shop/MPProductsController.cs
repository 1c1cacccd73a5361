/*
 * Runs the multiplayer shop. In multiplayer it shows the coin counter, switches between the
 * virtual and real-money product lists with the tab controller, and routes product clicks to
 * OnBuy. Outside multiplayer it hides all three. Virtual products are wired in Start; real-money
 * ones are wired in UpdateRealMoneyProducts, which also sets their localized prices from
 * Purchasing.Products.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.SharedClientServer;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Scripts.Scenes.Shop
{
    public class MPProductsController : MonoBehaviour
    {
        public static MPProductsController Instance => FindObjectOfType<MPProductsController>();

        /// <summary>
        /// Raised by Buy_Click with the clicked product, only when the hero's level allows it.
        /// </summary>
        public event EventHandler<BuyEventArgs> OnBuy;

        private GameObject _storeRealEC;


        private GameObject _storeVirtualEC;
        /// <summary>
        /// Static so the static RefreshCoins can reach it. It is set in Awake, so RefreshCoins
        /// needs an instance to have awakened first.
        /// </summary>
        private static GameObject _storeMoney;

        private void Awake()
        {
            _storeVirtualEC = gameObject.transform.Find("StoreContentVirtual/EnabledContainer").gameObject;
            _storeRealEC = gameObject.transform.Find("StoreContentReal/EnabledContainer").gameObject;
            _storeMoney = GameObject.Find("UI_Hud/MP_Money");

            // Outside multiplayer, tab changes are never listened to, and Start hides the store
            // instead.
            if (!GameHelper.IsMultiplayer)
                return;

            TabController.Instance.SelectionChanged += (o, e) =>
            {
                ProcessTabSelection();
            };
        }

        private void Start()
        {
            if (!GameHelper.IsMultiplayer)
            {
                _storeVirtualEC.SetActive(false);
                _storeRealEC.SetActive(false);
                _storeMoney.SetActive(false);
                return;
            }

            _storeMoney.SetActive(true);

            // Runs in this order: tab visibility, then coin text, then product wiring.
            ProcessTabSelection();
            RefreshCoins();
            UpdateProducts();
        }

        public static void RefreshCoins()
        {
            _storeMoney.transform.Find("TextBackground/MoneyText").gameObject.SetText(GameHelper.Current.Coins.ToString());
        }

        private void UpdateProducts()
        {
            UpdateProductsCore(_storeVirtualEC.FindSingle("ScrollArea"));
            UpdateProductsCore(_storeRealEC.FindSingle("ScrollArea"));
        }

        private void UpdateProductsCore(GameObject scrollGO)
        {
            foreach (var productGO in scrollGO.GetChidren())
            {
                // Product objects are named by purchase-type id, and children whose name matches
                // none are skipped.
                var purchaseType = PurchaseType.GetById(productGO.name);
                if (purchaseType == null)
                    continue;

                SPProductsController.UpdateProductGO(productGO, purchaseType);

                // Real-money products get their click only in UpdateRealMoneyProducts.
                if (!purchaseType.IsRealMoney)
                {
                    productGO.OnClick(Buy_Click);
                }
            }
        }

        public void UpdateRealMoneyProducts()
        {
            foreach (Product product in Purchasing.Products)
            {
                // Store products with no child of the same id are skipped.
                var productGO = _storeRealEC.transform.Find("ScrollArea/" + product.definition.id);
                if (productGO == null)
                    continue;

                productGO.Find("Price_Image/Text").gameObject.SetText(product.metadata.localizedPriceString);
                productGO.gameObject.OnClick(Buy_Click);
            }
        }

        private void Buy_Click(ControllerScreenEventArgs arg)
        {
            var productId = arg.SubscribedTo.name;
            var product = PurchaseType.GetById(productId);

            // A product above the hero's level is ignored silently. For example, MinHeroLevel 5
            // with LocalLevel 3 returns without raising OnBuy.
            if (product.MinHeroLevel > GameHelper.Current.UserCards.Hero.LocalLevel)
                return;

            if (OnBuy != null)
                OnBuy(this, new BuyEventArgs(product));
        }

        private void ProcessTabSelection()
        {
            // Exactly one of the two lists is active, following the selected tab.
            _storeRealEC.SetActive(!TabController.Instance.IsVirtualSelected);
            _storeVirtualEC.SetActive(TabController.Instance.IsVirtualSelected);
        }
    }
}
