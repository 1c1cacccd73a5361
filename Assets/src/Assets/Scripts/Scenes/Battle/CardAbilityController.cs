/*
 * Shows one ability slot on a battle card and turns taps on it into Click and LongPress events.
 * Awake finds the slot's child objects by name and hooks tap handling onto the object. SyncAbility
 * then sets the icon and either a consumable count or the cooldown and disabled state. The disable
 * overlay is the only record of that state, so Enabled reads it, and taps on a slot whose overlay
 * is showing raise no event.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using UnityEngine;

namespace Assets.Scripts.Scenes.Battle
{
    public class CardAbilityController : MonoBehaviour
    {
        private GameObject _icon;
        /// <summary>
        /// Overlay whose visibility is the slot's disabled state: SyncAbility shows or hides it and
        /// Enabled reads it back.
        /// </summary>
        private GameObject _disableQuad;
        private GameObject _cooldownText;
        /// <summary>
        /// Holds the remaining use count and is shown only for consumable abilities, in place of
        /// the cooldown text.
        /// </summary>
        private GameObject _itemizedText;
        private GameObject _selection;
        private GameObject _selectionAlt;

        public event EventHandler Click;
        public event EventHandler LongPress;
        
        public IBattleUnitAbility Ability { get; private set; }

        public bool Visibile
        {
            get { return gameObject.activeInHierarchy; }
            set { gameObject.SetActive(value); }
        }

        public int Position
        {
            // Takes the text after the first underscore of the object's name, so a name such as
            // "Slot_3" gives 3; a name with no underscore throws IndexOutOfRangeException, and a
            // non-numeric part throws FormatException.
            get { return Convert.ToInt32(gameObject.name.Split('_')[1]); }
        }

        public bool Enabled
        {
            get { return !_disableQuad.activeInHierarchy; }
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

        private void Awake()
        {
            // Child names must match the prefab exactly, since Transform.Find returns null on a
            // miss and reading .gameObject from it throws.
            _icon = transform.Find("CardSpecialAbilityIcon").gameObject;
            _disableQuad = transform.Find("CardSpecialAbilityDisableQuad").gameObject;
            _cooldownText = transform.Find("CardSpecialAbilityCooldownText").gameObject;
            _itemizedText = transform.Find("CardSpecialAbilityItemizedCount").gameObject;
            _selection = transform.Find("CarsSpecialAbilitySelection").gameObject;
            // Both selection overlays start hidden, so a slot is shown unselected until a caller
            // sets Selected or SelectedAlt.
            _selection.SetActive(false);
            _selectionAlt = transform.Find("CarsSpecialAbilityPreSelection").gameObject;
            _selectionAlt.SetActive(false);

            gameObject.OnClick(Ability_Click);
            gameObject.OnLongClick(Ability_LongPress);
        }

        private void Ability_LongPress(ControllerScreenEventArgs eventArgs)
        {
            // The null check skips raising when nobody subscribed, and a disabled slot swallows
            // the gesture so handlers never see it.
            if (LongPress == null || !Enabled)
            {
                return;
            }

            LongPress(this, EventArgs.Empty);
        }

        private void Ability_Click(ControllerScreenEventArgs eventArgs)
        {
            if(Click == null || !Enabled)
            {
                return;
            }

            Click(this, EventArgs.Empty);
        }

        public void SyncAbility(IBattleUnitAbility unitAbility)
        {
           // Ability is stored before any view update, so a handler that reads Ability after a
           // later tap gets the unit ability last synced.
           Ability = unitAbility;
           

            Texture2D texture = ResourceHelper.GetAbilityTexture(unitAbility.BattleAbility.Id);
            _icon.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", texture);

            if (unitAbility.BattleAbility.IsConsumable)
            {
                _cooldownText.SetActive(false);
                _itemizedText.SetActive(true);
                var count = unitAbility.BattleUnit.Battle.GetConsumbaleAbilityCount(GameHelper.Current, unitAbility.BattleAbility.Id);
                // The count is capped so the text stays at most four digits, for example 12000 is
                // shown as "9999".
                if (count > 9999)
                {
                    count = 9999;
                }
                // When no uses are left the overlay shows, which also makes Enabled false and
                // blocks Click and LongPress.
                _disableQuad.SetActive(count <= 0);
                _itemizedText.GetComponent<TextMesh>().text = count.ToString();
            }
            else
            {
                _itemizedText.SetActive(false);
                var activeAbility = unitAbility.BattleAbility as CardGame.BattleEngine.BattleAbilities.Features.IActiveBattleAbility;
                // The slot is disabled while a cooldown is pending or the ability reports itself
                // unusable for this unit.
                if (unitAbility.Cooldown > 0 || activeAbility.IsEnabled(unitAbility.BattleUnit) == false)
                {
                    _disableQuad.SetActive(true);
                    // The number appears only for a cooldown, for example cooldown 2 shows the
                    // overlay with "2", while cooldown 0 with IsEnabled false shows the overlay
                    // and no number.
                    if (unitAbility.Cooldown > 0)
                    {
                        _cooldownText.SetActive(true);
                        _cooldownText.GetComponent<TextMesh>().text = unitAbility.Cooldown.ToString();
                    }
                    else
                    {
                        _cooldownText.SetActive(false);
                    }

                }
                else
                {
                    _disableQuad.SetActive(false);
                    _cooldownText.SetActive(false);
                }
            }
        }
    }
}
