/*
 * Shows a tooltip describing one unit ability at a given world position. Show opens the container
 * and calls Text_Wrapper, which builds the text in three steps. It first estimates the ability's
 * impact range by simulating it against each candidate target, then fills the ability's localized
 * description format with arguments chosen by ability id and the unit's level. Last it word-wraps
 * the result by measuring the rendered text. Awake subscribes to the global click-up event, so any
 * click release anywhere hides the container again.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.ClientBll.Common;
using UnityEngine;

namespace Assets.Scripts.Scenes.Battle
{
    public class PopupAbilityTooltipWindowController : MonoBehaviour
    {
        private GameObject _container;

        public static PopupAbilityTooltipWindowController Instance
        {
            get { return FindObjectOfType<PopupAbilityTooltipWindowController>(); }
        }

        void Awake()
        {
            _container = gameObject.transform.Find("EnabledContainer").gameObject;
            // The handler keeps this controller's container referenced for as long as the
            // subscription lasts.
            ScreenEventHelper.ClickUp += () => _container.SetActive(false);
        }

        public void Show(IBattleUnitAbility ability, Vector3 coordinates)
        {
            _container.SetActive(true);
            gameObject.transform.position = coordinates;
            // The TextMesh and renderers used come from gameObject's children, so the text object
            // and the background it is measured against must both sit under this object.
            Text_Wrapper(gameObject.GetComponentInChildren<TextMesh>(), gameObject, ability);
        }

        private void Text_Wrapper(TextMesh textMesh, GameObject container, IBattleUnitAbility unitAbility)
        {
            var strb = new StringBuilder();

            int abilityId = unitAbility.BattleAbility.Id;
            int level = unitAbility.BattleUnit.LocalLevel;
            string text = string.Empty;
            string damage = "0";

            var activeAbility = unitAbility.BattleAbility as IActiveBattleAbility;
            if (activeAbility != null)
            {
                // These sentinels mark "no value seen yet" and are checked later to tell whether
                // any target produced an impact.
                int maxImpact = int.MinValue;
                int minImpact = int.MaxValue;

                IBattleUnit[] targets;
                if (activeAbility.RequiresTarget)
                {
                    targets = activeAbility.GetTargets(unitAbility.BattleUnit).ToArray();
                }
                else
                {
                    // A one-element array holding null makes the loop run once without a target,
                    // and the filter below then counts every unit the ability affects.
                    targets = new IBattleUnit[1];
                }

                if (targets.Length > 0)
                {
                    foreach (var target in targets)
                    {
                        var impact = new BattleAbilityImpact(unitAbility);
                        activeAbility.CollectImpact(unitAbility.BattleUnit, target, impact);

                        // With no target, the units the ability hits count.
                        var diffUnit = impact.Units.Where(ui => target == null || ui == target).ToArray();
                        if (diffUnit.Length == 0)
                        {
                            continue;
                        }

                        // Only the first matching unit's total counts toward the range for this
                        // target.
                        int value = impact.GetFinalImpact().GetImpact(diffUnit[0]).Total;

                        maxImpact = Math.Max(value, maxImpact);
                        minImpact = Math.Min(value, minImpact);
                    }

                    // Different totals give a range of absolute values written as max then min,
                    // for example totals -40 and -25 give "25-40". Equal totals give one number,
                    // and no impact at all leaves damage as "0".
                    if (maxImpact != minImpact && minImpact != int.MaxValue && maxImpact != int.MinValue)
                    {
                        damage = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", Math.Abs(maxImpact), Math.Abs(minImpact));
                    }
                    else if(maxImpact != int.MinValue)
                    {
                        damage = string.Format(CultureInfo.InvariantCulture, "{0}", Math.Abs(maxImpact));
                    }

                }
            }


            // The description comes from the current game's ability catalogue and is a composite
            // format string: {0} is the name, and the later indices take the values each case
            // passes below.
            Ability ab = GameHelper.Current.Abilities.GetById(abilityId);
            string name = ab.Name;

            string blueColor = "#8585FFFF";
            string orangeColor = "#FF6900FF";

            if (damage.Substring(0, 1) == "-")
            {
                damage = damage.Remove(0, 1);
            }

            // Each case must pass at least as many arguments as the description's highest
            // placeholder needs, otherwise String.Format throws FormatException. Level-based
            // values grow linearly, for example level 2 gives 2 + 2 * 3 = 8 for ability 27.
            switch (abilityId)
            {
                case 7:
                case 16:
                case 17:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, damage, blueColor, orangeColor);
                    break;

                case 27:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 2 + level * 3, blueColor);
                    break;

                case 9:
                case 29:
                case 47:
                case 48:
                case 49:
                case 92:
                case 98:
                case 114:
                case 118:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, damage, blueColor);
                    break;

                case 38:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 30 + level * 5, blueColor);
                    break;

                case 10:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 100 + level * 15, 50 + level * 5, 5 + level * 3, blueColor, orangeColor);
                    break;

                case 11:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 100 + level * 5, 10 + level * 3, blueColor);
                    break;

                case 30:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 130 + level * 20, -10 - level * 5, blueColor, orangeColor);
                    break;

                case 42:
                case 44:
                case 57:
                case 108:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, blueColor);
                    break;

                case 51:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 250 + level * 40, 35 + level * 4, blueColor, orangeColor);
                    break;

                case 52:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 20 + level * 6, blueColor);
                    break;

                case 53:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 12 + level * 3, 80 + level * 20, blueColor);
                    break;

                case 3:
                case 50:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, 250 + level * 40, 100 + level * 10, blueColor, orangeColor);
                    break;

                case 2:
                case 12:
                case 31:
                case 32:
                case 33:
                case 41:
                case 43:
                case 54:
                case 55:
                case 56:
                case 88:
                case 89:
                case 90:
                case 104:
                case 106:
                case 116:
                case 144:
                case 146:
                case 148:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, damage, blueColor, orangeColor);
                    break;

                case 6:
                    text = String.Format(CultureInfo.InvariantCulture, ab.BattleDescription, name, damage, -10 - level * 3, blueColor);
                    break;

                default:
                    text = String.Format("This ability has no description");
                    break;


            }

            // Wrapping uses the TextMesh as a measuring buffer. It starts with the first word, and
            // each step appends the next word and compares the rendered half-width with 0.896 of
            // the first child renderer's half-width.
            string[] str = text.Split(' ');

            textMesh.text = str[0] + " ";
            for (int i = 0; i < str.Length; i++)
            {
                if (i + 1 < str.Length)
                {
                    textMesh.text += str[i + 1] + " ";
                }
                float boxLength = 1 * container.GetComponentInChildren<Renderer>().bounds.extents.x;
                boxLength = boxLength * 0.896f;

                // When adding the next word overflows, word i ends the line and the buffer
                // restarts at the next word. Otherwise word i is added followed by a space.
                if ((textMesh.GetComponent<Renderer>().bounds.extents.x) > boxLength)
                {
                    strb.Append(str[i] + Environment.NewLine);
                    if (i + 1 < str.Length)
                    {
                        textMesh.text = str[i + 1] + " ";
                    }
                }
                else
                {
                    strb.Append(str[i] + " ");
                }
            }

            // The measured buffer is replaced by the wrapped text, each line ending with
            // Environment.NewLine.
            textMesh.text = strb.ToString();
        }
    }
}
