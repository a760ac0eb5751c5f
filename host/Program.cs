// The start: does the Unity player's part for the game (options, data folders, scenes, a frame loop
// at a fixed step) and takes the player's commands on standard input between frames.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
    public static class Program
    {
        const string Usage = "usage: dotnet run --project host -- [--data <folder>] [--debug] [--seed <n>] [--wav <file>] [--start <state>] [--force-oobe] [--trailer] [--toss]";

        public static int Main(string[] args)
        {
            Options options;
            try
            {
                options = new Options(args);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Start(options);
            using (var music = options.Wav == null ? null : new WavWriter(options.Wav))
            {
                string line;
                while (!Application.QuitRequested && (line = Console.ReadLine()) != null && Commands.Run(line, Console.Out)) { }
            }
            return 0;
        }

        // A test starts the game as the command line does: a save folder, then the same options.
        public static void Start(string dataFolder, params string[] options)
        {
            Start(new Options(options) { Data = dataFolder });
        }

        // Points the engine at the game's data and loads the first scene (the splash).
        public static void Start(Options options)
        {
            Application.persistentDataPath = options.Data;
            Player.ResourcesFolder = FindResources();
            Scenes.Register(options);
            SceneManager.LoadScene(Scenes.First);
        }

        // The repository's Resources/ folder, looked for above the program and above the working folder.
        public static string FindResources()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "Resources", "Levels")))
                        return Path.Combine(dir.FullName, "Resources");
            throw new DirectoryNotFoundException("Resources/ not found above the program or the working folder");
        }
    }

    // The command line's options. The engine's settings are set as they are read; the rest are the
    // values the engine's scene gave the GameStateManager in its inspector, given when "Main" is built.
    public sealed class Options
    {
        public string Data = Path.Combine(AppContext.BaseDirectory, "data"), Wav;
        public string StartingState = "FEHub";
        public bool ForceOOBE, IsTrailerMode, KillWidgetsOnClicks;

        public Options(params string[] args)
        {
            Debug.isDebugBuild = false;
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--data": Data = args[++i]; break;
                    case "--debug": Debug.isDebugBuild = true; break;
                    case "--seed": UnityEngine.Random.InitState(int.Parse(args[++i])); break;
                    case "--wav": Wav = args[++i]; break;
                    case "--start": StartingState = args[++i]; break;
                    case "--force-oobe": ForceOOBE = true; break;
                    case "--trailer": IsTrailerMode = true; break;
                    case "--toss": KillWidgetsOnClicks = true; break;
                    default: throw new FormatException(args[i]);
                }
        }
    }

    // Writes the mixed music of every frame as a 16-bit stereo WAV file at the output sample rate.
    sealed class WavWriter : IDisposable
    {
        readonly BinaryWriter file;

        public WavWriter(string path)
        {
            file = new BinaryWriter(File.Create(path));
            file.Write(new byte[44]);
            Player.AudioMixed += Write;
        }

        void Write(float[] samples, int channels)
        {
            foreach (float s in samples) file.Write((short)(Mathf.Clamp(s, -1f, 1f) * short.MaxValue));
        }

        public void Dispose()
        {
            Player.AudioMixed -= Write;
            int bytes = (int)file.BaseStream.Length - 44, rate = AudioSettings.outputSampleRate;
            file.Seek(0, SeekOrigin.Begin);
            file.Write("RIFF".ToCharArray()); file.Write(36 + bytes); file.Write("WAVEfmt ".ToCharArray());
            file.Write(16); file.Write((short)1); file.Write((short)2); file.Write(rate); file.Write(rate * 4);
            file.Write((short)4); file.Write((short)16); file.Write("data".ToCharArray()); file.Write(bytes);
            file.Dispose();
        }
    }
}
