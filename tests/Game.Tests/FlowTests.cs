using System;
using System.Collections;
using System.IO;
using System.Linq;
using GameHost;
using GameStates;
using UnityEngine;
using Xunit;

// The game's flow: the state machine and its overlays, the save file, a level's progression and
// its replay.
public class FlowTests : IDisposable
{
    readonly StringWriter output = new StringWriter();

    public FlowTests()
    {
        Player.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("flow-test").FullName;
    }

    public void Dispose() { Player.Reset(); }

    // The debug title menu (--start), its settings overlay, and a change to the credits asked for meanwhile.
    [Fact]
    public void AStateChangeWaitsForTheOutroAndForTheOverlayToLeave()
    {
        Program.Start(Application.persistentDataPath, "--start", "FEMain_DEBUG");
        Run("wait 8", "press Settings");
        GameStateManager gsm = GameStateManager.Get();
        FEMain_DEBUG title = gsm.GetComponentInChildren<FEMain_DEBUG>();
        FECredits credits = gsm.GetComponentInChildren<FECredits>(true);
        Assert.Equal("FEMain_DEBUG / OLSettings", State);
        gsm.GotoState("FECredits", "FEMain_DEBUG");
        Assert.Equal("FECredits".GetHashCode(), gsm.GetPendingStateHash());
        Run("wait 1.5");
        Assert.Equal(GameState.Status.FINISHED, title.CurrentStatus);
        Assert.False(credits.gameObject.activeSelf);   // the settings are still up

        Run("press Close");
        Assert.Equal(1, gsm.GetOverlayCount());        // until its fade is over
        Run("wait 0.5");
        Assert.Equal("FECredits / (none)", State);
        Assert.False(title.gameObject.activeSelf);

        TextWriter was = System.Console.Out, console = new StringWriter();
        System.Console.SetOut(console);
        Run("wait 2.5", "press Link", "press Continue", "wait 1", "press Continue", "wait 1");
        System.Console.SetOut(was);
        Assert.Contains("[OpenURL] http", console.ToString());
        Assert.Equal("FECredits / (none)", State);     // one page a swipe
        Run("press Continue", "wait 4");               // the last page goes back to the caller
        Assert.Equal("FEMain_DEBUG / (none)", State);
        Assert.Equal(GameState.Status.RUNNING, title.CurrentStatus);
    }

    // The save format before arms were kept, as an older game wrote it.
    class SaveV01 : SaveData
    {
        public override int Version { get { return SaveDataV01.VERSION; } }
        public override uint ChecksumID { get { return SaveDataV00.Checksum(SaveDataV01.Keys); } }
        public override string Filename { get { return "SaveData"; } }
        protected override void BuildFromOldVersion(ref Hashtable oldVariables) { }
        protected override void Construct()
        {
            base.Construct();
            variables.Add("LevelProg", 12);
            variables.Add("Cutscenes", 7);
            variables.Add("Scores", new float[SaveDataV00.NUM_LEVELS]);
            variables.Add("Attempts", new int[SaveDataV00.NUM_LEVELS]);
        }
    }

    [Fact]
    public void TheSaveKeepsProgressAndAnOlderSaveIsUpgraded()
    {
        SaveDataV02 save = new SaveDataV02();
        save.Load();
        save.SetLevelProgression("A2_YYYDrink");
        save.SetLevelProgression("A0_Tomato");         // an earlier level never moves it back
        save.UnlockCutscene(GameStateManager.UnlockedCutscenesEnum.Week1);
        save.IncrementLevelAttempts("A2_YYYDrink");
        save.Save();

        SaveDataV02 loaded = new SaveDataV02();
        loaded.Load();
        Assert.Equal(3, loaded.LevelProg);
        Assert.True(loaded.IsCutsceneUnlocked(GameStateManager.UnlockedCutscenesEnum.Week1));
        Assert.False(loaded.IsCutsceneUnlocked(GameStateManager.UnlockedCutscenesEnum.Intro));
        Assert.Equal(1, loaded.GetLevelAttempts("A2_YYYDrink"));

        new SaveV01().Save();
        loaded.Load();
        Assert.Equal(12, loaded.LevelProg);
        Assert.True(loaded.IsCutsceneUnlocked(GameStateManager.UnlockedCutscenesEnum.Week2));
        Assert.Equal(0, loaded.GetLevelAttempts("A2_YYYDrink"));
    }

