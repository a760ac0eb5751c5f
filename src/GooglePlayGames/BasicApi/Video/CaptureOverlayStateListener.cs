namespace GooglePlayGames.BasicApi.Video
{
    /// <summary>
    /// Capture overlay state changed listener.
    /// </summary>
    public interface CaptureOverlayStateListener
    {
        /// <summary>
        /// Raises the capture overlay state changed event.
        /// </summary>
        /// <param name="overlayState">Overlay state.</param>
        void OnCaptureOverlayStateChanged(VideoCaptureOverlayState overlayState);
    }
}
