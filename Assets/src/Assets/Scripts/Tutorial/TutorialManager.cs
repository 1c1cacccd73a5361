/*
 * Runs at most one tutorial at a time and records which tutorials the player has finished. The
 * record is kept in PlayerPrefs under "TutorialsPassed". Start triggers the one-time Initialize,
 * which loads the saved set, registers every known tutorial id and subscribes to scene navigation.
 * A tutorial's completion callback moves its id into the passed set and saves it. Navigating away
 * only drops the active tutorial, so it can start again later.
 */
using Assets.Scripts.Tutorial.TutorialImplementations;
using System.Collections.Generic;
using System.Linq;

using VericalSwipePanel = Assets.Scripts.Common.VericalSwipePanel;
using UnityEngine;
using System;

namespace Assets.Scripts.Tutorial
{
    static class TutorialManager
    {
        /// <summary>
        /// When true, Start returns before doing anything, including the one-time initialization.
        /// </summary>
        public static bool SkipTutorials { get; set; }
        static bool _initialized;
        /// <summary>
        /// Holds the tutorial registered for each id. It is filled once by Initialize, and Start
        /// ignores any id that is not in it.
        /// </summary>
        static Dictionary<string, ITutorial> _tutorials = new Dictionary<string, ITutorial>();
        /// <summary>
        /// Remembered so that TutorialEnded, which takes no arguments, knows which id to mark as
        /// passed.
        /// </summary>
        static string _activeTutorialId;

        public static ITutorial ActiveTutorial { get; private set; }

        /// <summary>
        /// Used as a set: only the keys matter, and every stored value is true.
        /// </summary>
        static Dictionary<string, bool> _passedTutorials = new Dictionary<string, bool>();

        /// <summary>
        /// The skip and busy checks run before Initialize. A call made while skipping or while
        /// another tutorial runs therefore leaves initialization for a later call. Ids that are
        /// already passed or not registered are ignored silently.
        /// </summary>
        public static void Start(string tutorialId)
        {
            if (SkipTutorials || ActiveTutorial != null)
                return;

            Initialize();

            if (_passedTutorials.ContainsKey(tutorialId))
                return;

            if (!_tutorials.TryGetValue(tutorialId, out ITutorial tutorial))
                return;

            _activeTutorialId = tutorialId; 
            ActiveTutorial = tutorial;
            // TutorialEnded is handed over as the completion callback. The manager learns of the
            // end only through it.
            ActiveTutorial.Start(TutorialEnded);
        }

        /// <summary>
        /// Clears the active tutorial, marks its id as passed and saves. The id is cleared last
        /// because the save and the mark both need it.
        /// </summary>
        static void TutorialEnded()
        {
            ActiveTutorial = null;
            _passedTutorials[_activeTutorialId] = true;
            SavePassedTutorials();
            _activeTutorialId = null;
        }

        static void SavePassedTutorials()
        {
            // Saves every passed id joined by semicolons; for example, two passed tutorials are
            // saved as "SwipePanel;Inventory".
            var value = string.Join(";", _passedTutorials.Select(p => p.Key).ToArray());
            PlayerPrefs.SetString("TutorialsPassed", value);
            PlayerPrefs.Save();
        }

        static void Initialize()
        {
            // Guards the Dictionary.Add calls below, which would throw on a second run, and stops
            // a second subscription to the event.
            if (_initialized)
                return;

            VericalSwipePanel.NavigateFromScene += VericalSwipePanel_NavigateFromScene;

            var strPassedTutorials = PlayerPrefs.GetString("TutorialsPassed");
            // An empty or missing save adds nothing. Otherwise each semicolon-separated id becomes
            // a passed entry.
            if (!string.IsNullOrEmpty(strPassedTutorials))
                foreach (var passedTutorial in strPassedTutorials.Split(';'))
                    _passedTutorials[passedTutorial] = true;

            _tutorials.Add("GlobalMapNewUser", new GlobalMapNewUserTutorial());
            _tutorials.Add("SwipePanel", new SwipePanelTutorial());
            _tutorials.Add("Inventory", new InventoryTutorial());
            _tutorials.Add("MagicInventory", new MagicInventoryTutorial());
            _tutorials.Add("InventoryCardAttributesTutorial", new InventoryCardAttributesTutorial());
            _tutorials.Add("InventoryHeroAttributesTutorial", new InventoryHeroAttributesTutorial());
            _tutorials.Add("EvolutionTutorial", new EvolutionTutorial());
            _tutorials.Add("NewLevelTutorial", new NewLevelTutorial());
            _tutorials.Add("BattleTutorial", new BattleTutorial());
            _tutorials.Add("CollectionsTutorial", new CollectionsTutorial());
            _tutorials.Add("MultiplayerTutorial", new MultiplayerTutorial());
            _tutorials.Add("Armory", new ArmoryTutorial());
            _initialized = true;
        }

        /// <summary>
        /// Drops the active tutorial without marking it passed, so a later Start with the same id
        /// runs it again.
        /// </summary>
        static void VericalSwipePanel_NavigateFromScene(object sender, System.EventArgs e)
        {
            ActiveTutorial = null;
        }
    }
}
