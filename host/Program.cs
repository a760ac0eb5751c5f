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
        const string Usage = "usage: dotnet run --project host -- [--data <folder>] [--debug] [--seed <n>] [--wav <file>]";

        public static int Main(string[] args)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data"), wav = null;
            try
            {
                for (int i = 0; i < args.Length; i++)
                    switch (args[i])
                    {
                        case "--data": data = args[++i]; break;
                        case "--debug": Debug.isDebugBuild = true; break;
                        case "--seed": UnityEngine.Random.InitState(int.Parse(args[++i])); break;
                        case "--wav": wav = args[++i]; break;
                        default: throw new FormatException(args[i]);
                    }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Start(data);
            using (var music = wav == null ? null : new WavWriter(wav))
            {
                string line;
                while (!Application.QuitRequested && (line = Console.ReadLine()) != null && Commands.Run(line, Console.Out)) { }
            }
            return 0;
        }

        // Points the engine at the game's data and loads the first scene (the splash).
        public static void Start(string dataFolder)
        {
            Application.persistentDataPath = dataFolder;
            Player.ResourcesFolder = FindResources();
            Scenes.Register();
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
