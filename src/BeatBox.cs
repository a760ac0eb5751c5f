using UnityEngine;
using System;

/// <summary>
/// Drum sequencer of the music, stepped by Synthedestroyer on the audio thread beside the
/// ChordLords. Each song has a bar of sixteen steps per drum: 'x' hits, '.' rests, and in the hat
/// line 'o' is an open hat. The kick always plays; the snare joins at intensity 1, the hats at 2
/// and a shaker on the offbeats at 4 (ChordLord.intensity).
/// </summary>
public class BeatBox
{
    public static Synthedestroyer synthedestroyer;

    class Pattern
    {
        public string kick, snare, hats;

        public Pattern(string kick, string snare, string hats)
        {
            this.kick = kick;
            this.snare = snare;
            this.hats = hats;
        }
    }

    /// <summary>
    /// One per Synthedestroyer.SongEnum, in its order.
    /// </summary>
    static readonly Pattern[] patterns =
    {
        // title
        new Pattern("x.....x.x.......", "....x.......x...", "x.x.x.x.x.x.x.xo"),
        // cutscene_armpits
        new Pattern("x..x..x.x..x..x.", "....x.......x..x", "xxx.xxx.xxx.xxo."),
        // cutscene_diapers
        new Pattern("x.......x.......", "........x.......", "x...x...x...x..."),
        // cutscene_sandwiches
        new Pattern("x...x...x...x...", "....x.......x...", "..x...x...x...x."),
        // preGame
        new Pattern("x.......x.......", "............x...", "x.x.x.x.x.x.x.x."),
        // gameplay_one
        new Pattern("x.....x.x.x.....", "....x.......x...", "x.x.x.x.x.x.x.x."),
        // gameplay_two
        new Pattern("x..x....x..x....", "....x.......x.x.", "xxxoxxxoxxxoxxxo"),
        // gameplay_three
        new Pattern("x...x...x...x...", "....x.......x...", "..o...o...o...o."),
        // gameplay_four
        new Pattern("x.x...x.x.x...x.", "....x..x....x...", "xxxxxxxxxxxxxxxo"),
        // endGame
        new Pattern("x.......x.x.....", "....x.......x...", "x.x.x.x.x.x.x.x."),
    };

    Pattern pattern = patterns[0];
    int step;

    public void PlaySong(Synthedestroyer.SongEnum song)
    {
        pattern = patterns[Math.Clamp((int)song, 0, patterns.Length - 1)];
        step = 0;
    }

    public void StepSequence()
    {
        int i = step % pattern.kick.Length;
        int intensity = ChordLord.intensity;

        if (pattern.kick[i] == 'x')
        {
            Play(SoundDefinition.Preset.bassDrum);
        }
        if (intensity >= 1 && pattern.snare[i] == 'x')
        {
            Play(SoundDefinition.Preset.snare);
        }
        if (intensity >= 2 && pattern.hats[i] != '.')
        {
            Play(pattern.hats[i] == 'o' ? SoundDefinition.Preset.openHihat : SoundDefinition.Preset.hihat);
        }
        if (intensity >= 4 && (i & 1) == 1)
        {
            Play(SoundDefinition.Preset.shaker);
        }
        step++;
    }

    static void Play(SoundDefinition.Preset preset)
    {
        synthedestroyer.PlaySoundMusic(SoundDefinition.GetPresetSoundDefinition(preset));
    }
}
