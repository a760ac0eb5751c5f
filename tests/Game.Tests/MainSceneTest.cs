using System;
using System.IO;
using GameStates;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Player is one static frame loop, so the test classes must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A test that starts in the host's "Main" scene with a save folder of its own, and leaves nothing behind.
public abstract class MainSceneTest : IDisposable
{
    readonly string saves = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));

    protected MainSceneTest(int seed = 0)
    {
        Player.Reset();
        UnityEngine.Random.InitState(seed);
        Application.persistentDataPath = saves;
        Player.ResourcesFolder = GameHost.Program.FindResources();
        GameHost.Scenes.Register();
        SceneManager.LoadScene("Main");
        Player.Frame();
    }

    public void Dispose()
    {
        Player.Reset();
        if (Directory.Exists(saves)) Directory.Delete(saves, true);
    }

    protected static bool RunUntil(Func<bool> done, float seconds = 20f)
    {
        for (float t = 0f; t < seconds && !done(); t += Player.FrameStep) Player.Frame();
        return done();
    }

    // Starts a level as the calendar would: its briefing swiped away, then a speed picked.
    protected static void StartLevel(string level, string speedKey)
    {
        GameStateManager gsm = GameStateManager.Get();
        gsm.GotoState("IGBegin", IGBegin.OnIntroAction.AssignPlaylist, new[] { level }, GameStateManager.UnlockedCutscenesEnum.None);
        Assert.True(RunUntil(() => gsm.HasOverlay()), level + ": the briefing never came up");
        Assert.True(RunUntil(() =>
        {
            GameHost.Commands.Run("drag -2000 0", TextWriter.Null);
            return !gsm.HasOverlay();
        }), level + ": the briefing would not go away");
        Assert.True(RunUntil(GameStateManager.IsInPreGame), level + ": no speed choice");
        GameHost.Commands.Run("key " + speedKey, TextWriter.Null);
        Assert.True(RunUntil(GameStateManager.IsInGameRunning), level + " never ran");
    }
}
