// Stand-in for the Unity engine, written from the game's calls: a video player that shows nothing and
// reaches its end when the host says so.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        // Stand-in only: the video has played to its end (the host calls this).
        public void FinishForStandIn()
        {
            if (!isLooping) isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
