/*
 * Drives the main menu scene. Button clicks go to an Animator that slides panels in and out, and
 * the new-game flow walks through race, class and hero name. The player can also continue one of
 * four per-race saves or pull a save from the cloud. Awake looks up scene objects and fills three
 * tables keyed by button name, so MenuButton_Click routes every click by its GameObject name.
 * Start hooks the code-bound buttons and refreshes the settings labels and save slots. The chosen
 * race and class stay in fields between clicks until StartGameButton creates the game and loads
 * the GlobalMap scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Ads;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using Assets.Scripts.UnityHelpers.Behaviors;
using CardGame.BattleEngine;
using CardGame.ClientBll;
using CardGame.ClientBll.SinglePlayer;
using CardGame.SharedClientServer;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.MainMenu
{
    public class MainMenuController: MonoBehaviour, IEscapeButtonHandler
    {
        /// <summary>
        /// Pairs an Animator bool parameter name with the value a button sets it to. Several
        /// buttons share one parameter; for example, all four race buttons set ClassWindowOpen to
        /// true, and BackToRaceButton sets it back to false.
        /// </summary>
        private class AnimationParameterValue
        {
            public AnimationParameterValue(string name, bool value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; private set; }
            public bool Value { get; private set; }
        }

        private enum CloudSaveStates
        {
            NotChecked,
            Saving,
            Saved,
            SavedButNewChangesExist,
            Error,
            NeedOverwrite,
            NotAuthorized
        }

        /// <summary>
        /// Keyed by button GameObject name. MenuButton_Click sets the paired Animator bool for the
        /// clicked button, and a name missing here changes no panel.
        /// </summary>
        private readonly Dictionary<string, AnimationParameterValue> _dicAnimParam = new Dictionary<string, AnimationParameterValue>();
        /// <summary>
        /// Race and class buttons by name; a click on a name found here records the choice in _race
        /// or _cardClass.
        /// </summary>
        private readonly Dictionary<string, Races> _buttonToRace = new Dictionary<string, Races>();
        private readonly Dictionary<string, CardClasses> _buttonToClass = new Dictionary<string, CardClasses>();
        private GameObject _continueButton;
        private GameObject _startGameButtonObject;
        private GameObject _inputFieldObject;
        private GameObject _exitButton;
        private GameObject _saveSlotOrc;
        private GameObject _saveSlotElf;
        private GameObject _saveSlotOgre;
        private GameObject _saveSlotHuman;
        /// <summary>
        /// These hold the latest race and class picks across clicks and start at their enum
        /// defaults. PickHero reads both when StartGameButton is pressed.
        /// </summary>
        private Races _race;
        private CardClasses _cardClass;
        private Animator _animator;

        /// <summary>
        /// GameObject.Find only returns active objects, so these lookups rely on the named objects
        /// being active when the scene loads. Dictionary.Add throws on a duplicate key, so each
        /// button name may appear only once per table. Registering with EscapeButtonHelper is what
        /// routes Escape to OnEscape.
        /// </summary>
        private void Awake()
        {
            InitializationHelper.Initialize();
            _continueButton = GameObject.Find("ContinueButton");
            _startGameButtonObject = GameObject.Find("StartGameButton");
            _animator = GameObject.Find("Panel").GetComponent<Animator>();
            _inputFieldObject = GameObject.Find("HeroNameInputField");
            _exitButton = GameObject.Find("ExitButton");
            _saveSlotOrc = GameObject.Find("LoadOrcGame");
            _saveSlotElf = GameObject.Find("LoadElfGame");
            _saveSlotOgre = GameObject.Find("LoadOgreGame");
            _saveSlotHuman = GameObject.Find("LoadHumanGame");

            _dicAnimParam.Add("SettingsButton", new AnimationParameterValue("SecondWindowOpen", true));
            _dicAnimParam.Add("Back", new AnimationParameterValue("SecondWindowOpen", false));
            _dicAnimParam.Add("NewGameButton", new AnimationParameterValue("RaceWindowOpen", true));
            _dicAnimParam.Add("BackToMainButton", new AnimationParameterValue("RaceWindowOpen", false));
            _dicAnimParam.Add("OrcRaceButton", new AnimationParameterValue("ClassWindowOpen", true));
            _dicAnimParam.Add("ElfRaceButton", new AnimationParameterValue("ClassWindowOpen", true));
            _dicAnimParam.Add("OgreRaceButton", new AnimationParameterValue("ClassWindowOpen", true));
            _dicAnimParam.Add("HumanRaceButton", new AnimationParameterValue("ClassWindowOpen", true));
            _dicAnimParam.Add("BackToRaceButton", new AnimationParameterValue("ClassWindowOpen", false));
            _dicAnimParam.Add("MageClassButton", new AnimationParameterValue("GenderWindowOpen", true));
            _dicAnimParam.Add("WarriorClassButton", new AnimationParameterValue("GenderWindowOpen", true));
            _dicAnimParam.Add("HealerClassButton", new AnimationParameterValue("GenderWindowOpen", true));
            _dicAnimParam.Add("BackToClassButton", new AnimationParameterValue("GenderWindowOpen", false));
            _dicAnimParam.Add("ContinueButton", new AnimationParameterValue("ContinueWindowsOpen", true));
            _dicAnimParam.Add("BackFromLoad", new AnimationParameterValue("ContinueWindowsOpen", false));

            _buttonToClass.Add("MageClassButton", CardClasses.Magic);
            _buttonToClass.Add("WarriorClassButton", CardClasses.Warrior);
            _buttonToClass.Add("HealerClassButton", CardClasses.Healer);

            _buttonToRace.Add("ElfRaceButton", Races.Elf);
            _buttonToRace.Add("OgreRaceButton", Races.Ogre);
            _buttonToRace.Add("HumanRaceButton", Races.Human);
            _buttonToRace.Add("OrcRaceButton", Races.Orc);

            EscapeButtonHelper.AddHandler(this);
        }

        /// <summary>
        /// Escape on the main menu quits the application instead of stepping back one panel.
        /// </summary>
        public void OnEscape()
        {
            EscapeButtonHelper.ApplicationQuit();
        }

        /// <summary>
        /// Start runs after every Awake, so the fields cached there are already set when the slots
        /// and labels are refreshed here.
        /// </summary>
        private void Start()
        {
            SoundHelper.PlayBackGroundGroup("MainMenu");

            GOHelper.FindSingle("Canvas/Panel/MenuPanelContainer/PanelContainer/ExitButton")
                .OnClick(Exit_Click);
            GOHelper.FindSingle("Canvas/Panel/NewGameRaceContainer/NewGameRacePanel/LoadFromCloud")
                .OnClick(LoadFrom_Cloud);

            // Exit is hidden on iOS players and shown on every other platform.
            _exitButton.SetActive(Application.platform != RuntimePlatform.IPhonePlayer);
            UpdateSettingsMenu();
            UpdateSlots();
            GOHelper.FindSingle("Canvas/Version").SetText(VersionInfo.Major + "." + VersionInfo.Minor + "." + VersionInfo.Revision);


            PopupWhatsNewController.ShowIfNeeded();

            RewardVideoAd.Init();

            GameObject goDevelopmentBuild = GOHelper.FindSingle("Canvas/DevelopmentBuild");
            // The development-build label is always hidden on this screen.
            goDevelopmentBuild.SetActive(false);
            // Replaces the version text set above with the version string read from the content
            // database.
            GOHelper.FindSingle("Canvas/Version").SetText(PopupWhatsNewController.GetStringVersion());

            // A click on the cloud-save label while unauthorized starts the login flow.
            CloudSavesLabelController.Instance.UnauthorizedClick += () => ClientTGLoginController.EnsureLoggedIn();
        }

        /// <summary>
        /// Uses |= rather than ||, so every slot is updated even after a save has been found.
        /// Continue is enabled when at least one race has a save. Slots without a save are left
        /// untouched, so their look comes from the scene.
        /// </summary>
        private void UpdateSlots()
        {
            bool hasSave = false;
            hasSave |= UpdateSaveSlot(_saveSlotOrc, Races.Orc);
            hasSave |= UpdateSaveSlot(_saveSlotElf, Races.Elf);
            hasSave |= UpdateSaveSlot(_saveSlotHuman, Races.Human);
            hasSave |= UpdateSaveSlot(_saveSlotOgre, Races.Ogre);

            _continueButton.GetComponent<Button>().interactable = hasSave;
        }

        /// <summary>
        /// Reads the race's game from the changeable database, where null means no save and the
        /// slot is left as is. Otherwise the slot button is enabled, the hero name is shown in
        /// yellow (RGB 1, 1, 0), and true is returned.
        /// </summary>
        private bool UpdateSaveSlot(GameObject slot, Races race)
        {
            SPGame game = SPGame.Get(race, DBHelper.ChangeableDB, DBHelper.ContentDB);
            if (game == null)
                return false;

            slot.GetComponentInChildren<Button>().interactable = true;
            GameObject goSlotName = slot.transform.Find("HeroNamePanel/HeroNameText").gameObject;
            goSlotName.SetText(game.Name);
            goSlotName.GetComponent<Text>().color = new Color(1f, 1f, 0f, 1f);

            return true;
        }

        private void Exit_Click(ControllerScreenEventArgs args)
        {
            EscapeButtonHelper.ApplicationQuit();
        }

        /// <summary>
        /// Runs only after login. A progress window fetches the cloud saves and picks the first
        /// whose InstallationId differs from this device's, so a save made by this installation is
        /// never offered.
        /// </summary>
        private void LoadFrom_Cloud(ControllerScreenEventArgs args)
        {
            ClientTGLoginController.EnsureLoggedIn(() =>
            {
                ProgressWindowController.Instance.Show(
                    () => ClientTGHelper.Current.GetSaves().Where(s => s.InstallationId != ClientTGHelper.Current.InstallationId).FirstOrDefault(),
                    (e, s) =>
                    {
                        // When the fetch failed, nothing more is shown from this callback.
                        if (e != null)
                            return;

                        // With no save from another installation, a message says so. Otherwise a
                        // Yes on the prompt downloads the save by Id, replaces the local
                        // changeable database with it and logs out the single-player session. The
                        // MainMenu scene then reloads, so the slots reread the new data.
                        if (s == null)
                            MessageBox.Show("SP.Cloud.NoSavesFound".GetText());
                        else
                            MessageBox.Show("SP.Cloud.OverwriteLocal".GetText(), () => ProgressWindowController.Instance.Show(() => SaveSyncService.LoadSave(((SaveInfo)s).Id, b =>
                                                                                                {
                                                                                                    DBHelper.ReplaceChangeableDB(b);
                                                                                                    GameHelper.LogOutSP();
                                                                                                }),
                                                                                       (eInner, sInner) => SceneManager.LoadScene("MainMenu"), false), MessageBoxButtons.YesNo);
                    }, false);
            });
        }

        /// <summary>
        /// Rewrites the three toggle labels from the current state. Each toggle handler flips its
        /// flag and then calls this, so the labels follow the change. Music and sound texts come
        /// from localized keys; the test-server text is literal.
        /// </summary>
        private void UpdateSettingsMenu()
        {
            GameObject goSoundOnOff = GameObject.Find("SoundButton");
            GameObject goMusicOnOff = GameObject.Find("MusicButton");
            GameObject goTestServerOnOff = GameObject.Find("TestServerButton");
            if (SoundHelper.IsMusicOn)
                GOHelper.SetChildText(goMusicOnOff, "MusicSound.MusicOn".GetText());
            else
                GOHelper.SetChildText(goMusicOnOff, "MusicSound.MusicOff".GetText());

            if (SoundHelper.IsSoundOn)
                GOHelper.SetChildText(goSoundOnOff, "MusicSound.SoundOn".GetText());
            else
                GOHelper.SetChildText(goSoundOnOff, "MusicSound.SoundOff".GetText());

            if (ClientTGHelper.IsTest)
                GOHelper.SetChildText(goTestServerOnOff, "Test server on");
            else
                GOHelper.SetChildText(goTestServerOnOff, "Test server off");
        }

        /// <summary>
        /// Single handler for the menu buttons, dispatching on the GameObject name. A class button
        /// records _cardClass and then falls through to the animation table. A race button
        /// refreshes the Start button, records _race, then opens the class panel. If that race has
        /// no save the panel opens at once; if it has one, it opens only after a Yes on the
        /// overwrite prompt. Example: OrcRaceButton with an orc save shows the prompt, and No
        /// leaves the panel closed with _race already set to Orc.
        /// </summary>
        public void MenuButton_Click(GameObject button)
        {
            if (_buttonToClass.ContainsKey(button.name))
                _cardClass = _buttonToClass[button.name];
            if (_buttonToRace.ContainsKey(button.name))
            {
                NameInserted();
                _race = _buttonToRace[button.name];
                SPGame game = SPGame.Get(_race, DBHelper.ChangeableDB, DBHelper.ContentDB);
                if (game == null)
                    _animator.SetBool(_dicAnimParam[button.name].Name, _dicAnimParam[button.name].Value);
                else
                {
                    // The lambda captures button, so the Animator change runs only if the player
                    // confirms.
                    MessageBox.Show("SceneMainMenu.OverwriteSaveSlot".GetText(), () => _animator.SetBool(_dicAnimParam[button.name].Name, _dicAnimParam[button.name].Value), MessageBoxButtons.YesNo);
                }
            }
            else
                if (_dicAnimParam.ContainsKey(button.name))
                _animator.SetBool(_dicAnimParam[button.name].Name, _dicAnimParam[button.name].Value);

            // Creates a game from the typed name and the hero matching the stored race and class,
            // makes it the active game, and loads GlobalMap.
            if (button.name == "StartGameButton")
            {
                CardTemplate hero = PickHero(_race, _cardClass);
                SPGame game = SPGame.Create(_inputFieldObject.GetComponent<InputField>().text, hero.Id, DBHelper.ChangeableDB, DBHelper.ContentDB);
                GameHelper.SetActiveSPGame(game);
                SceneManager.LoadScene("GlobalMap");
            }
            else
            if (button.name == "MultiplayerButton")
            {
                SceneManager.LoadScene("Multiplayer");
            }
        }

        /// <summary>
        /// Enables the Start button only when the name field is non-empty; whitespace alone counts
        /// as a name. When the field is empty, the button is disabled and its label greyed.
        /// </summary>
        public void NameInserted()
        {
            Text startButtonText = _startGameButtonObject.GetComponentInChildren<Text>();
            Button startButton = _startGameButtonObject.GetComponent<Button>();
            InputField inputField = _inputFieldObject.GetComponent<InputField>();
            if (inputField.text == null || inputField.text == string.Empty)
            {
                startButton.interactable = false;
                startButtonText.color = Color.gray;
            }
            else
            {
                startButton.interactable = true;
                startButtonText.color = new Color(255f, 255f, 0f, 255f);
            }
        }

        /// <summary>
        /// This and VoteButton_Click both open the review redirect.
        /// </summary>
        public void FacebookButton_Click()
        {
            ReviewHelper.RedirectToReview();
        }

        public void VoteButton_Click()
        {
            ReviewHelper.RedirectToReview();
        }

        public void VKButton_Click()
        {
            Application.OpenURL("https://community.example/cardgame");
        }

        public void MailButton_Click()
        {
            Application.OpenURL("mailto:support@studio.example?subject=Questions_Suggestions&body=Azedeem");
        }

        public void SoundOnOff_Click()
        {
            SoundHelper.IsSoundOn = !SoundHelper.IsSoundOn;
            UpdateSettingsMenu();
        }

        public void MusicOnOff_Click()
        {
            SoundHelper.IsMusicOn = !SoundHelper.IsMusicOn;
            UpdateSettingsMenu();
        }

        public void TestServerOnOff_Click()
        {
            ClientTGHelper.IsTest = !ClientTGHelper.IsTest;
            UpdateSettingsMenu();
        }

        /// <summary>
        /// Maps the slot's GameObject name to its race. The names must match the four Load*Game
        /// objects found in Awake, and any other name throws NotSupportedException. The race's game
        /// is then loaded and GlobalMap opened.
        /// </summary>
        public void LoadAndContinue_Click(GameObject slot)
        {
            Races race;
            switch (slot.name)
            {
                case "LoadOrcGame":
                    race = Races.Orc;
                    break;
                case "LoadHumanGame":
                    race = Races.Human;
                    break;
                case "LoadElfGame":
                    race = Races.Elf;
                    break;
                case "LoadOgreGame":
                    race = Races.Ogre;
                    break;
                default:
                    throw new NotSupportedException();
            }

            GameHelper.LoadSP(race);
            SceneManager.LoadScene("GlobalMap");
        }

        /// <summary>
        /// Returns a key for each of the four races' save slots; any other value throws
        /// NotSupportedException.
        /// </summary>
        public static string GetSlotName(Races race)
        {
            switch (race)
            {
                case Races.Elf:
                    return "SaveSlot.Elf";
                case Races.Human:
                    return "SaveSlot.Human";
                case Races.Ogre:
                    return "SaveSlot.Ogre";
                case Races.Orc:
                    return "SaveSlot.Orc";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Takes the first hero template that matches both race and class. First throws
        /// InvalidOperationException when no hero matches the pair.
        /// </summary>
        public static CardTemplate PickHero(Races race, CardClasses cardClass)
        {
            return CardTemplate.GetAll().Where(c => c.IsHero && c.Race == race && c.CardClass == cardClass).First();
        }
    }
}
