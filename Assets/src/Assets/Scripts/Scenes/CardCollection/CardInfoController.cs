/*
 * Fills the card detail panel for either a spell (Ability) or a unit (CardTemplate). Each
 * DisplayCard overload records which kind is shown and clears the other, reveals the container,
 * sets the title and the card texture on a copied material, and toggles between the spell and unit
 * sections. Clicking the ability strip opens AbilityDetailsContoller with the unit's ability ids.
 * Clicking the image opens PoupCardDetailsController with the description of whatever is currently
 * displayed.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Scenes.Inventory;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using UnityEngine;
using UnityEngine.UI;
using Debug = CardGame.BattleGrid.DebugHelper;

namespace Assets.Scripts.Scenes.CardCollection
{
    public class CardInfoController : MonoBehaviour
    {
		/// <summary>
		/// After any DisplayCard call exactly one of these two is set; before the first call both
		/// are null.
		/// </summary>
		private Ability _displayedSpell;
        private CardTemplateClient _displayedUnit;
        private GameObject  _container, _damageText, _durationText, _attackText,
                            _defenceText, _healthText, _abilities, _spellAttributes,
                            _unitAttributes, _image, _titileText, _abilitySample,
                            _raceIcon, _classIcon;
        public static CardInfoController Instance
        {
            get { return FindObjectOfType<CardInfoController>(); }
        }

        private void Awake()
        {
			_container = gameObject.transform.Find("EnabledContainer").gameObject;
			_titileText = _container.transform.Find("TitleImage/Text").gameObject;
			_image = _container.transform.Find("Image").gameObject;
			_raceIcon = _image.transform.Find("RaceIcon").gameObject;
			_classIcon = _image.transform.Find("ClassIcon").gameObject;

			_spellAttributes = _container.transform.Find("AttributesSpellCard").gameObject;
			_damageText = _spellAttributes.transform.Find("DamageImageText/Text").gameObject;
			_durationText = _spellAttributes.transform.Find("DurationImageText/Text").gameObject;

			_unitAttributes = _container.transform.Find("AttributesUnitCard").gameObject;
			_attackText = _unitAttributes.transform.Find("AttackImageText/Text").gameObject;
			_defenceText = _unitAttributes.transform.Find("DefenceImageText/Text").gameObject;
			_healthText = _unitAttributes.transform.Find("HealthImageText/Text").gameObject;

			_abilities = _container.transform.Find("AbilitiesUnitCard").gameObject;
			// An inactive template that is cloned once for each ability of the displayed unit.
			_abilitySample = _abilities.transform.Find("Sample").gameObject;

			_abilities.OnClick(Abilities_Click);
            _image.OnClick(Card_Click);

            _abilitySample.SetActive(false);
			_container.SetActive(false);
        }

		public void DisplayCard(Ability ability)
		{
			_displayedSpell = ability;
			_displayedUnit = null;

			_container.SetActive(true);

			_titileText.SetText(ability.Name);

			// The copy keeps the texture change from reaching other Images that share the original
			// material.
			var material = new Material(_image.GetComponent<Image>().material);
			material.SetTexture("_MainTex", ResourceHelper.GetConsumableAbilityCardTexture(ability.Id));
			_image.GetComponent<Image>().material = material;

            _unitAttributes.SetActive(false);
            _abilities.SetActive(false);
            _raceIcon.SetActive(false);
            _classIcon.SetActive(false);

            _spellAttributes.SetActive(true);
			_damageText.SetChildText(ability.Damage);
			_durationText.SetChildText(ability.Duration);
		}

		public void DisplayCard(CardTemplate cardType)
        {
			_displayedSpell = null;
			// The client-side template is looked up by id. It supplies the name here and the
			// ability ids and description used by the click handlers.
			_displayedUnit = GameHelper.Current.CardTemplates.GetById(cardType.Id);

            _container.SetActive(true);

            var unit = GameHelper.Current.CardTemplates.GetById(cardType.Id);

            _titileText.SetText(unit.Name);

            var material = new Material(_image.GetComponent<Image>().material);
			material.SetTexture("_MainTex", ResourceHelper.GetCardTexture(cardType));
            _image.GetComponent<Image>().material = material;

            _unitAttributes.SetActive(true);
            _abilities.SetActive(true);
            _raceIcon.SetActive(true);
            _classIcon.SetActive(true);

            _spellAttributes.SetActive(false);
            _attackText.SetChildText(cardType.GetAttributeValue(CardAttributes.Attack, 1, 0, Rarities.Invalid).ToString());
            _defenceText.SetChildText(cardType.GetAttributeValue(CardAttributes.Defense, 1, 0, Rarities.Invalid).ToString());
            _healthText.SetChildText(cardType.GetAttributeValue(CardAttributes.Health, 1, 0, Rarities.Invalid).ToString());

            // _abilities was activated above, so clones from the previous card count as
            // activeInHierarchy and are destroyed, while the inactive sample is kept. Destroy
            // takes effect after the current frame's update.
            foreach (Transform ability in _abilities.transform)
            {
                if (ability.gameObject.activeInHierarchy)
                    Destroy(ability.gameObject);
            }
            foreach (var ability in  cardType.AbilityIds)
            {
                var spawnedAbility = Instantiate(_abilitySample);
                spawnedAbility.SetActive(true);
                // Passing false keeps the clone's local layout values instead of preserving its
                // world position.
                spawnedAbility.transform.SetParent(_abilities.transform, false);
                spawnedAbility.GetComponent<Image>().sprite = ResourceHelper.GetAbilitySprite(ability);
            }

            var classM = new Material(_classIcon.GetComponent<Image>().material);
			classM.SetTexture("_MainTex", ResourceHelper.GetClassTexture(cardType.CardClass));
            _classIcon.GetComponent<Image>().material = classM;
            _classIcon.GetComponent<Image>().color = new Color(255, 255, 255, 255);

            var raceM = new Material(_raceIcon.GetComponent<Image>().material);
			raceM.SetTexture("_MainTex", ResourceHelper.GetRaceTexture(cardType.Race));
            _raceIcon.GetComponent<Image>().material = raceM;
            _raceIcon.GetComponent<Image>().color = new Color(255, 255, 255, 255);
        }

        /// <summary>
        /// The ability strip is active only while a unit is displayed, so _displayedUnit is set
        /// whenever this handler can be clicked.
        /// </summary>
        private void Abilities_Click(ControllerScreenEventArgs args)
        {
			AbilityDetailsContoller.Instance.Show(_displayedUnit.Template.AbilityIds);
		}

        private void Card_Click(ControllerScreenEventArgs args)
        {
            // A displayed spell takes precedence; otherwise the unit's description is shown.
            if(_displayedSpell!=null)
 			PoupCardDetailsController.Instance.Show(_displayedSpell.Description);
			else
			PoupCardDetailsController.Instance.Show(_displayedUnit.Description);
        }
    }
}
