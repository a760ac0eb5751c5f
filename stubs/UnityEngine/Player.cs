// Stand-in for the Unity engine, written from the game's calls: the player's frame loop (stand-in
// only API, driven by the host and the tests) and Time, which advances only in Player.Frame.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
        internal static bool inFrame;
        internal static int seq;

        public static string ResourcesFolder { get; set; } = "Resources";
        public static float FrameStep { get; set; } = 1f / 60f;
        public static event Action<float[], int> AudioMixed;

        public static void Frame()
        {
            inFrame = true;
            try
            {
                Input.Latch();
                Time.Advance(FrameStep);
                for (int i = 0; i < behaviours.Count; i++)
                {
                    MonoBehaviour b = behaviours[i];
                    if (b.lifeStarted || !b.lifeOn || b.destroyed) continue;
                    b.lifeStarted = true;
                    if (b.Message("Start") is System.Collections.IEnumerator e) b.StartCoroutine(e);
                }
                // FixedUpdate runs exactly once per frame here, whatever fixedDeltaTime and
                // FrameStep are, unlike Unity, which runs it zero or more times per frame to keep
                // pace with the fixed timestep.
                Each("FixedUpdate");
                Each("Update");
                PollRoutines(false);
                Each("LateUpdate");
                PollRoutines(true);
                Audio();
                DestroyDue();
            }
            finally { inFrame = false; }
            SceneManager.RunPending();
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static void RunFor(float seconds)
        {
            double end = Time.unscaledTimeD + seconds - Time.Epsilon;
            while (Time.unscaledTimeD < end) Frame();
        }

        // Destroys every object now (DontDestroyOnLoad ones too) and resets Time, Input, the
        // PlayerPrefs cache, Debug.ErrorCount and Application.QuitRequested; registered scenes and prefabs stay.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && ReferenceEquals(go.transform.parentT, null)) Object.DestroyNow(go);
            pendingDestroy.Clear();
            Compact();
            routines.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            SceneManager.Reset();
            Debug.ErrorCount = 0;
            Application.QuitRequested = false;
        }

        static void Each(string message)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.lifeStarted && b.lifeOn && !b.destroyed) b.Message(message);
            }
        }

        static void PollRoutines(bool endOfFrame)
        {
            int mark = ++seq;
            int n = routines.Count;
            for (int i = 0; i < n; i++) routines[i].Poll(endOfFrame, mark);
        }

        static readonly Dictionary<Type, System.Reflection.MethodInfo> filters = new Dictionary<Type, System.Reflection.MethodInfo>();

        // Each enabled behaviour that declares OnAudioFilterRead fills its own zeroed buffer; the sum is raised.
        static void Audio()
        {
            int frames = (int)Math.Round(AudioSettings.outputSampleRate * FrameStep);
            float[] mix = new float[frames * 2];
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.lifeOn || b.destroyed) continue;
                Type t = b.GetType();
                if (!filters.TryGetValue(t, out var m))
                    filters[t] = m = t.GetMethod("OnAudioFilterRead", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(float[]), typeof(int) }, null);
                if (m == null) continue;
                float[] data = new float[frames * 2];
                Messages.Invoke(m, b, new object[] { data, 2 });
                for (int i = 0; i < mix.Length; i++) mix[i] += data[i];
            }
            AudioMixed?.Invoke(mix, 2);
        }

        static void DestroyDue()
        {
            // Destroy calls made while destroying (OnDestroy) are handled in the same pass.
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                var p = pendingDestroy[i];
                if (p.Value > Time.timeD + Time.Epsilon) continue;
                pendingDestroy.RemoveAt(i--);
                Object.DestroyNow(p.Key);
            }
            Compact();
        }

        internal static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            routines.RemoveAll(r => r.done);
        }

        // Destroys the scene's objects now (not the DontDestroyOnLoad ones), for a scene load.
        internal static void ClearScene()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && ReferenceEquals(go.transform.parentT, null) && !go.keepOnLoad) Object.DestroyNow(go);
            pendingDestroy.RemoveAll(p => p.Key == null);
            Compact();
        }
    }

    public static class Time
    {
        internal const double Epsilon = 1e-6;
        internal static double timeD, unscaledTimeD, levelStartD;

        public static float time { get { return (float)timeD; } }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get { return (float)unscaledTimeD; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// This is the same clock as time, unlike Unity, where fixedTime advances in fixedDeltaTime
        /// steps.
        /// </summary>
        public static float fixedTime { get { return (float)timeD; } }
        public static int frameCount { get; private set; }
        /// <summary>
        /// This follows the summed frame steps rather than wall-clock time, unlike Unity, where it
        /// is real time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaledTimeD; } }
        public static float timeSinceLevelLoad { get { return (float)(timeD - levelStartD); } }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTimeD += step;
            deltaTime = step * timeScale;
            timeD += deltaTime;
        }

        internal static void Reset()
        {
            timeD = unscaledTimeD = levelStartD = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
