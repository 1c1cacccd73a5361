/*
 * Holds the ability buttons of the acting unit and keeps at most one of them selected. Start
 * collects the child buttons ordered by Position, publishes the static Instance, subscribes to
 * each button and hides the panel. A click marks its button as the only selected one and raises
 * SelectionChanged; long presses are passed on with the button as sender. UpdateAbilities shows
 * the panel for a living unit the current player owns and fills the buttons with its active
 * abilities in order.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using CardGame.BattleEngine;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.BattleEngine.BattleUnitAbilities;
using Assets.Scripts.UnityHelpers;
using UnityEngine;

namespace Assets.Scripts.Scenes.Battle
{
    public class CardAbilitiesController : MonoBehaviour
    {
        private static CardAbilitiesController _instance;
        private CardAbilityController[] _abilities;

        public static CardAbilitiesController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Getting returns the first selected button's ability, or null. Setting selects each
        /// button whose ability equals the value, so null clears the selection on filled buttons.
        /// </summary>
        public IBattleUnitAbility SelectedAbility
        {
            get
            {
                var selected = _abilities.Where(ic => ic.Selected).FirstOrDefault();
                if (selected == null)
                    return null;
                return selected.Ability;
            }
            set
            {
                foreach (var ic in _abilities)
                {
                    ic.Selected = value == ic.Ability;
                }
            }
        }

        public event EventHandler  SelectionChanged;
        public event EventHandler LongPress;
        void Start()
        {
            _instance = this;

            _abilities = gameObject.GetComponentsInChildren<CardAbilityController>()
                .OrderBy((a) => a.Position)
                .ToArray();
            foreach (var a in _abilities)
            {
                a.Click += Ability_Click;
                a.LongPress += Ability_LongPress;
            }
            
            gameObject.SetActive(false);
        }

        private void Ability_LongPress(object sender, EventArgs args)
        {
            if (LongPress != null)
                LongPress(sender, args);
        }

        /// <summary>
        /// With no subscriber the click is dropped and the selection does not change.
        /// </summary>
        private void Ability_Click(object sender, EventArgs args)
        {
            if (SelectionChanged == null)
                return;

            var ic = (CardAbilityController)sender;
            foreach (var a in _abilities)
            {
                a.Selected = (ic == a);
            }

            SelectionChanged(this, args);
        }

        /// <summary>
        /// Hides the panel for null, dead or enemy units. For example, 3 active abilities on 4
        /// buttons fill and deselect the first three and hide the fourth.
        /// </summary>
        public void UpdateAbilities(IBattleUnit unit)
        {
            var visible = unit != null && !unit.IsDead && unit.Owner == GameHelper.Current;
            gameObject.SetActive(visible);
            if (!visible)
                return;

            var abilities = unit.Abilities.Where(a => a.BattleAbility is IActiveBattleAbility).ToArray();

            for (int i = 0; i < _abilities.Length; i++)
            {
                _abilities[i].Visibile = i < abilities.Length;
                if (i >= abilities.Length)
                    continue;
                _abilities[i].SyncAbility(abilities[i]);
                _abilities[i].Selected = false;
            }
        }
    }
}
