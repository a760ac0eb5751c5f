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
        foreach (string path in builder.LevelListing.Select(l => l.Trim()).Concat(gsm.OOBELevels))
        {
            int errors = Debug.ErrorCount;
            InstructionDesc desc;
            Assert.True(OgmoLoader.LoadXML<InstructionDesc>(path + "/InstructionDesc", out desc), path);
            Assert.Contains(desc.CoverPage.LogoName, new[] { "logo_hd", "logo_hf", "logo_r", "logo_s" });
            Assert.False(string.IsNullOrEmpty(desc.CoverPage.Shippable0), path);
            Assert.False(string.IsNullOrEmpty(desc.FlavorText.Text), path);

            StartLevel(path, "SpeedHigh");

            LevelDefinition level = OgmoLoader.Get().Level;
            Assert.Equal(level.Logic.Spawn_Logic.Count, builder.spawnEntities.GetComponentsInChildren<Spawnpoint>().Length);
            Assert.Equal(level.Logic.Terminal_Logic.Count, builder.terminalEntities.GetComponentsInChildren<Terminal>().Length);
            MergeXMLData graph;
            Assert.True(WidgetBuilder.LoadMergeXMLData(path + "/MergeOrder", out graph), path);
            var seen = new HashSet<Widget>();
            RunUntil(() => { seen.UnionWith(UnityEngine.Object.FindObjectsOfType<Widget>()); return false; }, 12f);
            Assert.True(seen.Count > 0, path + " spawned nothing");
            foreach (Widget widget in seen)
                Assert.True(widget.IsJunk || graph.Widgets.Exists(w => w.Name == widget.WidgetName), path + " spawned " + widget.WidgetName);
            Assert.Equal(errors, Debug.ErrorCount);
        }
    }
}
