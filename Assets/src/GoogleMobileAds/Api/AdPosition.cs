namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Describes the position of a banner ad on the screen.
    /// </summary>
    public enum AdPosition
    {
        /// <summary>
        /// Top center of the screen.
        /// </summary>
        Top,

        /// <summary>
        /// Bottom center of the screen.
        /// </summary>
        Bottom,

        /// <summary>
        /// Top left of the screen.
        /// </summary>
        TopLeft,

        /// <summary>
        /// Top right of the screen.
        /// </summary>
        TopRight,

        /// <summary>
        /// Bottom left of the screen.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Bottom right of the screen.
        /// </summary>
        BottomRight,

        /// <summary>
        /// Center of the screen.
        /// </summary>
        Center
    }
}
