namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Enum representing the timespan of the leaderboard scores to retrieve
    /// when fetching from the leaderboard.
    /// </summary>
    public enum LeaderboardTimeSpan
    {
        /// <summary>
        /// Value corresponding to retrieving the scores of the past day when fetching
        /// from the leaderboard.
        /// </summary>
        Daily = 1,

        /// <summary>
        /// Value corresponding to retrieving the scores of the passed week when fetching
        /// from the leaderboard.
        /// </summary>
        Weekly = 2,

        /// <summary>
        /// Value corresponding to retrieving all scores from the leaderboard.
        /// </summary>
        AllTime = 3,
    }
}
