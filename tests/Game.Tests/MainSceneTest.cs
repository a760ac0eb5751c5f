using System;
using System.IO;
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
}
