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
        Assert.NotEqual(0, GameStateManager.Get().saveData.Get<int>("ArmsSeen"));   // the won result's arms came out
    }

    // Week one's last level hangs two lamps above the factory: a click pushes a link of the chain,
    // and they light once the level's time runs into its last third.
    [Fact]
    public void TheLevelsLampsTakeAClickAndLightAsTheTimeRunsOut()
    {
        GameStateManager.Get().saveData.SetLevelProgression("A3_Doughnuts");
        Run("press Calendar", "wait 3", "press Week1Day5", "wait 3", "press Continue", "wait 3", "key SpeedLow", "look", "click 11.5 9.5");
        Assert.Contains("lamps: (3.5 9.5) dark, (11.5 9.5) dark", output.ToString());
        Assert.Contains(GameStateManager.Get().lamps[1].GetComponentsInChildren<Rigidbody>(), r => r.velocity != Vector3.zero);
        for (int i = 0; i < 200 && State == "IGRunning / (none)" && !GameStateManager.Get().lamps[1].IsLit; i++) Run("wait 0.5");
        Run("look");
        Assert.Contains("lamps: (3.5 9.5) lit, (11.5 9.5) lit", output.ToString());
    }

    // The window takes the shop world's place; its tint, its light and the sun go from day to night
    // with the level's time (the results ease it down to night).
    [Fact]
    public void TheWindowAndTheSunFollowTheLevelsTime()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 1");
        LitWindow window = Object.FindObjectOfType<LitWindow>();
        Vector3 noon = window.sun.GetSunPos();
        Assert.Equal(new Vector3(window.groceryBounds.pos.x, window.groceryBounds.pos.y, 0f), window.transform.position);
        Assert.Equal(window.daylightColor, window.tintables.color);
        for (int i = 0; i < 200 && State != "IGResults / (none)"; i++) Run("wait 0.5");
        Run("wait 3");
        Assert.Equal(window.nightColor, window.tintables.color);
        Assert.Equal(0f, window.lightMesh.GetComponent<MeshRenderer>().material.GetFloat("_Alpha"));
        Assert.True(window.sun.GetSunPos().y < noon.y - 5f);
    }

    [Fact]
    public void TheCalendarShowsTodaysDateAndTheSettingsTheVersionNumbers()
    {
        Run("press Calendar", "wait 3", "look");
        System.DateTime now = System.DateTime.Now;
        Assert.Contains(string.Format("  Year: {0:D2}\n  Month: {1:D2}\n  Day: {2:D2}", now.Year % 100, now.Month, now.Day), output.ToString().Replace("\r", ""));
        Run("key Back", "wait 3", "press Settings", "wait 1", "look");
        Assert.Contains("  Version: " + Application.version + "\n  SaveData: 2", output.ToString().Replace("\r", ""));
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
    public void ThePauseScreenShowsTheBriefingRestartsTheLevelAndQuits()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 5", "key Back", "wait 1");
        Assert.Equal("IGRunning / OLPaused", State);
        Run("press Instructions", "wait 3");
        Assert.Equal("IGRunning / OLPaused OLInstruction", State);
        Assert.Equal("logo_hf", Object.FindObjectOfType<OLInstruction>().corpLogo.sprite.name);   // the briefing's company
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

    // A page's item poses its sprite, its child: a rotation step turns it 30 degrees and a shake
    // step holds it 90 degrees further at three times its size (the shake moves from the sprite's
    // own pose, on top of the steps before it).
    [Fact]
    public void ACutscenesShakeStepHoldsItsSpritesAngleAndScale()
    {
        GameStateManager.Get().saveData.UnlockCutscene(GameStateManager.UnlockedCutscenesEnum.Intro);
        Transform item = Resources.Load<GameObject>("cutscene/intro/page0").transform.Find("Item");
        item.GetComponent<Cutscene.TransformCutsceneTween>().TransSteps = new[] {
            new Cutscene.TransformCutsceneTween.TransformCutsceneTweenStep { startRotation = 30f, endRotation = 30f, timeline = { isOneShot = true, end = 10000 } },
            new Cutscene.TransformCutsceneTween.TransformCutsceneTweenStep { startRotation = 90f, endRotation = 90f, startScale = new Vector2(3f, 3f), endScale = new Vector2(3f, 3f), isShake = true, timeline = { isOneShot = true, end = 10000 } } };
        Run("press Cutscenes", "wait 2", "press Intro", "wait 5");
        Transform sprite = Object.FindObjectOfType<Cutscene.CutsceneManager>().CurrentPage.transform.Find("Item/spriteRend");
        Assert.True(sprite.parent.GetComponent<Cutscene.TransformCutsceneTween>().Initialized);
        Assert.Equal(120f, sprite.localRotation.eulerAngles.z, 0.5f);
        Assert.Equal(3f, sprite.localScale.x, 0.1f);
    }

    // The gallery's logo left without its parent's rect takes it in Start: opening the gallery logs
    // no error, and the logo still bounces into a corner.
    [Fact]
    public void TheGalleryLogoWithoutItsParentRectSetOpensCleanlyAndHitsACorner()
    {
        GameStateManager.Get().GetComponentInChildren<DVDLogo>(true).parentRect = null;
        int errors = Debug.ErrorCount;
        Run("press Cutscenes");
        for (int i = 0; i < 30 && !GameStateManager.Get().social.GetAchievement(SocialManager.AchievementEnum.DVDCorner).IsUnlocked(); i++) Run("wait 1");
        Assert.Equal(errors, Debug.ErrorCount);
        Assert.True(GameStateManager.Get().social.GetAchievement(SocialManager.AchievementEnum.DVDCorner).IsUnlocked());
    }
}
