// Stand-in for the Unity engine, written from the game's calls: scenes are builders the host
// registers by name; loading one destroys the scene's objects and calls the builder.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static Scene active;
        static string pendingName;
        static LoadSceneMode pendingMode;

        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // ---- stand-in API ----
        public static void RegisterScene(string name, Action build)
        {
            int i = scenes.FindIndex(s => s.Key == name);
            if (i >= 0) scenes[i] = new KeyValuePair<string, Action>(name, build);
            else scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        // ---- Unity API ----
        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (scenes.FindIndex(s => s.Key == sceneName) < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingName = sceneName;
            pendingMode = mode;
            // Outside a frame the builder runs at once here; Unity finishes a LoadScene only in
            // the next frame.
            if (!Player.inFrame) RunPending();
        }

        internal static void RunPending()
        {
            if (pendingName == null) return;
            string name = pendingName;
            LoadSceneMode mode = pendingMode;
            pendingName = null;
            int index = scenes.FindIndex(s => s.Key == name);
            if (mode == LoadSceneMode.Single) Player.ClearScene();
            Scene old = active;
            var scene = new Scene(name, index);
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
                Time.levelStartD = Time.timeD;
            }
            scenes[index].Value();
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
        }

        internal static void Reset()
        {
            active = new Scene();
            pendingName = null;
        }
    }
}
