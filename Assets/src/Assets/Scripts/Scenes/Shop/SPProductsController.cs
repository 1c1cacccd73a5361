/*
 * Runs the single-player shop panels. Awake finds the virtual and real-money containers and the
 * HUD money object. Start shows the panel that matches the shared tab choice, then fills each
 * virtual product tile with its coin price and sprite and wires it to Buy_Click, which turns the
 * click into an OnBuy event. In multiplayer all three objects are hidden and there is no tab
 * subscription. Real-money prices come later, through UpdateRealMoneyProducts, once the store is
 * initialized. Start and ProcessTabSelection depend on the fields that Awake fills.
 */
using System;
using System.Globalization;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.SharedClientServer;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Shop
{
	public class SPProductsController : MonoBehaviour
	{
		public event EventHandler<BuyEventArgs> OnBuy;

		public static SPProductsController Instance
		{
			// Searches the scene again on every access, so it returns null when no active instance
			// exists.
			get { return FindObjectOfType<SPProductsController>(); }
		}

		private GameObject _storeRealEC;

		private GameObject _storeVirtualEC;

		/// <summary>
		/// Static so that the static RefreshCoins can reach the HUD money object that Awake stores
		/// here. ShopController calls RefreshCoins after purchases.
		/// </summary>
		private static GameObject _storeMoney;

		private void Awake()
		{
			_storeVirtualEC = gameObject.transform.Find("StoreContentVirtual/EnabledContainer").gameObject;
			_storeRealEC = gameObject.transform.Find("StoreContentReal/EnabledContainer").gameObject;
			_storeMoney = GameObject.Find("UI_Hud/SP_Money");

			if (GameHelper.IsMultiplayer)
				return;

			// Subscribed only in single player, so each tab switch toggles the two panels.
			TabController.Instance.SelectionChanged += (o, e) => { ProcessTabSelection(); };
		}

		private void Start()
		{
			if (GameHelper.IsMultiplayer)
			{
				_storeVirtualEC.SetActive(false);
				_storeRealEC.SetActive(false);
				_storeMoney.SetActive(false);

				return;
			}
			_storeMoney.SetActive(true);

			ProcessTabSelection();

			RefreshCoins();

			var scrollAreas = GOHelper.FindSingle(_storeVirtualEC, "ScrollArea");
			foreach (var productGO in scrollAreas.GetChidren())
			{
				var pt = PurchaseType.GetById(productGO.name);
				// Tiles whose name is not a PurchaseType id, or that are real-money products, get
				// no price and no click handler here.
				if (pt == null || pt.IsRealMoney)
					continue;

				UpdateProductGO(productGO, pt);
				productGO.OnClick(Buy_Click);
			}
		}

		/// <summary>
		/// The sprite checks run in sequence and each later one overwrites the image. So a
		/// ResetHero product or one with consumable abilities shows the hero sprite or the class
		/// magic-pack sprite even when CardTemlate is set.
		/// </summary>
		public static void UpdateProductGO(GameObject productGO, PurchaseType pt)
		{
			if (!pt.IsRealMoney)
			{
				// Example: for a hero at LocalLevel 3 the label shows GetCoinPrice(3), the same
				// price BuyForVirtual checks the coin balance against.
				productGO.FindSingle("Image/Text")
					.SetText(pt.GetCoinPrice(GameHelper.Current.UserCards.Hero.LocalLevel).ToString());
			}

			if (pt.CardTemlate != null)
			{
				productGO.GetComponent<Image>().sprite = ResourceHelper.GetCardSprite(pt.CardTemlate);

				var disabledGO = productGO.FindSingle("Disabled");
				if (disabledGO != null)
				{
					// Example: with hero LocalLevel 3 and MinHeroLevel 5, the Disabled overlay is
					// shown and its text is the translated message formatted with 5.
					if (GameHelper.Current.UserCards.Hero.LocalLevel >= pt.MinHeroLevel)
					{
						disabledGO.SetActive(false);
					}
					else
					{
						disabledGO.SetActive(true);
						string text = string.Format(CultureInfo.InvariantCulture,
							TranslationHelper.GetText("SceneShop.MinHeroLevel"), pt.MinHeroLevel);
						disabledGO.SetChildText(text);
					}
				}
			}

			if (pt.ResetHero)
				productGO.GetComponent<Image>().sprite =
					ResourceHelper.GetCardSprite(GameHelper.Current.UserCards.Hero.Template);

			if (pt.ConsumableAbilitiesCount > 0)
				productGO.GetComponent<Image>().sprite =
					ResourceHelper.GetSprite("Shop/" + GameHelper.Current.UserCards.Hero.Template.CardClass +
					                         "MagicPack");
		}

		public static void RefreshCoins()
		{
			_storeMoney.transform.Find("TextBackground/MoneyText")
				.gameObject.SetText(GameHelper.Current.Coins.ToString());
		}

		public void UpdateRealMoneyProducts()
		{
			foreach (var p in Purchasing.Products)
			{
				// Store products that have no tile under ScrollArea are skipped.
				var productGO = _storeRealEC.transform.Find("ScrollArea/" + p.definition.id);
				if (productGO == null)
					continue;

				productGO.Find("Price_Image/Text").gameObject.SetText(p.metadata.localizedPriceString);
				_storeRealEC.FindChild("ScrollArea/" + p.definition.id).OnClick(Buy_Click);
			}
		}
		
		private void Buy_Click(ControllerScreenEventArgs arg)
		{
			// The clicked tile's name is used as the product id. GetById may return null, and that
			// null is still sent through OnBuy.
			var purchaseType = PurchaseType.GetById(arg.SubscribedTo.name);
			if (OnBuy != null)
				OnBuy(this, new BuyEventArgs(purchaseType));
		}

		private void ProcessTabSelection()
		{
			// Exactly one of the two panels stays active.
			_storeRealEC.SetActive(!TabController.Instance.IsVirtualSelected);
			_storeVirtualEC.SetActive(TabController.Instance.IsVirtualSelected);
		}
	}
}
