/*
 * Displays one battle unit as a card (image, rarity, level, merge pips, health bar, attack,
 * defence, buff icons) and raises Clicked and BuffLongPress from taps. Every instance rescans the
 * scene in Awake into a static array, which GetAll and GetByPosition read to look cards up by the
 * number in their object name. Synchronize is the entry point for data: it switches the card on or
 * off and runs the merge-level, health, attribute and buff helpers in turn. A fading miss text is
 * the only per-frame work. Update runs only while the component is enabled, and ShowMissText turns
 * it on, and the fade turns it off again when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.BattleEngine.Changes;
using CardGame.SharedClientServer;
using UnityEngine;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Scenes.Battle
{
    public class CardController : MonoBehaviour
    {
        /// <summary>
        /// Shared by every card and overwritten by each instance's Awake, so it holds the cards
        /// found by the last scan. Unity's FindObjectsOfType returns only active objects.
        /// </summary>
        private static CardController[] _cards;

        private GameObject _cardImage;
        private GameObject _deadText;
        private GameObject _healthText;
        private GameObject _healthSeparator;
        private GameObject _healthMaxText;
        private GameObject _healthBarValuePivot;
        private GameObject _attackText;
        private GameObject _defenceText;
        private GameObject _buffsContainer;
        private GameObject _selection;
        private GameObject _selectionAlt;
        private GameObject _enabled;
        private GameObject _meregeLevel1;
        private GameObject _meregeLevel2;
        private GameObject _meregeLevel3;
        private GameObject _meregeLevel4;
        /// <summary>
        /// Ten icon slots, read from children named CardBuffs_1 to CardBuffs_10 in that order.
        /// </summary>
        private GameObject[] _cardBuffs;

        private GameObject _levelImage;
        /// <summary>
        /// Template id of the image last loaded, used by SyncCardTypeImage to skip reloading
        /// textures when the unit's template has not changed.
        /// </summary>
        private int _cardTemplateId = 0;
        private GameObject _missText;

        private GameObject _cardRarityImage;
        private GameObject _cardRarityText;

        public event EventHandler Clicked;
        public event EventHandler BuffLongPress;
        
        public int Position
        {
            // Drops the first five characters of the object name and parses the rest, so "Card_7"
            // gives 7.
            get { return Convert.ToInt32(gameObject.name.Substring(5)); }
        }

        public string Name
        {
            get { return gameObject.name; }
        }

        public bool Enabled
        {
            // The CardEnabled child is an overlay shown when the card is not enabled, so both
            // accessors invert its active state.
            get { return !_enabled.activeInHierarchy; }
            set { _enabled.SetActive(!value); }
        }

        public bool Selected
        {
            get { return _selection.activeInHierarchy; }
            set { _selection.SetActive(value); }
        }

        public bool SelectedAlt
        {
            get { return _selectionAlt.activeInHierarchy; }
            set { _selectionAlt.SetActive(value); }
        }

        void Awake()
        {
            // The scan runs here rather than lazily, so GetAll returns null if no card has woken
            // yet.
            _cards = FindObjectsOfType<CardController>();
            _cardImage = transform.Find("CardImage").gameObject;
        _cardRarityImage = _cardImage.transform.Find("Rarity").gameObject;
        _cardRarityText = _cardRarityImage.transform.Find("Text").gameObject;
            _levelImage = _cardImage.transform.Find("LevelImage").gameObject;
            _deadText = transform.Find("CardDeadText").gameObject;
            _healthText = transform.Find("CardHealth/CardHealthText").gameObject;
            _healthMaxText = transform.Find("CardHealth/CardMaxHealthText").gameObject;
            _healthSeparator = transform.Find("CardHealth/CardHealthSeparator").gameObject;
            _healthBarValuePivot = transform.Find("CardHealth/CardHealthValuePivot").gameObject;
            _attackText = transform.Find("CardAttack/CardAttackText").gameObject;
            _defenceText = transform.Find("CardDefence/CardDefenceText").gameObject;
            _buffsContainer = transform.Find("CardBuffs").gameObject;
            _selection = transform.Find("CardSelection").gameObject;
            _selectionAlt = transform.Find("CardPreSelection").gameObject;
            _enabled = transform.Find("CardEnabled").gameObject;

            _missText = transform.Find("MissText").gameObject;

            _meregeLevel1 = transform.Find("MergeLevel/1").gameObject;
            _meregeLevel2 = transform.Find("MergeLevel/2").gameObject;
            _meregeLevel3 = transform.Find("MergeLevel/3").gameObject;
            _meregeLevel4 = transform.Find("MergeLevel/4").gameObject;

            // Slot i holds child CardBuffs_(i+1), so index 0 is CardBuffs_1; a missing child makes
            // Find return null and the loop throw.
            _cardBuffs = new GameObject[10];
            for (int i = 1; i <= 10; i++)
            {
                _cardBuffs[i-1] = _buffsContainer.transform.Find("CardBuffs_" + i).gameObject;
            }
        }

        void Start()
        {
            _selection.SetActive(false);
            _selectionAlt.SetActive(false);
            _missText.SetActive(false);
            // Turning the component off stops Update until ShowMissText switches it back on, so
            // idle cards do no per-frame work.
            enabled = false;

            foreach (var cardBuff in _cardBuffs)
            {
                cardBuff.SetActive(false);
            }

            gameObject.OnClick(Card_Clicked);
            gameObject.OnLongClick(Buffs_LongPress);
        }

        void Update()
        {
            UpdateMissText();
        }

        private void UpdateMissText()
        {
            if (!_missText.activeInHierarchy)
            {
                return;
            }

            var textMesh = _missText.GetComponent<TextMesh>();
            // Alpha drops by 0.01 on every rendered frame, so the duration depends on frame rate:
            // from full alpha the text reaches 0 after about 100 frames, then it hides and the
            // component switches off.
            textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, textMesh.color.a - 0.01f);

            if (textMesh.color.a <= 0f)
            {
                textMesh.gameObject.SetActive(false);
                enabled = false;
            }
        }

        public static CardController GetByPosition(int position)
        {
            // First throws InvalidOperationException when no card in the last scan has that
            // position.
            return GetAll().Where(c => c.Position == position).First();
        }

        public static IEnumerable<CardController> GetAll()
        {
            return _cards;
        }

        public void ShowMissText()
        {
            var textMesh = _missText.GetComponent<TextMesh>();
            // The colour is kept and alpha reset to 1, so a second miss during a fade restarts it
            // from full opacity.
            textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, 1f);
            textMesh.gameObject.SetActive(true);
            enabled = true;
        }

        public void Synchronize(BattleUnitDto unit)
        {
            // A null unit hides the whole card. The helpers below still run, so the health and
            // attribute texts read "-" and the buff container is hidden the next time the card is
            // shown.
            if (unit == null)
            {
                gameObject.SetActive(false);
                _deadText.SetActive(false);
                _levelImage.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                _deadText.SetActive(unit.IsDead);
                SyncCardTypeImage(unit);
                _levelImage.SetActive(true);
                _levelImage.GetComponentInChildren<TextMesh>().text = unit.LocalLevel.ToString();
            }

            // SyncMergeLevel returns early for a null unit, so the merge pips keep whatever they
            // last showed.
            SyncMergeLevel(unit);
            SyncHealth(unit);
            SyncAttributes(unit);
            SyncBuffs(unit);
        }

        private void SyncMergeLevel(BattleUnitDto unit)
        {
            if (unit == null)
            {
                return;
            }

            // The pips are cumulative: MergeLevel 2 shows pips 1 and 2 and hides 3 and 4, and 0 or
            // below hides all four.
            _meregeLevel4.SetActive(unit.MergeLevel >= 4);
            _meregeLevel3.SetActive(unit.MergeLevel >= 3);
            _meregeLevel2.SetActive(unit.MergeLevel >= 2);
            _meregeLevel1.SetActive(unit.MergeLevel >= 1);
        }

        private void Card_Clicked(ControllerScreenEventArgs args)
        {
            if (Clicked == null)
            {
                return;
            }

            // The sender is the CardController on the object the tap handler was subscribed to,
            // not necessarily this instance, so handlers should use the sender to know which card
            // was hit.
            Clicked(args.SubscribedTo.GetComponent<CardController>(), EventArgs.Empty);
        }
        
        private void Buffs_LongPress(ControllerScreenEventArgs args)
        {
            if (BuffLongPress == null)
            {
                return;
            }

            BuffLongPress(this, EventArgs.Empty);
        }

        private void SyncCardTypeImage(BattleUnitDto unit)
        {
            // Rarity material and text are refreshed only together with the template image, so a
            // unit whose rarity changes but whose template id matches the cache keeps its old
            // rarity display.
            if (_cardTemplateId == unit.CardTemplateId)
            {
                return;
            }

            CardTemplate cardTemplate = CardTemplate.GetById(unit.CardTemplateId);
            Texture2D texture = ResourceHelper.GetCardTexture(cardTemplate);
            var meshRenderer = _cardImage.GetComponent<MeshRenderer>();

        
            var rarityRenderer = _cardRarityImage.GetComponent<MeshRenderer>();
            rarityRenderer.material = ResourceHelper.GetCardRarityMaterial(unit.Rarity);
        _cardRarityText.GetComponent<TextMesh>().text = ResourceHelper.GetRarityText(unit.Rarity);
            
            meshRenderer.material.SetTexture("_MainTex", texture);


            _cardTemplateId = unit.CardTemplateId;
        }

        private void SyncHealth(BattleUnitDto unit)
        {
            if (unit == null)
            {
                _healthText.GetComponent<TextMesh>().text = "-";
                _healthMaxText.GetComponent<TextMesh>().text = "-";
                _healthBarValuePivot.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            else
            {
                float max = unit.GetAttributeValue(CardAttributes.LifeLimit);
                // max is a float, so this is real division, for example Health 30 with LifeLimit
                // 120 scales the bar to 0.25 along x; negative health is clamped below so the bar
                // never flips.
                float value = unit.Health / max;

                if (value < 0f)
                {
                    value = 0f;
                }

                // Dead units always get the default red text. Living units get a separate colour
                // when health is at or below zero, and white otherwise.
                Color healthTextColor = Color.red;

                if (!unit.IsDead)
                {
                    healthTextColor = unit.Health <= 0 ? new Color(1f, 0.64f, 0f) : Color.white;
                }

                // The max value and separator turn red only when the unit is both dead and at or
                // below zero health.
                Color healthMaxColor = unit.Health <= 0 && unit.IsDead ? Color.red : Color.white;

                // Negative health is shown without its sign, for example -15 displays as "15", and
                // the colour set above marks that case.
                _healthText.GetComponent<TextMesh>().text = Math.Abs(unit.Health).ToString();
                _healthMaxText.GetComponent<TextMesh>().text = max.ToString();
                _healthText.GetComponent<TextMesh>().color = healthTextColor;
                _healthMaxText.GetComponent<TextMesh>().color = healthMaxColor;
                _healthSeparator.GetComponent<MeshRenderer>().material.color = healthMaxColor;
                _healthBarValuePivot.transform.localScale = new Vector3(value, 1f, 1f);
            }
        }

        private void SyncBuffs(BattleUnitDto unit)
        {
            if (unit == null)
            {
                _buffsContainer.SetActive(false);
                return;
            }

            _buffsContainer.SetActive(true);
            // All ten slots are hidden first, so slots left over from a unit with more buffs do
            // not keep stale icons.
            foreach (var cardBuff in _cardBuffs)
            {
                cardBuff.SetActive(false);
            }

            var buffs = unit.Buffs.ToArray();

            // Only the first ten buffs get an icon, and any further buffs are not displayed.
            int buffLen = Math.Min(buffs.Length, 10);
            for (int i = 0; i < buffLen; i++)
            {
                _cardBuffs[i].SetActive(true);

                // The buff shows the caster ability's icon when that id is positive and falls back
                // to the buff's own id otherwise.
                int abilityId = buffs[i].CasterAbilityId <= 0 ? buffs[i].BuffId : buffs[i].CasterAbilityId;
                Texture2D texture = ResourceHelper.GetAbilityTexture(abilityId);
                _cardBuffs[i].GetComponent<MeshRenderer>().material.SetTexture("_MainTex", texture);
            }
        }

        private void SyncAttributes(BattleUnitDto unit)
        {
            if (unit == null)
            {
                _attackText.GetComponent<TextMesh>().text = "-";
                _defenceText.GetComponent<TextMesh>().text = "-";
            }
            else
            {
                _attackText.GetComponent<TextMesh>().text = unit.GetAttributeValue(CardAttributes.Attack).ToString();
                _defenceText.GetComponent<TextMesh>().text = unit.GetAttributeValue(CardAttributes.Defence).ToString();
            }
        }
    }
}
