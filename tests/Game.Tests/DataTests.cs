/*
 * One test walks every listed level and every first-run level. For each, it loads the briefing,
 * starts the level with SpeedHigh, checks the built spawnpoints and terminals, and gathers every
 * widget seen over 12 s. The other tests edit copies of resource files through EditResources and
 * restart a level to see what the builder and the merge loader make of the edit. EditResources
 * points Player.ResourcesFolder at the copy on its first call, so every later StartLevel reads the
 * edited files, and each later edit applies on top of the earlier ones. The keg test instead
 * checks spawns frame by frame against simulated time built from Player.FrameStep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameStates;
using UnityEngine;
using Xunit;

// The levels in Resources/ as the game plays them: the calendar's 20 and the first-run queue, each
// with its briefing, its spawnpoints and terminals, and spawn scripts that drop only widgets of its
// merge graph.
public class DataTests : MainSceneTest
{
    [Fact]
    public void EveryLevelIsBriefedBuiltAndSpawnsOnlyWidgetsOfItsMergeGraph()
    {
        LevelBuilder builder = LevelBuilder.Get();
        GameStateManager gsm = GameStateManager.Get();
        Assert.Equal(20, builder.LevelListing.Length);
        // Listing entries are trimmed before use, so spaces or line breaks around a name don't
        // change the path.
        foreach (string path in builder.LevelListing.Select(l => l.Trim()).Concat(gsm.OOBELevels))
        {
            // The error count is taken before the level, and the check at the end requires the
            // level to have logged no new error.
            int errors = Debug.ErrorCount;
            InstructionDesc desc;
            Assert.True(OgmoLoader.LoadXML<InstructionDesc>(path + "/InstructionDesc", out desc), path);
            Assert.Contains(desc.CoverPage.LogoName, new[] { "logo_hd", "logo_hf", "logo_r", "logo_s" });
            Assert.False(string.IsNullOrEmpty(desc.CoverPage.Shippable0), path);
            Assert.False(string.IsNullOrEmpty(desc.FlavorText.Text), path);

            StartLevel(path, "SpeedHigh");

            LevelDefinition level = OgmoLoader.Get().Level;
            // The built spawnpoints and terminals must match, in number, the spawn and terminal
            // logic entries of the level definition.
            Assert.Equal(level.Logic.Spawn_Logic.Count, builder.spawnEntities.GetComponentsInChildren<Spawnpoint>().Length);
            Assert.Equal(level.Logic.Terminal_Logic.Count, builder.terminalEntities.GetComponentsInChildren<Terminal>().Length);
            MergeXMLData graph;
            Assert.True(WidgetBuilder.LoadMergeXMLData(path + "/MergeOrder", out graph), path);
            var seen = new HashSet<Widget>();
            // The condition always returns false, so RunUntil runs the full 12 s and gathers every
            // widget alive in any polled frame; its result is not used.
            RunUntil(() => { seen.UnionWith(UnityEngine.Object.FindObjectsOfType<Widget>()); return false; }, 12f);
            Assert.True(seen.Count > 0, path + " spawned nothing");
            foreach (Widget widget in seen)
                Assert.True(widget.IsJunk || graph.Widgets.Exists(w => w.Name == widget.WidgetName), path + " spawned " + widget.WidgetName);
            Assert.Equal(errors, Debug.ErrorCount);
        }
    }

    // The game's Resources/ copied into the test's save folder, with one file edited, and read from there.
    static void EditResources(string file, Func<string, string> edit)
    {
        string copy = Path.Combine(Application.persistentDataPath, "Resources");
        // The copy is made only when its folder is missing, so a second call edits the already
        // edited copy and the earlier changes stay.
        if (!Directory.Exists(copy))
        {
            // Directories are created first so that each File.Copy has its target folder, and
            // every path is kept relative to the resources root.
            foreach (string dir in Directory.GetDirectories(Player.ResourcesFolder, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(copy, Path.GetRelativePath(Player.ResourcesFolder, dir)));
            foreach (string f in Directory.GetFiles(Player.ResourcesFolder, "*", SearchOption.AllDirectories))
                File.Copy(f, Path.Combine(copy, Path.GetRelativePath(Player.ResourcesFolder, f)));
            // From here on the game reads its resources from the copy.
            Player.ResourcesFolder = copy;
        }
        string path = Path.Combine(copy, file);
        // The whole file goes through edit and is written back in place.
        File.WriteAllText(path, edit(File.ReadAllText(path)));
    }

    static string Junctions()
    {
        // Each junction's position is formatted at one decimal by Vector3.ToString, then sorted
        // and joined, so two builds of the same layout give the same string whatever order the
        // objects are found in.
        return string.Join(" ", UnityEngine.Object.FindObjectsOfType<Junction>().Select(j => j.transform.position.ToString()).OrderBy(p => p));
    }

    [Fact]
    public void LayersEndingInANewlineBuildAsWrittenAndShuntersGoWithTheirLevel()
    {
        LevelBuilder builder = LevelBuilder.Get();
        StartLevel("Levels/A0_Tomato", "SpeedHigh");
        // The unedited level gives the baseline layout that each edited build must reproduce.
        string junctions = Junctions();
        Assert.NotEmpty(junctions);

        // Logic layers ending in a newline, and a shunter beside the first junction.
        EditResources("Levels/A0_Tomato.xml", t => t.Replace("</Belts", "\n</Belts").Replace("</Char", "\n</Char")
            .Replace("<GameLogic>", "<GameLogic>\n<ShunterMeta id=\"9\" x=\"120\" y=\"320\"/>"));
        StartLevel("Levels/A0_Tomato", "SpeedHigh");
        Assert.Equal(junctions, Junctions());
        // Passing true also counts inactive shunters, so exactly one must be built, active or not.
        Assert.Single(builder.shunterEntities.GetComponentsInChildren<ShunterLogic>(true));

        // A render layer ending in a newline; the next level has no shunter.
        EditResources("Levels/A0_Tomato.xml", t => t.Replace("</SpecialCases", "\n</SpecialCases").Replace("<ShunterMeta id=\"9\" x=\"120\" y=\"320\"/>", ""));
        // This edit removes the shunter again, while the newlines from the first edit stay in the
        // copy, so the Belts, Char and SpecialCases layers all end in a newline for this build.
        StartLevel("Levels/A0_Tomato", "SpeedHigh");
        Assert.Equal(junctions, Junctions());
        // Even counting inactive ones, the previous build's shunter must not remain once a level
        // without one is started.
        Assert.Empty(builder.shunterEntities.GetComponentsInChildren<ShunterLogic>(true));
    }

    [Fact]
    public void AWidgetKeepsItsMergesOverTwoSocketsAndTheOverrideSlotWins()
    {
        // The box, listed first, is shippable without a slot and also merges with the layer from a second socket.
        EditResources("Levels/A1_Cereal/MergeOrder.xml", t => t
            .Replace("ID=\"0\" Name=\"A1_Box\"", "ID=\"0\" Name=\"A1_Box\" IsShippable=\"true\"")
            .Replace("<Connections Name=\"M0I0\"/></OutputSockets>", "<Connections Name=\"M0I0\"/></OutputSockets><OutputSockets Name=\"W0O1\"><Connections Name=\"M1I0\"/></OutputSockets>")
            .Replace("</MergeGraph>", "<MergeNode ID=\"1\" Name=\"M1\"><InputSockets Name=\"M1I0\"><Connections Name=\"W0O1\"/></InputSockets><InputSockets Name=\"M1I1\"><Connections Name=\"W5O0\"/></InputSockets><OutputSockets Name=\"M1O0\"><Connections Name=\"W4I0\"/></OutputSockets></MergeNode>\n</MergeGraph>"));
        // The box keeps its socket into M0I0 and gains a second output socket, W0O1. That socket
        // leads to a new merge node M1, whose other input is W5O0 and whose output goes to W4I0.
        StartLevel("Levels/A1_Cereal", "SpeedHigh");
        // The shippable names keep A1_Cereal at index 0 and put the box at index 1, even though
        // the box is listed first in the graph.
        Assert.Equal("A1_Cereal", WidgetBuilder.Get().GetShippableWidgetName(0));
        Assert.Equal("A1_Box", WidgetBuilder.Get().GetShippableWidgetName(1));

        Widget box = null;
        Assert.True(RunUntil(() => (box = UnityEngine.Object.FindObjectsOfType<Widget>().FirstOrDefault(w => w.WidgetName == "A1_Box")) != null));
        // The second socket must not replace the first: the box must still merge with A1_CerealBag
        // and now also with A5_Layer.
        Assert.True(box.ShouldMergeWith("A1_CerealBag"));
        Assert.True(box.ShouldMergeWith("A5_Layer"));
    }

    [Fact]
    public void AKegComesOnlyOnceTheKegsOnTheBoardAreGoneOrTheBatchDelayIsOver()
    {
        StartLevel("Levels/D2_YYYKegs", "SpeedMed");
        GameHost.Commands.Run("click 13.5 6.5", TextWriter.Null);   // the last junction turned South: kegs go to the trash
        string[] kegs = { "D2_Keg", "D2_HKeg", "D2_CKeg" };
        var onBoard = new List<Widget>();
        var spawned = new List<string>();
        // t adds Player.FrameStep for each polled frame, so it counts simulated seconds since the
        // run began, and last holds the time at which the previous new keg appeared.
        float t = 0f, last = 0f;
        RunUntil(() =>
        {
            t += Player.FrameStep;
            List<Widget> now = UnityEngine.Object.FindObjectsOfType<Widget>().Where(w => kegs.Contains(w.WidgetName)).ToList();
            // A keg is new when it was not on the board in the previous polled frame, and onBoard
            // is then replaced by the current list, so kegs that have left are forgotten. For
            // example, a keg appearing at t = 30 s while one from t = 25 s is still on board
            // fails, since 5 s is not over 20 s. With the board empty, it passes.
            foreach (Widget keg in now.Where(w => !onBoard.Contains(w)))
            {
                // The batch delay (80 beats) is far longer than 20 s; the no-kegs check comes every 5 beats.
                Assert.True(onBoard.Count == 0 || t - last > 20f, keg.WidgetName + " at " + t + " s beside " + string.Join(", ", onBoard.Select(w => w.WidgetName)));
                spawned.Add(keg.WidgetName);
                last = t;
            }
            onBoard = now;
            // The run ends once the game is no longer running, or after 200 s.
            return !GameStateManager.IsInGameRunning();
        }, 200f);
        Assert.Contains("D2_HKeg", spawned);
    }
}
