using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using Assets.Scripts.Common;
using CardGame.BattleEngine;
using UnityEngine.UI;
using CardGame.ClientBll.Common;

namespace Assets.Scripts.Scenes.Inventory
{
    /// <summary>
    /// Background controller for BattleFormation object.
    /// </summary>
    public class BattleFormationController : MonoBehaviour
    {
        /// <summary>
        /// Fired when the card position is clicked. Used to select a new position.
        /// </summary>
        public event EventHandler CardPositionClick;

        /// <summary>
        /// Fired when the New position is clicked and it has a valid card. Used to select a new card.
        /// </summary>
        public event EventHandler CardSelectionChanged;

        /// <summary>
        /// Occurs when the card on the Battle Formation is changed.
        /// </summary>
        public event EventHandler BattleFormationChanged;

        /// <summary>
        /// The Selected Position. It can be null.
        /// </summary>
        private int? _selectedPosition = null;

        /// <summary>
        /// The Selected UserCardSimple.
        /// </summary>
        public IUserCard SelectedUserCard
        {
            get
            {
                // Goes through GetCardAtPosition, which throws if the stored position has no
                // matching slot; positions set by this class always come from slot names.
                return _selectedPosition == null ? null : GetCardAtPosition((int) _selectedPosition);
            }
        }

        public int? SelectedPosition
        {
            get { return _selectedPosition; }
        }
        
        /// <summary>
        /// Has any card been added.
        /// </summary>
        public bool HasChnges { get; private set; }

        /// <summary>
        /// The Battle Formation set.
        /// </summary>
        private List<GameObject> _battleFormation = new List<GameObject>(8);

        /// <summary>
        /// User Set.
        /// </summary>
        private Dictionary<GameObject, IUserCard> _userSet = new Dictionary<GameObject, IUserCard>();

        public static BattleFormationController Instance
        {
            get
            {
                return GOHelper.FindSingle("Canvas/Container/InventoryContainer/BattleFormation")
                    .GetComponent<BattleFormationController>();
            }
        }
        
        /// <summary>
        /// Holds the reference to all the nodes.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < 7; i++)
            {
                // Slots are named with suffixes 8 to 14 (i + 8), so a slot's position is the
                // number after the underscore in its name, not its index in _battleFormation.
                // Every lookup by position depends on this naming.
                GameObject card = transform.Find("BattleFormationCard_" + (i + 8)).gameObject;
                card.OnClick(BattleFormationCardClicked);
                card.OnDoubleClick(RemoveCard_DoubleClick);

                _battleFormation.Add(card);
                // Each slot starts empty with a null entry, so _userSet[slot] never throws for a
                // known slot and null always means "no card here".
                _userSet.Add(card, null);
            }
        }

        void Start()
        {
            DrawCards();
        }

        /// <summary>
        /// Draw the cards.
        /// </summary>
        public void DrawCards()
        {
            // The source sequence is copied into an array before slots are filled. Cards are
            // placed without per-card events, and one BattleFormationChanged follows once all are
            // drawn.
            UserCardAndPostion[] inHandCards = GameHelper.Current.GetInHandCards().ToArray();
            foreach (var card in inHandCards)
            {
                // Slots not listed in the in-hand set keep their current card; this loop only adds
                // or overwrites.
                AddCardAtPositionCore(card.UserCard, card.Position, false);
            }

            if (BattleFormationChanged != null)
                BattleFormationChanged(this, EventArgs.Empty);
        }

        public void RemoveDeletedCards()
        {
            // The query is copied into an array because RemoveCard writes to _userSet, and
            // GetCardSet reads that dictionary lazily while it is being enumerated.
            var cardset = GetCardSet().Select(c => c.UserCard).Where(c => c.IsDeleted).ToArray();
            foreach (var card in cardset)
                RemoveCard(card);
        }

        /// <summary>
        /// Select First Position.
        /// </summary>
        public void SelectFirst()
        {
            // Picks the first occupied slot in slot order (position 8 upward); when every slot is
            // empty, nothing is selected and the current selection stays.
            GameObject go = _battleFormation.Where(b => _userSet[b] != null).FirstOrDefault();
            if (go == null)
                return;

            SelectCard(go);
        }

        /// <summary>
        /// Handles the click on the Battle Formation Card.
        /// </summary>
        /// <param name="args">The arguments of the mouse click.</param>
        private void BattleFormationCardClicked(ControllerScreenEventArgs args)
        {
            SelectCard(args.SubscribedTo);
        }

