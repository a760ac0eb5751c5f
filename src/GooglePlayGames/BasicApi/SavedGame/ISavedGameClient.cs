using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Delegate which decides how to handle conflicts.
    ///
    /// /// <example>
    /// <code>
    /// using GooglePlayGames.BasicApi;
    /// using GooglePlayGames.BasicApi.Multiplayer;
    /// using GooglePlayGames.OurUtils;  // for the Logger
    /// using System;
    /// using UnityEngine.SocialPlatforms;
    ///
    /// public void MyConflictCallback(
    ///     IConflictResolver resolver,
    ///     ISavedGameMetadata original,
    ///     byte[] originalData,
    ///     ISavedGameMetadata unmerged,
    ///     byte[] unmergedData)
    /// {
    ///     // resolve a conflict by picking one of the two versions.
    ///     // A more robust way would be to merge the two versions
    ///     // of data together somehow.
    ///     if (originalData == data1)
    ///     {
    ///         resolver.ResolveConflict(original);
    ///     } else {
    ///         resolver.ResolveConflict(unmerged);
    ///     }
    /// }
    /// </code>
    /// </example>
    /// </summary>
    public delegate void ConflictCallback(
        IConflictResolver resolver,
        ISavedGameMetadata original,
        byte[] originalData,
        ISavedGameMetadata unmerged,
        byte[] unmergedData);

    /// <summary>
    /// Interface for interacting with saved games.
    /// </summary>
    /// <remarks>
    /// All public methods take a callback.  Due to cross platform
    /// portability, callbacks are generally not executed on the main
    /// UI thread.  If you intend to manipulate the UI directly, perform
    /// these tasks within the callback by wrapping your call in Unity's
    /// UnityThreadHelper if you must.  While all callbacks will be executed
    /// outside of the main thread, they are executed within the scope of a
    /// UnityContext, which can be captured for this purpose.
    ///
    /// <example>
    /// <code>
    /// using GooglePlayGames.BasicApi;
    /// using GooglePlayGames.BasicApi.SavedGame;
    /// using GooglePlayGames.OurUtils;
    /// using System;
    ///
    /// [Serializable]
    /// public class GameState {
    ///     int level;
    /// }
    ///
    /// void SaveGame() {
    ///
    ///     /// Get a reference to the saved game client
    ///     PlayGamesClientFactory.GetPlatformPlayGamesClient().GetSavedGameClient();
    ///
    ///     string savedGameName = "save-slot-1";
    ///
    ///     // Opening the file using the saved game name
    ///     savedGameClient.OpenWithAutomaticConflictResolution(savedGameName,
    ///         DataSource.ReadCacheOrNetwork,
    ///         ConflictResolutionStrategy.UseLongestPlaytime,
    ///         OnSavedGameOpened);
    ///
    /// }
    ///
    /// public void OnSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game) {
    ///     if (status == SavedGameRequestStatus.Success) {
    ///         // handle reading or writing of saved game.
    ///     } else {
    ///         // handle error
    ///     }
    /// }
    /// </code>
    /// </example>
    /// </remarks>
    public interface ISavedGameClient
    {
        /// <summary>
        /// Open a saved game before reading from or writing to it with an automated conflict resolution strategy.
        /// Calling this is required before reading/writing a game.
        /// </summary>
        /// <param name="filename">Filename within Google Play Game Service's iOS reserved space.
        /// Can contain alphanumeric characters, '.', '-', and '_'. Filename cannot be longer than 100 characters.</param>
        /// <param name="source">Where to source the data from; cached or networked.  A developer may want to have
        /// cached data for quick be potentially inconsistent, or they may want to just pull from the network
        /// where they're sure they'll get an up to date value but it may take more time.</param>
        /// <param name="resolutionStrategy">How to resolve conflicts which occur when a game is opened.</param>
        /// <param name="callback">Callback which handles the result of opening a game.  Contains status and
        /// the opened game on success.</param>
        void OpenWithAutomaticConflictResolution(
            string filename,
            DataSource source,
            ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Open a saved game (either reading it from disk or creating a new one)
        /// before reading from or writing to it with a manual conflict resolution strategy.
        /// </summary>
        /// <param name="filename">Filename.</param>
        /// <param name="prefetchDataOnConflict">If <c>true</c>, prefetch data on conflict.</param>
        /// <param name="conflictCallback">Conflict callback, for if a conflict occurs.  Used to
        /// manually resolve the conflict.</param>
        /// <param name="source">Source, where to read the data from.</param>
        /// <param name="completedCallback">Completed callback, called when the saved game is
        /// opened (possibly after the conflict callback has resolved any conflicts)</param>
        void OpenWithManualConflictResolution(string filename,
            DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback,
            Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        /// <summary>
        /// Reads the contents of a saved game.
        /// </summary>
        /// <param name="metadata">Metadata for which saved game to read data from.  Cannot not null</param>
        /// <param name="completedCallback">Callback to handle success/failure and data from a read.</param>
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        /// <summary>
        /// Show a UI which allows the user to select an existing save game as well as optionally create and delete
        /// save games.
        /// </summary>
        /// <param name="uiTitle">Title of the UI which is bring displayed to the user.  cannot be null.</param>
        /// <param name="maxDisplayedSavedGames">Max displayed saved games.  Must be at least one.</param>
        /// <param name="showCreateSaveUI">If <c>true</c> allow users to create a saved game from the UI</param>
        /// <param name="showDeleteSaveUI">If <c>true</c> allow users to delete a saved game from the UI.</param>
        /// <param name="callback">Callback which resolves back to a status and a saved game.</param>
        void ShowSelectSavedGameUI(
            string uiTitle,
            uint maxDisplayedSavedGames,
            bool showCreateSaveUI,
            bool showDeleteSaveUI,
            Action<SelectUIStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Commit a change to the saved game's state.
        /// </summary>
        /// <param name="metadata">Metadata which reflects the saved game.  This must not be null and must be
        /// acquired through either a call to open, read, or select or they may not reflect the current state.</param>
        /// <param name="updateForMetadata">Updated metadata values for the saved game.  Useful for changing publicly
        /// facing information about the game, including cover image, description, and play time.  Can be null.
        /// Note, the play time is only valid if it's larger than the previous play time.</param>
        /// <param name="updatedBinaryData">Updated binary data of the save game.  Cannot be null.</param>
        /// <param name="callback">Callback for success or failure.</param>
        void CommitUpdate(
            ISavedGameMetadata metadata,
            SavedGameMetadataUpdate updateForMetadata,
            byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Fetches all saved games for the current user.  This only covers saved games which
        /// the current user cares about (i.e. disk or other saved games which only occupy cloud space will
        /// not appear here).
        /// </summary>
        /// <param name="source">Where to fetch the data from; cache or server.</param>
        /// <param name="callback">Success/failure callback.  This can include a list of saved games.</param>
        void FetchAllSavedGames(
            DataSource source,
            Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);

        /// <summary>Delete the specified saved game and all of its data</summary>
        ///<param name="metadata"> The metadata for the save to delete.
        ///</param>
        void Delete(ISavedGameMetadata metadata);
    }
}
