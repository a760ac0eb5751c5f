using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The levels in Resources/ as the game loads them: the Ogmo project, each listed level, its merge graph.
public class DataTests : MainSceneTest
{
    // The widget names (string literals such as "A0_Green", or "0".."5") in the source of one SS_ class.
    static IEnumerable<string> WidgetsNamedBy(string scriptClass)
    {
        foreach (string file in Directory.GetFiles(Path.Combine(GameHost.Program.FindResources(), "..", "src"), "SS_*.cs"))
        {
            string code = Regex.Replace(File.ReadAllText(file), @"/\*.*?\*/|//[^\n]*", "", RegexOptions.Singleline);
            string[] parts = Regex.Split(code, @"\bclass\s+(SS_\w+)");
            for (int i = 1; i < parts.Length; i += 2)
                if (parts[i] == scriptClass)
                    return Regex.Matches(parts[i + 1], "\"([A-Za-z0-9]+_[A-Za-z0-9-]+|[0-9]+)\"").Select(m => m.Groups[1].Value).Distinct().ToList();
        }
        throw new FileNotFoundException(scriptClass);
    }

    // The calendar's 20 levels and the first-run queue, built as IGBegin builds them.
    [Fact]
    public void EveryLevelBuildsItsSpawnpointsAndTerminalsAndHoldsItsScriptsWidgets()
    {
        LevelBuilder builder = LevelBuilder.Get();
        Assert.Equal(20, builder.LevelListing.Length);
        foreach (string path in builder.LevelListing.Concat(GameStates.GameStateManager.Get(false).OOBELevels))
        {
            int errors = Debug.ErrorCount;
            Assert.True(WidgetBuilder.Get().LoadWidgets(path + "/MergeOrder", "Global Pool"), path);
            LevelBuilder.LoadLevel(path);
            LevelDefinition level = OgmoLoader.Get().Level;
            Spawnpoint[] spawns = builder.spawnEntities.GetComponentsInChildren<Spawnpoint>();
            Assert.NotEmpty(spawns);
            Assert.Equal(level.Logic.Spawn_Logic.Count, spawns.Length);
            Assert.Equal(level.Logic.Terminal_Logic.Count, builder.terminalEntities.GetComponentsInChildren<Terminal>().Length);
            MergeXMLData graph;
            Assert.True(WidgetBuilder.LoadMergeXMLData(path + "/MergeOrder", out graph), path);
            foreach (Spawnpoint spawn in spawns)
                foreach (string widget in WidgetsNamedBy(spawn.ScriptName))
                    Assert.True(graph.Widgets.Exists(w => w.Name == widget), path + ": " + spawn.ScriptName + " spawns " + widget);
            Assert.Equal(errors, Debug.ErrorCount);
        }
    }
}
