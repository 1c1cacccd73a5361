namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Mobile ads interface.
    /// </summary>
    public interface IMobileAdsClient
    {
        /// <summary>
        /// Initializes the mobile ads using the AdMob application ID.
        /// </summary>
        void Initialize(string appId);
    }
}