        /// <summary>
        /// Selects a card.
        /// </summary>
        /// <param name="go">The card to select.</param>
        private void SelectCard(GameObject go)
        {
            // The old highlight is cleared before _selectedPosition is overwritten, because
            // afterwards the previous slot can no longer be found.
            if (GetObjectAtPosition(_selectedPosition) != null)
                ToggleSelection(GetObjectAtPosition(_selectedPosition), false);

            // The position is parsed back from the slot name, so the name must keep the form
            // "BattleFormationCard_<n>" with exactly one underscore before the number; any other
            // name throws here.
            _selectedPosition = Convert.ToInt32(go.name.Split(new char[] { '_' })[1]);
            // CardPositionClick fires for every slot click, including empty slots, while
            // CardSelectionChanged below fires only when the chosen slot holds a card.
            if (CardPositionClick != null)
                CardPositionClick(this, EventArgs.Empty);

            if (SelectedUserCard != null)
            {               
                if (CardSelectionChanged != null)
                    CardSelectionChanged(this, EventArgs.Empty);

                // The highlight is shown only for slots with a card, so an empty slot can be the
                // selected position without being highlighted.
                if (GetObjectAtPosition(_selectedPosition) != null)
                    ToggleSelection(GetObjectAtPosition(_selectedPosition), true);
            }
        }

        /// <summary>
        /// Refresh drawing a specific card.
        /// </summary>
        /// <param name="card">The card to refresh.</param>
        public void RefreshCard(IUserCard card)
        {
            // Compares by reference through ==, and only the first slot holding the card is
            // refreshed. Passing null would match the first empty slot, and SyncCard would then
            // hide its image.
            GameObject cardObject = _userSet.Where(p => p.Value == card).Select(p => p.Key).FirstOrDefault();
            if (cardObject == null)
                return;

            SyncCard(cardObject, card);
        }

        /// <summary>
        /// Removes the selection.
        /// </summary>
        public void RemoveSelection()
        {
            if (GetObjectAtPosition(_selectedPosition) != null)
                ToggleSelection(GetObjectAtPosition(_selectedPosition), false);

            _selectedPosition = null;
        }

        /// <summary>
        /// Handles double click on a card.
        /// </summary>
        /// <param name="args">The arguemnts.</param>
        public void RemoveCard_DoubleClick(ControllerScreenEventArgs args)
        {
            // Double-clicking an empty slot does nothing, so it neither clears the selection nor
            // fires BattleFormationChanged.
            if (_userSet[args.SubscribedTo] == null)
                return;

            RemoveCard(args.SubscribedTo);
        }

