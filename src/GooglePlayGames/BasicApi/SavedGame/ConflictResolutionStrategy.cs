namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Conflict resolution strategies for saved games, to be used
    /// in the automatic resolution case.
    /// </summary>
    public enum ConflictResolutionStrategy
    {
        /// <summary>
        /// Use the value that reflects the longest play time when
        /// conflicted.
        /// </summary>
        UseLongestPlaytime = 0,

        /// <summary>
        /// If the data conflicts, use the first element in the conflict.
        /// </summary>
        UseOriginal = 1,

        /// <summary>
        /// If the data conflicts, use the second element in the conflict.
        /// </summary>
        UseUnmerged = 2,

        /// <summary>
        /// If the data conflicts, use manual resolution.
        /// </summary>
        UseManual = 3,

        /// <summary>
        /// If the data conflicts, use the metadata element in the conflict that was most recently marked good.
        /// </summary>
        UseLastKnownGood = 4,

        /// <summary>
        /// If the data conflicts, use the metadata element in the conflict that was most recently saved.
        /// </summary>
        UseMostRecentlySaved = 5
    }
}
