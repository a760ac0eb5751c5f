namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Interface for conflict resolution during a <see cref="OpenWithConflictCallback"/>.
    /// </summary>
    public interface IConflictResolver
    {
        /// <summary>
        /// Chose a specific version of the metadata.
        /// </summary>
        /// <param name="chosenMetadata">Metadata which you wish to use.  In addition to picking one of the
        /// two versions of the metadata passed into the <see cref="BasicApi.SavedGame.ConflictCallback"/>, you can
        /// also pass null to delete the entire saved game from the cloud.</param>
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);

        /// <summary>
        /// Resolve a conflict using some metadata and data which are not technically part of the cloud.
        /// </summary>
        /// <param name="chosenMetadata">The metadata which will reflect the winning change.</param>
        /// <param name="metadataUpdate">Metadata containing changes made to the metadata, such as a description change.</param>
        /// <param name="updatedData">An updated binary blob to be written to the cloud.</param>
        void ResolveConflict(ISavedGameMetadata chosenMetadata, SavedGameMetadataUpdate metadataUpdate, byte[] updatedData);
    }
}
