namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Defines various native ad types.
    /// </summary>
    public enum NativeAdType
    {
        /// <summary>
        /// The ad will be triggered when a custom template ad is returned.
        /// </summary>
        CustomTemplate
    }
}
