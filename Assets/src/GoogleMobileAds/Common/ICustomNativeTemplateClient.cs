using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Custom native template interface.
    /// </summary>
    public interface ICustomNativeTemplateClient
    {
        /// <summary>
        /// Gets the ID for the native ad template.
        /// </summary>
        string GetTemplateId();

        /// <summary>
        /// Return image as a byte array.
        /// </summary>
        byte[] GetImageByteArray(string key);

        /// <summary>
        /// Gets a list of available custom template asset names.
        /// </summary>
        List<string> GetAvailableAssetNames();

        /// <summary>
        /// Gets the text value from the asset sent down with the ad response or nil if the specified key doesn't exist. 
        /// This method can only be called for non-image assets, which either have text or nil values.
        /// </summary>
        string GetText(string key);

        /// <summary>
        /// Calls the UnconfirmedClickListener when set.
        /// </summary>
        void PerformClick(string assetName);

        /// <summary>
        /// Reports impression on the ad.
        /// </summary>
        void RecordImpression();
    }
}
