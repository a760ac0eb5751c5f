namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// The visibility of an event.
    /// </summary>
    public enum EventVisibility
    {
        /// <summary>
        /// A hidden event.
        /// </summary>
        Hidden = 1,

        /// <summary>
        /// A revealed event.
        /// </summary>
        Revealed = 2
    }

    /// <summary>
    /// A snapshot of an event in the event system.
    /// </summary>
    public interface IEvent
    {
        /// <summary>
        /// Gets the event's id.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the event's description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Url for the event's image.
        /// </summary>
        /// <remarks>The URL will expire after some time. It is
        /// highly recommended that you cache the image you
        /// get in the EventManagerCallback.</remarks>
        string ImageUrl { get; }

        /// <summary>
        /// Gets the current number of times this event has occurred.
        /// </summary>
        ulong CurrentCount { get; }

        /// <summary>
        /// Gets the visibility of this event.
        /// </summary>
        /// <remarks>
        /// This is useful for filtering whether events should be displayed.
        /// Clients are recommended to respect hidden events and not display
        /// events of this type even if they are sent from the server by
        /// default.
        /// </remarks>
        EventVisibility Visibility { get; }
    }
}
