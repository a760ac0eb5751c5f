/*
 * Tests that drive the running game through text commands against a fresh temporary save folder,
 * then check calendar locking, the pause overlay and shutters, the results crates and restart
 * button, click input and its marker, and an LED ticker built in the test. Each test's constructor
 * resets the Player, starts the Program and waits eight seconds before the test's own commands
 * run. Dispose resets the Player again, so no state carries into the next test.
 */
using System;
using System.IO;
using GameHost;
using GameStates;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The screens' own rules: the calendar's locked days, the door over a paused
// game and the results belt.
public class UiTests : IDisposable
{
    readonly StringWriter output = new StringWriter();

    public UiTests()
    {
        Player.Reset();
        // Each test gets its own temp folder, so saved progression from one test never reaches
        // another.
        Program.Start(Directory.CreateTempSubdirectory("ui-test").FullName);
        Run("wait 8");
    }

    public void Dispose()
    {
        Player.Reset();
    }

    void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            // The result of Commands.Run is discarded, so a command that fails shows up only
            // through the asserts after it; all output collects in the one writer.
            Commands.Run(command, output);
        }
    }

    [Fact]
    public void OnlyTheDaysUpToTheSavedProgressionCanBePlayed()
    {
        // On a new save Week1Day2 is still locked, so pressing it leaves the calendar in place.
        Run("press Calendar", "wait 3", "press Week1Day2", "wait 1");
        Assert.Equal("FECalendar", Scenes.StateName());

        // With progression at A0_Tomato, Week1Day2 opens and plays A1_Cereal, while Week1Day3
        // stays locked.
        GameStateManager.Get().saveData.SetLevelProgression("A0_Tomato");
        Run("key Back", "wait 3", "press Calendar", "wait 3", "press Week1Day3", "wait 1");
        Assert.Equal("FECalendar", Scenes.StateName());
        Run("press Week1Day2", "wait 3");
        Assert.Equal("IGBegin", Scenes.StateName());
        Assert.Equal("A1_Cereal", GameStateManager.Get().LevelID);
    }

    [Fact]
    public void ThePausedGameResumesOnceTheDoorIsUpAgain()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3");
        Assert.True(EOGShutters.Get().IsUp());
        Run("press Pause", "wait 2");
        Assert.Equal("OLPaused", Scenes.OverlayNames());
        Assert.True(EOGShutters.Get().IsDown());
        // Half a second after Resume the paused overlay is still there while the door rises; two
        // seconds later the game runs with no overlay and the shutters up.
        Run("press Resume", "wait 0.5");
        Assert.Equal("OLPaused", Scenes.OverlayNames());
        Run("wait 2");
        Assert.Equal("IGRunning / (none)", Scenes.StateName() + " / " + Scenes.OverlayNames());
        Assert.True(EOGShutters.Get().IsUp());
    }

    [Fact]
    public void TheResultsBeltThrowsOutOnlyTheCratesOfTheWrongWidget()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3");
        Terminal terminal = GameStateManager.Get().GetShippable(0);
        // Record 1 ships the terminal's own target, a success; record 2 ships another name, a
        // failure, so the belt must keep one crate and throw out the other.
        IGResults.AddWidgetToEOGRecord(1, terminal.target, TerminalEntity.ActionEnum.Ship, terminal);
        IGResults.AddWidgetToEOGRecord(2, "NotTheTarget", TerminalEntity.ActionEnum.Ship, terminal);
        GameStateManager.Get().ForceGameEnd();
        Run("wait 10");

        IGResults results = IGResults.Get();
        Assert.True(results.IsDoneSequence());
        Assert.Contains(results.crates, c => c.Record.IsSuccess() && c.gameObject.activeSelf);
        Assert.Contains(results.crates, c => !c.Record.IsSuccess() && !c.gameObject.activeSelf);
        Assert.All(results.crates, c => Assert.Equal(c.Record.IsSuccess(), c.gameObject.activeSelf));
    }

    // The restart button of a lost level's results keeps its own colours, only dimmed or not.
    [Fact]
    public void TheResultsRestartButtonStaysVisible()
    {
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedLow", "wait 1");
        GameStateManager.Get().ForceGameEnd();
        Run("wait 20");
        // A white normal colour with a multiplier of 1 leaves the button's graphic at its own
        // colours.
        UnityEngine.UI.ColorBlock colors = IGResults.Get().restartButton.colors;
        Assert.Equal(Color.white, colors.normalColor);
        Assert.Equal(1f, colors.colorMultiplier);
    }

    [Fact]
    public void AClickIsReportedReleasedOnceAndThenTheInputRests()
    {
        // The listener is created fresh: the click reports RELEASED once, and 0.1 s later it reads
        // UP while the input state stays UP.
        InputListener listener = ScriptableObject.CreateInstance<InputListener>();
        InputManager.GameInput input = Camera.main.GetComponent<InputManager>().inputPoints[0];
        Run("click 0 0");
        Assert.Equal("RELEASED", listener.secretMsg);
        Assert.Equal(InputManager.GameInput.eInputState.UP, input.state);
        Run("wait 0.1");
        Assert.Equal("UP", listener.secretMsg);
        Assert.Equal(InputManager.GameInput.eInputState.UP, input.state);
    }

    [Fact]
    public void TheClickMarkerFadesAndNeedsNoFastForwardImage()
    {
        ReplayIntercept.ClickPosition marker = GameStateManager.Get().replays.intercept.clickPositions[0];
        Run("click 0 0");
        // Just after a click the marker's alpha lies between 0.3 and 0.4; a second later it has
        // faded by at least 0.05 but not to zero.
        float shown = marker.target.color.a;
        Assert.InRange(shown, 0.3f, 0.4f);
        Run("wait 1");
        Assert.InRange(marker.target.color.a, 0.01f, shown - 0.05f);

        int errors = Debug.ErrorCount;
        // Without the fast-forward image a click must log no error and still show the marker.
        marker.ffwd = null;
        Run("click 0 0", "wait 0.5");
        Assert.Equal(errors, Debug.ErrorCount);
        Assert.InRange(marker.target.color.a, 0.2f, 0.4f);
    }

    [Fact]
    public void AShippingDisplayWithoutACounterLetsTheStateChange()
    {
        int errors = Debug.ErrorCount;
        // The first shipping display loses its counter; leaving for the calendar must still work
        // and log nothing.
        GameStateManager.Get().shippingDisplays[0].splitDisplay = null;
        Run("press Calendar", "wait 3");
        Assert.Equal("FECalendar", Scenes.StateName());
        Assert.Equal(errors, Debug.ErrorCount);
    }

    // An LED ticker on the first shipping display (the host leaves it out: it only draws), 30 bulbs
    // by 8: the red tomatoes dropped before the ship terminal meet the quota, which queues the flashes.
    [Fact]
    public void TheLedDisplayFlashesTheQuotaAndStartsAfreshOnARestart()
    {
        ShippingDisplay shipping = GameStateManager.Get().shippingDisplays[0];
        shipping.display = new GameObject("LED").AddComponent<LEDDisplay>();
        shipping.display.transform.SetParent(shipping.transform, false);
        // The bitmap is 26 × 6 = 156 pixels wide and 8 high, for the 8 rows of 30 bulbs below.
        shipping.display.textBitmap = new Texture2D(26 * 6, 8);
        for (int y = 0; y < 8; y++)
        {
            Transform row = new GameObject("Row" + y).transform;
            row.SetParent(shipping.display.transform, false);
            for (int x = 0; x < 30; x++)
            {
                GameObject bulb = new GameObject("Bulb" + x);
                bulb.transform.SetParent(row, false);
                bulb.AddComponent<Image>();
                bulb.AddComponent<LEDBulb>();
            }
        }
        void ShipTheQuota()
        {
            Terminal terminal = GameStateManager.Get().GetShippable(0);
            for (int n = 1; n <= terminal.quota; n++)
            {
                // Each target is spawned at cell (14, 4) and up to 600 frames are run until
                // GoodCount reaches n; a quota of 3 means three spawns and at most 1800 frames.
                ResourceManager.Get().Spawn(terminal.target, LevelBuilder.Get().GetCell(14, 4).ScreenPos);
                for (int f = 0; f < 600 && terminal.GoodCount < n; f++) Player.Frame();
            }
            Assert.Equal(terminal.quota, terminal.GoodCount);
        }
        Run("press Calendar", "wait 3", "press Week1Day1", "wait 3", "press Continue", "wait 3", "key SpeedMed");

        // Restarted just as the quota is met, the terminal's name scrolls in at once, not sped up.
        ShipTheQuota();
        Run("press Pause", "wait 1", "press Restart", "wait 3", "press Continue");
        for (int f = 0; f < 600 && Scenes.StateName() != "IGRunning"; f++) Player.Frame();
        Run("wait 0.3");
        // Child 0, child 29 is the last bulb of the first row; red there 0.3 s after the restart
        // means the text is already in.
        Assert.Equal(Color.red, shipping.display.transform.GetChild(0).GetChild(29).GetComponent<Image>().color);

        // The second quota, met after the restart, must flash for six seconds without logging an
        // error.
        int errors = Debug.ErrorCount;
        Run("key SpeedMed");
        ShipTheQuota();
        Run("wait 6");
        Assert.Equal(errors, Debug.ErrorCount);
    }
}
