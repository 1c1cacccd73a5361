using System;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Banner interface.
    /// </summary>
    public interface IBannerClient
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
        /// Creates the banner with AdPosition.
        /// </summary>
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        /// <summary>
        /// Creates the banner with the custom x and y position.
        /// </summary>
        void CreateBannerView(string adUnitId, AdSize adSize, int x, int y);

        /// <summary>
        /// Loads a new ad.
        /// </summary>
        void LoadAd(AdRequest request);

        /// <summary>
        /// Shows the banner view on the screen.
        /// </summary>
        void ShowBannerView();

        /// <summary>
        /// Hides the bannver view from the screen.
        /// </summary>
        void HideBannerView();

        /// <summary>
        /// Destroys the banner view and remove it from the view.
        /// </summary>
        void DestroyBannerView();    
    }
}
