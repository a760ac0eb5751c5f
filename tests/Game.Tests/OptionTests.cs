using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameHost;
using GameStates;
using UnityEngine;
using Xunit;

// The game started with the scene's options as the README runs them: the debug title menu and level
// select (--start), the first run, trailer mode and click-to-toss.
public class OptionTests : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly string saves = Directory.CreateTempSubdirectory("option-test").FullName;

    public OptionTests() { Player.Reset(); }

    public void Dispose() { Player.Reset(); }

    void Start(params string[] options)
    {
        UnityEngine.Random.InitState(1);
        Program.Start(saves, options);
        Run("wait 8");
    }

    void Run(params string[] commands)
    {
        foreach (string command in commands) Assert.True(Commands.Run(command, output), command);
    }

    static string State { get { return Scenes.StateName() + " / " + Scenes.OverlayNames(); } }

    // Runs the game a second at a time while the state is the one given, for at most that long.
    void RunWhile(string state, int seconds, Action each = null)
    {
        for (int i = 0; i < seconds && State == state; i++)
        {
            each?.Invoke();
            Run("wait 1");
        }
    }

    // The command line as the README gives it: the same seed plays the same session again, and the
    // session's music is written as a WAV file.
    [Fact]
    public void TheCommandLineRepeatsASeededSessionAndWritesItsMusic()
    {
        string wav = Path.Combine(saves, "music.wav");
        string Session()
        {
            TextReader wasIn = Console.In;
            TextWriter wasOut = Console.Out, console = new StringWriter();
            Console.SetIn(new StringReader("wait 8\npress Calendar\nwait 3\npress Week1Day1\nwait 3\npress Continue\nwait 3\nkey SpeedMed\nwait 10\nlook\nquit\n"));
            Console.SetOut(console);
            Player.Reset();
            Assert.Equal(0, Program.Main(new[] { "--data", saves, "--seed", "1", "--wav", wav }));
            Console.SetIn(wasIn);
            Console.SetOut(wasOut);
            return string.Join("\n", console.ToString().Split('\n').Where(l => !l.StartsWith("[")));
        }

        string first = Session();
        Assert.Contains("widgets: A0_", first);
        Assert.Equal(first, Session());
        byte[] music = File.ReadAllBytes(wav);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(music, 0, 4));
        Assert.Contains(music.Skip(44), b => b != 0);
    }

    // The first start goes through the intro cutscene, which it unlocks, to week one's first level.
    [Fact]
    public void TheDebugMenuStartsWeekOneThroughTheIntro()
    {
        Start("--start", "FEMain_DEBUG");
        Run("press StartGame", "wait 3");
        RunWhile("FECutscene / (none)", 20, () => Run("click 0 0", "wait 2"));
        Assert.Equal("IGBegin / OLInstruction", State);
        Assert.Equal("A0_Tomato", GameStateManager.Get().LevelID);
        Assert.True(GameStateManager.Get().saveData.IsCutsceneUnlocked(GameStateManager.UnlockedCutscenesEnum.Intro));
    }

    [Fact]
    public void ARowPickedInTheDebugLevelSelectIsPlayed()
    {
        Start("--debug", "--start", "FESelectLevel_DEBUG");
        Run("press Play", "wait 1");
        Assert.Equal("FESelectLevel_DEBUG / (none)", State);   // nothing picked yet
        Run("press B0_Pizza", "press Play", "wait 3");
        Assert.Equal("IGBegin / OLInstruction", State);
        Assert.Equal("B0_Pizza", GameStateManager.Get().LevelID);
    }

    // On a new save the level select plays the first run: the intro, the tutorial levels each to its
    // time-out, then the outro, after which the rows show.
    [Fact]
    public void TheFirstRunPlaysTheTutorialLevelsThenShowsTheLevelSelect()
    {
        Start("--start", "FESelectLevel_DEBUG");
        GameStateManager gsm = GameStateManager.Get();
        var levels = new List<string>();
        RunWhile("FESelectLevel_DEBUG / (none)", 10);
        for (int i = 0; i < 600 && State != "FESelectLevel_DEBUG / (none)"; i++)
        {
            if (State == "IGBegin / OLInstruction" && levels.LastOrDefault() != gsm.LevelID) levels.Add(gsm.LevelID);
            if (State == "IGBegin / OLInstruction") Run("press Continue");
            Run("wait 1");
        }
        Assert.Equal(new[] { "OOBE0", "OOBE1", "OOBE2", "Tutorial0", "Tutorial1", "Tutorial2" }, levels);
        Assert.Equal(1, PlayerPrefs.GetInt("OOBE", 0));
        Run("wait 5", "look");
        Assert.Contains("A0_Tomato: Levels/A0_Tomato - A0_Tomato", output.ToString());
    }

    static Widget[] Tomatoes() { return Commands.Active<Widget>().Where(w => w.WidgetName.StartsWith("A0_Red") || w.WidgetName == "A0_Green").ToArray(); }

    void PlayFirstDay()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow");
    }

    [Fact]
    public void InTrailerModeF1SpawnsATomato()
    {
        Start("--trailer");
        PlayFirstDay();
        int before = Tomatoes().Length;
        Run("key F1");
        Assert.Equal(before + 1, Tomatoes().Length);
    }

    // Quick clicks on a widget toss it off the screen; a click on a junction still turns it.
    [Fact]
    public void WithTossQuickClicksThrowAWidgetAwayAndAJunctionStillTurns()
    {
        Start("--toss");
        PlayFirstDay();
        Func<Widget, Vector2> middle = w => (Vector2)w.transform.position + new Vector2(0.5f, -0.5f);
        Widget tomato = null;
        for (int i = 0; i < 80 && tomato == null; i++)   // one on a plain belt, off the tiles
        {
            Run("wait 0.25");
            tomato = Tomatoes().FirstOrDefault(w => w.transform.position.x > 1f && !Physics2D.Raycast(middle(w), Vector2.zero, Mathf.Infinity, LayerMask.GetMask("Interactable")));
        }
        for (int i = 0; i < 4; i++) Run(FormattableString.Invariant($"click {middle(tomato).x} {middle(tomato).y}"));
        Assert.False(tomato.Motion.enabled);
        for (int i = 0; i < 100 && tomato.gameObject.activeInHierarchy; i++) Run("wait 0.1");
        Assert.False(tomato.gameObject.activeInHierarchy);

        Run("look", "click 4.5 2.5", "look");
        string[] junctions = output.ToString().Split('\n').Where(l => l.Contains("junctions:")).ToArray();
        Assert.Contains("(4.5 2.5) East", junctions[0]);
        Assert.DoesNotContain("(4.5 2.5) East", junctions[1]);
    }
}
