using UnityEngine;

/// <summary>
/// Turns a particle spray into glitter: while enabled and playing, each frame's particles start
/// in the next colour of the palette.
/// </summary>
public class GlitterParticleSystem : MonoBehaviour
{
    public Color[] palette = { Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta };

    private ParticleSystem particles;
    private int colourIdx = 0;

    void Update()
    {
        if (particles == null)
        {
            particles = GetComponent<ParticleSystem>();
        }
        if (particles == null || !particles.isPlaying || palette.Length <= 0)
        {
            return;
        }
        colourIdx = (colourIdx + 1) % palette.Length;
        ParticleSystem.MainModule main = particles.main;
        main.startColor = palette[colourIdx];
    }
}
