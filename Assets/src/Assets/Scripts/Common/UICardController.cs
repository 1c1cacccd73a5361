/*
 * Shows one user card on a UI prefab. The "EnabledContainer" child and its "Selection" child are
 * looked up once, then both are hidden. Sync fills the container from the card and its template:
 * the image, the attack, defence and health texts, the merge-level pips, the rarity, and the class
 * and race icons. Initialize is guarded by a flag and is called from both Awake and Sync, so Sync
 * also works if it runs before Awake.
 */
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Common
{
    class UICardController: MonoBehaviour
    {
        /// <summary>
        /// Container for all card visuals; Sync hides it when given null, leaving an empty slot.
        /// </summary>
        private GameObject _ec;
        private GameObject _selection;
        private bool _initialized;

        public bool ShortForm { get; set; }

        public bool Selected
        {
            // Uses activeInHierarchy, so this reads false while the container is inactive, even if
            // the selection object itself is active.
            get { return _selection.activeInHierarchy; }
            set { _selection.SetActive(value); }
        }

        public IUserCard UserCard { get; private set; }

        void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Without this guard, each Sync would hide an already-shown selection and container
            // again.
            if (_initialized) return;
            _ec = GOHelper.FindSingle(gameObject, "EnabledContainer");
            _selection = GOHelper.FindSingle(_ec, "Selection");
            _selection.SetActive(false);
            _ec.SetActive(false);
            _initialized = true;
        }

        public void Sync(IUserCardSimple userCard)
        {
            Initialize();
            // With "as", UserCard becomes null when the object implements only IUserCardSimple,
            // yet the card is still drawn below.
            UserCard = userCard as IUserCard;
            _ec.SetActive(userCard != null);
            if (userCard == null) return;
            var cardTemplate = CardTemplate.GetById(userCard.TemplateId);
            _ec.transform.Find("Image").GetComponent<Image>().sprite = ResourceHelper.GetCardSprite(cardTemplate);
            // The new-level marker shows when points remain to spend or an evolution is pending.
            _ec.transform.Find("NewLevel").gameObject.SetActive(userCard.PointsToSpend > 0 || userCard.EvolutionPending);
            var attack = _ec.transform.Find("Image/AttributeContainer/AttackText").gameObject;
            var attackValue = AttributeValueCalculator.GetAttributeValue(CardAttributes.Attack, cardTemplate.CardClass, userCard);
            attack.SetText(attackValue.ToString());
            var def = _ec.transform.Find("Image/AttributeContainer/DefenceText").gameObject;
            var defValue = AttributeValueCalculator.GetAttributeValue(CardAttributes.Defense, cardTemplate.CardClass, userCard);
            def.SetText(defValue.ToString());
            var hp = _ec.transform.Find("Image/AttributeContainer/HealthText").gameObject;
            var hpValue = AttributeValueCalculator.GetAttributeValue(CardAttributes.Health, cardTemplate.CardClass, userCard);
            hp.SetText(hpValue.ToString());
            // Pips are cumulative: MergeLevel 2 shows pips 1 and 2 and hides 3 and 4; 0 hides all
            // four; anything above 4 shows all four.
            _ec.transform.Find("Image/MergeLevel/1").gameObject.SetActive(userCard.MergeLevel >= 1);
            _ec.transform.Find("Image/MergeLevel/2").gameObject.SetActive(userCard.MergeLevel >= 2);
            _ec.transform.Find("Image/MergeLevel/3").gameObject.SetActive(userCard.MergeLevel >= 3);
            _ec.transform.Find("Image/MergeLevel/4").gameObject.SetActive(userCard.MergeLevel >= 4);
            var cardClassIcon = _ec.transform.Find("ClassIcon").gameObject;
            var cardRaceIcon = _ec.transform.Find("RaceIcon").gameObject;
            _ec.FindChild("Image/Rarity").GetComponent<Image>().sprite = ResourceHelper.GetCardRaritySprite(userCard.Rarity);
            _ec.FindChild("Image/Rarity/Text").GetComponent<Text>().text = ResourceHelper.GetRarityText(userCard.Rarity);
            // ShortForm is read only here, so changing it takes effect on the next Sync.
            if (ShortForm)
            {
                cardClassIcon.SetActive(false);
                cardRaceIcon.SetActive(false);
                _ec.transform.Find("NewLevel").gameObject.SetActive(false);
            }
            else
            {
                _ec.transform.Find("NewLevel").gameObject.SetActive(userCard.PointsToSpend > 0 || userCard.EvolutionPending);
                cardClassIcon.SetActive(true);
                cardRaceIcon.SetActive(true);
                cardClassIcon.GetComponent<Image>().sprite = ResourceHelper.GetClassSprite(cardTemplate.CardClass);
                cardClassIcon.GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);
                cardRaceIcon.GetComponent<Image>().sprite = ResourceHelper.GetRaceSprite(cardTemplate.Race);
                cardRaceIcon.GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);
            }
        }

    }
}