    // ---- a level as the game plays it, in the host's scenes ----

    void Run(params string[] commands)
    {
        foreach (string command in commands) Commands.Run(command, output);
    }

    static string State { get { return Scenes.StateName() + " / " + Scenes.OverlayNames(); } }

    // From the hub to the first day of week one, past its briefing and the speed choice.
    GameStateManager PlayFirstDay(string speed = "SpeedLow")
    {
        Program.Start(Application.persistentDataPath);
        Run("wait 8", "press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key " + speed, "wait 1");
        Assert.Equal("IGRunning / (none)", State);
        return GameStateManager.Get();
    }

    static void Ship(GameStateManager gsm, int count)
    {
        Terminal terminal = gsm.GetShippable(0);
        for (int i = 0; i < count; i++) IGResults.AddWidgetToEOGRecord(i, terminal.target, TerminalEntity.ActionEnum.Ship, terminal);
    }

    // Everything trashed (the junction before the terminal turned South) until the time runs out
    // loses the level.
    [Fact]
    public void ALostLevelGoesBackToItsDayAndAWonOneOpensTheNext()
    {
        GameStateManager gsm = PlayFirstDay();
        Run("click 13.5 6.5", "wait 80");
        Assert.Equal("IGRunning / (none)", State);
        Run("wait 15");
        Assert.Equal("IGResults / (none)", State);
        Assert.Equal(0f, gsm.TimeRemaining);
        Run("wait 20", "press Continue", "wait 3");
        Assert.Equal("FECalendar / (none)", State);
        Assert.Equal(0, gsm.saveData.LevelProg);
        Assert.Equal(1, gsm.saveData.GetLevelAttempts("A0_Tomato"));

        Run("press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 1");
        Ship(gsm, gsm.GetShippable(0).quota);
        gsm.ForceGameEnd();
        Run("wait 3", "press Continue", "wait 1");     // not there while the crates are counted
        Assert.Equal("IGResults / (none)", State);
        Run("wait 20", "press Continue", "wait 3");
        Assert.Equal("IGBegin / OLInstruction", State);
        Assert.Equal("A1_Cereal", gsm.LevelID);
        Assert.Equal(1, gsm.saveData.LevelProg);
        Assert.Equal(0, gsm.saveData.GetLevelAttempts("A0_Tomato"));
    }

