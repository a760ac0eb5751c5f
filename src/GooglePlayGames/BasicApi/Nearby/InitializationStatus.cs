namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Status codes for initialization the API.
    /// </summary>
    public enum InitializationStatus
    {
        /// <summary>
        /// The initialization was success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Version update required.
        /// </summary>
        VersionUpdateRequired = 1,

        /// <summary>
        /// Internal failure when initializing.
        /// </summary>
        InternalError = 2,
    }
}
