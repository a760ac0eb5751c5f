// Stand-in for the Unity engine, written from the game's calls: Application (paths, flags, Quit as a
// flag the host reads), PlayerPrefs kept in a file under persistentDataPath, and Debug to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Unity's persistentDataPath is read-only and set by the platform; this stub starts it
        /// under the system temp folder and lets the host change it.
        /// </summary>
        static string persistent = Path.Combine(Path.GetTempPath(), "unity-standin-data");

        // The folder always exists, as on a device.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(persistent); return persistent; }
            set { persistent = value; }
        }
        public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get; set; } = "1.0";

        public static bool QuitRequested { get; set; }   // stand-in: set by Quit, read by the host
        /// <summary>
        /// Unity closes the player here; this stub only raises QuitRequested for the host to act
        /// on.
        /// </summary>
        public static void Quit() { QuitRequested = true; }
        /// <summary>
        /// Only prints the link, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
    }

    /// <summary>
    /// Nothing reaches disk until Save is called, while Unity also writes preferences when the
    /// application quits.
    /// </summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, string> values;
        static string loadedFrom;

        // Lines of "key<TAB>kind<TAB>value", kind i/f/s; read on first use from the current folder.
        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, FileName);
                if (values != null && loadedFrom == file) return values;
                values = new Dictionary<string, string>();
                loadedFrom = file;
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length) { i++; sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i]); }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        static bool TryGet(string key, char kind, out string value)
        {
            value = null;
            if (!Values.TryGetValue(key, out string v) || v.Length < 2 || v[0] != kind) return false;
            value = v.Substring(2);
            return true;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return TryGet(key, 'i', out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return TryGet(key, 'f', out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            return TryGet(key, 's', out string v) ? v : defaultValue;
        }
        public static void SetInt(string key, int value) { Values[key] = "i " + value.ToString(CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Values[key] = "f " + value.ToString("R", CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { Values[key] = "s " + value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in Values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
            File.WriteAllLines(loadedFrom, lines);
        }

        internal static void Reset() { values = null; }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; }
        public static int ErrorCount { get; set; }   // stand-in: errors and exceptions logged so far

        public static void Log(object message) { Console.WriteLine("[Log] " + message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Console.WriteLine("[Warning] " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { ErrorCount++; Console.WriteLine("[Error] " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { ErrorCount++; Console.WriteLine("[Exception] " + exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + message); }

        /// <summary>
        /// These drawing calls and Break do nothing in this stub, unlike Unity, where the lines
        /// show in the Scene view and Break pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
        public static void DebugBreak() { }
    }
}
