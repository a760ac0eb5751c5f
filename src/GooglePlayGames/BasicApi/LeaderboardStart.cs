namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Enum representing the start of the leaderboard data when fetching
    /// from it.
    /// </summary>
    public enum LeaderboardStart
    {
       /// <summary>
       /// Value corresponding to getting the top scores when fetching from
       /// leaderboard.
       /// </summary>
       TopScores = 1,

       /// <summary>
       /// value correspnding to getting the player centered score when fetching
       /// from leaderboard.
       /// </summary>
       PlayerCentered = 2
    }
}
