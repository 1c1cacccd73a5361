/*
 * Handles every purchase in the shop scene. Buy clicks from both product controllers arrive
 * through their OnBuy events and each one is logged to analytics. A chest product first opens a
 * confirmation pop-up. Real-money products go to Purchasing. Virtual products are checked against
 * the coin balance, then either open the chest canvas or ask for a yes/no answer and run the
 * purchase behind a progress window. A coroutine waits for the store to initialize and then fills
 * in real-money prices for the controller that matches the game mode.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.SharedClientServer;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Shop
{
	public class ShopController : MonoBehaviour
	{
		private GameObject _popUpBeforeBuyDeck;
		private Button _continueButton;

		private void Awake()
		{
			// Both product controllers must exist when this runs, because Instance returns null
			// otherwise.
			SPProductsController.Instance.OnBuy += ProductsController_OnBuy;
			MPProductsController.Instance.OnBuy += ProductsController_OnBuy;
		}

		private void Start()
		{
			GameObject popUpBeforeBuyChest = GameObject.Find("Canvas/ChestInfoPopUp");
			_popUpBeforeBuyDeck = popUpBeforeBuyChest.transform.Find("EnabledContainer").gameObject;
			Button cancelButton = _popUpBeforeBuyDeck.transform.Find("Background/CancelButton").GetComponent<Button>();
			cancelButton.onClick.AddListener(() =>
			{
				_popUpBeforeBuyDeck.SetActive(false);
			});
			_continueButton = _popUpBeforeBuyDeck.transform.Find("Background/ContinueButton").GetComponent<Button>();

			SoundHelper.PlayBackGroundGroup("Other");
			StartCoroutine(CheckStoreInitialized());
		}

		/// <summary>
		/// Checks every half second with no limit, updates prices once when Purchasing reports it
		/// is initialized, and then ends.
		/// </summary>
		private IEnumerator CheckStoreInitialized()
		{
			while (true)
			{
				if (Purchasing.IsInitialized)
				{
					if (GameHelper.IsMultiplayer)
						MPProductsController.Instance.UpdateRealMoneyProducts();
					else
						SPProductsController.Instance.UpdateRealMoneyProducts();

					yield break;
				}

				yield return new WaitForSeconds(0.5f);
			}
		}

		private void ProductsController_OnBuy(object sender, BuyEventArgs e)
		{
			string buyAnaltyic = "purchaseTry";
			var buyGems = new Dictionary<string, object> { { "productType", e.PurcjaseType.Id } };
			Analytics.CustomEvent(buyAnaltyic, buyGems);

			if (e.PurcjaseType.ChestType != null)
			{
				_popUpBeforeBuyDeck.SetActive(true);
				// Old listeners are removed first, so earlier chest clicks don't also buy when
				// Continue is pressed.
				_continueButton.onClick.RemoveAllListeners();
				_continueButton.onClick.AddListener(() =>
				{
					_popUpBeforeBuyDeck.SetActive(false);
					BuyCore(e.PurcjaseType);
				});
			}
			else
				BuyCore(e.PurcjaseType);
		}

		private void BuyCore(PurchaseType purchaseType)
		{
			if (purchaseType.IsRealMoney)
				Purchasing.Purchase(purchaseType.Id);
			else
				BuyForVirtual(purchaseType);
		}

		private void BuyForVirtual(PurchaseType purchaseType)
		{
			// The price depends on the hero level, matching the value shown on the tile.
			if (GameHelper.Current.Coins < purchaseType.GetCoinPrice(GameHelper.Current.UserCards.Hero.LocalLevel))
			{
				PopupOkCancelController.Instance.TextAlignment = TextAnchor.MiddleLeft;

				var text = TranslationHelper.GetText("SceneShop.NotEnoughCoins", GameHelper.Current.Coins);
				MessageBox.Show(text);
				return;
			}

			if (purchaseType.ChestType != null)
			{
				ChestCanvasController.Innstance.Show(purchaseType);
			}
			else
			{
				MessageBox.Show(TranslationHelper.GetText("SceneShop.AreSureToPurchase"), () =>
				{
					ProgressWindowController.Instance.Show(() =>
					{
						GameHelper.Current.Purchase(purchaseType);
					}, (e, s) =>
					{
						// Both coin displays are refreshed whatever the outcome. The success
						// message appears only when the first callback argument is null.
						SPProductsController.RefreshCoins();
						MPProductsController.RefreshCoins();

						if (e == null)
							MessageBox.Show("Purchase succeeded!");
					}, false);
				}, MessageBoxButtons.YesNo);
			}
		}
	}
}
