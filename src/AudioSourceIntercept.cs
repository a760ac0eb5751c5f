using UnityEngine;

/// <summary>
/// Stands between a caller and an AudioSource: Play sets the global SFX volume on the source before
/// playing it, as the other sound sites do inline.
/// </summary>
public class AudioSourceIntercept : MonoBehaviour
{
    public AudioSource source = null;

    void Awake()
    {
        if (source == null)
        {
            source = GetComponent<AudioSource>();
        }
    }

    public void Play()
    {
        if (source != null)
        {
            source.volume = GameStateManager.GetGlobalSfxVolume();
            source.Play();
        }
    }
}
