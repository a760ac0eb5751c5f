using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// An interface used to get access to the cached metadata of a saved game.
    /// This data is generally used for listings and other public facing information
    /// about a saved game.
    /// </summary>
    /// <remarks>
    /// Because the metadata for a saved game are stored independently from the data itself,
    /// this is intended to allow developers to inspect metadata without downloading the
    /// entire saved game, including various information about a saved game such as description,
    /// last modified time, and the cover image (which generally reflects what the player will
    /// see when selecting which saved game to load).
    /// <para></para>
    /// Additionally, this metadata can be arbitrarily updated without altering the underlying
    /// saved game much like when changing the name of a file.  To validate any changes you makedo,
    /// please see <see cref="ISavedGameMetadataReporter"/>.
    /// <para></para>
    /// Also note that the metadata, while accessible, should be considered immutable.  Please use
    /// <see cref="SavedGameMetadataUpdate"/> to submit changes.
    /// </remarks>
    public interface ISavedGameMetadata
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata"/> is open.
        /// </summary>
        /// <value><c>true</c> if is open; otherwise, <c>false</c>.</value>
        bool IsOpen { get; }

        /// <summary>
        /// The user chosen filename of the saved game.
        /// </summary>
        /// <value>The filename.</value>
        string Filename { get; }

        /// <summary>
        /// The user chosen description of the saved game.
        /// </summary>
        /// <value>The description.</value>
        string Description { get; }

        /// <summary>
        /// The URL pointing at the current cover image of the saved game.
        /// </summary>
        string CoverImageURL { get; }

        /// <summary>
        /// The cached TimeSpan reflecting how long the player has spent playing the game.
        /// </summary>
        /// <value>The total time played.</value>
        TimeSpan TotalTimePlayed { get; }

        /// <summary>
        /// The last modified time of the saved game.  This may not
        /// reflect when the user played last, but the save itself
        /// last changed.
        /// </summary>
        /// <value>The last modified timestamp.</value>
        DateTime LastModifiedTimestamp { get; }
    }
}
