namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Describes the Gender of a user.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Gender unknown by application.
        /// </summary>
        Unknown,

        /// <summary>
        /// Identifies a male gender type.
        /// </summary>
        Male,

        /// <summary>
        /// Identifies a female gender type.
        /// </summary>
        Female
    }
}
