using UnityEngine;
using System;

/// <summary>
/// Step sequencer for one pitched part of the music: the bass line, the melody or the power chords.
/// Synthedestroyer steps all three together once per music step, on the audio thread. The bass
/// walks the song's progression (four chords of eight steps) and returns the chord root, and the
/// other two play over that root, so a key change made by the bass reaches every part. Patterns
/// are strings, one character per step: 'x' plays, 'o' plays an octave up, '.' rests, and the
/// melody's digits pick a chord tone (0 root, 1 third, 2 fifth, 3 octave, 4 tenth, 5 twelfth,
/// 6 two octaves).
///
/// Intensity (0..7) is shared with BeatBox. It stays within the range the game last assigned and
/// climbs by one each time the progression starts over, wrapping back to the low end. The power
/// chords join at 1, the bass plays every step from 4, and from 6 the parts switch to their second
/// sounds.
/// </summary>
public class ChordLord
{
    public enum ChordLordType { bass, melody, powerchord }

    public static Synthedestroyer synthedestroyer;
    public static bool modulateKeyPlease;
    public static int intensity;
    static int intensityMin, intensityMax = 1;

    const int STEPS_PER_CHORD = 8;

    class Song
    {
        public int key;
        public int[] roots, thirds;
        public string bass, melody, chords;

        public Song(int key, int[] roots, int[] thirds, string bass, string melody, string chords)
        {
            this.key = key;
            this.roots = roots;
            this.thirds = thirds;
            this.bass = bass;
            this.melody = melody;
            this.chords = chords;
        }
    }

    /// <summary>
    /// One per Synthedestroyer.SongEnum, in its order. Keys are MIDI notes of the bass; roots are
    /// semitones from the key, thirds are 3 (minor chord) or 4 (major chord).
    /// </summary>
    static readonly Song[] songs =
    {
        // title: A minor, i VI III VII
        new Song(45, new[] { 0, -4, 3, -2 }, new[] { 3, 4, 4, 4 }, "x.xox.x.", "2.1.0...3.2.1.2.", "x...x.x."),
        // cutscene_armpits: D minor, i iv i v
        new Song(38, new[] { 0, 5, 0, -5 }, new[] { 3, 3, 3, 3 }, "x.o.x.o.", "0.2.3.2.1...2...", "..x...x."),
        // cutscene_diapers: G major, I V vi IV
        new Song(43, new[] { 0, -5, -3, 5 }, new[] { 4, 4, 3, 4 }, "x..x..x.", "2..1..0.3..2..1.", "x.x.x.x."),
        // cutscene_sandwiches: F major, I IV V IV
        new Song(41, new[] { 0, 5, -5, 5 }, new[] { 4, 4, 4, 4 }, "xoxoxoxo", "0.1.2.3.4.3.2.1.", "x..x..x."),
        // preGame: E minor, i VII VI VII
        new Song(40, new[] { 0, -2, -4, -2 }, new[] { 3, 4, 4, 4 }, "x...x...", "3...2...1...2...", "x......."),
        // gameplay_one: C minor, i VI VII i
        new Song(36, new[] { 0, 8, 10, 12 }, new[] { 3, 4, 4, 3 }, "x.x.xox.", "0.2.1.2.3..2.1..", "x...x..."),
        // gameplay_two: D minor, i VI III VII
        new Song(38, new[] { 0, -4, 3, -2 }, new[] { 3, 4, 4, 4 }, "xx.xxx.x", "2.3.2.1.0.1.2...", "x.x...x."),
        // gameplay_three: E minor, i iv VI v
        new Song(40, new[] { 0, 5, -4, -5 }, new[] { 3, 3, 4, 3 }, "x.ox.ox.", "1.2.3.4.3.2.1.0.", "x..x..x."),
        // gameplay_four: F# minor, i VII VI V
        new Song(42, new[] { 0, -2, -4, -5 }, new[] { 3, 4, 4, 4 }, "xoxoxoxo", "3.2.1.2.3.4.5.4.", "x.x.x.x."),
        // endGame: C major, I vi IV V
        new Song(36, new[] { 0, -3, 5, -5 }, new[] { 4, 3, 4, 4 }, "x...x.x.", "2.1.2.3.4...3...", "x...x..."),
    };

