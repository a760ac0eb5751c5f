using UnityEngine;
using System;

/// <summary>
/// One voice of the music synth: an oscillator of the sound's wavetable, shaped, filtered by a
/// state-variable filter and scaled by an envelope. The envelope rises by attack per sample, falls
/// by the decay factor until it drops under the sustain level, then fades by the release factor
/// and frees the voice, so every note ends by itself. Rates are tuned for a tone rate of 1 (24000
/// Hz with a 0.25 s beat) and divided by the tone rate, so longer steps give longer notes. Runs on
/// the audio thread: no engine calls, no allocation.
/// </summary>
public class SynthVoice
{
    public enum Wavetable { saw, square, triangle, sin, noise }

    enum Stage { off, attack, decay, release }

    const float SILENCE = 0.0001f;

    static int sampleRate = 24000;
    /// <summary>
    /// Cutoffs are tuned at 24000 Hz; this keeps them at the same frequency at other rates.
    /// </summary>
    static float cutoffScale = 1f;

    SoundDefinition sound;
    Stage stage = Stage.off;
    float envelope;
    float phase, phaseStep;
    float arpeggioPhase;
    int arpeggioIndex;
    float vibratoPhase;
    float low, band;
    uint noiseState = 0x9e3779b9;

    public static void SetSampleRate(int rate)
    {
        sampleRate = rate > 0 ? rate : 24000;
        cutoffScale = 24000f / sampleRate;
    }

    /// <summary>
    /// The sound's priority, scaled by the envelope once the attack is over, so fading notes are
    /// stolen first. A free voice gives 0.
    /// </summary>
    public int PriorityWithEnveope()
    {
        switch (stage)
        {
            case Stage.off:
                return 0;
            case Stage.attack:
                return sound.priority;
            default:
                return (int)(sound.priority * envelope);
        }
    }

    /// <summary>
    /// Starts the sound from the current envelope level, so a stolen voice does not click.
    /// </summary>
    public void PlaySound(SoundDefinition sound)
    {
        this.sound = sound;
        stage = Stage.attack;
        arpeggioPhase = 0;
        arpeggioIndex = 0;
        vibratoPhase = 0;
        phaseStep = NoteStep(sound.note);
    }

    /// <summary>
    /// Adds the voice into a mono buffer from start to end (exclusive), at the mean of both volumes.
    /// </summary>
    public void CalculateMono(float[] samples, int start, int end, float toneRate)
    {
        if (stage == Stage.off)
        {
            return;
        }
        float volume = (sound.volumeLeft + sound.volumeRight) * 0.5f;
        for (int i = start; i < end && stage != Stage.off; i++)
        {
            samples[i] += NextSample(toneRate) * volume;
        }
    }

    /// <summary>
    /// Adds the voice into an interleaved buffer; start and end count interleaved samples. The
    /// left volume goes to channel 0 and the right to channel 1; further channels get nothing.
    /// </summary>
    public void CalculateStereo(float[] samples, int channels, int start, int end, float toneRate)
    {
        if (stage == Stage.off)
        {
            return;
        }
        for (int i = start; i + channels <= end && stage != Stage.off; i += channels)
        {
            float output = NextSample(toneRate);
            samples[i] += output * sound.volumeLeft;
            if (channels > 1)
            {
                samples[i + 1] += output * sound.volumeRight;
            }
        }
    }

    static float NoteStep(int note)
    {
        // MIDI numbering: note 69 is 440 Hz. The step is in cycles per sample.
        return 440f * MathF.Pow(2f, (note - 69) / 12f) / sampleRate;
    }

    float NextSample(float toneRate)
    {
        // Arpeggio: steps through the note and its three offsets, in semitones.
        if (sound.arpeggioRate > 0)
        {
            arpeggioPhase += sound.arpeggioRate / toneRate;
            int index = (int)arpeggioPhase & 3;
            if (index != arpeggioIndex)
            {
                arpeggioIndex = index;
                int offset = index == 1 ? sound.arpeggio_1 : index == 2 ? sound.arpeggio_2 : index == 3 ? sound.arpeggio_3 : 0;
                phaseStep = NoteStep(sound.note + offset);
            }
        }

        // Vibrato depth is added to the step, in cycles per sample.
        vibratoPhase += sound.vibratoRate / toneRate;
        vibratoPhase -= MathF.Floor(vibratoPhase);
        phase += phaseStep + sound.vibratoDepth * MathF.Sin(vibratoPhase * 2f * MathF.PI);
        phase -= MathF.Floor(phase);

        float x;
        switch (sound.wavetable)
        {
            case Wavetable.saw:
                x = 2f * phase - 1f;
                break;
            case Wavetable.square:
                x = phase < 0.5f ? 1f : -1f;
                break;
            case Wavetable.triangle:
                x = 4f * MathF.Abs(phase - 0.5f) - 1f;
                break;
            case Wavetable.noise:
                noiseState ^= noiseState << 13;
                noiseState ^= noiseState >> 17;
                noiseState ^= noiseState << 5;
                x = noiseState * (2f / uint.MaxValue) - 1f;
                break;
            case Wavetable.sin:
            default:
                x = MathF.Sin(phase * 2f * MathF.PI);
                break;
        }

        // Waveshaper: a soft saturation, stronger as the amount grows.
        x = x * (1f + sound.waveshaper) / (1f + sound.waveshaper * MathF.Abs(x));

        // State-variable filter; the envelope opens the cutoff by envelopeFilter.
        float cutoff = sound.cutoff * (1f - sound.envelopeFilter + sound.envelopeFilter * envelope);
        float f = MathF.Min(cutoff * cutoff * cutoffScale, 0.9f);
        float q = 2f * (1f - sound.resonance);
        low += f * band + Synthedestroyer.ANTIDENORMAL;
        float high = x - low - q * band;
        band += f * high;
        float y = sound.lowpass * low + sound.bandpass * band + sound.hipass * high + sound.clean * x;

        switch (stage)
        {
            case Stage.attack:
                envelope += sound.attack / toneRate;
                if (envelope >= 1f)
                {
                    envelope = 1f;
                    stage = Stage.decay;
                }
                break;
            case Stage.decay:
                envelope -= envelope * sound.decay / toneRate;
                if (envelope < sound.sustain)
                {
                    stage = Stage.release;
                }
                break;
            case Stage.release:
                envelope -= envelope * sound.release / toneRate;
                if (envelope < SILENCE)
                {
                    envelope = 0;
                    low = band = 0;
                    stage = Stage.off;
                }
                break;
        }

        return y * envelope;
    }
}
