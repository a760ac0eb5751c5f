using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameHost;
using GameStates;
using UnityEngine;
using Xunit;

// The game started through the host's own scenes and played with the player's commands.
public class HostTests : System.IDisposable
{
    readonly StringWriter output = new StringWriter();

    // The splash plays, then the hub is up.
    public HostTests()
    {
        Player.Reset();
        UnityEngine.Random.InitState(1);
        Program.Start(Directory.CreateTempSubdirectory("host-test").FullName);
        Run("wait 8");
    }

    public void Dispose() { Player.Reset(); }

    void Run(params string[] commands)
    {
        foreach (string command in commands) Assert.True(Commands.Run(command, output), command);
    }

    static string State { get { return Scenes.StateName() + " / " + Scenes.OverlayNames(); } }

    [Fact]
    public void TheHubLeadsToTheCalendarWhoseFirstDayStartsWeekOnesFirstLevel()
    {
        Assert.Equal("FEHub / (none)", State);
        Run("press Calendar", "wait 3");
        Assert.Equal("FECalendar / (none)", State);
        Run("press Week1Day1", "wait 3");
        Assert.Equal("IGBegin / OLInstruction", State);
        Assert.Equal("A0_Tomato", GameStateManager.Get().LevelID);
        Assert.Equal("logo_hf", Object.FindObjectOfType<OLInstruction>().corpLogo.sprite.name);   // the briefing's company
    }

    // Red tomatoes go on to the ship terminal, the rest down to the trash: the player clicks the
    // junction in front of the terminal whenever the widget coming up needs the other way.
    [Fact]
    public void ALevelSortedAtItsJunctionEndsOnAWonResult()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow");
        LogicCell junction = LevelBuilder.Get().GetCell(13, 4), before = LevelBuilder.Get().GetCell(12, 4);
        while (State == "IGRunning / (none)")
        {
            Widget next = Object.FindObjectsOfType<Widget>().FirstOrDefault(w => LevelBuilder.Get().GetCellAtPos(w.transform.position) == before);
            if (next != null && (next.WidgetName == "A0_Red-Tomato") != (junction.Direction == LogicCell.DirectionEnum.East)) Run("click 13.5 6.5");
            Run("wait 0.25");
        }
        Run("wait 8", "look");
        Assert.Equal("IGResults / (none)", State);
        Assert.Contains("Continue: Next", output.ToString());
        Assert.Contains("flaps/displayShippables0: 08/05", output.ToString());
        Assert.Equal(1, GameStateManager.Get().saveData.LevelProg);
    }

    // Each page waits for a click once its item has come in; after the last one the gallery is back.
    [Fact]
    public void AGalleryCutsceneShowsItsPagesInTurnAndReturnsToTheGallery()
    {
        GameStateManager.Get().saveData.UnlockCutscene(GameStateManager.UnlockedCutscenesEnum.Intro);
        Run("press Cutscenes", "wait 2", "press Intro", "wait 3");
        var pages = new List<string>();
        while (State == "FECutscene / (none)" && pages.Count < 5)
        {
            pages.Add(Object.FindObjectOfType<Cutscene.CutsceneManager>().CurrentPage.name);
            Run("click 0 0", "wait 3");
        }
        Assert.Equal(new[] { "page0(Clone)", "page1(Clone)", "page2(Clone)" }, pages);
        Assert.Equal("FECutsceneSelect / (none)", State);
    }

    // A page waiting for its click shows the tip after a while; the skip button must be held 1.5 s.
    [Fact]
    public void ACutsceneTipsToClickAndEndsWhenItsSkipButtonIsHeldLongEnough()
    {
        GameStateManager.Get().saveData.UnlockCutscene(GameStateManager.UnlockedCutscenesEnum.Intro);
        Run("press Cutscenes", "wait 2", "press Intro", "wait 12", "look");
        Assert.Contains("ClickContinueTip: Click to continue", output.ToString());
        Run("hold Skip 1", "wait 1");
        Assert.Equal("FECutscene / (none)", State);
        Run("hold Skip 1.5", "wait 1");
        Assert.Equal("FECutsceneSelect / (none)", State);
    }

    // The gallery's bouncing logo hits a corner, and the settings' achievements show it done.
    [Fact]
    public void TheGalleryLogoHitsACornerAndTheSettingsShowTheAchievements()
    {
        SocialManager.AchievementInfo corner = GameStateManager.Get().social.GetAchievement(SocialManager.AchievementEnum.DVDCorner);
        Run("press Cutscenes");
        for (int i = 0; i < 30 && !corner.IsUnlocked(); i++) Run("wait 1");
        Run("press MainMenu", "wait 2", "press Settings", "wait 1", "look");
        Assert.Contains("DVDCorner done, EmployeeOfTheMonth 0/20, Persistent, YaBlewIt hidden,", output.ToString());
    }

    // Holding the side panel's speed-up button raises the belts' rhythm five times as fast.
    [Fact]
    public void HoldingTheSpeedUpButtonQuickensTheRhythm()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 1", "key SpeedLow", "wait 2");
        Assert.Equal(Metronome.Rhythm.Minim, GameStateManager.GetTicker().GlobalRhythm);
        Run("hold SpeedUp 25");                        // unheld, a band takes a hundred beats
        Assert.NotEqual(Metronome.Rhythm.Minim, GameStateManager.GetTicker().GlobalRhythm);
    }

    [Fact]
    public void PauseSettingsCreditsAndInstructionsOpenAndClose()
    {
        Run("press Settings", "wait 1");
        Assert.Equal("FEHub / OLSettings", State);
        Run("press Close", "wait 1");
        Assert.Equal("FEHub / (none)", State);
        Run("press Settings", "wait 1", "press Credits", "wait 4");
        Assert.Equal("FECredits / (none)", State);
        TextWriter was = System.Console.Out, console = new StringWriter();
        System.Console.SetOut(console);
        Run("press Link", "press Continue", "wait 1", "press Continue", "wait 1");
        System.Console.SetOut(was);
        Assert.Contains("[OpenURL] http", console.ToString());
        Assert.Equal("FECredits / (none)", State);     // one page a swipe; the last goes back
        Run("press Continue", "wait 4");
        Assert.Equal("FEHub / (none)", State);

        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "key Back", "wait 1");
        Assert.Equal("IGRunning / OLPaused", State);
        Run("press Instructions", "wait 3");
        Assert.Equal("IGRunning / OLPaused OLInstruction", State);
        Run("press Continue", "wait 3", "press Resume", "wait 2");
        Assert.Equal("IGRunning / (none)", State);
        Assert.True(GameStateManager.IsInGameRunning());
    }
}
