/*
 * Shows a login and registration panel on demand and reports the result through callbacks.
 * EnsureLoggedIn finds or creates the single controller, stores the caller's logged-in and
 * cancelled actions, and starts Login. Login first checks any stored account and opens the form
 * only when there is none or the check returns false. The form has Register, Login, ForgotPassword
 * and FacebookLogin states, and ChangeState alone decides which tabs, fields and containers are
 * visible; server calls run through ProgressWindowController while the panel is hidden in the
 * Connecting state. A finished login ends in AfterLoggedIn and a cancel or a failed check in
 * AfterCancelledOrError, which hide the panel, clear both stored actions and run one of them.
 */
using System;
using System.Threading;
using Assets.Scripts.UnityHelpers;
using CardGame.ClientBll.Common;
using CardGame.ClientBll.Multiplayer;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Common
{
    public class ClientTGLoginController : MonoBehaviour
    {
        #region Static 

        /// <summary>
        /// Returns the controller already in the scene; if there is none, it instantiates the
        /// ClientTGLoginCanvas prefab from Resources/Windows and searches again, so callers get the
        /// component on the new object.
        /// </summary>
        private static ClientTGLoginController Instance
        {
            get
            {
                var instance = FindObjectOfType<ClientTGLoginController>();

                if (instance == null)
                {
                    var loaded = Resources.Load<GameObject>(string.Format("Windows/{0}", "ClientTGLoginCanvas"));
                    Instantiate(loaded);
                }

                return FindObjectOfType<ClientTGLoginController>();
            }
        }

        public static void EnsureLoggedIn()
        {
            EnsureLoggedIn(null, null);
        }

        public static void EnsureLoggedIn(Action loggedIn)
        {
            EnsureLoggedIn(loggedIn, null);
        }

        /// <summary>
        /// Actions stored by an earlier call that has not finished are replaced here, so only the
        /// latest caller is notified. Either action may be null, and then the outcome is just the
        /// panel closing.
        /// </summary>
        public static void EnsureLoggedIn(Action loggedIn, Action cancelled)
        {
            var instance = Instance;
            instance._loggedInAction = loggedIn;
            instance._cancelledAction = cancelled;
            instance.Login();
        }

        #endregion

        #region UI

        /// <summary>
        /// None hides the whole panel and Connecting hides it while a server call runs; each of the
        /// other four shows the content with a different set of fields, as ChangeState lays out.
        /// </summary>
        public enum LoginControllerState
        {
            None,
            Connecting,
            Register,
            Login,
            FacebookLogin,
            ForgotPassword
        }

        private LoginControllerState _state;
        
        /// <summary>
        /// Set by EnsureLoggedIn and cleared by AfterLoggedIn and AfterCancelledOrError, so each
        /// stored action runs at most once.
        /// </summary>
        private Action _loggedInAction;
        private Action _cancelledAction;
        private GameObject _blocker;
        private GameObject _registerEnabledContainer;
        private GameObject _registerTabEnabled;
        private GameObject _registerTabDisabled;
        private GameObject _forgotPasswordEnabled;
        private GameObject _forgotPasswordDisabled;
        private GameObject _facebookEnabled;
        private GameObject _facebookDisabled;
        private GameObject _loginTabEnabled;
        private GameObject _loginTabDisabled;
        private GameObject _nameGo;
        private GameObject _emailGo;
        private GameObject _passwordGo;

        private GameObject _emailText;
        private GameObject _nameText;
        private GameObject _passwordText;
        private GameObject _content;
        private GameObject _allowEmailsContainerGO;
        private GameObject _allowEmailsValueGO;
        private GameObject _fieldGO;

        /// <summary>
        /// Resolves every UI object by its path under EnabledContainer, so renaming or moving one
        /// of these children in the prefab makes Find return null and the .gameObject access throw.
        /// It then wires the Cancel, OK, checkbox and Facebook tab clicks.
        /// </summary>
        private void Awake()
        {
            _registerEnabledContainer = transform.Find("EnabledContainer").gameObject;
            _blocker = _registerEnabledContainer.transform.Find("Blocker").gameObject;
            _registerTabEnabled = _registerEnabledContainer.transform.Find("AppearingPanel/Tabs/RegisterEnabled").gameObject;
            _registerTabDisabled = _registerEnabledContainer.transform.Find("AppearingPanel/Tabs/RegisterDisabled").gameObject;
            _loginTabEnabled = _registerEnabledContainer.transform.Find("AppearingPanel/Tabs/LoginEnabled").gameObject;
            _loginTabDisabled = _registerEnabledContainer.transform.Find("AppearingPanel/Tabs/LoginDisabled").gameObject;
            _forgotPasswordEnabled = _registerEnabledContainer.transform.Find("AppearingPanel/Tabs/ForgetPasswordEnabled").gameObject;
            _forgotPasswordDisabled = _registerEnabledContainer.transform.Find("AppearingPanel/Tabs/ForgetPasswordDisabled").gameObject;
            _facebookEnabled = _registerEnabledContainer.transform.Find("AppearingPanel/Tabs/FBLoginEnabled").gameObject;
            _facebookDisabled = _registerEnabledContainer.transform.Find("AppearingPanel/Tabs/FBLoginDisabled").gameObject;

            _content = _registerEnabledContainer.transform.Find("AppearingPanel/Content").gameObject;
            _fieldGO = _registerEnabledContainer.transform.Find("AppearingPanel/Content/Fields").gameObject;
            _nameGo = _registerEnabledContainer.transform.Find("AppearingPanel/Content/Fields/Name").gameObject;
            _passwordGo = _registerEnabledContainer.transform.Find("AppearingPanel/Content/Fields/Password").gameObject;
            _emailGo = _registerEnabledContainer.transform.Find("AppearingPanel/Content/Fields/Email").gameObject;

            _emailText = _registerEnabledContainer.transform.Find("AppearingPanel/Content/Fields/Email/InsertEmail/Text").gameObject;
            _nameText = _registerEnabledContainer.transform.Find("AppearingPanel/Content/Fields/Name/InsertName/Text").gameObject;
            _passwordText = _registerEnabledContainer.transform.Find("AppearingPanel/Content/Fields/Password/InsertPassword/Text").gameObject;

            _allowEmailsContainerGO = _registerEnabledContainer.transform.Find("AppearingPanel/Content/AgreeToReceiveMailContainer").gameObject;
            _allowEmailsValueGO = _registerEnabledContainer.transform.Find("AppearingPanel/Content/AgreeToReceiveMailContainer/CheckBox/Tick").gameObject;

            var appearingPanel = _registerEnabledContainer.FindChild("AppearingPanel");
            appearingPanel.FindChild("Content/CancelButton").OnClick(Cancel_Click);
            appearingPanel.FindChild("Content/OkButton").OnClick(Ok_Click);
            _allowEmailsContainerGO.FindChild("CheckBox").OnClick(AllowEmails_Click);
            // Only the disabled Facebook tab gets a click handler, and pressing it starts the
            // Facebook flow; the enabled tab only shows while in the FacebookLogin state.
            appearingPanel.FindChild("Tabs/FBLoginDisabled").OnClick(FacebookLogin_Click);

            // The panel starts hidden until EnsureLoggedIn is called.
            ChangeState(LoginControllerState.None);

            // Both Facebook tabs are hidden after ChangeState(None), which would otherwise have
            // turned the disabled tab on; the tab is shown again only once WaitFacebookInitialized
            // finds FBHelper ready.
            _facebookEnabled.SetActive(false);
            _facebookDisabled.SetActive(false);

            if (FBHelper.IsSupported)
            {
                StartCoroutine(WaitFacebookInitialized());
            }
            
        }

        /// <summary>
        /// Polls FBHelper every half second and, once it reports initialized, shows the Facebook
        /// tab, so the tab cannot be pressed before FBHelper is ready.
        /// </summary>
        System.Collections.IEnumerator WaitFacebookInitialized()
        {
            while (!FBHelper.IsInitialized)
            {
                yield return new WaitForSeconds(.5f);
            }

            _facebookDisabled.SetActive(true);
        }
        
        /// <summary>
        /// Hands the email, name and password text objects to InputHelper once, after Awake has
        /// resolved them.
        /// </summary>
        private void Start()
        {
            InputHelper.RegisterForHelperInput(_emailText);
            InputHelper.RegisterForHelperInput(_nameText);
            InputHelper.RegisterForHelperInput(_passwordText);
        }

        #endregion

        #region Registration

        private void Login()
        {
            // With no stored account there is nothing to check, so the registration form opens
            // directly.
            if (ClientTGHelper.Current == null)
            {
                ChangeState(LoginControllerState.Register);
                return;
            }

            // The stored email is prefilled so that, if the check fails and the form opens, the
            // email is already in place.
            var email = ClientTGHelper.Current.Email;
            _emailText.SetText(email);

            ChangeState(LoginControllerState.Connecting);
            // Checks the stored session inside the progress window. An exception counts as a
            // cancel and runs the cancelled action, while a false result only opens the
            // registration form and does not notify the caller.
            ProgressWindowController.Instance.Show(
                () => ClientTGHelper.Current.ValidateLogIn(),
                (exception, data) =>
                {
                    if (exception != null)
                    {
                        AfterCancelledOrError();
                        return;
                    }

                    // data is the bool returned by ValidateLogIn; the cast throws if any other
                    // type arrives.
                    var successfull = (bool)data;
                    if (successfull)
                    {
                        AfterLoggedIn();
                    }
                    else
                    {
                        ChangeState(LoginControllerState.Register);
                    }
                }, false);
        }

        public void Registration_Click()
        {
            ChangeState(LoginControllerState.Register);
        }

        public void Login_Click()
        {
            ChangeState(LoginControllerState.Login);
        }

        /// <summary>
        /// Runs the Facebook sign-in and then the game's Facebook registration. The state before
        /// the click is kept, so a failure or cancel returns to the same form.
        /// </summary>
        private void FacebookLogin_Click(ControllerScreenEventArgs args)
        {
            var oldState = _state;
            ChangeState(LoginControllerState.Connecting);

            // FBHelper.Login reports through a callback, so a ManualResetEvent passes that result
            // to the progress window's work delegate, which blocks on it before reading fbResult.
            ManualResetEvent mreWait = new ManualResetEvent(false);
            FBLoginResult fbResult = null;

            FBHelper.Login((result) =>
            {
                fbResult = result;
                mreWait.Set();
            });

            ProgressWindowController.Instance.Show(() =>
            {
                mreWait.WaitOne();

                // An error message becomes an exception and a cancel returns null; both lead the
                // completion handler back to oldState.
                if(!string.IsNullOrEmpty(fbResult.Error))
                {
                    throw new Exception(fbResult.Error);
                }
                else if(fbResult.Cancelled )
                {
                    return null;

                }
                else
                {
                    // A null result from the registration call is turned into an exception so it
                    // ends like any other failure.
                    var result = GameHelper.RegisterWithFacebook(fbResult.AccessToken);
                    if(result == null)
                    {
                        throw new Exception("Login with facebook failed.");
                    }

                    return result;
                }


            },
            (exception, data) =>
            {
                // An exception and a cancelled login (null data) are handled the same way: the
                // form returns to where it was and no caller action runs.
                if (exception != null || data == null)
                {
                    ChangeState(oldState);
                }
                else
                {
                    if (data != null)
                    {
                        var result = (RegisterOrLoginWithFacebookResult)data;

                        // A non-null ClientTG means the Facebook user already has a game account,
                        // so login is finished. Otherwise the returned email goes into the hidden
                        // email field and the FacebookLogin state asks only for a name and the
                        // mail opt-in, which OKCore then registers.
                        if (result.ClientTG != null)
                        {
                            AfterLoggedIn();

                        }
                        else
                        {
                            _emailText.SetText(result.Email);
                            ChangeState(LoginControllerState.FacebookLogin);

                        }
                    }
                }
            }, false);
        }

        public void ForgotPassword_Click()
        {
            ChangeState(LoginControllerState.ForgotPassword);
        }

        private void AllowEmails_Click(ControllerScreenEventArgs args)
        {
            // The tick's active flag is the checkbox value; OKCore reads it back.
            _allowEmailsValueGO.SetActive(!_allowEmailsValueGO.activeSelf);
        }

        private void Ok_Click(ControllerScreenEventArgs args)
        {
            OKCore();
        }

        /// <summary>
        /// Handles OK for every form state; in None or Connecting it does nothing.
        /// </summary>
        private void OKCore()
        {
            // The email is read for every branch, including FacebookLogin, where the field is
            // hidden but was filled from the Facebook result.
            var email = _emailText.GetComponent<InputField>().text.Trim();

            if (_state == LoginControllerState.Login || _state == LoginControllerState.Register || _state == LoginControllerState.FacebookLogin)
            {
                // oldState is kept so a failed server call can restore the same form with its
                // typed values.
                var oldState = _state;
                // FacebookLogin counts as new because it creates an account just like Register,
                // using the name typed here.
                var isNew = _state == LoginControllerState.Register || _state == LoginControllerState.FacebookLogin;
                var name = _nameText.GetComponent<InputField>().text.Trim();
                // activeInHierarchy is also false whenever the checkbox container is hidden, as it
                // is in the Login state, where allowEmails is not used.
                var allowEmails = _allowEmailsValueGO.activeInHierarchy;

                var password = "";
                if (_state == LoginControllerState.FacebookLogin)
                {
                    // The Facebook account never uses a typed password, so a generated one fills
                    // RegisterClient's password and passes the non-empty check.
                    password = DalsaNia.CommonTypes.PasswordHelper.GeneratePassword();
                }
                else
                {
                    password = _passwordText.GetComponent<InputField>().text;
                }

                // On invalid input a message is shown and the form stays as it is, with no state
                // change.
                if (!ValidateLoginOrRegistrationData(_state == LoginControllerState.FacebookLogin, isNew, name, email, password))
                {
                    return;
                }

                ChangeState(LoginControllerState.Connecting);
                RegisterOrLoginClientTG(email, oldState, isNew, name, allowEmails, password);
            }
            else if (_state == LoginControllerState.ForgotPassword)
            {
                ChangeState(LoginControllerState.Connecting);
                
                ProgressWindowController.Instance.Show(() =>
                {
                    ClientTG.RemindPassword(ClientTGHelper.ServiceResolver, email);
                }, (exception, data) =>
                {
                    // The form returns to ForgotPassword whether or not the request failed; only
                    // success shows a confirmation.
                    ChangeState(LoginControllerState.ForgotPassword);
                    if(exception == null)
                    {
                        MessageBox.Show("New password was sent to your email.");
                    }
                    
                }, false);
            }
        }

        /// <summary>
        /// Checks run in the order password, email, name, and only the first failure is reported. A
        /// name is required only for new accounts: with email and password filled and the name
        /// empty, Login passes while Register fails with "Name is empty.".
        /// </summary>
        private bool ValidateLoginOrRegistrationData(bool isFacebookLogin, bool isNew, string name, string email, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Password is empty.", () => {});
                return false;
            }
            else if (string.IsNullOrEmpty(email))
            {
                MessageBox.Show("Email is empty.", () => { });
                return false;
            }
            else if (isNew && string.IsNullOrEmpty(name))
            {
                MessageBox.Show("Name is empty.", () => {});
                return false;
            }

            return true;
        }

        private void RegisterOrLoginClientTG(string email, LoginControllerState oldState, bool isNew, string name, bool allowEmails, string password)
        {
            // Both GameHelper calls dispose any current multiplayer game after the account call
            // returns. On an exception the saved form state comes back; otherwise the logged-in
            // action runs.
            ProgressWindowController.Instance.Show(() =>
            {
                if (isNew)
                {
                    GameHelper.RegisterClient(name, email, password, allowEmails);
                }
                else
                {
                    GameHelper.LoginClient(email, password);
                }
            },
                (exception, data) =>
                {
                    if (exception != null)
                    {
                        ChangeState(oldState);
                        return;
                    }

                    AfterLoggedIn();
                }, false);
        }

        private void Cancel_Click(ControllerScreenEventArgs args)
        {
            AfterCancelledOrError();
        }

        private void AfterCancelledOrError()
        {
            ChangeState(LoginControllerState.None);

            // The action is copied to a local and both fields are cleared before it runs, so an
            // action that calls EnsureLoggedIn again keeps the actions it stores.
            var cancelledAction = _cancelledAction;
            _cancelledAction = null;
            _loggedInAction = null;
            if (cancelledAction != null)
            {
                cancelledAction();
            }
        }

        private void AfterLoggedIn()
        {
            ChangeState(LoginControllerState.None);
            
            // Same order as in AfterCancelledOrError, for the same reason.
            var loggedIn = _loggedInAction;
            _cancelledAction = null;
            _loggedInAction = null;
            if (loggedIn != null)
            {
                loggedIn();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Sets the visibility of every object from the new state in one pass. Register shows name,
        /// email, password and the opt-in; Login shows email and password; ForgotPassword shows
        /// email only; FacebookLogin shows name and the opt-in.
        /// </summary>
        private void ChangeState(LoginControllerState state)
        {
            // The panel container is visible only in the four form states; Connecting and None
            // hide it.
            _registerEnabledContainer.SetActive(state != LoginControllerState.Connecting && state != LoginControllerState.None);
            _content.SetActive(state == LoginControllerState.Register || state == LoginControllerState.Login || state == LoginControllerState.ForgotPassword || state == LoginControllerState.FacebookLogin);
            _blocker.SetActive(state != LoginControllerState.None);

            
            // Setting a different padding and then restoring the old one makes the grid layout
            // mark itself for rebuild, so the fields switched on or off below are laid out again.
            var oldPadding = _fieldGO.GetComponent<GridLayoutGroup>().padding;
            var newPadding = new RectOffset(oldPadding.left + 1, oldPadding.right + 1, oldPadding.top + 1, oldPadding.bottom + 1);
            _fieldGO.GetComponent<GridLayoutGroup>().padding = newPadding;
            _fieldGO.GetComponent<GridLayoutGroup>().padding = oldPadding;

            // Each tab pair shows one of its two objects: the enabled one only in its own state,
            // the disabled one otherwise.
            _registerTabEnabled.SetActive(state == LoginControllerState.Register);
            _registerTabDisabled.SetActive(!_registerTabEnabled.activeSelf);

            _loginTabEnabled.SetActive(state == LoginControllerState.Login);
            _loginTabDisabled.SetActive(!_loginTabEnabled.activeSelf);

            _forgotPasswordEnabled.SetActive(state == LoginControllerState.ForgotPassword);
            _forgotPasswordDisabled.SetActive(!_forgotPasswordEnabled.activeSelf);

            _facebookEnabled.SetActive(state == LoginControllerState.FacebookLogin);
            _facebookDisabled.SetActive(!_facebookEnabled.activeSelf);

            _nameGo.SetActive(state == LoginControllerState.Register || state == LoginControllerState.FacebookLogin);
            _passwordGo.SetActive(state == LoginControllerState.Register || state == LoginControllerState.Login);
            _emailGo.SetActive(state == LoginControllerState.Register || state == LoginControllerState.Login || state == LoginControllerState.ForgotPassword );

            _allowEmailsContainerGO.SetActive(state == LoginControllerState.Register || state == LoginControllerState.FacebookLogin);

            // The field is updated last; FacebookLogin_Click and OKCore read it before calling
            // ChangeState to remember where to return.
            _state = state;
        }

        #endregion
    }
}
