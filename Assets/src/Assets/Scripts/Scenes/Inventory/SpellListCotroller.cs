/*
 * Builds and manages the tile list of consumable abilities the player holds. DisplaySpells clones
 * a hidden sample tile once per ability id, in ascending id order, and names each clone with its
 * id. RefreshCard, RemoveCard and SelectCard all use that name to map a tile back to its ability.
 * Selecting a tile moves the highlight and raises SelectionChanged when the selected ability
 * changes, but clearing the selection raises no event.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Inventory
{
	public class SpellListCotroller : MonoBehaviour
	{
		public event EventHandler SelectionChanged;

		private GameObject _cardContainer;
		private GameObject _sampleCard;
		private GameObject _selectedCardObject;
		private CardGame.ClientBll.Common.Ability _selectedCard;

		public static SpellListCotroller Instance
		{
			get
			{
				var canvas = GameObject.Find("SpellCanvas");
				return canvas.transform.Find("SpellsContainer/SpellList").GetComponent<SpellListCotroller>();
			}
		}

		public CardGame.ClientBll.Common.Ability SelectedCard
		{
			get
			{
				return _selectedCard;
			}
			// The event fires only on a real change, so selecting the same ability again stays
			// silent.
			private set
			{
				if (_selectedCard == value)
				{
					return;
				}
				_selectedCard = value;
				if (SelectionChanged != null)
					SelectionChanged(this, EventArgs.Empty);
			}
		}

		void Start()
		{
			SelectFirst();
		}

		public bool DisplaySpells()
		{
			//container for all cards
			_cardContainer = transform.Find("Spells").gameObject;
			//card sample to be cloned
			_sampleCard = transform.Find("Spells/CardSample").gameObject;
			//hide sample
			_sampleCard.SetActive(false);

			//clone to container all the rest cards
			foreach (var c in GameHelper.Current.ConsumableAbilityIds.OrderBy(a => a))
			{
				//clone the sample
				var clone = Instantiate(_sampleCard);
				//set name of the clone according to the card's unique identifier
				clone.SetActive(true);
				// The tile's name is its ability id; SelectCard parses it back with int.Parse, and
				// lookups find tiles by it.
				clone.name = c.ToString();
				clone.transform.SetParent(_cardContainer.transform, false);

				var card = GameHelper.Current.Abilities.GetById(c);
				SyncCard(clone, card);

				clone.OnClick(CardFromList_Click);
			}
			return SelectFirst();
		}

		public void RefreshCard(CardGame.ClientBll.Common.Ability ability)
		{
			SyncCard(_cardContainer.transform.Find(ability.Id.ToString()).gameObject, ability);
		}

		private GameObject GetCard(CardGame.ClientBll.Common.Ability ability)
		{
			var t = _cardContainer.transform.Find(ability.Id.ToString());
			if (t == null)
			{
				return null;
			}
			return t.gameObject;
		}

		/// <summary>
		/// Returns true once the first active child has been selected. The container is resolved
		/// here too, because Start may call this method before DisplaySpells has run.
		/// </summary>
		public bool SelectFirst()
		{
			if (_cardContainer == null)
			{
				_cardContainer = transform.Find("Spells").gameObject;
			}
			foreach (Transform t in _cardContainer.transform)
			{
				if (t.gameObject.activeSelf)
				{
					SelectCard(t.gameObject);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Destroys the tile named by the ability's id and clears the selection without raising
		/// SelectionChanged.
		/// </summary>
		public void RemoveCard(CardGame.ClientBll.Common.Ability card)
		{
			Destroy(_cardContainer.transform.Find(card.Id.ToString()).gameObject);
			SelectCard(null);
		}

		/// <summary>
		/// The count is read from the game's current state, so a refresh after a sale shows the new
		/// number.
		/// </summary>
		private static void SyncCard(GameObject card, CardGame.ClientBll.Common.Ability ability)
		{
			card.transform.Find("Image").GetComponent<Image>().sprite = ResourceHelper.GetConsumableAbilityCardSprite(ability.Id);
			card.transform.Find("Image/Container/CountText").gameObject.SetText(GameHelper.Current.GetConsumableAbilityCount(ability.Id).ToString());
		}

		public void RemoveSelection()
		{
			SelectCard(null);
		}

		private void CardFromList_Click(ControllerScreenEventArgs args)
		{
			SelectCard(args.SubscribedTo);
		}

		/// <summary>
		/// The old highlight is always turned off first. A null tile clears the backing field
		/// directly, so no SelectionChanged event fires. A non-null tile resolves its ability from
		/// the tile name and goes through the property, which may raise the event.
		/// </summary>
		private void SelectCard(GameObject selectedCard)
		{
			if (_selectedCardObject != null)
			{
				_selectedCardObject.transform.Find("Selection").gameObject.SetActive(false);
			}

			_selectedCardObject = selectedCard;
			if (selectedCard != null)
			{
				SelectedCard = GameHelper.Current.Abilities.GetById(int.Parse(_selectedCardObject.name));
				
				_selectedCardObject.transform.Find("Selection").gameObject.SetActive(true);
			}
			else
			{
				_selectedCard = null;
			}
		}
	}
}
