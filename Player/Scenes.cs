/*
 * Builds a scene's scripts by scene name, and the scripts of some Resources prefabs by path;
 * Session hands Build and BuildPrefab to the engine host. Each scene method finds objects by path
 * through At, adds controllers, and hooks handlers to UI button clicks through Button or Wire. The
 * handlers receive the clicked object where they take one. The builders hide objects only after
 * looking up what lies beneath them.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Scenes.GlobalMap;
using Assets.Scripts.Scenes.Loading;
using Assets.Scripts.Scenes.MainMenu;
using Assets.Scripts.UnityHelpers.Behaviors;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	/// <summary>
	/// What the scene files would hold: for each scene the objects that carry its scripts and the
	/// buttons wired to public handlers, and the scripts of the prefabs in Resources. The scripts find
	/// or create everything else by path.
	/// </summary>
	internal static partial class Scenes
	{
		/// <summary>
		/// Maps a scene name to its builder. Build's indexer throws KeyNotFoundException for a name
		/// missing here, so every scene the game loads needs an entry.
		/// </summary>
		private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>
		{
			{ "MainMenu", MainMenu },
			{ "Loading", Loading },
			{ "GlobalMap", GlobalMap },
			{ "Battle", Battle },
			{ "Inventory", Inventory },
			{ "CardCollection", CardCollection },
			{ "Shop", Shop },
			{ "Multiplayer", Multiplayer },
		};

		/// <summary>
		/// Maps a Resources path to a step that adds scripts to the loaded prefab; BuildPrefab
		/// leaves prefabs of other paths as they are.
		/// </summary>
		private static readonly Dictionary<string, Action<GameObject>> _prefabs = new Dictionary<string, Action<GameObject>>
		{
			{ "Windows/PoupOkCancelCanvas", p => p.AddComponent<PopupOkCancelController>() },
			{ "Windows/ProgressWindowCanvas", p => p.AddComponent<ProgressWindowController>() },
			{ "Windows/PopupWhatsNewCanvas", p => p.AddComponent<PopupWhatsNewController>() },
			{ "Windows/PoupReviewCanvas", p => p.AddComponent<PopUpReviewConntroller>() },
			{ "Windows/TutorialCanvas", p => p.AddComponent<TutorialController>() },
			{ "Windows/ClientTGLoginCanvas", LoginWindow },
		};

		public static void Build(string scene)
		{
			// Runs for each scene, before the scene's own builder attaches its scripts.
			At("UnityHelpers").AddComponent<UnityHelperInitializationController>();
			_scenes[scene]();
		}

		public static void BuildPrefab(string path, GameObject prefab)
		{
			Action<GameObject> build;
			if(_prefabs.TryGetValue(path, out build))
			{
				build(prefab);
			}
		}

		/// <summary>
		/// Makes a click on the UI button call the script's public method, with the button's object
		/// when the method takes one.
		/// </summary>
		public static void Wire(GameObject button, MonoBehaviour target, string method)
		{
			// GetMethod(string) finds public methods only and throws AmbiguousMatchException for
			// an overloaded name, so the handler must be public and unique by name.
			var info = target.GetType().GetMethod(method);
			// The parameter count is read on each click: a handler with no parameters gets none,
			// and any other gets the button's object as its one argument.
			button.GetComponent<Button>().onClick.AddListener(() => info.Invoke(target, info.GetParameters().Length == 0 ? null : new object[] { button }));
		}

		private static void MainMenu()
		{
			var menu = At("MainMenu").AddComponent<MainMenuController>();
			const string panel = "Canvas/Panel/";
			foreach(var name in new[] { "NewGameButton", "ContinueButton", "MultiplayerButton", "SettingsButton" })
			{
				// The four buttons share one handler, which tells them apart by the clicked object
				// it receives.
				Button(panel + "MenuPanelContainer/PanelContainer/" + name, menu.MenuButton_Click);
			}
			At(panel + "MenuPanelContainer/PanelContainer/ExitButton");
			Button(panel + "SettingsContainer/SoundButton", go => menu.SoundOnOff_Click());
			Button(panel + "SettingsContainer/MusicButton", go => menu.MusicOnOff_Click());
			Button(panel + "SettingsContainer/TestServerButton", go => menu.TestServerOnOff_Click());
			Button(panel + "SettingsContainer/VoteButton", go => menu.VoteButton_Click());
			Button(panel + "SettingsContainer/FacebookButton", go => menu.FacebookButton_Click());
			Button(panel + "SettingsContainer/VKButton", go => menu.VKButton_Click());
			Button(panel + "SettingsContainer/MailButton", go => menu.MailButton_Click());
			At(panel + "SettingsContainer/OtherGamesButton").AddComponent<OtherGamesButton>();
			Button(panel + "SettingsContainer/Back", menu.MenuButton_Click);
			foreach(var name in new[] { "OrcRaceButton", "ElfRaceButton", "OgreRaceButton", "HumanRaceButton", "BackToMainButton" })
			{
				Button(panel + "NewGameRaceContainer/NewGameRacePanel/" + name, menu.MenuButton_Click);
			}
			foreach(var name in new[] { "MageClassButton", "WarriorClassButton", "HealerClassButton", "BackToRaceButton" })
			{
				Button(panel + "NewGameClassContainer/" + name, menu.MenuButton_Click);
			}
			// Every edit of the hero name calls NameInserted, not only the end of editing; the
			// text itself is not passed.
			At(panel + "NewGameNameContainer/HeroNameInputField").GetComponent<InputField>().onValueChanged.AddListener(text => menu.NameInserted());
			// Button returns the UI Button, so the start button can begin non-interactable right
			// after its click is wired.
			Button(panel + "NewGameNameContainer/StartGameButton", menu.MenuButton_Click).interactable = false;
			Button(panel + "NewGameNameContainer/BackToClassButton", menu.MenuButton_Click);
			foreach(var name in new[] { "LoadOrcGame", "LoadElfGame", "LoadOgreGame", "LoadHumanGame" })
			{
				Button(panel + "ContinueContainer/" + name, menu.LoadAndContinue_Click).interactable = false;
				At(panel + "ContinueContainer/" + name + "/HeroNamePanel/HeroNameText");
			}
			Button(panel + "ContinueContainer/BackFromLoad", menu.MenuButton_Click);
			At("Canvas/CloudSavesLabel").AddComponent<CloudSavesLabelController>();
		}

		private static void Loading()
		{
			At("Canvas/Progress");
			At("Loading").AddComponent<LoadingController>();
		}

		private static void GlobalMap()
		{
			Drawer(7);
			At("Canvas/Map/MainQuests/Quest/Name");
			At("Canvas/Map/SideQuests/Quest/Name");
			At("Canvas/Map").AddComponent<GlobalMapController>();
			At("Canvas/Hud").AddComponent<HudWindowController>();
			At("Canvas/Hud/AdReward").AddComponent<RewardVideoAdController>();
			At("Canvas/Hud/Invite").AddComponent<PopupInviteFirendIconController>();
			At("InviteCanvas").AddComponent<PopupInviteFirendController>();
		}

		/// <summary>
		/// The navigation drawer of the game scenes, with the help panel its menu opens: the panel's
		/// button shows the scene's help, in as many icon rows as the scene's help fills or hides.
		/// </summary>
		private static void Drawer(int rows)
		{
			const string help = "SwipePanel/PopupHelp/EnabledContainer/HelpPanelContainer/";
			At(help + "SceneDescription");
			At(help + "BookMarkContainer/BookMarkText");
			// Rows count from 1, and the first has no number. With rows = 3, the lookups are
			// CustomIconContainer/CustomIcon, Custom2IconContainer/Custom2Icon and
			// Custom3IconContainer/Custom3Icon, each with its IconText; rows = 0 looks up none.
			for(int i = 1; i <= rows; i++)
			{
				var row = "Custom" + (i == 1 ? "" : i.ToString());
				At(help + row + "IconContainer/" + row + "Icon");
				At(help + row + "IconContainer/" + row + "IconText");
			}
			var window = At("SwipePanel/PopupHelp").AddComponent<PopUpHelpWindow>();
			Button("SwipePanel/PopupHelp/HelpButton", go => window.Show());
			At("SwipePanel").AddComponent<VericalSwipePanel>();
		}

		private static void LoginWindow(GameObject prefab)
		{
			prefab.AddComponent<ClientTGLoginController>();
			// Each entry is path:Method, with the path under the prefab. ClickWiring.Awake calls
			// the method on the first of the prefab's scripts that has a public method of that
			// name.
			prefab.AddComponent<ClickWiring>().Entries.AddRange(new[]
			{
				"EnabledContainer/AppearingPanel/Tabs/RegisterDisabled:Registration_Click",
				"EnabledContainer/AppearingPanel/Tabs/LoginDisabled:Login_Click",
				"EnabledContainer/AppearingPanel/Tabs/ForgetPasswordDisabled:ForgotPassword_Click",
			});
		}

		/// <summary>
		/// The scene's object at the path, made with its missing parents.
		/// </summary>
		private static GameObject At(string path)
		{
			// Callers write paths from the scene root without the leading slash, which is added
			// here.
			return GameObject.Find("/" + path);
		}

		private static Button Button(string path, Action<GameObject> click)
		{
			var go = At(path);
			var button = go.GetComponent<Button>();
			// The listener captures the object found here, so the handler gets the button's
			// GameObject, not its Button component.
			button.onClick.AddListener(() => click(go));
			return button;
		}
	}
}
