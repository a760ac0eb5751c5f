using System;
using System.Collections.Generic;
using GameStates;
using UnityEngine;
using Xunit;

// The procedural music as the game plays it: a Synthedestroyer (with the Metronome it reads)
// rendered by the player's audio pump, one mixed buffer per frame.
public class MusicTests : IDisposable
{
    readonly Synthedestroyer synth;

    public MusicTests()
    {
        Player.Reset();
        GameObject go = new GameObject("Music");
        go.AddComponent<Metronome>();
        synth = go.AddComponent<Synthedestroyer>();
        Player.Frame();
    }

    public void Dispose()
    {
        Player.Reset();
    }

    static float[] Render(int frames)
    {
        List<float> all = new List<float>();
        Action<float[], int> take = (data, channels) => all.AddRange(data);
        Player.AudioMixed += take;
        Player.Frames(frames);
        Player.AudioMixed -= take;
        return all.ToArray();
    }

    static float Rms(float[] samples)
    {
        double sum = 0;
        foreach (float s in samples)
        {
            sum += s * s;
        }
        return (float)Math.Sqrt(sum / samples.Length);
    }

    /// <summary>
    /// Level of the changes from one frame to the next in each channel: the hats and shaker.
    /// </summary>
    static float Treble(float[] samples)
    {
        float[] steps = new float[samples.Length - 2];
        for (int i = 0; i < steps.Length; i++)
        {
            steps[i] = samples[i + 2] - samples[i];
        }
        return Rms(steps);
    }

    [Fact]
    public void PlaySongRendersMusicThatChangesWithTheSong()
    {
        synth.PlaySong(Synthedestroyer.SongEnum.title);
        float[] title = Render(120);
        synth.PlaySong(Synthedestroyer.SongEnum.gameplay_four);
        float[] gameplay = Render(120);

        Assert.True(Rms(title) > 0.01f);
        Assert.True(Rms(gameplay) > 0.01f);
        float[] difference = new float[title.Length];
        for (int i = 0; i < title.Length; i++)
        {
            difference[i] = title[i] - gameplay[i];
        }
        Assert.True(Rms(difference) > 0.01f);
    }

    [Fact]
    public void MusicIsSilentUntilPlayedAfterStopSongAndWhilePaused()
    {
        Assert.All(Render(10), s => Assert.Equal(0f, s));

        synth.PlaySong(Synthedestroyer.SongEnum.gameplay_one);
        Render(30);
        synth.StopSong();
        Assert.All(Render(10), s => Assert.Equal(0f, s));

        synth.PlaySong(Synthedestroyer.SongEnum.gameplay_one);
        synth.gameObject.SendMessage("OnApplicationPause", true);
        Assert.All(Render(10), s => Assert.Equal(0f, s));
    }

    [Fact]
    public void RaisedIntensityAddsTheHats()
    {
        ChordLord.AssignIntensity(0, 1);
        synth.PlaySong(Synthedestroyer.SongEnum.gameplay_two);
        float calm = Treble(Render(240));
        ChordLord.AssignIntensity(4, 7);
        float busy = Treble(Render(240));

        Assert.True(busy > calm * 2f);
    }

    [Fact]
    public void PlayWhileTickingRestartsTheTicksAtOnePace()
    {
        Metronome metronome = synth.GetComponent<Metronome>();
        metronome.pauseWhenOutOfGame = false;
        metronome.Play();
        Player.RunFor(1f);
        metronome.Play();
        Player.RunFor(2f);
        Assert.InRange(metronome.Ticks, 7, 8);   // a tick each 0.25 s
    }

    [Fact]
    public void MusicStaysSilentWhenTheAppResumesWithNoSongPlaying()
    {
        synth.gameObject.SendMessage("OnApplicationPause", false);
        Assert.All(Render(10), s => Assert.Equal(0f, s));

        synth.PlaySong(Synthedestroyer.SongEnum.gameplay_one);
        Render(30);
        synth.StopSong();
        synth.gameObject.SendMessage("OnApplicationPause", true);
        synth.gameObject.SendMessage("OnApplicationPause", false);
        Assert.All(Render(10), s => Assert.Equal(0f, s));
    }

    [Fact]
    public void ASpeedToggleEnabledBeforeItsStartMakesItsBeat()
    {
        int errors = Debug.ErrorCount;
        GameObject go = new GameObject("Speed", typeof(UnityEngine.UI.Toggle));
        SpeedToggle toggle = go.AddComponent<SpeedToggle>();   // enabled before its Start fetches the toggle
        Player.Frame();
        GameStateManager.UnregisterOnGameStateChangeCallback(toggle.OnGameStateChanged);
        Assert.Equal(errors, Debug.ErrorCount);
    }

    // A beat made with a tempo of its own keeps it in a level that runs slower (SpeedLow: Minim).
    [Fact]
    public void ABeatOfItsOwnTempoKeepsItWhileTheLevelRunsSlower()
    {
        Player.Reset();
        GameHost.Program.Start(System.IO.Directory.CreateTempSubdirectory("music-test").FullName);
        Run("wait 8", "press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 1");
        Assert.Equal(Metronome.Rhythm.Minim, GameStateManager.GetTicker().GlobalRhythm);
        int beats = 0;
        Metronome.Beat beat = new Metronome.Beat("Semiquavers", Metronome.Rhythm.Semiquaver);
        beat.OnBeat = m => beats++;
        beat.RegisterWithMetronome();
        Player.RunFor(2f);
        Assert.InRange(beats, 7, 8);   // a beat each tick of 0.25 s
    }

    // A side panel of four bands over 100 (Semiquaver, Quaver, Minim and Halt: the count its band
    // maths is made for, beside three speed buttons): the speed choice flashes and ends, the keys
    // set their rhythms, and a counter held up to its top runs at full speed.
    [Fact]
    public void FourSpeedBandsTakeTheKeysAndAFullPanelRunsAtFullSpeed()
    {
        Player.Reset();
        GameHost.Program.Start(System.IO.Directory.CreateTempSubdirectory("music-test").FullName);
        Run("wait 8");
        SidePanel panel = UnityEngine.Object.FindObjectOfType<SidePanel>();
        panel.maxSidePanel = 100;
        panel.buttonsForTinting = new List<UnityEngine.UI.Image>(panel.buttonsForTinting) { new GameObject("Halt").AddComponent<UnityEngine.UI.Image>() }.ToArray();
        int errors = Debug.ErrorCount;
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 1");
        Assert.True(GameStateManager.IsInGameRunning());
        Assert.Equal(errors, Debug.ErrorCount);

        Run("key SpeedLow", "wait 2");
        Assert.Equal(Metronome.Rhythm.Minim, GameStateManager.GetTicker().GlobalRhythm);
        Run("key SpeedMed", "wait 2");
        Assert.Equal(Metronome.Rhythm.Quaver, GameStateManager.GetTicker().GlobalRhythm);
        Run("key SpeedHigh", "wait 2");
        Assert.Equal(Metronome.Rhythm.Semiquaver, GameStateManager.GetTicker().GlobalRhythm);
        Run("hold SpeedUp 4", "wait 1");
        Assert.Equal(Metronome.Rhythm.Semiquaver, GameStateManager.GetTicker().GlobalRhythm);
    }

    static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            GameHost.Commands.Run(command, System.IO.TextWriter.Null);
        }
    }
}
