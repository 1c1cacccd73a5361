/*
 * Coordinates the inventory scene by wiring the card list, battle formation, card info panel,
 * armory, tab bar and spell panels together through their events, so that every view stays in step
 * when cards are selected, placed, sold or merged. Start subscribes the handlers, then loads the
 * user's cards inside a progress window and passes them to the armory and the list, hiding cards
 * already in hand. The list and the formation share one selection: selecting in one clears the
 * other, and the info panel shows whichever still holds a card. Formation edits are written back
 * to the game only when the player navigates away, and only if a hero is placed.
 */
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Scenes.Inventory
{
	public class InventoryController : MonoBehaviour
	{
		/// <summary>
		/// Roots of the three tab pages, switched on and off in ProcessTabSelection; they are
		/// looked up by path in Start, so the scene must contain these objects.
		/// </summary>
		private GameObject _inventoryContainer;
		private GameObject _mergeContainer;
		private GameObject _spellsContainer;
		/// <summary>
		/// Text holder for the selected spell's long description; it is emptied whenever no spell
		/// is shown.
		/// </summary>
		private GameObject _descriptionLong;

		#region init

		private void Start()
		{
			SoundHelper.PlayBackGroundGroup("Other");
			UserCardsListCotroller.InventoryInstance.SelectionChanged += SelectedCard_Changed;
			UserCardsListCotroller.InventoryInstance.CardDoubleClicked += UserCardsListCotroller_CardDoubleClicked;

			BattleFormationController.Instance.CardPositionClick += BattleFormationController_CardPositionClick;
			BattleFormationController.Instance.CardSelectionChanged += SelectedCard_Changed;
			BattleFormationController.Instance.BattleFormationChanged += BattleFormationController_BattleFormationChanged;

			CardInfoController.Instance.Visible = false;
			CardInfoController.Instance.SellClick += CardInfoController_SellClick;
			CardInfoController.Instance.CardChanged += CardInfoController_CardChanged;

			VericalSwipePanel.Instance.Navigating += VericalSwipePanel_Navigating;

			_inventoryContainer = GameObject.Find("Canvas/Container/InventoryContainer");
			_mergeContainer = GameObject.Find("MergeCanvas").transform.Find("MergeContainer").gameObject;
			_spellsContainer = GameObject.Find("SpellCanvas").transform.Find("SpellsContainer").gameObject;

			TabController.Instance.SelectionChanged += (o, e) => ProcessTabSelection();
			// The first delegate runs under the progress window and returns the card array,
			// refreshing multiplayer state first. The second delegate receives the error or the
			// result. A failure in multiplayer returns to the Multiplayer scene, and a failure in
			// single player leaves the list unloaded.
			ProgressWindowController.Instance.Show(() =>
			{
				if (GameHelper.IsMultiplayer)
				{
					GameHelper.CurrentMP.Refresh();
				}
				return GameHelper.Current.UserCards.GetAll().ToArray();
			},
				(e, s) =>
				{
					if (e != null && GameHelper.IsMultiplayer)
					{
						SceneManager.LoadScene("Multiplayer");
					}
					else if (e == null)
					{
						SetUserCards((IUserCard[]) s);
					}
				}, false);

			var canvas = GameObject.Find("SpellCanvas");
			_descriptionLong = canvas.transform.Find("SpellsContainer/DescriptionLong").gameObject;

			SpellListCotroller.Instance.SelectionChanged += SelectedSpellCard_Changed;

			SpellInfoController.Instance.SellClick += SpellInfoController_SellClick;

			SpellInfoController.Instance.Visible = false;

			// DisplaySpells returns false when it finds no active spell tile to select; the info
			// panel is then hidden through DisplayCard(null).
			if (!SpellListCotroller.Instance.DisplaySpells())
			{
				SpellInfoController.Instance.DisplayCard(null);
			}
			ArmoryController.Instance.AfterMerge += Armory_AfterMerge;
		}

		/// <summary>
		/// Cards already in hand are hidden from the list so they cannot be placed a second time.
		/// If the list has nothing visible to select, selection falls back to the first card in the
		/// formation.
		/// </summary>
		private void SetUserCards(IEnumerable<IUserCard> userCards)
		{
			ArmoryController.Instance.SetUserCards(userCards);
			UserCardsListCotroller.InventoryInstance.SetUserCards(userCards, false);
			UserCardsListCotroller.InventoryInstance.HideCards(
				GameHelper.Current.GetInHandCards().Select(c => c.UserCard));

			if (!UserCardsListCotroller.InventoryInstance.SelectFirst())
			{
				BattleFormationController.Instance.SelectFirst();
			}
		}
		#endregion

		/// <summary>
		/// Every card now in the formation is hidden from the list, so one card cannot be shown in
		/// both places.
		/// </summary>
		private void BattleFormationController_BattleFormationChanged(object sender, EventArgs e)
		{
			var cards = BattleFormationController.Instance.GetCardSet();
			UserCardsListCotroller.InventoryInstance.HideCards(cards.Select(c => c.UserCard));
		}

		/// <summary>
		/// Runs before the screen is left. If the formation has unsaved changes and contains no
		/// hero, navigation is held and a Yes/No box asks whether to go on; Yes resumes navigation
		/// without saving the formation. If a hero is present, the whole set is stored as the
		/// in-hand cards and navigation goes ahead.
		/// </summary>
		private void VericalSwipePanel_Navigating(object sender, VericalSwipePanelNavigateEventArgs e)
		{
			if (BattleFormationController.Instance.HasChnges)
			{
				var cardSet = BattleFormationController.Instance.GetCardSet().ToArray();

				var hero = cardSet.Where(c => c.UserCard.Template.IsHero).FirstOrDefault();
				if (hero == null)
				{
					e.MarkAsNavigateWithContinue();
					string message = TranslationHelper.GetText("SceneInventory.NotSaveHero");
					MessageBox.Show(message, () => VericalSwipePanel.Instance.ContinueNavigating(), MessageBoxButtons.YesNo);
					return;
				}
				else
				{
					GameHelper.Current.SetInHandCards(cardSet);
				}
			}
		}

		/// <summary>
		/// The card shown in the info panel changed, so its tiles in both the list and the
		/// formation are redrawn.
		/// </summary>
		private void CardInfoController_CardChanged(object sender, EventArgs e)
		{
			UserCardsListCotroller.InventoryInstance.RefreshCard(CardInfoController.Instance.DisplayedCard);
			BattleFormationController.Instance.RefreshCard(CardInfoController.Instance.DisplayedCard);
		}

		/// <summary>
		/// The card to sell is read when Yes is pressed. In multiplayer the sale runs inside the
		/// progress window, and the views update only if it succeeds. In single player the sale
		/// runs at once and the views update straight after.
		/// </summary>
		private void CardInfoController_SellClick(object sender, EventArgs e)
		{
			var question = TranslationHelper.GetText("SceneInventory.SureToSell");
			MessageBox.Show(question, () =>
			{
				var toSell = CardInfoController.Instance.DisplayedCard;
				if (GameHelper.IsMultiplayer)
				{
					ProgressWindowController.Instance.Show(
						() =>
						{
							toSell.Sell();
							return toSell;
						},
						(error, s) =>
						{
							if (error == null)
								AfterUserCardSell((IUserCard)s);
						}, false);
				}
				else
				{
					toSell.Sell();

					AfterUserCardSell(toSell);
				}

			}, MessageBoxButtons.YesNo);
		}

		/// <summary>
		/// The result of a merge is one of the two armory slots; the other slot holds the
		/// sacrificed card. For example, with SlotA = X, SlotB = Y and merged = Y, X is removed
		/// from the formation and the list, and the info panel is hidden if it was showing X. If
		/// the panel shows the merged card, it is redrawn with the new stats.
		/// </summary>
		private void Armory_AfterMerge(IUserCard merged)
		{
			IUserCard sacrificed = null;
			if (ArmoryController.Instance.SlotA != merged)
				sacrificed = ArmoryController.Instance.SlotA;
			else
				sacrificed = ArmoryController.Instance.SlotB;

			BattleFormationController.Instance.RemoveCard(sacrificed);
			UserCardsListCotroller.InventoryInstance.RemoveCard(sacrificed);
			if (CardInfoController.Instance.DisplayedCard == sacrificed)
			{
				CardInfoController.Instance.Visible = false;
			}
			UserCardsListCotroller.InventoryInstance.RefreshCard(merged);
			BattleFormationController.Instance.RefreshCard(merged);
			if (CardInfoController.Instance.DisplayedCard == merged)
				CardInfoController.Instance.DisplayCard(merged);
		}

		/// <summary>
		/// Drops the sold card from the formation, the list and the armory, then hides the info
		/// panel, because it may have been showing that card.
		/// </summary>
		private static void AfterUserCardSell(IUserCard soldCard)
		{
			BattleFormationController.Instance.RemoveCard(soldCard);
			UserCardsListCotroller.InventoryInstance.RemoveCard(soldCard);
			ArmoryController.Instance.RemoveCard(soldCard);
			CardInfoController.Instance.Visible = false;
		}

		/// <summary>
		/// Each container's active state follows its own tab flag, and the tutorial for the chosen
		/// tab is started. The creatures tab also prunes deleted cards from the formation. The
		/// final branch covers the magic tab and any state where neither of the first two flags is
		/// set.
		/// </summary>
		private void ProcessTabSelection()
		{
			_inventoryContainer.SetActive(TabController.Instance.AreCreaturesSelected);
			_mergeContainer.SetActive(TabController.Instance.IsMergeSelected);
			_spellsContainer.SetActive(TabController.Instance.IsMagicSelected);
			if (TabController.Instance.AreCreaturesSelected)
			{
				BattleFormationController.Instance.RemoveDeletedCards();
				Tutorial.TutorialManager.Start("Inventory");
			}
			else if (TabController.Instance.IsMergeSelected)
			{
				Tutorial.TutorialManager.Start("Armory");
			}
			else
			{
				Tutorial.TutorialManager.Start("MagicInventory");
			}
		}

		/// <summary>
		/// Places the selected list card on the clicked formation slot only when a list card is
		/// selected, a slot is selected, the card is not already in the formation, and that slot is
		/// empty. If any check fails, the click does nothing.
		/// </summary>
		private void BattleFormationController_CardPositionClick(object sender, EventArgs e)
		{
			if (UserCardsListCotroller.InventoryInstance.SelectedCard == null)
			{
				return;
			}

			if (BattleFormationController.Instance.SelectedPosition == null)
			{
				return;
			}

			if (BattleFormationController.Instance.HasUserCard(UserCardsListCotroller.InventoryInstance.SelectedCard))
			{
				return;
			}

			if (BattleFormationController.Instance.GetCardAtPosition(BattleFormationController.Instance.SelectedPosition.Value) != null)
			{
				return;
			}

			BattleFormationController.Instance.AddCardAtPosition(UserCardsListCotroller.InventoryInstance.SelectedCard, BattleFormationController.Instance.SelectedPosition.Value);
		}

		/// <summary>
		/// A double-click places the selected list card on the free slot the formation reports;
		/// nothing happens when no free slot is returned.
		/// </summary>
		private void UserCardsListCotroller_CardDoubleClicked(object sender, EventArgs e)
		{
			var emptyPosition = BattleFormationController.Instance.GetFreePosition();
			if (emptyPosition == null)
			{
				return;
			}
			BattleFormationController.Instance.AddCardAtPosition(UserCardsListCotroller.InventoryInstance.SelectedCard, emptyPosition.Value);
		}

		/// <summary>
		/// Shared by the list and the formation. The sender's counterpart loses its selection
		/// first, so at most one source still holds a card. The formation's card is preferred, and
		/// otherwise the list's is used. The panel is shown even when the result is null.
		/// </summary>
		private void SelectedCard_Changed(object sender, EventArgs e)
		{
			IUserCard userCard = null;
			if (sender is BattleFormationController)
			{
				UserCardsListCotroller.InventoryInstance.RemoveSelection();
			}
			else
			{
				BattleFormationController.Instance.RemoveSelection();
			}
			if (BattleFormationController.Instance.SelectedUserCard != null)
			{
				userCard = BattleFormationController.Instance.SelectedUserCard;
			}
			else
			{
				userCard = UserCardsListCotroller.InventoryInstance.SelectedCard;
			}

			DisplayCardInfo(userCard);
		}

		private void DisplayCardInfo(IUserCard userCard)
		{
			CardInfoController.Instance.Visible = true;
			CardInfoController.Instance.DisplayCard(userCard);
		}

		private void SpellInfoController_SellClick(object sender, EventArgs e)
		{
			var question = TranslationHelper.GetText("SceneInventory.SureToSell");
			MessageBox.Show(question, () =>
			{
				this.Sell(SpellInfoController.Instance.DisplayedAbility);
			}, MessageBoxButtons.YesNo);
		}

		/// <summary>
		/// Sells one unit of the consumable inside the progress window. The views are then updated
		/// in the completion callback.
		/// </summary>
		private void Sell(Ability ability)
		{
			ProgressWindowController.Instance.Show(() =>
			{
				GameHelper.Current.SellConsumableAbility(ability.Id, 1);
				return null;
			}, (e, s) =>
				{
					AfterSellUpdate(ability);
				}, false);
		}

		/// <summary>
		/// While units remain, only the tile's count is redrawn. At zero the tile is removed, and
		/// the info panel and description are cleared.
		/// </summary>
		private void AfterSellUpdate(Ability ability)
		{
			if (GameHelper.Current.GetConsumableAbilityCount(ability.Id) > 0)
			{
				SpellListCotroller.Instance.RefreshCard(ability);
			}
			else
			{
				SpellListCotroller.Instance.RemoveCard(SpellInfoController.Instance.DisplayedAbility);
				DisplaySpellCardInfo(null);
			}
		}

		private void SelectedSpellCard_Changed(object sender, EventArgs e)
		{
			DisplaySpellCardInfo(SpellListCotroller.Instance.SelectedCard);
		}

		/// <summary>
		/// A null ability hides the info panel and empties the long description. Otherwise the
		/// panel is shown and both are filled from the ability.
		/// </summary>
		private void DisplaySpellCardInfo(Ability abilityCard)
		{
			if (abilityCard == null)
			{
				GOHelper.SetChildText(_descriptionLong, string.Empty);
				SpellInfoController.Instance.Visible = false;
			}
			else
			{
				SpellInfoController.Instance.Visible = true;
				SpellInfoController.Instance.DisplayCard(abilityCard);
				GOHelper.SetChildText(_descriptionLong, abilityCard.Description);
			}
		}
	}
}
