using UnityEngine;
using System;

/// <summary>
/// Echo for the music: each channel runs through a delay line whose output is low-passed, added to
/// the dry signal and fed back into the line, so each repeat is quieter and duller than the last.
/// The line is allocated in SetSampleRate; the Process calls run on the audio thread and only
/// touch these fields. Up to two channels are delayed; further channels pass dry.
/// </summary>
public class FilteredDelay
{
    public float delaySeconds = 0.36f;
    public float feedback = 0.4f;
    public float wet = 0.3f;
    /// <summary>
    /// One-pole low-pass coefficient for the echoes: 1 passes them unfiltered, smaller is duller.
    /// </summary>
    public float damping = 0.3f;

    float[] line = new float[2];
    int length = 1;
    int position;
    float[] filtered = new float[2];

    public void SetSampleRate(int rate)
    {
        length = Math.Max(1, (int)(rate * delaySeconds));
        line = new float[length * 2];
        position = 0;
        filtered[0] = filtered[1] = 0;
    }

    public void ProcessBufferMono(float[] samples, int count)
    {
        for (int i = 0; i < count; i++)
        {
            samples[i] = Process(samples[i], 0);
            Advance();
        }
    }

    /// <summary>
    /// Count is in interleaved samples.
    /// </summary>
    public void ProcessBuffer(float[] samples, int channels, int count)
    {
        for (int i = 0; i + channels <= count; i += channels)
        {
            for (int c = 0; c < channels && c < 2; c++)
            {
                samples[i + c] = Process(samples[i + c], c);
            }
            Advance();
        }
    }

    float Process(float input, int channel)
    {
        int index = position * 2 + channel;
        filtered[channel] += (line[index] - filtered[channel]) * damping + Synthedestroyer.ANTIDENORMAL;
        line[index] = input + filtered[channel] * feedback;
        return input + filtered[channel] * wet;
    }

    void Advance()
    {
        if (++position >= length)
        {
            position = 0;
        }
    }
}
