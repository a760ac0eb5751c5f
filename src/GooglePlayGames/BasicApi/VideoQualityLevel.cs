namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Video quality level.
    /// </summary>
    public enum VideoQualityLevel
    {
        /// <summary>
        /// Value returned if capture interface sends an unexpected quality level response.
        /// This value should not be used as it is for use of converters only.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Standard definition quality.
        /// </summary>
        SD = 0,

        ///<summary>
        /// High_Definition quality.
        /// </summary>
        HD = 1,

        /// <summary>
        ///  Extra High Definition quality.
        /// </summary>
        XHD = 2,

        /// <summary>
        /// Full High Definition quality.
        /// </summary>
        FullHD = 3
    }
}
