namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// An enum holding the reponse status codes for asynchornous methods.
    /// </summary>
    public enum ResponseStatus
    {
        /// <summary>
        /// Response code indicating a successful response.
        /// </summary>
        Success = 1,

        /// <summary>
        /// Response code indicating that data is returned from cache or another source, because the intial
        /// attempt to fetch from a (implied more authoritative) source failed.
        /// </summary>
        SuccessWithStale = 2,

        /// <summary>
        /// An asynchronous request failed because the user's license could not be validated.
        /// </summary>
        LicenseCheckFailed = -1,

        /// <summary>
        ///  An asynchronous request failed due to internal errors in the system.
        /// </summary>
        InternalError = -2,

        /// <summary>
        /// An asynchronous request failed because the user is not logged in.
        /// </summary>
        NotAuthorized = -3,

        /// <summary>
        /// An asynchronous request failed because the game needs to be updated and the updated version hasn't
        /// been published yet.
        /// </summary>
        VersionUpdateRequired = -4,

        /// <summary>
        /// Asynchronous request timed out.
        /// </summary>
        Timeout = -5
    }
}
