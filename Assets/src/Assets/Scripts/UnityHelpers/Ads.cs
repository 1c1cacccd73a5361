/*
 * Wraps two ad sources. Rewarded ads come from Unity Advertisements, and interstitials come from
 * Google Mobile Ads, limited to one per configured period. Init must run first: the rewarded calls
 * and PrepareInterstitial throw InvalidOperationException otherwise, and the interstitial calls go
 * through PrepareInterstitial. A single interstitial is kept loaded in advance. Showing it
 * detaches it, starts loading a replacement and restarts the period.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine.Advertisements;

namespace Assets.Scripts.UnityHelpers
{
    static class Ads
    {
        /// <summary>
        /// Set once by Init. Every public entry point depends on it.
        /// </summary>
        static bool _isInitialized;

        private static string _adMobIntestitialAdUnitId = "ADMOB_INTERSTITIAL_AD_UNIT_ID";
        private static Action _callback;

        /// <summary>
        /// UTC moment from which the next interstitial may appear.
        /// </summary>
        private static DateTime _nextInterstatialShowAt;
        private static TimeSpan _interstitialShowPeriod;

        /// <summary>
        /// Only the first call counts; later calls keep the first period. The first interstitial is
        /// held back a full period, for example 3 minutes after Init for a 3-minute period.
        /// </summary>
        public static void Init(TimeSpan interstitialShowPeriod)
        {
            if (_isInitialized)
                return;

            _interstitialShowPeriod = interstitialShowPeriod;
            _nextInterstatialShowAt = DateTime.UtcNow.Add(_interstitialShowPeriod);
            _isInitialized = true;
            PrepareInterstitial();
        }

        private static bool IsTimeToShowInterstitial => _nextInterstatialShowAt <= DateTime.UtcNow;

        private static void MarkInterstitialShown()
        {
            _nextInterstatialShowAt = DateTime.UtcNow.Add(_interstitialShowPeriod);
        }

        public static bool IsRewardableReady()
        {
            if (!_isInitialized)
                throw new InvalidOperationException("Init method was not called.");

            return Advertisement.IsReady();
        }

        /// <summary>
        /// The callback runs whatever the ad outcome is, and runs at once if no ad is ready. A
        /// second call before the first finishes replaces the pending callback, so only the latest
        /// one runs.
        /// </summary>
        public static void ShowRewardable(Action callback)
        {
            if (!_isInitialized)
                throw new InvalidOperationException("Init method was not called.");

            _callback = callback;

            if (Advertisement.IsReady())
            {
                _callback = callback;
                var options = new ShowOptions
                {
                    resultCallback = result => { ExecuteCallback(); }
                };
                Advertisement.Show(null, options);
            }
            else
                ExecuteCallback();
        }

        /// <summary>
        /// Creates and starts loading an interstitial only when none is held. Calling it repeatedly
        /// keeps a single instance.
        /// </summary>
        private static void PrepareInterstitial()
        {
            if (!_isInitialized)
                throw new InvalidOperationException("Init method was not called.");

            if (_interstitialAd != null)
                return;

            _interstitialAd = new InterstitialAd(_adMobIntestitialAdUnitId);
            var request = new AdRequest.Builder().Build();
            _interstitialAd.LoadAd(request);
        }

        private static InterstitialAd _interstitialAd;

        public static bool IsInterstitialReady()
        {
            PrepareInterstitial();
            return _interstitialAd.IsLoaded();
        }

        public static bool ShowInterstitial()
        {
            PrepareInterstitial();
            
            // Both the period and the load state must allow a show. When false is returned, the
            // timer is left unchanged.
            if (IsTimeToShowInterstitial && _interstitialAd.IsLoaded())
            {
                var ad = _interstitialAd;
                // Clearing the field lets the PrepareInterstitial call below create and load the
                // next ad while this one is on screen.
                _interstitialAd = null;
                // Destroyed once the player closes it, not while it shows.
                ad.OnAdClosed += (sender, e) => ad.Destroy();
                ad.Show();
                PrepareInterstitial();
                // The period restarts only when an ad is actually shown.
                MarkInterstitialShown();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The field is cleared before the call, so a callback runs at most once even if the result
        /// callback fires again. It is handed to ThreadHelper.Invoke rather than called directly.
        /// </summary>
        private static void ExecuteCallback()
        {
            if (_callback == null)
                return;

            Action callback = _callback;
            _callback = null;
            ThreadHelper.Invoke(callback);
        }
    }
}
