/*
 * Each test starts a level with PlayTestLevel, which waits until the belts run at Minim. It then
 * either watches what the level's own spawn scripts produce or places widgets itself with Drop. It
 * polls RunUntil for a condition on cells, terminals or the stock, and RunUntil returning false
 * fails the test with the given message. Cells are addressed by grid x and y through LevelBuilder,
 * and Click sends a typed click command at a cell's middle. Step timing is checked in ticks of the
 * shared ticker, not in seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameStates;
using UnityEngine;
using Xunit;

// The playfield as the game plays Levels/TestLevel: spawn scripts drop widgets, belts carry them
// one cell per beat, junctions route them, the processor merges, terminals take them.
public class CoreTests : MainSceneTest
{
    public CoreTests() : base(7) { }

    // Starts a level as the calendar would, then has the belts moving at Minim.
    static void PlayTestLevel(string level = "Levels/TestLevel")
    {
        StartLevel(level, "SpeedLow");
        // The speed key is also sent as a command once the level has started; RunUntil then keeps
        // the game going until the ticker reports Minim, so later tick counts are taken at a known
        // pace.
        GameHost.Commands.Run("key SpeedLow", TextWriter.Null);
        Assert.True(RunUntil(() => GameStateManager.GetTicker().GlobalRhythm == Metronome.Rhythm.Minim), "the belts never got going");
    }

    static LogicCell Cell(int x, int y) { return LevelBuilder.Get().GetCell(x, y); }

    // The player's click at the middle of a cell.
    static void Click(LogicCell cell)
    {
        // ScreenPos is taken as the cell's top-left corner: half a cell right and half a cell down
        // reaches the middle, so a cell at (4, 8, 0) is clicked at 4.5 7.5.
        Vector3 centre = cell.ScreenPos + new Vector3(0.5f, -0.5f, 0f);
        // The invariant culture keeps the decimal point a dot, so the command text reads the same
        // on machines whose culture writes commas.
        GameHost.Commands.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", centre.x, centre.y), TextWriter.Null);
    }

    static Widget Drop(string widget, int x, int y)
    {
        // The named widget is spawned at the cell's ScreenPos outside any spawn script, and its
        // Widget component is returned for the test to follow.
        return ResourceManager.Get().Spawn(widget, Cell(x, y).ScreenPos).GetComponent<Widget>();
    }

    /// <summary>
    /// This is read afresh from the current global rhythm on each use, so it follows any speed
    /// change during the test.
    /// </summary>
    static int TicksPerBeat { get { return Metronome.RhythmToNum(GameStateManager.GetTicker().GlobalRhythm); } }

    [Fact]
    public void TheSpawnScriptDropsAWidgetThatMovesOneCellPerBeat()
    {
        PlayTestLevel();
        Metronome ticker = GameStateManager.GetTicker();
        Widget widget = null;
        // The assignment inside the condition keeps the last widget seen, and JustSpawned makes
        // sure it is a new drop on the spawn cell rather than one already passing through.
        Assert.True(RunUntil(() => (widget = Cell(0, 8).GetWidget()) != null && widget.JustSpawned), "SS_TestLevel spawned nothing");
        int spawnedAt = ticker.Ticks;

        Assert.True(RunUntil(() => Cell(0, 8).GetWidget() != widget));
        Assert.Same(widget, Cell(1, 8).GetWidget());
        // The spawn can fall on any tick of a beat, so the first step may take from 1 up to a
        // whole beat of ticks; the second step must take exactly one beat.
        Assert.InRange(ticker.Ticks - spawnedAt, 1, TicksPerBeat);
        int firstStep = ticker.Ticks;

        Assert.True(RunUntil(() => Cell(1, 8).GetWidget() != widget));
        Assert.Same(widget, Cell(2, 8).GetWidget());
        Assert.Equal(TicksPerBeat, ticker.Ticks - firstStep);
        Assert.Equal(LogicCell.DirectionEnum.East, widget.Motion.Direction);
    }

    [Fact]
    public void ABeltCarriesTheDefaultScriptsWidgetsToTheKillTrigger()
    {
        PlayTestLevel();
        Terminal killTrigger = Cell(15, 11).GetLogicOfType<Terminal>();
        var taken = new List<string>();
        // The kill callback hands over a string for each widget it takes, and taken.Add keeps them
        // in order, so taken[0] is the first one.
        killTrigger.OnTerminalTriggerKillCB.AddListener(taken.Add);

        Assert.True(RunUntil(() => taken.Count > 0, 60f), "nothing reached the kill trigger");
        Assert.Equal("0", taken[0]);
    }

    [Fact]
    public void ClickingAJunctionSendsTheNextWidgetTheOtherWay()
    {
        PlayTestLevel();
        LogicCell junction = Cell(4, 8);
        Assert.Equal(LogicCell.DirectionEnum.East, junction.Direction);

        Click(junction);
        // One click turns the junction from East to North before any widget arrives, so the next
        // widget through must take the new way.
        Assert.Equal(LogicCell.DirectionEnum.North, junction.Direction);

        Widget widget = null;
        Assert.True(RunUntil(() => (widget = junction.GetWidget()) != null, 60f), "no widget came to the junction");
        Assert.True(RunUntil(() => junction.GetWidget() != widget));
        // North from (4, 8) is (4, 7): on this grid y falls by one going North.
        Assert.Same(widget, Cell(4, 7).GetWidget());
    }

    [Fact]
    public void AWidgetRunningIntoAHeldOneMakesJunk()
    {
        PlayTestLevel();
        Widget held = Drop("TEST_YWidget", 8, 3);
        Widget falling = Drop("TEST_YWidget", 8, 2);

        // Both widgets are marked for deletion when they meet, but the junk takes their place only
        // after one more frame, so Player.Frame runs before the cell is read.
        Assert.True(RunUntil(() => held.MarkedForDeletion && falling.MarkedForDeletion, 10f), "the widgets never met");
        Player.Frame();
        Widget junk = Cell(8, 3).GetWidget();
        Assert.NotNull(junk);
        Assert.True(junk.IsJunk);
        Assert.Equal(GameStateManager.Get().JunkWidget, junk.WidgetName);

        CanvasGroup smoke = UnityEngine.Object.FindObjectOfType<Smoke>().group;   // the junk puffed smoke, which fades
        Assert.True(RunUntil(() => smoke.alpha > 0.05f, 2f), "no smoke");
        // The smoke must first rise above 0.05 within 2 s. After 1 s more its alpha is taken as
        // the puff, and 3 s later it must have dropped by at least 0.01 while staying above 0.001,
        // so the fade is gradual, not instant. With a puff of 0.6 the allowed range is 0.001 to
        // 0.59.
        Player.RunFor(1f);
        float puff = smoke.alpha;
        Player.RunFor(3f);
        Assert.InRange(smoke.alpha, 0.001f, puff - 0.01f);
    }

    [Fact]
    public void TheProcessorMergesAPassingWidgetWithTheGatesContent()
    {
        PlayTestLevel();
        Widget held = Drop("TEST_BWidget", 8, 3);
        Drop("TEST_RWidget", 7, 4);

        // The blue widget held in the gate and the red one dropped at (7, 4) must turn into a
        // TEST_PWidget in the processor cell (8, 4) within 10 s.
        Assert.True(RunUntil(() => Cell(8, 4).GetWidget() != null && Cell(8, 4).GetWidget().WidgetName == "TEST_PWidget", 10f), "no merge");
        Assert.True(held.MarkedForDeletion);
        // The processor cell blocks while the merged widget is in it, and the widget must still
        // move on East to (9, 4).
        Assert.True(Cell(8, 4).IsBlocking);
        Widget merged = Cell(8, 4).GetWidget();
        Assert.True(RunUntil(() => Cell(9, 4).GetWidget() == merged, 10f), "the merged widget stayed in the processor");
    }

    [Fact]
    public void AShipTerminalCountsTheRightWidgetAndFailsTheWrongOne()
    {
        PlayTestLevel();
        Terminal ship = Cell(15, 4).GetLogicOfType<Terminal>();
        Assert.Equal("TEST_RWidget", ship.target);

        Drop("TEST_RWidget", 14, 4);
        Assert.True(RunUntil(() => ship.GoodCount == 1, 10f), "the right widget was not counted");
        Drop("TEST_BWidget", 14, 4);
        Assert.True(RunUntil(() => ship.BadCount == 1, 10f), "the wrong widget was not failed");
        Assert.Equal(1, ship.GoodCount);
        // GetNumConsumed counts good and bad widgets alike, so one of each gives 2.
        Assert.Equal(2, ship.GetNumConsumed());
    }

    // B4_YYYCase's bottles fall into the stock above the left processor; a tap lets one out.
    [Fact]
    public void ATappedStockStorageReleasesOneStoredWidgetOnTheNextBeat()
    {
        PlayTestLevel("Levels/B4_YYYCase");
        StockStorage stock = Cell(8, 3).GetLogicOfType<StockStorage>();
        Assert.True(RunUntil(() => stock.Count > 0, 60f), "no bottle was stocked");
        // The count is taken just before the tap, so a drop of exactly one can be checked.
        int stored = stock.Count;

        Click(Cell(8, 3));
        Assert.True(RunUntil(() => Cell(8, 3).GetWidget() != null, 5f), "nothing was released");
        Assert.Equal("B4_Bottle", Cell(8, 3).GetWidget().WidgetName);
        Assert.Equal(stored - 1, stock.Count);
    }

    // A widget the processor has no merge rule for with the gate's content turns to junk, made once.
    [Fact]
    public void AnUnmergeableWidgetInTheProcessorMakesJunkOnce()
    {
        PlayTestLevel();
        int junkMade = 0;
        UnityEngine.Events.UnityAction count = () => junkMade++;
        // The callback is registered through a static method, and the finally block removes it
        // even when an assertion fails, so it is not left in place for later code.
        GameStateManager.RegisterOnJunkMadeCallback(count);
        try
        {
            Widget held = Drop("TEST_YWidget", 8, 3);
            Drop("TEST_RWidget", 7, 4);

            Assert.True(RunUntil(() => Cell(8, 4).GetWidget() != null && Cell(8, 4).GetWidget().IsJunk, 10f), "no junk");
            Assert.True(held.MarkedForDeletion);
            // Exactly one call is allowed: the failed merge of two widgets must raise the junk
            // callback once, not, for instance, once per widget.
            Assert.Equal(1, junkMade);
        }
        finally { GameStateManager.UnregisterOnJunkMadeCallback(count); }
    }
}
