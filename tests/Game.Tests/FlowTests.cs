using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using GameHost;
using GameStates;
using UnityEngine;
using UnityEngine.UI;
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

    static T Child<T>(Transform parent, params Type[] more) where T : Component
    {
        var go = new GameObject(typeof(T).Name, new[] { typeof(RectTransform) }.Concat(more).Concat(new[] { typeof(T) }).ToArray());
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>();
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    [Fact]
    public void AStateChangeWaitsForTheOutroAndForTheOverlayToLeave()
    {
        GameStateManager gsm = new GameObject("GameStateManager").AddComponent<GameStateManager>();
        gsm.StartingState = "FEMain_DEBUG";
        FEMain_DEBUG title = Child<FEMain_DEBUG>(gsm.transform, typeof(Image));
        FECredits credits = Child<FECredits>(gsm.transform);
        credits.clipboard = Child<ClipboardStack>(credits.transform);
        credits.continueBtn = Child<TransformSlider>(credits.transform);
        OLSettings settings = Child<OLSettings>(gsm.transform);
        PauseScreen screen = Child<PauseScreen>(settings.transform);
        Set(screen, "panel", Child<CanvasGroup>(screen.transform));
        Set(settings, "screen", screen);

        Player.RunFor(1.5f);
        Assert.Equal(GameState.Status.RUNNING, title.CurrentStatus);
        title.OnSettingsPressed();
        Assert.Equal("OLSettings".GetHashCode(), gsm.PeekOverlay());
        gsm.GotoState("FECredits", "FEMain_DEBUG");
        Assert.Equal("FECredits".GetHashCode(), gsm.GetPendingStateHash());
        Player.RunFor(1.5f);
        Assert.Equal(GameState.Status.FINISHED, title.CurrentStatus);
        Assert.False(credits.gameObject.activeSelf);   // the settings are still up

        settings.OnExitMenuClicked();
        Assert.Equal(1, gsm.GetOverlayCount());        // until its fade is over
        Player.RunFor(0.5f);
        Assert.False(gsm.HasOverlay());
        Assert.False(settings.gameObject.activeSelf);
        Assert.False(title.gameObject.activeSelf);
        Assert.True(credits.gameObject.activeSelf);

        Player.RunFor(2.5f);
        credits.clipboard.Swipe();                     // the last page goes back to the caller
        Player.RunFor(4f);
        Assert.Equal(GameState.Status.RUNNING, title.CurrentStatus);
        Assert.False(credits.gameObject.activeSelf);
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
            variables.Add("Scores", new float[20]);
            variables.Add("Attempts", new int[20]);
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
}
