/*
 * Builds the global map's quest list from the current single-player game. Each main quest and each
 * side quest gets a copy of a hidden template row, and a click on a row or on a difficulty button
 * loads the matching battle. Main-quest rows have one button for each value of
 * MainQuestDifficulties, found by the value's name, and a star after the label marks a difficulty
 * that is already completed. Once the list is built, the new-user tutorial and the review popup
 * are started.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UnityHelpers;
using CardGame.ClientBll.SinglePlayer;
using UnityEngine;

namespace Assets.Scripts.Scenes.GlobalMap
{
    /// <summary>
    /// Lists the open main quests, each with a button per difficulty, and the side quests; a click
    /// starts that battle.
    /// </summary>
    public class GlobalMapController : MonoBehaviour
    {
        private void Start()
        {
            SoundHelper.PlayBackGroundGroup("Other");

            var game = GameHelper.CurrentSP;
            var mainQuests = gameObject.FindChild("MainQuests");
            var mainSample = mainQuests.FindChild("Quest");
            // The template stays in the hierarchy but hidden, so AddItem can clone it beside
            // itself; only the clones are turned on.
            mainSample.SetActive(false);
            foreach (var quest in game.MainQuests)
            {
                var item = AddItem(mainSample, quest.NameKey);
                foreach (MainQuestDifficulties difficulty in Enum.GetValues(typeof(MainQuestDifficulties)))
                {
                    // The child must be named exactly like the enum value, so a value Easy needs a
                    // child called "Easy"; if no such child exists, FindChild fails.
                    var button = item.FindChild(difficulty.ToString());
                    button.SetChildText(difficulty + (quest.CompletedDifficulties.Contains(difficulty) ? " *" : string.Empty));
                    // The lambda captures this loop's quest and difficulty, so each button starts
                    // the battle for its own pair.
                    button.OnClick(args => SceneHelper.LoadBattleSP(quest, difficulty));
                }
            }

            var sideSample = gameObject.FindChild("SideQuests/Quest");
            sideSample.SetActive(false);
            foreach (var quest in game.SideQuests)
                AddItem(sideSample, quest.NameKey).OnClick(args => SceneHelper.LoadBattleSP(quest));

            TutorialManager.Start("GlobalMapNewUser");
            PopUpReviewConntroller.ShowIfNeded();
        }

        private static GameObject AddItem(GameObject sample, string nameKey)
        {
            // The clone goes under the template's parent, so it appears in the same list layout.
            // It is then renamed to its name key so the rows can be told apart.
            var item = Instantiate(sample, sample.transform.parent);
            item.name = nameKey;
            item.SetActive(true);
            item.FindChild("Name").SetText(TranslationHelper.GetText(nameKey));
            return item;
        }
    }
}
