/*
 * Fills the map header's three texts from GameHelper.Current when the object starts. Other code
 * can call Refresh through Instance to redraw them after the game changes.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.SharedClientServer;
using UnityEngine;

namespace Assets.Scripts.Scenes.GlobalMap
{
    /// <summary>
    /// The map's header: the hero's experience, the coins and the number of cards of the current game.
    /// </summary>
    public class HudWindowController : MonoBehaviour
    {
        public static HudWindowController Instance
        {
            // Searches the scene on every access, and gives null when the scene has no header.
            get { return FindObjectOfType<HudWindowController>(); }
        }

        private void Start()
        {
            Refresh();
        }

        public void Refresh()
        {
            var game = GameHelper.Current;
            var hero = game.UserCards.Hero;
            // Shows the level, then the current experience over the experience needed for the next
            // level. A level-3 hero with 120 experience shows "3: 120/" followed by the
            // requirement for level 4.
            gameObject.FindChild("ExperienceText").SetText(string.Format("{0}: {1}/{2}", hero.LocalLevel, hero.Experience, CardTemplate.GetHeroExperienceForLevel(hero.LocalLevel + 1)));
            gameObject.FindChild("MoneyText").SetText(game.Coins.ToString());
            gameObject.FindChild("CardCountText").SetText(game.UserCards.GetAll().Count().ToString());
        }
    }
}
