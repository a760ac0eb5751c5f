// Stand-in for the Google Play Games plug-in: the types the game's copy of its interfaces names but does
// not hold. Nothing in the game creates or reads them.
namespace GooglePlayGames.BasicApi.Nearby
{
    public struct EndpointDetails
    {
        public string EndpointId { get; set; }
        public string Name { get; set; }
        public string ServiceId { get; set; }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public struct SavedGameMetadataUpdate
    {
        public bool IsDescriptionUpdated { get; set; }
        public string UpdatedDescription { get; set; }
    }
}

namespace GooglePlayGames.BasicApi.Video
{
    public class VideoCapabilities { }
    public class VideoCaptureState { }
}
