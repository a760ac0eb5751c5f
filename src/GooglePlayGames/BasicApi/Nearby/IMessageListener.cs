namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Interface for registering message and disconnection notifications from a <see cref="IConnection"/>.
    /// </summary>
    public interface IMessageListener
    {
        /// <summary>
        /// Callback method called when the other endpoint sends a message.
        /// </summary>
        /// <param name="remoteEndpointId">The remote endpoint identifier.</param>
        /// <param name="data">The data received.</param>
        /// <param name="isReliableMessage"><c>true</c> if the message must be reliably received;<c>false</c>
        /// if the message does not need to reliability arrive at the destination. On some platforms this will be ignored.</param>
        void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);

        /// <summary>
        /// Called when the connection was disconnected.
        /// </summary>
        /// <param name="remoteEndpointId">The remote endpoint identifier.</param>
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