        /// <summary>
        /// Removes the card from a specified slot object.
        /// </summary>
        /// <param name="go">The slot object to clear.</param>
        private void RemoveCard(GameObject go)
        {
            _userSet[go] = null;

            SyncCard(go, null);

            // Any removal clears the selection, even when the removed slot was not the selected
            // one.
            RemoveSelection();

            if (BattleFormationChanged != null)
                BattleFormationChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the card based on its value.
        /// </summary>
        /// <param name="card">The card value to remove.</param>
        public void RemoveCard(IUserCard card)
        {
            // If the card is not in the formation, nothing happens and no event fires.
            GameObject cardObject = _userSet.Where(p => p.Value == card).Select(p => p.Key).FirstOrDefault();
            if (cardObject == null)
                return;

            RemoveCard(cardObject);
        }

        /// <summary>
        /// Determines if a user card in already in the Battle Formation.
        /// </summary>
        /// <param name="userCard">The UserCard to check.</param>
        /// <returns>True if the card exists.</returns>
        public bool HasUserCard(IUserCard userCard)
        {
            return _userSet.Values.Contains(userCard);
        }

        /// <summary>
        /// Gets the card taken into the Battle Formation.
        /// </summary>
        /// <param name="position">The position on the formation 8-14</param>
        /// <returns>The card taken.</returns>
        public IUserCard GetCardAtPosition(int position)
        {
            GameObject go = GetObjectAtPosition(position);
            if (go == null)
                throw new ArgumentException("Position doenst' exits.");

            return _userSet[go];
        }

        /// <summary>
        /// Gets the first free position on the Battle Position.
        /// </summary>
        /// <returns>The position 8..14</returns>
        public int? GetFreePosition()
        {
            // Slots are scanned in creation order, so the lowest free position is returned,
            // starting from 8. Null means all seven slots are full.
            for (int i = 0; i < _battleFormation.Count; i++)
            {
                if (_userSet[_battleFormation[i]] == null)
                {
                    return int.Parse(_battleFormation[i].name.Split(new char[] { '_' })[1]);
                }
            }

            return null;
        }

        /// <summary>
        /// Get the object at the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The object.</returns>
        private GameObject GetObjectAtPosition(int? position)
        {
            if (position == null)
                return null;

            // Builds the slot name from the position number; values outside 8..14 match no slot
            // and return null.
            string cardName = "BattleFormationCard_" + position;
            return _battleFormation.Where(g => g.name == cardName).FirstOrDefault();
        }

        /// <summary>
        /// Toggle the selection on a specified card.
        /// </summary>
        /// <param name="go">The card.</param>
        /// <param name="selected">Indicates if it's selected.</param>
        private void ToggleSelection(GameObject go, bool selected)
        {
            go.transform.Find("Selection").gameObject.SetActive(selected);
        }
              
        /// <summary>
        /// Adds a card to the specified position. It doesn't validate the position.
        /// </summary>
        /// <param name="userCard">The card to add.</param>
        /// <param name="position">The position 8..14.</param>
        public void AddCardAtPosition(IUserCard userCard, int position)
        {
            AddCardAtPositionCore(userCard, position, true);
        }

        /// <summary>
        /// Adds a card to the specified position.
        /// </summary>
        /// <param name="userCard">The user card.</param>
        /// <param name="position">The position</param>
        /// <param name="fireEvent">Indicates if the event has to be fired.</param>
        private void AddCardAtPositionCore(IUserCard userCard, int position, bool fireEvent)
        {
            string cardName = "BattleFormationCard_" + position;

            GameObject go = _battleFormation.Where(g => g.name == cardName).FirstOrDefault();
            if (go == null)
                throw new ArgumentException("Position doesnt' exits.");

            // Any card already in the slot is replaced silently, and the same card can end up in
            // two slots because nothing checks for duplicates.
            _userSet[go] = userCard;

            SyncCard(go, userCard);

            // This flag is also set during the initial DrawCards, so after Start it is true
            // whenever any in-hand card exists.
            HasChnges = true;

            if (fireEvent && BattleFormationChanged != null)
                    BattleFormationChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the collection of users cards in Battle Formation.
        /// </summary>
        /// <returns>The IEnumerbale.</returns>
        public IEnumerable<UserCardAndPostion> GetCardSet()
        {
            foreach (var go in _battleFormation)
            {
                if (_userSet[go] == null)
                    continue;

                yield return new UserCardAndPostion(_userSet[go], Convert.ToInt32(go.name.Split(new char[] { '_' })[1]));
            }
        }

        /// <summary>
        /// Syncs the image with the data.
        /// </summary>
        /// <param name="cardObject">The object to sync.</param>
        /// <param name="userCard">The card to sync to.</param>
        private void SyncCard(GameObject cardObject, IUserCard userCard)
        {
            GameObject image = cardObject.transform.Find("Image").gameObject;

            if (userCard == null)
            {
                image.SetActive(false);
                return;
            }

            // A copy of the material is made so that setting its texture changes this slot only
            // and does not affect the shared material used by the other slots.
            Material mat = new Material(image.GetComponent<Image>().material);
            mat.SetTexture("_MainTex", ResourceHelper.GetCardTexture(userCard.Template));
            image.transform.Find("Rarity").GetComponent<Image>().sprite = ResourceHelper.GetCardRaritySprite(userCard.Rarity);
            image.FindChild("Rarity/Text").GetComponent<Text>().text = ResourceHelper.GetRarityText(userCard.Rarity);
            image.GetComponent<Image>().material = mat;
            image.SetActive(true);
            // The "NewLevel" marker shows when an evolution is pending or unspent points remain
            // (PointsToSpend > 0).
            image.transform.Find("NewLevel").gameObject.SetActive(userCard.EvolutionPending || userCard.PointsToSpend > 0);
            image.transform.Find("AttributesContainer/AttackText").gameObject.SetText(AttributeValueCalculator.GetAttributeValue(CardAttributes.Attack, userCard.Template.CardClass, userCard).ToString());
            image.transform.Find("AttributesContainer/DefenceText").gameObject.SetText(AttributeValueCalculator.GetAttributeValue(CardAttributes.Defence, userCard.Template.CardClass, userCard).ToString());
            image.transform.Find("AttributesContainer/HealthText").gameObject.SetText(AttributeValueCalculator.GetAttributeValue(CardAttributes.Health, userCard.Template.CardClass, userCard).ToString());
            // The merge pips fill cumulatively. For example, MergeLevel 2 shows pips 1 and 2, and
            // any level of 4 or more shows all four.
            image.transform.Find("MergeLevel/1").gameObject.SetActive(userCard.MergeLevel >= 1);
            image.transform.Find("MergeLevel/2").gameObject.SetActive(userCard.MergeLevel >= 2);
            image.transform.Find("MergeLevel/3").gameObject.SetActive(userCard.MergeLevel >= 3);
            image.transform.Find("MergeLevel/4").gameObject.SetActive(userCard.MergeLevel >= 4);
        }
    }
}
