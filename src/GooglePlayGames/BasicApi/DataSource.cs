namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Represents where to retrieve data from.
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// Indicates that the data was read from the network.
        /// </summary>
        ReadCacheOrNetwork = 0,

        /// <summary>
        /// Indicates that the data was read from the device's cache.
        /// </summary>
        ReadNetworkOnly = 1
    }
}
