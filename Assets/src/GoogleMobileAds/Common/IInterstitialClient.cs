using System;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Interstitial interface.
    /// </summary>
    public interface IInterstitialClient
    {
        /// <summary>
        /// Called when an ad is received.
        /// </summary>
        event EventHandler<EventArgs> OnAdLoaded;
    
        /// <summary>
        /// Called when an ad request failed.
        /// </summary>
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    
        /// <summary>
        /// Called when an ad opened an overlay that covers the screen.
        /// </summary>
        event EventHandler<EventArgs> OnAdOpening;
    
        /// <summary>
        /// Called when an ad removed an overlay that covers the screen.
        /// </summary>
        event EventHandler<EventArgs> OnAdClosed;

        /// <summary>
        /// Called when an ad leaves an application (e.g., when the user clicks on an ad that
        /// launches the Android market application or Safari).
        /// </summary>
        event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// Creates a new interstitial ad instance.
        /// </summary>
        /// <param name="adUnitId"></param>
        void CreateInterstitialAd(string adUnitId);

        /// <summary>
        /// Loads the ad by setting the ad unit ID.
        /// </summary>
        /// <param name="request">Request.</param>
        void LoadAd(AdRequest request);

        /// <summary>
        /// Check if the ad is ready to be shown.
        /// </summary>
        bool IsLoaded();

        /// <summary>
        /// Shows the Interstitial Ad on the window.
        /// </summary>
        void ShowInterstitial();

        /// <summary>
        /// Distroys the interstitial.
        /// </summary>
        void DestroyInterstitial();
    }
}
