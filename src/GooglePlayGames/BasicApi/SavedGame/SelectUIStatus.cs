namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Status codes for saved game ui operations.
    /// </summary>
    public enum SelectUIStatus
    {
        /// <summary> A saved game was successfully selected. </summary>
        SavedGameSelected = 1,

        /// <summary> The user closed the UI without selecting a saved game.</summary>
        UserClosedUI = 2,

        /// <summary>An internal error occurred when showing the UI.</summary>
        InternalError = -1,

        /// <summary>The operation timed out. </summary>
        TimeoutError = -2,

        /// <summary>Thefailed because the current user is not logged in
        /// or authorized to preform the requested action. </summary>
        AuthenticationError = -3,

        /// <summary>Invalid input to the UI, e.g. showCreateButton=true
        /// but there's no resolution available.</summary>
        BadInputError = -4
    }
}
