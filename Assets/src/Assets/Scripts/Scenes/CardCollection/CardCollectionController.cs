/*
 * Drives the card collection screen. Awake finds the unit and spell list containers and re-applies
 * the tab state whenever the tab selection changes. Start plays the background music, textures
 * every card in both lists and hooks their clicks, shows the list for the current tab and starts
 * the collection tutorial. Each card object is named after its integer id, which is used to look
 * up the template or ability to display in CardInfoController.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UnityHelpers;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.CardCollection
{
    public class CardCollectionController : MonoBehaviour
    {
        private GameObject _unitList, _spellList, _firstCardUnit, _firstCardSpell;

        void Awake()
        {
            _unitList = GameObject.Find("CardListCanvas/CardUnitListScrollContainer");
            _spellList = GameObject.Find("CardSpellListCanvas/CardSpellListScrollContainer");

            TabController.Instance.SelectionChanged += (o, e) => { ProcessTabSelection(); };
        }

        void Start()
        {
            SoundHelper.PlayBackGroundGroup("Other");
            PrepareUnitCards();
            PrepareSpellCards();

            // This must follow the Prepare calls, because they set _firstCardUnit and
            // _firstCardSpell, whose names are parsed here.
            ProcessTabSelection();
            TutorialManager.Start("CollectionsTutorial");


        }

        /// <summary>
        /// Shows only the list for the active tab and displays that list's first numbered card.
        /// </summary>
        private void ProcessTabSelection()
        {
            _unitList.SetActive(TabController.Instance.AreCreaturesSelected);
            _spellList.SetActive(!TabController.Instance.AreCreaturesSelected);
            if (TabController.Instance.AreCreaturesSelected)
            {
                CardInfoController.Instance.DisplayCard(CardTemplate.GetById(int.Parse(_firstCardUnit.name)));
            }
            else
            {
                CardInfoController.Instance.DisplayCard(GameHelper.Current.Abilities.GetById(int.Parse(_firstCardSpell.name)));
            }
        }

        private void PrepareSpellCards()
        {
            // Enumerating a Transform visits its direct children. Children with non-numeric names
            // are skipped, and the first numeric child is remembered even when its ability lookup
            // gives null.
            foreach (var cardSpell in _spellList.transform.Find("CardSpellList"))
            {
                var spellTransform = (Transform) cardSpell;

                GameObject cardGo = spellTransform.gameObject;

                int id;
                if (!int.TryParse(cardGo.name, out id))
                    continue;

                if (_firstCardSpell == null)
                {
                    _firstCardSpell = cardGo;
                }

                var ability = GameHelper.Current.Abilities.GetById(id);
                if (ability == null)
                    continue;

                // Copying the material gives each card its own texture instead of changing the
                // material shared by the other Images.
                var material = new Material(cardGo.GetComponent<Image>().material);
                material.SetTexture("_MainTex", ResourceHelper.GetConsumableAbilityCardTexture(ability.Id));
                cardGo.GetComponent<Image>().material = material;
                cardGo.OnClick(SpellCard_Click);
            }
        }

        private void PrepareUnitCards()
        {

            // Units are nested two levels deep: group objects first, then the card objects inside
            // each group.
            foreach (var cardClass in _unitList.transform.Find("CardUnitList"))
            {
                var classGroup = (Transform) cardClass;

                foreach (var cardUnit in classGroup.transform)
                {
                    var cardTransform = (Transform)cardUnit;
                    GameObject cardGo = cardTransform.gameObject;

                    int id;
                    if (!int.TryParse(cardGo.name, out id))
                        continue;

                    if (_firstCardUnit == null)
                        _firstCardUnit = cardGo;

                    var cardTemplate = CardTemplate.GetById(id);
                    if (cardTemplate == null)
                        continue;

                    var material = new Material(cardGo.GetComponent<Image>().material);
                    material.SetTexture("_MainTex", ResourceHelper.GetCardTexture(cardTemplate));
                    cardGo.GetComponent<Image>().material = material;
                    cardGo.OnClick(UnitCard_Click);
                }
            }
        }

        /// <summary>
        /// SubscribedTo is the clicked card object, and its name is the id.
        /// </summary>
        private void UnitCard_Click(ControllerScreenEventArgs args)
        {
            CardInfoController.Instance.DisplayCard(CardTemplate.GetById(int.Parse(args.SubscribedTo.name)));
        }

        private void SpellCard_Click(ControllerScreenEventArgs args)
        {
			CardInfoController.Instance.DisplayCard(GameHelper.Current.Abilities.GetById(int.Parse(args.SubscribedTo.name)));
        }
    }
}
