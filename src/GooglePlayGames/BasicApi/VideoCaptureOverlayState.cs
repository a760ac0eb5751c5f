namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Video capture overlay state.
    /// </summary>
    public enum VideoCaptureOverlayState
    {
        /// <summary>
        /// Value returned if capture interface sends an unexpected overlay state
        /// response. This value should not be used as it is for the use of
        /// converters only.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// The video capture overlay is showing.
        /// </summary>
        Shown = 1,

        /// <summary>
        ///
        /// The capture has been started either on the capture overlay UI or via
        /// the intent.
        /// </summary>
        Started = 2,

        /// <summary>
        /// The capture has been stopped.
        /// </summary>
        Stopped = 3,

        /// <summary>
        ///The capture overlay has been dismissed.
        /// </summary>
        Dismissed = 4
    }
}
