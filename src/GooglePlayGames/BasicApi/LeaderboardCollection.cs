namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Enum corresponding to the leaderboar collection set to
    /// retrieve when fetching from the leaderboard.
    /// </summary>
    public enum LeaderboardCollection
    {
        /// <summary>
        /// Value representing the public leaderboard collection.
        /// </summary>
        Public = 1,

        /// <summary>
        /// Value representing the social leaderboard collection.
        /// </summary>
        Social = 2,
    }
}
