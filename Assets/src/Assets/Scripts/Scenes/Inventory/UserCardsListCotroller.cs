/*
 * Shows a player's cards as clones of an inactive "CardSample" template under the "UserCards"
 * container, each clone named after its card Id. SetUserCards rebuilds the list through AddCard,
 * while HideCards, RemoveCard and RefreshCard find clones by that name. A click goes to
 * SelectCard, which flags the clone's UICardController and maps its name back to an IUserCard in
 * _allCards. _hiddenCards outlives rebuilds, so a card hidden earlier comes back inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UnityHelpers;
using CardGame.ClientBll.Common;
using UnityEngine;

namespace Assets.Scripts.Scenes.Inventory
{
	public class UserCardsListCotroller : MonoBehaviour
	{
		public event EventHandler SelectionChanged;
		public event EventHandler CardDoubleClicked;

		GameObject _cardContainer;
		GameObject _sampleCard;
		/// <summary>
		/// May list cards that have no clone yet, so a later AddCard with visible null still
		/// creates them inactive.
		/// </summary>
		private List<IUserCard> _hiddenCards = new List<IUserCard>();
		private List<IUserCard> _allCards = new List<IUserCard>();

		public IEnumerable<IUserCard> AllCards
		{
			get { return _allCards; }
		}

		Common.UICardController _selectedCardObject;
		IUserCard _selectedCard;

		readonly List<GameObject> _existingCardList = new List<GameObject>();

		void Awake()
		{
			_cardContainer = transform.Find("UserCards").gameObject;
			_sampleCard = transform.Find("UserCards/CardSample").gameObject;
			_sampleCard.SetActive(false);
		}


		void Start()
		{
		}

		public static UserCardsListCotroller InventoryInstance
		{
			get
			{
				return GOHelper.FindSingle("Canvas/Container/InventoryContainer/UserCardsListCotroller")
					.GetComponent<UserCardsListCotroller>();
			}
		}

		public static UserCardsListCotroller ArmoryInstance
		{
			get
			{
				return GOHelper.FindSingle("MergeCanvas/MergeContainer/UserCardsListCotroller")
					.GetComponent<UserCardsListCotroller>();
			}
		}

		public IUserCard SelectedCard
		{
			get { return _selectedCard; }
			private set
			{
				// SelectionChanged is raised only when the selected card actually changes.
				if (_selectedCard == value)
					return;

				_selectedCard = value;

				if (SelectionChanged != null)
					SelectionChanged(this, EventArgs.Empty);
			}
		}
		public void SetUserCards(IEnumerable<IUserCard> userCards, bool isShortForm)
		{
			// The card list and the card objects of an earlier call are reset, the objects taken out
			// first so that lookups by name find only the new ones; hidden state is kept.
			_allCards = new List<IUserCard>();
			if (_cardContainer != null)
				foreach (var oldCard in _cardContainer.transform.Cast<Transform>().Where(t => t.gameObject != _sampleCard).ToArray())
				{
					oldCard.SetParent(null, false);
					Destroy(oldCard.gameObject);
				}
			// Heroes come first: OrderBy puts IsHero false before true and Reverse flips that,
			// also reversing order within each group, e.g. A (non-hero), B (hero), C (non-hero)
			// become B, C, A.
			foreach (var userCard in userCards.OrderBy(uc => uc.Template.IsHero).Reverse())
			{
				AddCard(userCard, isShortForm, null);
			}
		}

		public void AddCard(IUserCard userCard, bool isShortForm, bool? visible)
		{
			// If Awake has not run yet, _sampleCard is still null, so the same lookups are done
			// here before cloning.
			if (_sampleCard == null)
			{
				_cardContainer = transform.Find("UserCards").gameObject;
				_sampleCard = transform.Find("UserCards/CardSample").gameObject;
				_sampleCard.SetActive(false);
			}
			
			_allCards.Add(userCard);

			var card = Instantiate(_sampleCard);
			// With null the stored hidden state decides; with a value that value wins and
			// _hiddenCards is updated to match.
			if (visible == null)
				card.SetActive(!_hiddenCards.Contains(userCard));
			else
			{
				card.SetActive(visible.Value);
				_hiddenCards.Remove(userCard);
				if (!visible.Value)
					_hiddenCards.Add(userCard);
			}
			card.name = userCard.Id.ToString();
			card.transform.SetParent(_cardContainer.transform, false);
			card.GetComponent<Common.UICardController>().ShortForm = isShortForm;
			card.GetComponent<Common.UICardController>().Sync(userCard);

			card.OnClick(CardFromList_Click);
			card.OnDoubleClick(CardFromList_DoubleClick);
		}

		public void HideCards(IEnumerable<IUserCard> cards)
		{
			// Replaces the hidden set: cards hidden by the earlier call are shown again first,
			// then the given cards are hidden, and the selection is cleared if it is among them.
			foreach (var userCard in _hiddenCards)
			{
				var card = GetCard(userCard);
				if (card != null)
					card.SetActive(true);
			}
			_hiddenCards.Clear();
			foreach (var userCard in cards)
			{
				var card = GetCard(userCard);
				if (card != null)
					card.SetActive(false);
				_hiddenCards.Add(userCard);
			}
			if (_hiddenCards.Contains(SelectedCard))
				SelectCard(null);
		}

		public void RefreshCard(IUserCard card)
		{
			_cardContainer.transform.Find(card.Id.ToString()).GetComponent<Common.UICardController>().Sync(card);
		}

		GameObject GetCard(IUserCard card)
		{
			var obj = _cardContainer.transform.Find(card.Id.ToString());
			if (obj == null)
				return null;

			return obj.gameObject;
		}

		public bool SelectFirst()
		{
			// Children are visited in container order; the inactive sample and hidden cards are
			// skipped because they are not active in the hierarchy.
			foreach (Transform card in _cardContainer.transform)
			{
				if (card.gameObject.activeInHierarchy)
				{
					SelectCard(card.gameObject);
					return true;
				}
			}
				
			return false;
		}

		public void RemoveCard(IUserCard card)
		{
			Destroy(_cardContainer.transform.Find(card.Id.ToString()).gameObject);
			_allCards.Remove(card);
			_hiddenCards.Remove(card);
			SelectCard(null);
		}

		public void RemoveSelection()
		{
			SelectCard(null);
		}
		void CardFromList_Click(ControllerScreenEventArgs args)
		{
			SelectCard(args.SubscribedTo);
		}

		void CardFromList_DoubleClick(ControllerScreenEventArgs args)
		{
			if (CardDoubleClicked != null)
				CardDoubleClicked(this, EventArgs.Empty);
		}

		private void SelectCard(GameObject selectedCard)
		{
			if (_selectedCardObject != null)
				_selectedCardObject.Selected = false;

			if (selectedCard != null)
			{
				_selectedCardObject = selectedCard.GetComponent<Common.UICardController>();
				// First throws if no card in _allCards has an Id matching the clone's name.
				SelectedCard = _allCards.Where(uc => uc.Id.ToString() == _selectedCardObject.name).First();
				_selectedCardObject.Selected = true;
			}
			else
			{
				// The fields are set directly, bypassing the SelectedCard setter, so clearing the
				// selection raises no SelectionChanged.
				_selectedCard = null;
				_selectedCardObject = null;
			}
		}
	}
}
