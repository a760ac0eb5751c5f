/*
 * Generates the game's music on Unity's audio thread. SoundDefinition holds one voice's synthesis
 * parameters, plus a static preset table built once in Awake. Inside OnAudioFilterRead a
 * per-channel sample countdown calls StepMusic at each step boundary to advance the BeatBox and
 * three ChordLord sequencers. PlaySoundMusic starts sounds on one of sixteen SynthVoice objects,
 * chosen by priority. Each buffer renders all voices between step boundaries, then runs a delay
 * and a soft-clipping curve. The main thread sets tempo through PlaySong and the Metronome, and
 * the paused/audioThreadWorking flag pair lets PlaySong wait until the audio callback is idle
 * before it changes song state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct SoundDefinition {
    /// <summary>
    /// NUMBER_OF_PRESET_SOUNDS is a count, not a sound, and Initialize uses it to size the table. A
    /// new preset must go above it and needs its own constructor case, or it falls into the silent
    /// default.
    /// </summary>
    public enum Preset {
        silent,
        bassDrum,
        hihat,
        snare,
        openHihat,
        shaker,
        bass,
        chords,
        lead,
        chords_2,
        lead_2,
        bass_2,
        NUMBER_OF_PRESET_SOUNDS,
    }

    /// <summary>
    /// Stays null until Initialize runs, so GetPresetSoundDefinition throws if it is called before
    /// Awake.
    /// </summary>
    static SoundDefinition[] presetSoundDefinitions;

    public Preset originatingPreset;

    public SynthVoice.Wavetable wavetable;
    public float attack, decay, sustain, release;
    public int arpeggio_1;
    public int arpeggio_2;
    public int arpeggio_3;
    public float arpeggioRate;
    public float vibratoDepth, vibratoRate, vibratoTime;
    public float waveshaper;
    public float cutoff, resonance;
    public float clean;
    public float lowpass, bandpass, hipass;
    public float envelopeFilter;
    public float madHatter;
    public float volumeLeft, volumeRight;
    public int note;
    /// <summary>
    /// Used by PlaySoundMusic for voice stealing. Shakers use 100, hi-hats 150, leads and chords
    /// 190, and bass, kick and snare 200, so a higher number may take over a voice playing a lower
    /// one. Zero means the sound is never played.
    /// </summary>
    public int priority;

    /// <summary>
    /// Every case assigns every field, as a struct constructor requires. Copy a whole case when
    /// adding a preset so that no field is left out.
    /// </summary>
    public SoundDefinition (Preset soundPreset)
    {
        originatingPreset = soundPreset;

        switch (soundPreset) {
            case Preset.lead:
                priority = 190;
                wavetable = SynthVoice.Wavetable.saw;
                note = 36;
                attack = 0.31015f;
                decay = 0.00017523f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.47812518f;
                resonance = 0.45685f;
                clean = 0;
                lowpass = 1.0f;
                bandpass = 0;
                hipass = 0;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.001f;
                vibratoTime = 1;
                waveshaper = 0.47f;
                envelopeFilter = 0.4f;
                madHatter = 0.5f;
                volumeLeft = 0.1f;
                volumeRight = 0.05f;
                break;
            case Preset.lead_2:
                priority = 190;
                wavetable = SynthVoice.Wavetable.square;
                note = 36;
                attack = 0.61015f;
                decay = 0.00017523f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.5478125f;
                resonance = 0.545685f;
                clean = 0;
                lowpass = 1.0f;
                bandpass = 0;
                hipass = 0;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.001f;
                vibratoTime = 1;
                waveshaper = 0.547f;
                envelopeFilter = 0.34f;
                madHatter = 0.45f;
                volumeLeft = 0.1f;
                volumeRight = 0.05f;
                break;
            case Preset.chords:
                priority = 190;
                wavetable = SynthVoice.Wavetable.triangle;
                note = 36;
                attack = 0.31015f;
                decay = 0.00019725172f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.5f;
                resonance = 0.285f;
                clean = 0;
                lowpass = 1.0f;
                bandpass = 0;
                hipass = 0;
                arpeggioRate = 0.0002f;
                arpeggio_1 = 4;
                arpeggio_2 = 8;
                arpeggio_3 = 2;
                vibratoDepth = 0.0001f;
                vibratoRate = 0.0001f;
                vibratoTime = 1;
                waveshaper = 0.57f;
                envelopeFilter = 0.4f;
                madHatter = 0.3f;
                volumeLeft = 0.05f;
                volumeRight = 0.1f;
                break;
            case Preset.chords_2:
                priority = 190;
                wavetable = SynthVoice.Wavetable.sin;
                note = 36;
                attack = 0.531015f;
                decay = 0.00019725172f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.55f;
                resonance = 0.3285f;
                clean = 0;
                lowpass = 1.0f;
                bandpass = 0;
                hipass = 0;
                arpeggioRate = 0.00025f;
                arpeggio_1 = 4;
                arpeggio_2 = 0;
                arpeggio_3 = 8;
                vibratoDepth = 0.00015f;
                vibratoRate = 0.0001f;
                vibratoTime = 0.8f;
                waveshaper = 0.657f;
                envelopeFilter = 0.34f;
                madHatter = 0.3f;
                volumeLeft = 0.05f;
                volumeRight = 0.1f;
                break;
            case Preset.bass:
                priority = 200;
                wavetable = SynthVoice.Wavetable.square;
                note = 64;
                attack = 0.4691015f;
                decay = 0.000175218f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.19424672f;
                resonance = 0.499725f;
                clean = 0.2f;
                lowpass = 1.0f;
                bandpass = 0;
                hipass = 0;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.000001f;
                vibratoTime = 0.5f;
                waveshaper = 0.2f;
                envelopeFilter = 0.4f;
                madHatter = 0.1f;
                volumeLeft = 0.45f;
                volumeRight = 0.45f;
                break;
            case Preset.bass_2:
                priority = 200;
                wavetable = SynthVoice.Wavetable.saw;
                note = 64;
                attack = 0.64691013f;
                decay = 0.000175218f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.21942468f;
                resonance = 0.5499725f;
                clean = 0.2f;
                lowpass = 1.0f;
                bandpass = 0;
                hipass = 0;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.000015f;
                vibratoRate = 0.000001f;
                vibratoTime = 0.85f;
                waveshaper = 0.32f;
                envelopeFilter = 0.34f;
                madHatter = 0.1f;
                volumeLeft = 0.45f;
                volumeRight = 0.45f;
                break;
            case Preset.bassDrum:
                priority = 200;
                wavetable = SynthVoice.Wavetable.sin;
                note = 32;
                attack = 0.9f;
                decay = 0.00024f;
                sustain = 0.25f;
                release = 0.0025f;
                cutoff = 0.22154208f;
                resonance = 0.648f;
                clean = 0;
                lowpass = 1.0f;
                bandpass = 0;
                hipass = 0;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.000001f;
                vibratoTime = 1;
                waveshaper = 0.17f;
                envelopeFilter = 0.4f;
                madHatter = 0;
                volumeLeft = 1.2f;
                volumeRight = 1.2f;
                break;
            case Preset.snare:
                priority = 200;
                wavetable = SynthVoice.Wavetable.noise;
                note = 0;
                attack = 0.91005f;
                decay = 0.0004271081f;
                sustain = 0.35f;
                release = 0.0025f;
                cutoff = 0.64563686f;
                resonance = 0.498f;
                clean = 0;
                lowpass = 1.0f;
                bandpass = 0.5f;
                hipass = 0;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.000001f;
                vibratoTime = 1;
                waveshaper = 0.0f;
                envelopeFilter = 0.4f;
                madHatter = 0.0f;
                volumeLeft = 0.5f;
                volumeRight = 0.5f;
                break;
            case Preset.hihat:
                priority = 150;
                wavetable = SynthVoice.Wavetable.noise;
                note = 0;
                attack = 0.10015f;
                decay = 0.0015f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.9808f;
                resonance = 0.498f;
                clean = 0.1f;
                lowpass = 0;
                bandpass = 0;
                hipass = 1.0f;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.000001f;
                vibratoTime = 1;
                waveshaper = 0.0f;
                envelopeFilter = 0.4f;
                madHatter = 0.0f;
                volumeLeft = 0.15f;
                volumeRight = 0.16f;
                break;
            case Preset.openHihat:
                priority = 150;
                wavetable = SynthVoice.Wavetable.noise;
                note = 0;
                attack = 0.10015f;
                decay = 0.00051f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.9808f;
                resonance = 0.498f;
                clean = 0.1f;
                lowpass = 0;
                bandpass = 0;
                hipass = 1.0f;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.000001f;
                vibratoTime = 1;
                waveshaper = 0.0f;
                envelopeFilter = 0.4f;
                madHatter = 0.0f;
                volumeLeft = 0.15f;
                volumeRight = 0.16f;
                break;
            case Preset.shaker:
                priority = 100;
                wavetable = SynthVoice.Wavetable.noise;
                note = 0;
                attack = 0.10025f;
                decay = 0.000724f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.87f;
                resonance = 0.48f;
                clean = 0;
                lowpass = 0;
                bandpass = 1.0f;
                hipass = 0;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.000001f;
                vibratoTime = 1;
                waveshaper = 0.0f;
                envelopeFilter = 0.4f;
                madHatter = 0.0f;
                volumeLeft = 0.11f;
                volumeRight = 0.1f;
                break;
            // Priority 0 and zero volume on both sides make this sound inert: PlaySoundMusic skips
            // it. Any enum value without its own case also lands here.
            case Preset.silent:
            default:
                priority = 0;
                wavetable = SynthVoice.Wavetable.sin;
                note = 0;
                attack = 0.1f;
                decay = 0.001f;
                sustain = 0.5f;
                release = 0.0025f;
                cutoff = 0.5f;
                resonance = 0f;
                clean = 0;
                lowpass = 1.0f;
                bandpass = 0;
                hipass = 0;
                arpeggioRate = 0;
                arpeggio_1 = 0;
                arpeggio_2 = 0;
                arpeggio_3 = 0;
                vibratoDepth = 0.00001f;
                vibratoRate = 0.000001f;
                vibratoTime = 1;
                waveshaper = 0.0f;
                envelopeFilter = 0.4f;
                madHatter = 0.0f;
                volumeLeft = 0.0f;
                volumeRight = 0.0f;
                break;
        }
    }

    /// <summary>
    /// Array elements of a struct type come back by value, so callers can Pan or rescale the result
    /// without changing the shared table.
    /// </summary>
    public static SoundDefinition GetPresetSoundDefinition(SoundDefinition.Preset soundPreset)
    {
        return presetSoundDefinitions[(int)soundPreset];
    }

    public static void Initialize()
    {
        int numPresets = (int)Preset.NUMBER_OF_PRESET_SOUNDS;

        presetSoundDefinitions = new SoundDefinition[numPresets];

        // Builds each preset by casting its index back to the enum, so enum order and table order
        // always match.
        for (int i = 0; i < numPresets; i++) {
            presetSoundDefinitions[i] = new SoundDefinition((Preset)i);
        }
    }

    /// <summary>
    /// Attenuates only the side away from the pan direction, by cos(pan·π/2). pan = 0 leaves both
    /// sides unchanged. pan = -1 silences the right side. pan = 0.5 scales the left by about 0.707.
    /// </summary>
    public void Pan(float pan)
    {
        if (pan < 0) {
            volumeRight *= Mathf.Cos(pan * Mathf.PI * 0.5f);
        }
        else {
            volumeLeft *= Mathf.Cos(pan * Mathf.PI * 0.5f);
        }
    }
}

public class Synthedestroyer : MonoBehaviour
{
    const int numMusicVoices = 16;
    SynthVoice[] musicVoices;
    ChordLord bassMachine;
    ChordLord melody;
    ChordLord chordLordFifth;
    bool initialized;
    public Metronome ticker;
    Metronome.Beat myBeat;
    bool wasPlaying;

    /// <summary>
    /// Read fresh on every access. The audio callback reads it once per buffer and PlaySoundMusic
    /// once per sound.
    /// </summary>
    public float gain { get { return GameStateManager.GetGlobalMusicVolume(); } }

    /// <summary>
    /// Sets both rate fields and pushes the rate to SynthVoice and the delay, so step lengths and
    /// voice pitch use the same clock. Start calls this with the output rate from AudioSettings.
    /// </summary>
    public void SetSampleRate(int rate)
    {
        sampleRate = rate;
        adjustedSampleRate = rate;
        SynthVoice.SetSampleRate(rate);
        delay.SetSampleRate(rate);
    }

    public const float ANTIDENORMAL = 1e-15f;

    /// <summary>
    /// Builds the preset table and publishes this instance through static fields on ChordLord and
    /// BeatBox before any Start runs.
    /// </summary>
    private void Awake()
    {
        SoundDefinition.Initialize();
        ChordLord.synthedestroyer = this;
        BeatBox.synthedestroyer = this;
    }

    /// <summary>
    /// The sequencers and voices are created here, and initialized is set last. OnAudioFilterRead
    /// does nothing until then.
    /// </summary>
    void Start()
    {
        bassMachine = new ChordLord(ChordLord.ChordLordType.bass);
        melody = new ChordLord(ChordLord.ChordLordType.melody);
        chordLordFifth = new ChordLord(ChordLord.ChordLordType.powerchord);
        musicVoices = new SynthVoice[numMusicVoices];
        for (int i = 0; i < numMusicVoices; i++) {
            musicVoices[i] = new SynthVoice();
        }

        AudioConfiguration config = AudioSettings.GetConfiguration();
        SetSampleRate(config.sampleRate);

        myBeat = new Metronome.Beat("Synthedestroyer" + Time.frameCount, Metronome.Rhythm.Semiquaver, Metronome.Rhythm.Halt);
        myBeat.OnBeat = OnTick;
        myBeat.OnRhythmChanged = OnRhythmChanged;

        if (ticker == null) {
            ticker = GetComponent<Metronome>();
        }

        initialized = true;
    }

    /// <summary>
    /// Begins paused, so no audio renders until PlaySong clears it. songStopped keeps it paused when
    /// the app resumes with no song playing.
    /// </summary>
    volatile bool paused = true;
    /// <summary>
    /// Set by the audio thread for the whole time it is inside OnAudioFilterRead. PlaySong spins on
    /// it so that it never changes sequencer state in the middle of a buffer.
    /// </summary>
    volatile bool audioThreadWorking = false;
    bool songStopped = true;

    /// <summary>
    /// Resuming the app unpauses audio only if a song was playing.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        paused = pauseStatus || songStopped;
    }

    /// <summary>
    /// Runs on the audio thread. Voices add into the interleaved buffer in runs that end exactly on
    /// sequencer step boundaries, so notes start sample-accurately even when a step falls
    /// mid-buffer.
    /// </summary>
    void OnAudioFilterRead(float[] samples, int channels)
    {
        audioThreadWorking = true;
        // The flag must be visible before paused is read. PlaySong stores paused and then reads
        // this flag, so with both barriers one side always sees the other and they never both
        // proceed.
        System.Threading.Thread.MemoryBarrier();
        if (paused || !initialized) {
            audioThreadWorking = false;
            return;
        }

        int sampleIndex = 0;
        int untilSongStep = samplesPerChannelUntilStep;
        // Step length in per-channel samples. At 24000 Hz with a 0.25 s beat,
        // samplesPerChannelPerBeat is 6000. A multiplier of 0.5 gives 3000-sample steps and a
        // toneRate of 6000/3000 = 2. A multiplier of 2 gives 12000 and 0.5.
        int samplesPerStep = (int)(samplesPerChannelPerBeat * samplesPerChannelPerBeatMultiplier);
        float toneRate = samplesPerChannelPerBeat / (6000f * samplesPerChannelPerBeatMultiplier);

        float stackGain = gain;

        if (channels == 1) {
            int _samplesPerChannelUntilSongStack = samples.Length;
            int remainingSamples = _samplesPerChannelUntilSongStack;
            // At zero gain no voices render and StepMusic is never called, so the sequence holds
            // its place rather than running silently.
            if (stackGain > 0)
            while (remainingSamples > 0) {
                // The next step lies beyond this buffer. Render the rest and carry the shortened
                // countdown into the next callback.
                if (untilSongStep > remainingSamples) {
                    for (int j = 0; j < numMusicVoices; j++) {
                        musicVoices[j].CalculateMono(samples, sampleIndex, sampleIndex + remainingSamples, toneRate);
                    }
                    untilSongStep -= remainingSamples;
                    break;
                }
                // Render up to the boundary first, so the sounds StepMusic triggers begin at that
                // exact sample. A countdown of 0, set by PlaySong, steps immediately at the buffer
                // start.
                if (untilSongStep > 0) {
                    for (int j = 0; j < numMusicVoices; j++) {
                        musicVoices[j].CalculateMono(samples, sampleIndex, sampleIndex + untilSongStep, toneRate);
                    }

                    remainingSamples -= untilSongStep;
                    sampleIndex += untilSongStep;
                }

                StepMusic();
                untilSongStep = samplesPerStep;
            }

            // The saturation after the delay is the rational tanh approximation x(27+x²)/(27+9x²).
            // Small inputs pass almost unchanged, x = 1 gives about 0.78, and x = 3 gives exactly
            // 1.
            delay.ProcessBufferMono(samples, _samplesPerChannelUntilSongStack);
            for (int j = 0; j < _samplesPerChannelUntilSongStack; j++) {
                float input = samples[j];
                float x2 = input * input;
                samples[j] = input * (27.0f + x2) / (27.0f + 9f * x2);
            }
        }
        else {
            int _totalSamplesUntilSongStep = samples.Length;
            if (stackGain > 0)
            {
                int remainingSamples = _totalSamplesUntilSongStep;
                // The countdown is in per-channel frames, while buffer indices are interleaved.
                // With 2 channels and 2048 floats this loop works through 1024 frames.
                int _samplesPerChannelUntilSongStack = remainingSamples / channels;
                while (_samplesPerChannelUntilSongStack > 0)
                {
                    if (untilSongStep > _samplesPerChannelUntilSongStack)
                    {
                        for (int j = 0; j < numMusicVoices; j++) {
                            // remainingSamples is in interleaved units here, so the end index
                            // covers every channel of the remaining frames.
                            musicVoices[j].CalculateStereo(samples, channels, sampleIndex, sampleIndex + remainingSamples, toneRate);
                        }
                        untilSongStep -= _samplesPerChannelUntilSongStack;
                        break;
                    }
                    if (untilSongStep > 0)
                    {
                        // Converts the countdown from frames to interleaved floats: 300 frames
                        // across 2 channels render 600 floats.
                        int maxSamples = untilSongStep * channels;

                        for (int j = 0; j < numMusicVoices; j++) {
                            musicVoices[j].CalculateStereo(samples, channels, sampleIndex, sampleIndex + maxSamples, toneRate);
                        }

                        _samplesPerChannelUntilSongStack -= untilSongStep;
                        remainingSamples -= maxSamples;
                        sampleIndex += maxSamples;
                    }
                
                    StepMusic();
                    untilSongStep = samplesPerStep;
                }
            }

            delay.ProcessBuffer(samples, channels, _totalSamplesUntilSongStep);

            for (int j = 0; j < _totalSamplesUntilSongStep; j++) {
                float input = samples[j];
                float x2 = input * input;
                samples[j] = input * (27.0f + x2) / (27.0f + 9f * x2);
            }
        }

        // Stores the countdown so the step position carries across buffers.
        samplesPerChannelUntilStep = untilSongStep;
        audioThreadWorking = false;
    }

    void Update()
    {
        // Reacts only to transitions of the metronome. Starting subscribes the beat and the state
        // callback once, and stopping undoes both.
        if (!wasPlaying && ticker.IsTicking)
        {
            wasPlaying = true;
            ticker.activePreTicks.Add(myBeat);
            // Called once immediately so the step length and phase match the metronome before its
            // first tick arrives.
            OnTick(ticker);
            GameStateManager.RegisterOnGameStateChangeCallback(OnGameStateChanged);
        }
        else if (wasPlaying && !ticker.IsTicking)
        {
            wasPlaying = false;
            ticker.activePreTicks.Remove(myBeat);
            samplesPerChannelPerBeatMultiplier = 1.0f;
            GameStateManager.UnregisterOnGameStateChangeCallback(OnGameStateChanged);
            // After the metronome stops, intensity is recomputed from the current game state.
            OnGameStateChanged();
        }

    }

    /// <summary>
    /// 24000 is only the value until Start calls SetSampleRate with the device rate.
    /// </summary>
    public static int sampleRate = 24000;
    int adjustedSampleRate = 24000;

    /// <summary>
    /// The maximum int keeps the sequencer from stepping until OnTick or PlaySong sets a real
    /// countdown.
    /// </summary>
    int samplesPerChannelUntilStep = 0x7fffffff;
    int samplesPerChannelPerBeat = 0x00010000;
    float samplesPerChannelPerBeatMultiplier = 1;

    private void OnTick(Metronome beat)
    {
        // Beat length in samples: a 0.25 s interval at 48000 Hz gives 12000.
        int newStepSamples = Mathf.FloorToInt((ticker.Interval) * adjustedSampleRate);

        if (samplesPerChannelPerBeat != newStepSamples)
        {
            SetSamplesPerChannelPerBeat(newStepSamples);

            // Realigns the phase only when the tempo changes. At 48000 Hz, 0.1 s remaining gives
            // 4800 % 12000 = 4800 samples until the next step.
            int nextSample = Mathf.FloorToInt(ticker.SecondsRemaining * adjustedSampleRate) % newStepSamples;
            samplesPerChannelUntilStep = nextSample;
        }
    }

    /// <summary>
    /// Outside a running game, music falls back to the lowest intensity range and the plain step
    /// length.
    /// </summary>
    public void OnGameStateChanged()
    {
        if (GameStateManager.IsInGameRunning())
        {
            OnRhythmChanged();
        }
        else
        {
            ChordLord.AssignIntensity(0, 1);
            samplesPerChannelPerBeatMultiplier = 1;
        }
    }

    /// <summary>
    /// Faster global rhythm means denser music. Semiquaver halves the step length and raises the
    /// ChordLord intensity range to 4–7. Crotchet, and any rhythm not listed, doubles it and uses
    /// 0–1. Outside a running game nothing changes.
    /// </summary>
    public void OnRhythmChanged()
    {
        if (!GameStateManager.IsInGameRunning()) return;
        switch (GameStateManager.GetTicker().GlobalRhythm)
        {
            case Metronome.Rhythm.Semiquaver:
                ChordLord.AssignIntensity(4, 7);
                samplesPerChannelPerBeatMultiplier = 0.5f;
                break;
            case Metronome.Rhythm.Quaver:
                ChordLord.AssignIntensity(2, 5);
                samplesPerChannelPerBeatMultiplier = 1;
                break;
            case Metronome.Rhythm.Crotchet:
            default:
                ChordLord.AssignIntensity(0, 1);
                samplesPerChannelPerBeatMultiplier = 2;
                break;
        }
    }

    private void SetSamplesPerChannelPerBeat(int stackSamplesPerChannelPerBeat)
    {
        samplesPerChannelPerBeat = stackSamplesPerChannelPerBeat;
    }

    /// <summary>
    /// The bass steps first because its note from this step feeds both the melody and the
    /// power-chord sequencers.
    /// </summary>
    void StepMusic()
    {
        int bassNote = bassMachine.StepSequence();

        beatBox.StepSequence();

        melody.StepRhythm(bassNote);

        chordLordFifth.StepRhythm(bassNote);
    }

    /// <summary>
    /// Sounds with priority 0 or less are ignored entirely.
    /// </summary>
    public void PlaySoundMusic(SoundDefinition sound)
    {
        if (sound.priority > 0) {
            SynthVoice useVoice = null;
            // Starting at priority + 1 means a voice qualifies only if its current priority is at
            // most the new sound's. Among those, the lowest wins, and on ties the earliest wins
            // because the comparison is strict.
            int usePriority = sound.priority + 1;

            for (int i = 0; i < numMusicVoices; i++)
            {
                SynthVoice voice = musicVoices[i];
                int voicePriority = voice.PriorityWithEnveope();
                if (voicePriority < usePriority)
                {
                    usePriority = voicePriority;
                    useVoice = voice;
                    // A voice at zero cannot be beaten, so the search stops there.
                    if (voicePriority <= 0.0f)
                    {
                        break;
                    }
                }
            }

            // When every voice is busy with higher-priority sounds, the new sound is dropped.
            if (useVoice != null)
            {
                float sfxGain = gain * 0.5f;
                if (GetSongUIVolumeCB != null) {
                    sfxGain *= GetSongUIVolumeCB();
                }
                // sound is a by-value copy, so this scaling never reaches the caller's or the
                // preset table's values. Example: gain 0.8 and a UI volume of 0.5 give 0.2, which
                // turns a bass volume of 0.45 into 0.09.
                sound.volumeLeft *= sfxGain;
                sound.volumeRight *= sfxGain;
                useVoice.PlaySound(sound);
            }
        }
    }

    /// <summary>
    /// Only sets a static flag on ChordLord. Nothing here clears it.
    /// </summary>
    public void ModulateMusic()
    {
        ChordLord.modulateKeyPlease = true;
    }

    // No song yet, so the first title request (FEHub, FECalendar) is not taken as already playing.
    static int currentSong = (int)SongEnum.NUM_SONGS;

    public static SongEnum GetCurrentSong()
    {
        return (SongEnum)currentSong;
    }

    public enum SongEnum
    {
        title,             
        cutscene_armpits, 
        cutscene_diapers,  
        cutscene_sandwiches,
        preGame,           
        gameplay_one,      
        gameplay_two,      
        gameplay_three,    
        gameplay_four,     
        endGame,           
        
        NUM_SONGS
    }

    public delegate float GetSongUIVolume();
    /// <summary>
    /// Optional extra volume factor for sounds. When it is null, PlaySoundMusic applies no extra
    /// scaling.
    /// </summary>
    protected GetSongUIVolume GetSongUIVolumeCB;

    /// <summary>
    /// Pauses the audio thread and waits for it, resets tempo and every sequencer for the new song,
    /// and unpauses last so the callback sees the complete state.
    /// </summary>
    public void PlaySong(SongEnum song, GetSongUIVolume cb = null)
    {
        paused = true;
        System.Threading.Thread.MemoryBarrier();
        while (audioThreadWorking) { }

        currentSong = (int)song;
        GetSongUIVolumeCB = cb;

        GameStateManager.Log(" [Synthedestroyer] PlaySong: " + song);

        switch (song)
        {
            case SongEnum.title:
                // Each song sets its step length as a fraction of a second. At 48000 Hz the
                // title's 0.27 s gives 12960 samples.
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.27f));
                break;
            case SongEnum.preGame:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.26f));
                break;
            case SongEnum.cutscene_armpits:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.22f));
                break;
            case SongEnum.cutscene_diapers:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.29f));
                break;
            case SongEnum.cutscene_sandwiches:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.23f));
                break;
            case SongEnum.gameplay_one:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.24f));
                break;
            case SongEnum.gameplay_two:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.25f));
                break;
            case SongEnum.gameplay_three:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.25f));
                break;
            case SongEnum.gameplay_four:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.25f));
                break;
            case SongEnum.endGame:
                SetSamplesPerChannelPerBeat((int)(adjustedSampleRate * 0.25f));
                break;
        }

        // Applies the rhythm multiplier and intensity for in-game songs. Outside a running game
        // this returns without changing anything.
        OnRhythmChanged();

        beatBox.PlaySong(song);
        bassMachine.PlaySong(song);
        melody.PlaySong(song);
        chordLordFifth.PlaySong(song);

        // A countdown of zero makes the first rendered buffer step the new song at its first
        // sample.
        samplesPerChannelUntilStep = 0;
        songStopped = false;
        paused = false;
    }

    /// <summary>
    /// Setting songStopped keeps audio paused even if OnApplicationPause later reports a resume.
    /// </summary>
    public void StopSong()
    {
        songStopped = true;
        paused = true;
    }

    /// <summary>
    /// Field initializers run before Awake and Start, so the delay exists when Start calls
    /// SetSampleRate.
    /// </summary>
    BeatBox beatBox = new BeatBox();
    FilteredDelay delay = new FilteredDelay();
}
