namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Video capture mode.
    /// </summary>
    public enum VideoCaptureMode
    {
        /// <summary>
        // Value returned if capture interface sends an unexpected capture mode
        /// response. This value should not be used as it is for use of converters
        /// only.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Video capture to a file.
        /// </summary>
        File = 0,

        /// <summary>
        /// Video capture to a stream.
        /// </summary>
        Stream = 1
    }
}
