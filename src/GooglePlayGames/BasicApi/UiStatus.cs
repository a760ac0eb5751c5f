namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Enumeration containing the ui  status codes.
    /// </summary>
    public enum UIStatus
    {
        /// <summary>
        /// The value is valid.
        /// </summary>
        Valid = 1,

        /// <summary>
        /// An asynchronous request failed due to internal errors in the system.
        /// </summary>
        InternalError = -2,

        /// <summary>
        /// The operation failed because the current user is not logged in or authorized to preform the requested action.
        /// </summary>
        NotAuthorized = -3,

        /// <summary>
        /// Failure result code, version update required.
        /// </summary>
        VersionUpdateRequired = -4,

        /// <summary>
        ///  Failure result code, user said "no" in the UI.
        /// </summary>
        UserClosedUI = -6,

        /// <summary>
        /// Failure result code, a Multiplayer request was rejected
        /// because the client already has too many asychronous requests
        /// of the same type pending.
        /// </summary>
        UiBusy = -12,

        /// <summary>
        /// Failure result code, the game developer initiated leaving the room.
        /// </summary>
        LeftRoom = -18,

        /// <summary>
        /// An asynchronous request timed out.
        /// </summary>
        Timeout = -5
    }
}
