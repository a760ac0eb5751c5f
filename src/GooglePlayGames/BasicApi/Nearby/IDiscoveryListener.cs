namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Interface for receiving asynchronous notifications after endpoint discovery.
    /// </summary>
    public interface IDiscoveryListener
    {
        /// <summary>
        /// Called when an endpoint is discovered.
        /// </summary>
        /// <param name="discoveredEndpoint">Discovered endpoint. Contains the endpoint identifier and
        /// the service identifier.</param>
        void OnEndpointFound(EndpointDetails discoveredEndpoint);

        /// <summary>
        /// Called when an endpoint is lost.
        /// </summary>
        /// <param name="lostEndpointId">The endpoint identifier of the lost endpoint.</param>
        void OnEndpointLost(string lostEndpointId);
    }
}
