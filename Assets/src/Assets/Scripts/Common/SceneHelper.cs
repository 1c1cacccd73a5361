/*
 * Holds the battle about to be played, and the quest it came from, in static properties, then asks
 * LoadingController to switch to the battle scene. Each of the three entry points sets all four
 * properties before requesting the scene load. Each one clears whichever quest kind does not
 * apply, so the values always describe the latest request. The single-player entry points build a
 * local battle against a bot from the quest's enemies.
 */
using System.Collections.Generic;
using Assets.Scripts.Scenes.Loading;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.ClientBll.SinglePlayer;
using CardGame.SharedClientServer;

namespace Assets.Scripts.Common
{
    internal class SceneHelper
    {
        /// <summary>
        /// Set only for main quests; null for side quests and multiplayer battles.
        /// </summary>
        public static MainQuestDifficulties? BattleMainQuestDifficulty { get; private set; }
        public static MainQuest BattleMainQuest { get; private set; }
        public static SideQuest BattleSideQuest { get; private set; }
        public static IBattle Battle { get; private set; }

        public static void LoadBattleMP(IBattle battle)
        {
            // A multiplayer battle has no quest, so one from an earlier battle must not linger.
            BattleMainQuestDifficulty = null;
            BattleMainQuest = null;
            BattleSideQuest = null;
            Battle = battle;
            LoadingController.LoadScene(ScenesAzedeem.Battle);
        }

        public static void LoadBattleSP(MainQuest mainQuest, MainQuestDifficulties difficulty)
        {
            BattleMainQuestDifficulty = difficulty;
            BattleMainQuest = mainQuest;
            BattleSideQuest = null;
            // The enemy list depends on the same difficulty value stored above.
            Battle = CreateLocalBattle(mainQuest.GetEnemies(difficulty));
            LoadingController.LoadScene(ScenesAzedeem.Battle);
        }

        public static void LoadBattleSP(SideQuest sideQuest)
        {
            BattleMainQuestDifficulty = null;
            BattleMainQuest = null;
            BattleSideQuest = sideQuest;
            Battle = CreateLocalBattle(sideQuest.Enemies);
            LoadingController.LoadScene(ScenesAzedeem.Battle);
        }

        /// <summary>
        /// Builds a battle with a bot at the top holding the given enemies, and the current
        /// single-player user at the bottom holding their in-hand cards.
        /// </summary>
        private static Battle CreateLocalBattle(System.Collections.Generic.IEnumerable<RandomCardInfo> enemies)
        {
            var battle = new Battle();

            var botBattleUser = BotBattleUser.Create();
            var enemyPrototypes = new List<BattleUnitPrototypeAndPosition>();
            foreach (RandomCardInfo enemy in enemies)
                enemyPrototypes.Add(new BattleUnitPrototypeAndPosition(enemy.GenerateBattleUnitPrototype(), enemyPrototypes.Count + 1));
            battle.AddUser(BattleUserLocations.Top, botBattleUser, enemyPrototypes);

            var handPrototypes = new List<BattleUnitPrototypeAndPosition>();
            foreach (UserCardAndPostion inHandCard in GameHelper.Current.GetInHandCards())
                handPrototypes.Add(new BattleUnitPrototypeAndPosition(inHandCard.UserCard, inHandCard.Position));
            battle.AddUser(BattleUserLocations.Bottom, GameHelper.CurrentSP, handPrototypes);
            return battle;
        }
    }
}
