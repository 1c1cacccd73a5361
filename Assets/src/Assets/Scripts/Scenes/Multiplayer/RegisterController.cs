/*
 * Drives multiplayer registration. Login makes sure the user is signed in and logs into the
 * multiplayer session, then either finishes at once or takes the user through choosing a race and
 * then a class before registering a hero. Every screen change goes through ChangeState, which
 * keeps _state and panel visibility together. The back button reads _state to step from class to
 * race to the main menu. The chosen race is held in a field between the two clicks, and server
 * calls run through ProgressWindowController, whose callbacks pick the next state.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Scenes.MainMenu;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.SharedClientServer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Scenes.Multiplayer
{
    public class RegisterController : MonoBehaviour
    {
        /// <summary>
        /// Instance searches the loaded scene with FindObjectOfType on every access; nothing is
        /// cached.
        /// </summary>
        public static RegisterController Instance => FindObjectOfType<RegisterController>();

        /// <summary>
        /// The current step of the flow; HeroSelectionBack_Click reads it and only ChangeState
        /// writes it.
        /// </summary>
        private RegisterControllerState _state;

        /// <summary>
        /// Set by the race click and read later, when the class click registers the hero. The class
        /// panel is only reached after race selection or after a failed registration, so this is
        /// set by the time a class is chosen.
        /// </summary>
        private Races _selectedRace;

        private CardClasses _selectedClass;

        private GameObject _blocker;

        private GameObject _registerEnabledContainer;

        private GameObject _heroSelection;

        private GameObject _heroSelectionClass;

        private GameObject _heroSelectionRace;

        private void Awake()
        {
            // Paths are resolved once here. If a child is renamed, Find returns null and the
            // .gameObject access throws, so Awake fails.
            _registerEnabledContainer = transform.Find("RegisterEnabledContainer").gameObject;
            _blocker = _registerEnabledContainer.transform.Find("Blocker").gameObject;
            _heroSelection = _registerEnabledContainer.transform.Find("AppearingPanel/HeroSelection").gameObject;
            _heroSelectionClass = _registerEnabledContainer.transform.Find("AppearingPanel/HeroSelection/NewGameClassContainer").gameObject;
            _heroSelectionRace = _registerEnabledContainer.transform.Find("AppearingPanel/HeroSelection/NewGameRaceContainer").gameObject;
            var appearingPanel = _registerEnabledContainer.FindChild("AppearingPanel");

            appearingPanel.FindChild("HeroSelection/Back").OnClick(HeroSelectionBack_Click);

            var newGameClass = appearingPanel.FindChild("HeroSelection/NewGameClassContainer");
            newGameClass.FindChild("MageClassButton").OnClick(HeroSelectionClass_Click);
            newGameClass.FindChild("WarriorClassButton").OnClick(HeroSelectionClass_Click);
            newGameClass.FindChild("HealerClassButton").OnClick(HeroSelectionClass_Click);

            var newGameRace = appearingPanel.FindChild("HeroSelection/NewGameRaceContainer");
            // Each race has a numbered button and an image named with the same number plus
            // "Image". Both share one handler, which parses the number out of the name.
            newGameRace.FindChild("HumanRaceContainer/1").OnClick(HeroSelectionRace_Click);
            newGameRace.FindChild("HumanRaceContainer/1Image").OnClick(HeroSelectionRace_Click);
            newGameRace.FindChild("OrcRaceContainer/2").OnClick(HeroSelectionRace_Click);
            newGameRace.FindChild("OrcRaceContainer/2Image").OnClick(HeroSelectionRace_Click);
            newGameRace.FindChild("ElfRaceContainer/3").OnClick(HeroSelectionRace_Click);
            newGameRace.FindChild("ElfRaceContainer/3Image").OnClick(HeroSelectionRace_Click);
            newGameRace.FindChild("OgreRaceContainer/4").OnClick(HeroSelectionRace_Click);
            newGameRace.FindChild("OgreRaceContainer/4Image").OnClick(HeroSelectionRace_Click);

            // Everything starts hidden, and nothing shows until Login changes the state.
            ChangeState(RegisterControllerState.None);
        }

        private void HeroSelectionRace_Click(ControllerScreenEventArgs args)
        {
            // The race comes from the clicked object's name. For example, "3Image" loses its
            // suffix and becomes "3", which byte.Parse turns into (Races)3. A name that is not a
            // number from 0 to 255 makes byte.Parse throw.
            var raceString = args.SubscribedTo.name;
            if (raceString.EndsWith("Image"))
            {
                raceString = raceString.Substring(0, raceString.Length - "Image".Length);
            }
            _selectedRace = (Races)byte.Parse(raceString);
            
            // Once a race is chosen, the class panel replaces the race panel.
            ChangeState(RegisterControllerState.RegisterChooseHeroClass);
        }

        private void HeroSelectionClass_Click(ControllerScreenEventArgs args)
        {
            switch (args.SubscribedTo.name)
            { 
                case "MageClassButton":
                    _selectedClass = CardClasses.Mage;
                    break;
                case "WarriorClassButton":
                    _selectedClass = CardClasses.Warrior;
                    break;
                case "HealerClassButton":
                    _selectedClass = CardClasses.Healer;
                    break;
                default:
                    // An unmatched button name throws here, before any state change or server
                    // call.
                    throw new System.NotSupportedException();
            }

            // Connecting keeps the container and blocker up but hides both selection panels while
            // the request runs.
            ChangeState(RegisterControllerState.Connecting);

            ProgressWindowController.Instance.Show(
                () =>
                {
                    // Registers using the hero built from the stored race and class.
                    GameHelper.RegisterMPGame(MainMenuController.PickHero(_selectedRace, _selectedClass));
                }
                , (e, s) =>
                {
                    // On failure the user goes back to class choice. The race stays stored, so
                    // only the class has to be picked again.
                    if (e != null)
                    {
                        ChangeState(RegisterControllerState.RegisterChooseHeroClass);
                        return;
                    }
                    
                    AfterLoggedIn();
                }
                , false);
        }

        private void HeroSelectionBack_Click(ControllerScreenEventArgs args)
        {
            // Only the two selection states react; in None or Connecting the back click does
            // nothing.
            switch (_state)
            {
                case RegisterControllerState.RegisterChooseHeroClass:
                    ChangeState(RegisterControllerState.RegisterChooseHeroRace);
                    break;
                case RegisterControllerState.RegisterChooseHeroRace:
                    SceneManager.LoadScene("MainMenu");
                    break;
            }
        }

        public void Login()
        {
            // The first callback runs once sign-in is ensured; the second sends the user back to
            // MainMenu.
            ClientTGLoginController.EnsureLoggedIn(
                () =>
                    {
                        ProgressWindowController.Instance.Show(
                            () => GameHelper.LogInMP()
                            , (e, s) =>
                            {
                                // A failed multiplayer login leaves the scene for MainMenu.
                                if (e != null)
                                {
                                    SceneManager.LoadScene("MainMenu");
                                    return;
                                }

                                // Equals(object, object) is true only for a boxed true result. A
                                // null or false result falls through to race selection instead of
                                // finishing.
                                if (Equals(s, true))
                                {
                                    AfterLoggedIn();
                                    return;
                                }

                                ChangeState(RegisterControllerState.RegisterChooseHeroRace);
                            }
                            , false);
                    }
                , () => SceneManager.LoadScene("MainMenu")
            );
        }

        private void AfterLoggedIn()
        {
            // This is the shared end of both paths, a successful login and a successful
            // registration. It turns on the swipe panel, hides all registration UI through None,
            // and then starts the multiplayer tutorial.
            VericalSwipePanel.Instance.Enabled = true;


            ChangeState(RegisterControllerState.None);

            TutorialManager.Start("MultiplayerTutorial");
        }

        /// <summary>
        /// Every panel's visibility is derived from the single state value, so the screen always
        /// matches it. The container, and the blocker in it, stay up in every state but None,
        /// including Connecting, while the hero selection shows only during selection.
        /// </summary>
        private void ChangeState(RegisterControllerState state)
        {
            _registerEnabledContainer.SetActive(state != RegisterControllerState.None);
            _blocker.SetActive(state != RegisterControllerState.None);
            _heroSelection.SetActive(state == RegisterControllerState.RegisterChooseHeroClass || state == RegisterControllerState.RegisterChooseHeroRace);
            _heroSelectionClass.SetActive(state == RegisterControllerState.RegisterChooseHeroClass);
            _heroSelectionRace.SetActive(state == RegisterControllerState.RegisterChooseHeroRace);

            // _state is stored after the panels change, so it names the state now on screen.
            _state = state;
        }
    }
}
