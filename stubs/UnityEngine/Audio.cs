// Stand-in for the Unity engine, written from the game's calls: audio sources and clips hold their
// settings and play state; the sound itself is made only by the game's own OnAudioFilterRead code.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float playStart;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }

        // Playing from Play until Stop, or until the clip's length (unscaled seconds) has passed when not looping.
        public bool isPlaying => playing && !paused && clip != null && (loop || Time.unscaledTime - playStart < clip.length);

        public void Play() { playing = true; paused = false; playStart = Time.unscaledTime; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public static class AudioSettings
    {
        static AudioConfiguration config = new AudioConfiguration
        {
            speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000, numRealVoices = 32, numVirtualVoices = 512
        };

        public static int outputSampleRate => config.sampleRate;
        public static AudioSpeakerMode speakerMode => config.speakerMode;
        public static AudioConfiguration GetConfiguration() => config;
        public static bool Reset(AudioConfiguration config) { AudioSettings.config = config; return true; }
    }
}
