/*
 * Runs a card-merge screen where the user fills two slots from the shared armory card list, either
 * by double-clicking a list card or by clicking an empty slot. After each change the list is
 * filtered so that only cards that can still be merged stay visible. Once both slots hold cards, a
 * merge preview showing the result card, its price and its perk icon is fetched inside a progress
 * window. A merge asks the card service to combine the two cards, swaps them for the result in the
 * list, clears the slots and opens a popup describing the new card. Start must run first, because
 * it looks up every UI object the other methods use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using UnityEngine.UI;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;

namespace Assets.Scripts.Scenes.Inventory
{
	class ArmoryController : MonoBehaviour
	{
		/// <summary>
		/// Raised with the merged card before the list and slots are updated.
		/// </summary>
		public event Action<IUserCard> AfterMerge;

		private UICardController _slotA; 
		private UICardController _slotB;
		private UICardController _resultSlot;
		private GameObject _perkIcon;
		private Text _resultNumber;
		private GameObject _slots;
		private GameObject _noCardToMergeText;
		private GameObject _mergedCardEC;
		private GameObject _perkIconResult;
		private GameObject _perkDescription;

		public IUserCard SlotA { get { return _slotA.UserCard; } }
		public IUserCard SlotB { get { return _slotB.UserCard; } }

		/// <summary>
		/// Looked up with FindObjectOfType on each access instead of being cached.
		/// </summary>
		public static ArmoryController Instance { get { return FindObjectOfType<ArmoryController>(); } }

		private void Start()
		{
			// Double-clicking a card in the list fills the first empty slot with it.
			UserCardsListCotroller.ArmoryInstance.CardDoubleClicked += new EventHandler(UserCardsListCotroller_CardDoubleClicked);
			_slots = GOHelper.FindSingle("MergeCanvas/MergeContainer/Slots");
			_slotA = GOHelper.FindSingle("MergeCanvas/MergeContainer/Slots/SlotA").GetComponentInChildren<UICardController>();
			_slotB = GOHelper.FindSingle("MergeCanvas/MergeContainer/Slots/SlotB").GetComponentInChildren<UICardController>();
			_resultSlot = GOHelper.FindSingle("MergeCanvas/MergeContainer/Slots/Result").GetComponentInChildren<UICardController>();
			_perkIcon = GOHelper.FindSingle("MergeCanvas/MergeContainer/Slots/PerkIcon");
			_resultNumber = GOHelper.FindSingle("MergeCanvas/MergeContainer/Slots/ResultPriceLabel/Text").GetComponent<Text>();
			_slotA.gameObject.OnClick(Slot_Click);
			_slotB.gameObject.OnClick(Slot_Click);
			_slotA.gameObject.OnDoubleClick(Slot_DoubleClick);
			_slotB.gameObject.OnDoubleClick(Slot_DoubleClick);
			_slots.FindChild("Clear").OnClick(Clear_Click);
			_slots.FindChild("Merge").OnClick(Merge_Click);

			_mergedCardEC = GOHelper.FindSingle("PopupNewCardCanvas/PopupNewCard/EnabledContainer");
			_mergedCardEC.FindChild("Back/ButtonContainer/Ok").OnClick(args =>
			{
				_mergedCardEC.SetActive(false);
			});
			_mergedCardEC.FindChild("Blocker").OnClick(args =>
			{
				_mergedCardEC.SetActive(false);
			});
			_perkIconResult = _mergedCardEC.transform.Find("Back/Scale/PerkContainer/PerkIcon").gameObject;
			_perkDescription = _mergedCardEC.transform.Find("Back/Scale/PerkContainer/PerkDescription").gameObject;
			// The result popup stays hidden until a merge completes.
			_mergedCardEC.SetActive(false);
			_noCardToMergeText = GOHelper.FindSingle("MergeCanvas/MergeContainer/UserCardsListCotroller/NoCardsText");
		}

		public void SetUserCards(IEnumerable<IUserCard> userCards)
		{
			UserCardsListCotroller.ArmoryInstance.SetUserCards(userCards, true);
			// Applies the merge filter to the newly set list.
			UpdateCardList();
		}

		#region Events

		private void UserCardsListCotroller_CardDoubleClicked(object sender, EventArgs e)
		{
			// Slot A is filled before slot B. When both are already full, the selected card is
			// ignored, but the preview is still refreshed.
			if (_slotA.UserCard == null)
			{
				_slotA.Sync(UserCardsListCotroller.ArmoryInstance.SelectedCard);
			}
			else if (_slotB.UserCard == null)
			{
				_slotB.Sync(UserCardsListCotroller.ArmoryInstance.SelectedCard);
			}
			_perkIcon.SetActive(false);
			UpdateCardList();
			if (SlotA != null && SlotB != null)
			{
				// An error while loading clears the preview so that it never shows stale data.
				ProgressWindowController.Instance.Show(() =>
				{
					return GameHelper.Current.UserCards.GetMergeInfo(SlotA, SlotB);
				}, (Exception err, object s) =>
				{
					if (err != null)
					{
						MergeInfoLoaded(null);
						return;
					}
					MergeInfoLoaded((UserCardMergeInfo)s);
				});
			}
			else
			{
				MergeInfoLoaded(null);
			}
		}

		private void Merge_Click(ControllerScreenEventArgs args)
		{
			if (_slotA.UserCard == null || _slotB.UserCard == null)
			{
				MessageBox.Show(TranslationHelper.GetText("SceneArmory.SelectCards"), () => { });
				return;
			}
			// Stats are snapshotted from the card with the higher LocalLevel, or from slot A on a
			// tie. For example, with A at level 3 and B at level 5, B is used.
			var higherLevelSlot = _slotA.UserCard.LocalLevel < _slotB.UserCard.LocalLevel ? _slotB : _slotA;
			float attackBeforeMerge = higherLevelSlot.UserCard.GetAttributeValue(CardAttributes.Attack);
			float defenceBeforeMerge = higherLevelSlot.UserCard.GetAttributeValue(CardAttributes.Defence);
			float healthBeforeMerge = higherLevelSlot.UserCard.GetAttributeValue(CardAttributes.Health);

			ProgressWindowController.Instance.Show(
				() => { return GameHelper.Current.UserCards.Merge(_slotA.UserCard, _slotB.UserCard); },
				(e, s) =>
				{
					// On error nothing changes, and both slots keep their cards.
					if (e == null)
						AfterMergeAction((IUserCard)s, attackBeforeMerge, defenceBeforeMerge, healthBeforeMerge);
				});
		}

		void AfterMergeAction(IUserCard userCard, float attackBeforeMerge, float defenceBeforeMerge, float healthBeforeMerge)
		{
			if (AfterMerge != null) AfterMerge(userCard);
			// The source cards are removed while the slots still reference them, so this has to
			// happen before ClearSlots empties the slots.
			UserCardsListCotroller.ArmoryInstance.RemoveCard(_slotA.UserCard);
			UserCardsListCotroller.ArmoryInstance.RemoveCard(_slotB.UserCard);
			// The merge-partner check runs against the list after both source cards have been
			// removed.
			UserCardsListCotroller.ArmoryInstance.AddCard(userCard, true, HasCardsToMergeWith(userCard));

			ClearSlots();

			// A PerkAbilityId of -1 means the result has no perk, so none is described.
			if (userCard.PerkAbilityId == -1)
			{
				_perkDescription.SetChildText(string.Empty);
			}
			else
			{
				var ability = GameHelper.Current.Abilities.GetById(userCard.PerkAbilityId);
				_perkIconResult.GetComponent<Image>().sprite = ResourceHelper.GetAbilitySprite(userCard.PerkAbilityId);

				var name = ability.Name;
				// Backslashes are stripped from the ability name before it is displayed.
				if (name.Contains("\\"))
					name = name.Replace("\\", string.Empty);

				// The description is a format string, and its placeholders are filled from the
				// ability's Damage.
				_perkDescription.SetChildText("<color=#8585FFFF><b>" + name + "</b></color>\n" + string.Format(ability.Description, ability.Damage));
			}
			_perkIcon.SetActive(false);
			_mergedCardEC.GetComponentInChildren<UICardController>(true).Sync(userCard);
			_mergedCardEC.SetActive(true);
		}

		/// <summary>
		/// Clears both slots even when the removed card was in neither of them.
		/// </summary>
		public void RemoveCard(IUserCard soldCard)
		{
			UserCardsListCotroller.ArmoryInstance.RemoveCard(soldCard);
			ClearSlots();
		}

		private void Clear_Click(ControllerScreenEventArgs args)
		{
			ClearSlots();
		}

		private void ClearSlots()
		{
			_slotA.Sync(null);
			_slotB.Sync(null);
			UpdateCardList();
			MergeInfoLoaded(null);
			_perkIcon.SetActive(false);
		}

		private void Slot_Click(ControllerScreenEventArgs args)
		{
			// Only an empty slot accepts the selected list card, and clicking an occupied slot
			// does nothing.
			if (UserCardsListCotroller.ArmoryInstance.SelectedCard == null)
				return;

			var slot = args.SubscribedTo.GetComponentInChildren<UICardController>();

			if (slot.UserCard != null)
				return;

			slot.Sync(UserCardsListCotroller.ArmoryInstance.SelectedCard);
			UpdateCardList();
		}

		private void Slot_DoubleClick(ControllerScreenEventArgs args)
		{
			var slot = args.SubscribedTo.GetComponentInChildren<UICardController>();

			// Double-clicking an occupied slot empties it and clears the preview.
			if (slot.UserCard == null) return;

			slot.Sync(null);
			UpdateCardList();
			MergeInfoLoaded(null);
		}

		private void UpdateCardList()
		{
			// The dictionary is used as a set of cards to hide, so a card added by several rules
			// is counted once.
			var hiddenCards = new Dictionary<IUserCard, IUserCard>();
			IUserCard slotCard = null;

			// With both slots full, every list card is hidden. With one slot full, cards that
			// cannot merge with it are hidden. With both slots empty, cards that have no merge
			// partner are hidden.
			if (_slotA.UserCard != null && _slotB.UserCard != null)
			{
				foreach (var uc in UserCardsListCotroller.ArmoryInstance.AllCards)
				{
					hiddenCards[uc] = null;
				}
			}
			else if (_slotA.UserCard != null)
				slotCard = _slotA.UserCard;
			else if (_slotB.UserCard != null)
				slotCard = _slotB.UserCard;

			if (slotCard != null)
			{
				foreach (var uc in UserCardsListCotroller.ArmoryInstance.AllCards.Where(uc => !slotCard.CanMerge(uc)))
				{
					hiddenCards[uc] = null;
				}
			}

			if (_slotA.UserCard == null && _slotB.UserCard == null)
			{
				foreach (var uc in
					UserCardsListCotroller.ArmoryInstance.AllCards.Where(uc => !HasCardsToMergeWith(uc)))
				{
					hiddenCards[uc] = null;
				}
			}

			var cards = UserCardsListCotroller.ArmoryInstance.AllCards.ToArray();
			UserCardsListCotroller.ArmoryInstance.HideCards(hiddenCards.Keys);
			// The no-cards text appears only when every card is hidden and at least one slot is
			// still empty. For example, with four cards, all four hidden and slot A filled, the
			// text is shown.
			_noCardToMergeText.SetActive(hiddenCards.Count == cards.Length &&
					(_slotA.UserCard == null || _slotB.UserCard == null));
		}

		private static bool HasCardsToMergeWith(IUserCard card)
		{
			// Returns true if any list card passes CanMerge with the given card. Whether the card
			// can match itself depends on CanMerge.
			return UserCardsListCotroller.ArmoryInstance.AllCards.Where(uc => card.CanMerge(uc)).FirstOrDefault() != null;
		}

		private void MergeInfoLoaded(UserCardMergeInfo mergeInfo)
		{
			// A null argument clears the result slot and the price label. Otherwise the result
			// card and price are shown, and the perk icon appears only when PerkAbilityId is not
			// -1.
			if (mergeInfo == null)
			{
				_resultNumber.text = string.Empty;
				_resultSlot.Sync(null);
			}
			else
			{
				_resultSlot.Sync(mergeInfo.ResultCard);
				_resultNumber.text = "" + mergeInfo.Price;
				if (mergeInfo.ResultCard.PerkAbilityId == -1)
				{
					_perkIcon.SetActive(false);
				}
				else
				{
					_perkIcon.SetActive(true);
					_perkIcon.GetComponent<Image>().sprite = ResourceHelper.GetAbilitySprite(mergeInfo.ResultCard.PerkAbilityId);
				}
			}
		}

		#endregion Event
	}
}
