/*
 * Drives the invite-a-friend window: it shows the player's own invitation code, redeems a friend's
 * code, claims pending invitation bonuses and shares the code on Twitter or through FBHelper. Show
 * is the static entry point. It ensures login, fetches the invitation info as work inside
 * ProgressWindowController, then fills in the code and locks the redeem controls if the player was
 * already invited. Redeem and bonus clicks follow the same work-then-callback pattern, taking a
 * multiplayer or single-player path according to GameHelper.IsMultiplayer and reporting an integer
 * reward. The window is always reached through Instance, which searches the scene on each access.
 */
using System;
using UnityEngine;
using Assets.Scripts.UnityHelpers;
using DalsaNia.CommonTypes;
using System.Globalization;
using DalsaNia.BasicClientServices;

namespace Assets.Scripts.Common
{
    class PopupInviteFirendController : MonoBehaviour
    {
        private GameObject _ec;
        private GameObject _userInvitationCodeGO;
        private GameObject _friendInvitationCodeGO;
        private GameObject _redeemCodeGO;
        private GameObject _shareFB;
        private GameObject _shareTwitter;



        /// <summary>
        /// Base of the Twitter web intent; Share appends the query string to it.
        /// </summary>
        private const string _address = "http://twitter.com/intent/tweet";

        /// <summary>
        /// A fresh scene lookup on every access. Unlike the other popups, nothing here instantiates
        /// the window, so it must already be present in the scene.
        /// </summary>
        private static PopupInviteFirendController Instance
        {
            get { return FindObjectOfType<PopupInviteFirendController>(); }
        }

        /// <summary>
        /// Caches the child objects and wires the click handlers, then hides the window until Show
        /// activates it.
        /// </summary>
        private void Awake()
        {
            _ec = gameObject.FindChild("EnabledContainer").gameObject;
            _redeemCodeGO = _ec.FindChild("Panel/RedeemCodeButton");
            _redeemCodeGO.OnClick(RedeemCode_Click);
            _ec.FindChild("Panel/GetBonusButton").OnClick(GetBonus_Click);
            _ec.FindChild("Panel/Close").OnClick(Close_Click);
            _userInvitationCodeGO = _ec.FindChild("Panel/InvitationCode");
            _friendInvitationCodeGO = _ec.FindChild("Panel/FriendInvitationCode");

            this._shareTwitter = this._ec.FindChild("Panel/TwitterShare");
            this._shareFB = this._ec.FindChild("Panel/FBShare");

            _ec.SetActive(false);
        }

        private void Start()
        {
            // The share buttons use the UI Button's onClick directly. Start runs after Awake, so
            // both fields are already set.
            this._shareFB.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>
            {
                ShareOnFB();
            });

