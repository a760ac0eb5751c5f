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

    // Red tomatoes go on to the ship terminal, the rest down to the trash: the player clicks the
    // junction in front of the terminal whenever the widget coming up needs the other way.
    [Fact]
    public void ALevelSortedAtItsJunctionEndsOnAWonResult()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedMed");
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
        while (State == "FECutscene / (none)" && pages.Count < 10)
        {
            string page = Object.FindObjectOfType<Cutscene.CutsceneManager>().CurrentPage.name;
            Assert.DoesNotContain(page, pages);
            pages.Add(page);
            Run("wait 1");
            Assert.Equal(page, Object.FindObjectOfType<Cutscene.CutsceneManager>().CurrentPage.name);
            Run("click 0 0", "wait 2");
        }
        Assert.True(pages.Count > 1);
        Assert.Equal("FECutsceneSelect / (none)", State);
    }

    // The pause screen's briefing comes and goes over it; Restart briefs the level anew, Quit goes to the hub.
    [Fact]
    public void ThePauseScreenShowsTheBriefingRestartsTheLevelAndQuits()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 5", "key Back", "wait 1");
        Assert.Equal("IGRunning / OLPaused", State);
        Run("press Instructions", "wait 3");
        Assert.Equal("IGRunning / OLPaused OLInstruction", State);
        Run("press Continue", "wait 3");
        Assert.Equal("IGRunning / OLPaused", State);

        Run("press Restart", "wait 4");
        Assert.Equal("IGBegin / OLInstruction", State);
        Run("press Continue", "wait 3", "key SpeedLow", "wait 1");
        Assert.Equal("IGRunning / (none)", State);
        Assert.True(GameStateManager.Get().TimeRemaining > 85f);

        Run("key Back", "wait 1", "press Quit", "wait 4");
        Assert.Equal("FEHub / (none)", State);
    }
}