    ChordLordType type;
    Song song = songs[0];
    int step;
    int keyShift;

    public ChordLord(ChordLordType type)
    {
        this.type = type;
    }

    /// <summary>
    /// Called from the main thread while the audio is held (Synthedestroyer.PlaySong): starts the
    /// song from its first step, in its own key, at the low end of the intensity range.
    /// </summary>
    public void PlaySong(Synthedestroyer.SongEnum song)
    {
        this.song = songs[Math.Clamp((int)song, 0, songs.Length - 1)];
        step = 0;
        keyShift = 0;
        intensity = intensityMin;
    }

    /// <summary>
    /// The game's request for how busy the music is. The current intensity is pulled into the range
    /// at once; it moves within it as the progression repeats.
    /// </summary>
    public static void AssignIntensity(int min, int max)
    {
        intensityMin = Math.Min(min, max);
        intensityMax = Math.Max(min, max);
        intensity = Math.Clamp(intensity, intensityMin, intensityMax);
    }

    /// <summary>
    /// Steps the progression and the bass line. A requested key change takes effect at the next
    /// chord, a whole tone up (wrapping after an octave). Returns the current chord root.
    /// </summary>
    public int StepSequence()
    {
        int chordStep = step % STEPS_PER_CHORD;
        if (chordStep == 0)
        {
            if (modulateKeyPlease)
            {
                modulateKeyPlease = false;
                keyShift = (keyShift + 2) % 12;
            }
            if (step > 0 && Chord() == 0)
            {
                intensity = intensity >= intensityMax ? intensityMin : intensity + 1;
            }
        }

        int root = song.key + keyShift + song.roots[Chord()];
        char c = song.bass[chordStep % song.bass.Length];
        if (c == '.' && intensity >= 4)
        {
            c = 'x';
        }
        if (c != '.')
        {
            Play(intensity >= 6 ? SoundDefinition.Preset.bass_2 : SoundDefinition.Preset.bass, c == 'o' ? root + 12 : root);
        }

        step++;
        return root;
    }

    /// <summary>
    /// Steps the melody or the power chords over the root that the bass returned this step.
    /// </summary>
    public void StepRhythm(int bassNote)
    {
        if (type == ChordLordType.melody)
        {
            char c = song.melody[step % song.melody.Length];
            if (c >= '0' && c <= '6')
            {
                // Tones repeat root, third, fifth in each octave.
                int tone = c - '0';
                int interval = tone % 3 == 0 ? 0 : tone % 3 == 1 ? song.thirds[Chord()] : 7;
                Play(intensity >= 6 ? SoundDefinition.Preset.lead_2 : SoundDefinition.Preset.lead, bassNote + 24 + interval + 12 * (tone / 3));
            }
        }
        else if (type == ChordLordType.powerchord && intensity >= 1)
        {
            if (song.chords[step % song.chords.Length] == 'x')
            {
                SoundDefinition.Preset preset = intensity >= 6 ? SoundDefinition.Preset.chords_2 : SoundDefinition.Preset.chords;
                Play(preset, bassNote + 12);
                Play(preset, bassNote + 19);
            }
        }
        step++;
    }

    int Chord()
    {
        return (step / STEPS_PER_CHORD) % song.roots.Length;
    }

    static void Play(SoundDefinition.Preset preset, int note)
    {
        SoundDefinition sound = SoundDefinition.GetPresetSoundDefinition(preset);
        sound.note = note;
        synthedestroyer.PlaySoundMusic(sound);
    }
}
