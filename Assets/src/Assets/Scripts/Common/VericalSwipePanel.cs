/*
 * Drives a slide-down navigation panel with buttons to other scenes, a popup menu with help and a
 * sound toggle, and a full-screen back overlay. Awake finds the child objects by path and wires
 * their click handlers, and Start hides the popups, disables the button for the scene already
 * shown and picks the panel material. Update moves the panel's local Y toward the open or closed
 * target at a fixed speed, and starts a tutorial once the panel arrives open. A navigation runs
 * NavigateTo, then the Navigating event, where a listener may defer it, then ContinueNavigating,
 * then ContinueNavigatingCore, which raises NavigateFromScene and loads the stored scene. The
 * escape key closes the panel and goes back to a hub scene that depends on the active scene.
 */
using System;
using Assets.Scripts.Scenes.Loading;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Common
{
    public class VericalSwipePanel : MonoBehaviour, IEscapeButtonHandler
    {
        /// <summary>
        /// Static, so it is shared by every instance and survives scene loads;
        /// GetSwipePanelMaterial loads it on first need.
        /// </summary>
        private static Material _MPMaterial;

        private static Material _SPMaterial;

        private GameObject _menu;

        private GameObject _help;

        private bool _opened;

        private GameObject _panel;

        private GameObject _swipePanel;

        private GameObject _back;

        /// <summary>
        /// The scene chosen by NavigateTo, held until ContinueNavigatingCore loads it and clears it
        /// back to null.
        /// </summary>
        private ScenesAzedeem? _nextScene;

        private GameObject _multiplayerIcon;

        private GameObject _globalIcon;

        /// <summary>
        /// Raised by TogglePanel before the open state flips, and only while Enabled is true.
        /// </summary>
        public event EventHandler Toggle;

        /// <summary>
        /// A handler may call MarkAsNavigateWithContinue on the args to hold the scene load; it
        /// must then call ContinueNavigating itself.
        /// </summary>
        public event EventHandler<VericalSwipePanelNavigateEventArgs> Navigating;

        /// <summary>
        /// Static, so subscribers hear it from any panel instance; it is raised just before the
        /// scene load starts.
        /// </summary>
        public static event EventHandler NavigateFromScene;

        /// <summary>
        /// Measured in local units per second; at 60 frames per second the panel moves about 6.67
        /// units a frame.
        /// </summary>
        private float _speedPerSecond = 400.0f;

        /// <summary>
        /// Starts true so the first Update frames move the panel to its closed position.
        /// </summary>
        private bool _animating = true;

	    private bool _enabled = true;

        private bool MenuOpened
        {
            get { return _menu.activeInHierarchy; }
        }

        private bool HelpOpened
        {
            get { return _help.activeInHierarchy; }
        }

        /// <summary>
        /// Only TogglePanel checks this flag; when it is false, NavigateTo still goes ahead and
        /// ClosePanel still closes.
        /// </summary>
        public bool Enabled
        {
	        get { return _enabled; }
	        set { _enabled = value; }
        }

        /// <summary>
        /// Searches the scene on every access, with no caching; it returns null when no panel
        /// exists.
        /// </summary>
        public static VericalSwipePanel Instance
        {
            get { return FindObjectOfType<VericalSwipePanel>(); }
        }

        private void Awake()
        {
            // A missing child makes the .gameObject access throw here, because the lookup returns
            // null.
            this._panel = gameObject.transform.Find("VerticalSwipePanel").gameObject;
            _swipePanel = _panel.transform.Find("SwipePanel").gameObject;
            _menu = gameObject.transform.Find("PopUpMenu").gameObject;
            _help = gameObject.transform.Find("PopupHelp").gameObject;
            _back = gameObject.transform.Find("Back").gameObject;
            _multiplayerIcon = 
                this.gameObject.FindSingle("VerticalSwipePanel/SwipePanel/Multiplayer");
            _globalIcon = 
                this.gameObject.FindSingle("VerticalSwipePanel/SwipePanel/GlobalMap");

            // Every navigation button passes true for fromMenuButton; only OnEscape passes false.
            gameObject.FindChild("Back").OnClick(o => ClosePanel());
            gameObject.FindChild("VerticalSwipePanel/SliderBookmark").OnClick(o => TogglePanel());
            gameObject.FindChild("VerticalSwipePanel/SwipePanel/Shop").OnClick(o => NavigateTo(ScenesAzedeem.Shop, true));
            gameObject.FindChild("VerticalSwipePanel/SwipePanel/CardCollection").OnClick(o => NavigateTo(ScenesAzedeem.CardCollection, true));
            gameObject.FindChild("VerticalSwipePanel/SwipePanel/GlobalMap").OnClick(o => NavigateTo(ScenesAzedeem.GlobalMap, true));
            gameObject.FindChild("VerticalSwipePanel/SwipePanel/Multiplayer").OnClick(o => NavigateTo(ScenesAzedeem.Multiplayer, true));
            gameObject.FindChild("VerticalSwipePanel/SwipePanel/Inventory").OnClick(o => NavigateTo(ScenesAzedeem.Inventory, true));
            gameObject.FindChild("VerticalSwipePanel/SwipePanel/Menu").OnClick(Menu_Click);
            var buttonMap = gameObject.FindChild("PopUpMenu/Menu/ToGlobalMap");
            buttonMap.OnClick(o => NavigateTo(ScenesAzedeem.GlobalMap, true));
            var buttonMulti = gameObject.FindChild("PopUpMenu/Menu/ToMultiplayer");
            buttonMulti.OnClick(o => NavigateTo(ScenesAzedeem.Multiplayer, true));
            gameObject.FindChild("PopUpMenu/Menu/Help").OnClick(Help_Click);
            gameObject.FindChild("PopUpMenu/Menu/Sound").OnClick(Sound_Click);
            gameObject.FindChild("PopUpMenu/Menu/ToMainMenu").OnClick(o => NavigateTo(ScenesAzedeem.MainMenu, true));

            // In multiplayer the popup offers the way back to the multiplayer hub instead of the
            // global map.
            if (GameHelper.IsMultiplayer ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Multiplayer")
            {
                buttonMap.SetActive(false);
                buttonMulti.SetActive(true);
            }
            else
            {
                buttonMap.SetActive(true);
                buttonMulti.SetActive(false);
            }

            // Makes OnEscape receive the escape key.
            EscapeButtonHelper.AddHandler(this);
        }

        public void OnEscape()
        {
            // Closes first, so the popups and the back overlay are hidden even when no navigation
            // follows.
            ClosePanel();

            // Sub-screens go back to their hub, and the hubs go back to the main menu. Any other
            // scene only closes the panel. The names are compared as plain strings.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Inventory" ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Shop" ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "InventorySpells" ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "CardCollection" ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Battle")
            {
                if (GameHelper.IsMultiplayer)
                {
                    NavigateTo(ScenesAzedeem.Multiplayer, false);
                }
                else
                {
                    NavigateTo(ScenesAzedeem.GlobalMap, false);
                }
            }
            else if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "GlobalMap" || 
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Multiplayer")
            {
                // Passing false skips the sign-out prompt, so in multiplayer ContinueNavigating
                // logs out without asking.
                NavigateTo(ScenesAzedeem.MainMenu, false);
            }
        }

        private void Start()
        {
            // These fields are set in Awake, which Unity runs before Start.
            _menu.SetActive(false);
            _back.SetActive(false);
            _help.SetActive(false);
            var inventory = gameObject.transform.Find("VerticalSwipePanel/SwipePanel/Inventory").GetComponent<Button>();
            // The button for the scene already shown is made non-interactable.
            inventory.interactable = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Inventory";

            var global = gameObject.transform.Find("VerticalSwipePanel/SwipePanel/GlobalMap").GetComponent<Button>();
            global.interactable = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "GlobalMap";

            var multiplayer = gameObject.transform.Find("VerticalSwipePanel/SwipePanel/Multiplayer").GetComponent<Button>();
            multiplayer.interactable = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Multiplayer";

            var shop = gameObject.transform.Find("VerticalSwipePanel/SwipePanel/Shop").GetComponent<Button>();
            shop.interactable = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Shop";
            
            var cardCollection = gameObject.transform.Find("VerticalSwipePanel/SwipePanel/CardCollection").GetComponent<Button>();
            cardCollection.interactable = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "CardCollection";

            var image = _swipePanel.GetComponent<Image>();
            image.material = GetSwipePanelMaterial();

            GameObject inventorySign =
                gameObject.transform.Find("VerticalSwipePanel/SwipePanel/Inventory/InfoSign").gameObject;
            // && binds tighter than ||. The sign is hidden in Inventory, or when a current game
            // reports no cards to level up. With no current game it stays visible outside
            // Inventory.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Inventory" || GameHelper.Current != null && !GameHelper.Current.HasCardsToLevelUp)
            {
                inventorySign.SetActive(false);
            }
            else
            {
                inventorySign.SetActive(true);
            }
        }

        /// <summary>
        /// Uses the same multiplayer test as Awake, so the material matches the popup buttons
        /// shown.
        /// </summary>
        private static Material GetSwipePanelMaterial()
        {
            // ReSharper disable once ArrangeRedundantParentheses
            if (GameHelper.IsMultiplayer ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Multiplayer")
            {
                if (_MPMaterial == null)
                {
                    _MPMaterial = ResourceHelper.GetMaterial("Gui/MultiplayerVeritcalSwipePanel");
                }

                return _MPMaterial;
            }
            else
            {
                if (_SPMaterial == null)
                {
                    _SPMaterial = ResourceHelper.GetMaterial("Gui/VeritcalSwipePanel");
                }

                return _SPMaterial;
            }
        }

        private void Update()
        {
            // Stays idle until ClosePanel or TogglePanel sets _animating again.
            if (!_animating)
            {
                return;
            }

            float targetY = GetTargetY(_opened);
            float deltaY = targetY - _panel.transform.localPosition.y;

            // The target has been reached, so the animation stops; arriving in the open state
            // starts the SwipePanel tutorial.
            if (deltaY == 0)
            {
                _animating = false;
                if (_opened)
                {
                    TutorialManager.Start("SwipePanel");
                }

                return;
            }

            float maxMoveDelta = GetMoveDelta();

            // Clamps the step: a remaining -50 with a limit of 6.67 becomes -6.67. A smaller
            // remainder is used as it is, which lands the panel on the target.
            if (Mathf.Abs(deltaY) > maxMoveDelta)
            {
                deltaY = maxMoveDelta * Mathf.Sign(deltaY);
            }

            _panel.transform.localPosition = new Vector3(
                _panel.transform.localPosition.x, 
                (_panel.transform.localPosition.y + deltaY) * 1f, 
                _panel.transform.localPosition.z);
        }

        private float GetMoveDelta()
        {
            return _speedPerSecond * Time.deltaTime;
        }

        private float GetTargetY(bool opened)
        {
            // Example: a parent 1000 tall and a swipe panel 300 tall at scale 1 give 350 when open
            // and 650 when closed.
            float parentY = gameObject.GetComponent<RectTransform>().rect.height / 2;
            var swipeRect = _swipePanel.GetComponent<RectTransform>();
            float swipeHeight = swipeRect.rect.height * swipeRect.localScale.y;

            if (opened)
            {
                // visible, therefore too low
                return parentY - swipeHeight / 2;
            }
            else
            {
                // hidden, therefore too high
                return parentY + swipeHeight / 2;
            }
        }

        /// <summary>
        /// Sets the closed target and restarts the animation from the panel's current position.
        /// </summary>
        public void ClosePanel()
        {
            this._opened = false;
            this._animating = true;
            this._menu.SetActive(false);
            this._back.SetActive(false);
            this._help.SetActive(false);
        }

        public void TogglePanel()
        {
            // Runs even when the panel is disabled, and shows exactly one of the two icons.
            _multiplayerIcon.SetActive(GameHelper.IsMultiplayer);
            _globalIcon.SetActive(!GameHelper.IsMultiplayer);

            if (!Enabled) return;

            if (Toggle != null)
            {
                Toggle(this, EventArgs.Empty);
            }

            // The back overlay is shown only while the panel is open; tapping it calls ClosePanel.
            _opened = !_opened;
            _back.SetActive(_opened);
            _menu.SetActive(false);
            _help.SetActive(false);
            _animating = true;
        }

        /// <summary>
        /// Public entry for Navigating listeners that deferred. It counts as not coming from a menu
        /// button, so no sign-out prompt is shown.
        /// </summary>
        public void ContinueNavigating()
        {
            ContinueNavigating(false);
        }

        private void ContinueNavigating(bool fromMenuButton)
        {
            // Exit quits the application and loads no scene.
            if (_nextScene == ScenesAzedeem.Exit)
            {
                EscapeButtonHelper.ApplicationQuit();
            }
            else if (_nextScene == ScenesAzedeem.MainMenu && GameHelper.IsMultiplayer)
            {
                if (fromMenuButton)
                {
                    // Both answers log out and continue; only the argument to LogOutMP differs,
                    // true for the first callback.
                    MessageBox.Show(
                        TranslationHelper.GetText("VerticalSwipePanel.AskSignout"),
                        () =>
                        {
                            GameHelper.LogOutMP(true);
                            ContinueNavigatingCore();
                        },
                        MessageBoxButtons.YesNo,
                        () =>
                        {
                            GameHelper.LogOutMP(false);
                            ContinueNavigatingCore();
                        });
                }
                else
                {
                    GameHelper.LogOutMP(false);
                    ContinueNavigatingCore();
                }
            }
            else
            {
                ContinueNavigatingCore();
            }
        }

        private void ContinueNavigatingCore()
        {
            if (NavigateFromScene != null)
            {
                NavigateFromScene(this, EventArgs.Empty);
            }
            // Requires a pending scene, because Value throws when _nextScene is null.
            LoadingController.LoadScene(_nextScene.Value);
            _nextScene = null;
        }

        private void Sound_Click(ControllerScreenEventArgs args)
        {
            SoundHelper.IsSoundOn = !SoundHelper.IsSoundOn;
            // Music follows the sound flag, so one button toggles both.
            SoundHelper.IsMusicOn = SoundHelper.IsSoundOn;
            UpdateMusicAndSound();
        }

        private void Menu_Click(ControllerScreenEventArgs args)
        {
            ClosePanel();
            // Refreshes the Sound label before the menu appears.
            UpdateMusicAndSound();
            _menu.SetActive(true);
            _back.SetActive(true);
        }

        private void Help_Click(ControllerScreenEventArgs args)
        {
            ClosePanel();
            UpdateMusicAndSound();
            _help.SetActive(true);
            _back.SetActive(true);
        }

        private void UpdateMusicAndSound()
        {
            // The label reflects only IsSoundOn.
            GameObject soundButton = gameObject.transform.Find("PopUpMenu/Menu/Sound").gameObject;
            if (SoundHelper.IsSoundOn)
            {
                soundButton.SetChildText(TranslationHelper.GetText("MusicSound.SoundOn"));
            }
            else
            {
                soundButton.SetChildText(TranslationHelper.GetText("MusicSound.SoundOff"));
            }
        }

        private void NavigateTo(ScenesAzedeem nextScene, bool fromMenuButton)
        {
            // TogglePanel flips _opened, so navigating from the open swipe panel closes it.
            TogglePanel();
            _nextScene = nextScene;

            // New args on each call, so a deferral from an earlier navigation does not carry over.
            VericalSwipePanelNavigateEventArgs args = new VericalSwipePanelNavigateEventArgs();

            // notify the listeners the user navigating with this menu
            if (Navigating != null)
            {
                Navigating(this, args);
            }    

            // if no one tells me to wait, just go with navigation
            if (!args.NavigateWithContinue)
            {
                ContinueNavigating(fromMenuButton);
            }        
        }
    }
}