            this._shareTwitter.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>
            {
                ShareOnTwitter();
            });
        }

        private void ShareOnTwitter()
        {
            // Here the invitation info is fetched synchronously in the click handler, not as work
            // inside ProgressWindowController as in Show.
            var info = ClientTGHelper.Current.GetInvitationInfo();

            // The link depends on the platform: Android gets the Android store page, and every
            // other platform gets the other store page. No related accounts are passed.
            this.Share(string.Format("Join \"Azedeem: End of Era!\", enter invitation code {0} and get your bonus!", info.Code), 
                Application.platform == RuntimePlatform.Android ? "https://play.google.com/store/apps/details?id=ru.DalsaNia.Azedeem": "https://www.microsoft.com/en-us/store/p/azedeem-end-of-era-tcg/9nblggh4v6f3", null);
        }
        
        private void ShareOnFB()
        {
            var info = ClientTGHelper.Current.GetInvitationInfo();
            FBHelper.FeedShare(new Uri(Application.platform == RuntimePlatform.Android ? "https://play.google.com/store/apps/details?id=ru.DalsaNia.Azedeem" : "https://www.microsoft.com/en-us/store/p/azedeem-end-of-era-tcg/9nblggh4v6f3")
                , string.Format("Join \"Azedeem: End of Era!\", enter invitation code {0} and get your bonus!", info.Code));
        }
        
        private void Share(string text, string url, string related, string lang = "en")
        {
            // Each value is escaped on its own, so the quotes and spaces in the message stay
            // inside the text parameter instead of breaking the query string.
            Application.OpenURL(_address + "?text=" + WWW.EscapeURL(text) + "&url=" + WWW.EscapeURL(url) + "&related=" + WWW.EscapeURL(related) + "&lang=" + WWW.EscapeURL(lang));
        }
        public static void Show()
        {
            // The entire fetch-and-fill sequence runs inside the callback handed to
            // EnsureLoggedIn.
            ClientTGLoginController.EnsureLoggedIn(() =>
            {
                ProgressWindowController.Instance.Show(() =>
                {
                    // Runs as the queued work in ProgressWindowController.Show; its return value
                    // comes back as s below.
                    return ClientTGHelper.Current.GetInvitationInfo();
                },
                    (e, s) =>
                    {
                        // With noMessageOnError false, ProgressWindowController has already shown
                        // the error before calling back, so the window simply stays hidden.
                        if (e != null)
                            return;
                        var info = (UserInvitationCodeInfo)s;
                        Instance._ec.SetActive(true);
                        Instance._userInvitationCodeGO.SetChildText(info.Code);
                        // A value in InvitedBy means this player already redeemed someone's code,
                        // so redeeming is locked from the start.
                        if (info.InvitedBy.HasValue)
                            MarkAsCodeRedeemed();
                    },
                false);
            });
        }

        private static void MarkAsCodeRedeemed()
        {
            // Replaces the input with a translated notice and disables both the input and the
            // redeem button, so each player can redeem at most once from this window.
            Instance._friendInvitationCodeGO.GetComponentInChildren<UnityEngine.UI.InputField>().text = TranslationHelper.GetText("AlreadyUsed");
            Instance._friendInvitationCodeGO.GetComponentInChildren<UnityEngine.UI.InputField>().interactable=(false);
            Instance._redeemCodeGO.GetComponent<UnityEngine.UI.Button>().interactable = (false);
        }

        private void RedeemCode_Click(ControllerScreenEventArgs args)
        {
            // The code is read here in the click handler, before the work is queued, so the work
            // lambda only uses the captured string.
            var code = _friendInvitationCodeGO.GetComponentInChildren<UnityEngine.UI.InputField>().text;
            ProgressWindowController.Instance.Show(() =>
            {
                // Multiplayer redeems with one call that returns the reward. Single-player redeems
                // through ClientTGHelper, then grants the reward locally, and that method's result
                // becomes s.
                if (GameHelper.IsMultiplayer)
                    return GameHelper.CurrentMP.RedeemInvitationCode(code);
                else
                {
                    ClientTGHelper.Current.RedeemInvitationCode(code);
                    return GameHelper.CurrentSP.RewardUserInvitation();
                }
            },
            (e, s) =>
            {
                // The HUD and reward refreshes run before the error check, so they happen whether
                // or not the work threw.
                if (!GameHelper.IsMultiplayer)
                    Scenes.GlobalMap.HudWindowController.Instance.Refresh();
                ClientTGHelper.RefreshInvitationRewards();
                if (e != null)
                    return;
                MarkAsCodeRedeemed();
                // s must be a boxed int; both work branches are expected to return the reward
                // amount.
                var rewardValue = (int)s;
                var message = string.Format(CultureInfo.InvariantCulture, TranslationHelper.GetText("InvitationRewardReceived"), rewardValue);
                MessageBox.Show(message);
            },
            false
            );
        }

        private void GetBonus_Click(ControllerScreenEventArgs args)
        {
            // A local check avoids queuing work, and showing the progress overlay, when nothing
            // can be claimed.
            if (!ClientTGHelper.HasRewardForInvitation)
            {
                MessageBox.Show(TranslationHelper.GetText("NoInvitationRewardsAvailable"));
                return;
            }
             
            ProgressWindowController.Instance.Show(() =>
            {
                // Mirrors RedeemCode_Click: one server call in multiplayer, or consume then grant
                // locally in single-player.
                if (GameHelper.IsMultiplayer)
                    return GameHelper.CurrentMP.ConsumerInvitationReward();
                else
                {
                    ClientTGHelper.Current.ConsumeRewardForInvitation();
                    return GameHelper.CurrentSP.RewardUserInvitation();
                }
            },
            (e, s) =>
            {
                if (!GameHelper.IsMultiplayer)
                    Scenes.GlobalMap.HudWindowController.Instance.Refresh();
                ClientTGHelper.RefreshInvitationRewards();
                if (e != null)
                    return;
                var rewardValue = (int)s;
                var message = string.Format(CultureInfo.InvariantCulture, TranslationHelper.GetText("InvitationRewardReceived"), rewardValue);
                MessageBox.Show(message);
            },
            false
            );

        }

        private void Close_Click(ControllerScreenEventArgs args)
        {
            // Only hides the window; the code text and the disabled redeem controls stay as they
            // are for the next Show.
            _ec.SetActive(false);
        }
    }
}