    // The week's last day won: its cutscene plays and week two's playlist starts.
    [Fact]
    public void WinningAWeeksLastDayPlaysItsCutsceneThenStartsTheNextWeek()
    {
        Program.Start(Application.persistentDataPath);
        Run("wait 8");
        GameStateManager gsm = GameStateManager.Get();
        gsm.saveData.SetLevelProgression("A3_Doughnuts");
        Run("press Calendar", "wait 3", "press Week1Day5", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 1");
        Assert.Equal("A4_Bread", gsm.LevelID);
        Ship(gsm, gsm.GetShippable(0).quota);
        gsm.ForceGameEnd();
        Run("wait 20", "press Continue", "wait 3");
        Assert.Equal("FECutscene / (none)", State);
        for (int i = 0; i < 10 && State == "FECutscene / (none)"; i++) Run("click 0 0", "wait 3");
        Assert.Equal("IGBegin / OLInstruction", State);
        Assert.Equal("B0_Pizza", gsm.LevelID);
        Assert.True(gsm.saveData.IsCutsceneUnlocked(GameStateManager.UnlockedCutscenesEnum.Week1));
        Assert.Equal(5, gsm.saveData.LevelProg);
    }

    // The speed pressed before play is the one the level runs at; the first-run levels, which have
    // no speed choice, run at their level's start speed (0.5: Minim).
    [Fact]
    public void ALevelRunsAtTheSpeedChosenBeforePlayOrElseAtItsStartSpeed()
    {
        GameStateManager gsm = PlayFirstDay("SpeedHigh");
        Assert.Equal(Metronome.Rhythm.Semiquaver, GameStateManager.GetTicker().GlobalRhythm);

        gsm.StartOOBE();
        Run("wait 4", "press Continue", "wait 3");
        Assert.Equal("IGRunning / (none)", State);
        Assert.Equal(Metronome.Rhythm.Minim, GameStateManager.GetTicker().GlobalRhythm);
    }

    // Each level's results count a day worked, kept at once, so it outlasts the run it was made in.
    [Fact]
    public void AchievementProgressIsKeptAcrossRuns()
    {
        for (int run = 0; run < 2; run++)
        {
            Player.Reset();
            PlayFirstDay().ForceGameEnd();
            Run("wait 20", "press Continue", "wait 3");
        }
        Player.Reset();
        Program.Start(Application.persistentDataPath);
        Run("wait 8");
        Assert.Equal(2, GameStateManager.Get().social.GetAchievement(SocialManager.AchievementEnum.HardWorking).GetProgressCount());
    }

    [Fact]
    public void APlayedLevelIsRecordedAndPlaysBackToTheSameEnd()
    {
        GameStateManager gsm = PlayFirstDay();
        Run("wait 4");
        float ended = gsm.TimeExhausted;
        gsm.ForceGameEnd();
        Run("wait 20");

        Replay replay = Replay.LoadReplay(Directory.GetFiles(ReplayManager.SavePath).Single());
        var events = replay.GetEventKeys();
        Assert.Equal(2, events.Count);
        Assert.Equal(Replay.GameEvent.SetMinim, replay.PopEvent(events[0]));
        Assert.Equal(Replay.GameEvent.ForceEOG, replay.PopEvent(events[1]));

        Run("replay", "press Restart", "wait 3", "press Continue", "wait 9");
        Assert.Equal("", output.ToString());
        Assert.Equal("IGResults / (none)", State);
        Assert.InRange(gsm.TimeExhausted, ended - 0.5f, ended + 0.5f);
    }

    // A shipped crate with no terminal is left out of the count; the crates after it still count.
    [Fact]
    public void ACrateWithoutATerminalDoesNotStopTheCount()
    {
        GameStateManager gsm = PlayFirstDay();
        IGResults.AddWidgetToEOGRecord(99, gsm.GetShippable(0).target, TerminalEntity.ActionEnum.Ship, null);
        Ship(gsm, gsm.GetShippable(0).quota);
        gsm.ForceGameEnd();
        Run("wait 20");
        Assert.True(IGResults.Get().DidIWin());
        Assert.Equal(1, gsm.saveData.LevelProg);
    }

    // Results with no shipping terminal 0 in the scene: a loss, whose sequence still runs to its end.
    [Fact]
    public void ResultsWithoutTerminalZeroStillFinish()
    {
        Program.Start(Application.persistentDataPath);
        Run("wait 8");
        GameStateManager.Get().GotoState("IGResults");
        Run("wait 20");
        Assert.Equal("IGResults / (none)", State);
        Assert.False(IGResults.Get().DidIWin());
        Assert.True(IGResults.Get().IsDoneSequence());
    }

    // The splash's text is white up to the attack, then fades out within a tenth of a second.
    [Fact]
    public void TheSplashTextFadesOutAfterTheAttack()
    {
        Program.Start(Application.persistentDataPath);
        SplashScreenDirector splash = UnityEngine.Object.FindObjectOfType<SplashScreenDirector>();
        Run("wait 1.5");
        Assert.Equal(1f, splash.textOverlap.color.a);
        Run("wait 0.5");
        Assert.Equal(0f, splash.textOverlap.color.a);
    }
}
