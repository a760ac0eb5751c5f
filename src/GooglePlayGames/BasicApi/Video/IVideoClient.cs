using System;

namespace GooglePlayGames.BasicApi.Video
{
    /// <summary>
    /// Video client interface.
    /// Entry point to communicate with Google Play Services, specifically regarding
    /// capture of video.
    /// <see cref="GooglePlayGames.BasicApi.PlayGamesPlatform"/> for methods to
    /// obtain the <see cref="VideoClient"/> object.
    /// </summary>
    public interface IVideoClient
    {
        /// <summary>
        /// Asynchronously gets the capture capabilities. If the possible types of capture include file and stream,
        /// the video record settings will be used for file capture and Hangouts On Air (HOA) settings used
        /// for stream capture.
        /// </summary>
        /// <param name="callback">Callback.</param>
        void GetCaptureCapabilities(System.Action<ResponseStatus, VideoCapabilities> callback);

        /// <summary>
        /// Displays the capture overlay UI when available. Only works on Nexus 6 from KK.
        /// Alternatively, use API intents. Triggering this method without the video service first doing its initialisation
        /// may lead to unexpected behaviour.
        /// </summary>
        void ShowCaptureOverlay();

        /// <summary>
        /// Gets the current state of video capture.
        /// </summary>
        /// <param name="callback">Callback.</param>
        void GetCaptureState(System.Action<ResponseStatus, VideoCaptureState> callback);

        /// <summary>
        /// Sends an asynchronous request to the video service to determine if video capture is available.
        /// </summary>
        /// <param name="captureMode">Capture mode.</param>
        /// <param name="callback">Callback.</param>
        void IsCaptureAvailable(VideoCaptureMode captureMode, System.Action<ResponseStatus, bool> callback);

        /// <summary>
        /// Gets a value indicating whether video capture is supported.<see cref="GetCaptureCapabilities"/>
        /// to see what capture modes are supported.
        /// Typically this returns true anytime after Jelly Bean (4.1) on all APIs except Froyo (2.2).
        /// </summary>
        /// <returns>true</c> if  capture is supported; otherwise, <c>false</c>.</returns>
        bool IsCaptureSupported();

        /// <summary>
        /// Registers the capture overlay state changed listener. This replaces the existing one if previously
        /// registered.
        /// </summary>
        void RegisterCaptureOverlayStateChangedListener(CaptureOverlayStateListener listener);

        /// <summary>
        /// Unregisters the capture overlay state changed listener.  This has no effect if there was no previously
        /// registered listener.
        /// </summary>
        void UnregisterCaptureOverlayStateChangedListener();
    }
}
