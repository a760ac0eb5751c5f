namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Status codes for save game operations.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        /// <summary>
        /// An asynchronous request succeeded.
        /// </summary>
        Success = 1,

        /// <summary>
        /// An asynchronous request timed out.
        /// </summary>
        TimeoutError = -1,

        /// <summary>
        /// An asynchronous request failed due to internal errors in the system.
        /// </summary>
        InternalError = -2,

        /// <summary>
        /// The operation failed because the current user is not logged in
        /// or authorized to preform the requested action.
        /// </summary>
        AuthenticationError = -3,

        /// <summary>
        /// Something (e.g. the filename) was invalid.
        /// </summary>
        BadInputError = -4
    }
}
