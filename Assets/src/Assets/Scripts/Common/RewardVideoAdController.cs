/*
 * Shows a reward video ad button once the game has loaded, the ad cooldown marker for the current
 * mode has expired and an ad is ready. Clicking asks for confirmation with the reward amount, then
 * restarts the cooldown, hides the button and plays the ad. After the ad, the same wait starts
 * over.
 */
using Assets.Scripts.Ads;
using Assets.Scripts.Scenes.GlobalMap;
using Assets.Scripts.UnityHelpers;
using CardGame.SharedClientServer;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace Assets.Scripts.Common
{
    class RewardVideoAdController : MonoBehaviour
    {
        private GameObject _button;
        // Use this for initialization
        void Start()
        {
            // The button starts hidden and appears only at the end of WaitForAdReady.
            _button = gameObject.FindChild("Button");
            _button.OnClick(AdButton_Clicked);
            _button.SetActive(false);

            StartCoroutine(WaitForAdReady());
        }

        private void AdButton_Clicked(ControllerScreenEventArgs args)
        {
            // The translated "Ad.Ask" text is a format string; its placeholder receives the reward
            // computed from the hero's local level.
            string message = string.Format(CultureInfo.InvariantCulture, TranslationHelper.GetText("Ad.Ask"), PurchaseType.GetAdViewReward(GameHelper.Current.UserCards.Hero.LocalLevel));

            MessageBox.Show(message, () =>
            {
                // The marker is set before the ad plays, so the restarted WaitForAdReady waits out
                // a fresh cooldown.
                AdTimerHelper.SetMarker(GetMarker(), 1);
                _button.SetActive(false);
                RewardVideoAd.Show((r) =>
                {
                    if (!GameHelper.IsMultiplayer)
                    {
                        HudWindowController.Instance.Refresh();
                    }

                    //reenable show
                    StartCoroutine(WaitForAdReady());
                });
            }, MessageBoxButtons.YesNo);
        }

        private IEnumerator WaitForAdReady()
        {
            //wait for initial load
            while (GameHelper.Current == null)
            {
                yield return new WaitForSeconds(1);
            }

            //wait for ad timeout
            var marker = GetMarker();
            // Polls every two seconds; SetMarkerExpired lets other code end this wait early.
            while (!AdTimerHelper.IsMarkExpired(marker))
            {
                yield return new WaitForSeconds(2);
            }

            //wait for ad ready
            while (!RewardVideoAd.IsReady())
            {
                yield return new WaitForSeconds(1);
            }

            _button.SetActive(RewardVideoAd.IsReady());
        }

        public static void SetMarkerExpired()
        {
            AdTimerHelper.SetMarkerExpired(GetMarker());
        }

        /// <summary>
        /// Single player and multiplayer keep separate cooldown markers.
        /// </summary>
        private static string GetMarker()
        {
            if (GameHelper.IsMultiplayer)
                return "MP.VideoAd";
            else
                return "SP.VideoAd";
        }
    }
}
