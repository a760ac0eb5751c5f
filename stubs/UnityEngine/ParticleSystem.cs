// Stand-in for the Unity engine, written from the game's calls: particle systems keep their play state
// and settings; no particle is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSubEmitterType { Birth, Collision, Death, Trigger, Manual }
    public enum ParticleSystemSubEmitterProperties { InheritNothing = 0, InheritEverything = 31 }

    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Views of the owning system, as in the engine: setting a member on a copy changes the system.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
            public float duration { get { return system.duration; } set { system.duration = value; } }
            public bool loop { get { return system.loop; } set { system.loop = value; } }
        }

        public struct SubEmittersModule
        {
            readonly ParticleSystem system;
            internal SubEmittersModule(ParticleSystem system) { this.system = system; }

            public int subEmittersCount => system.subs.Count;
            public ParticleSystem GetSubEmitterSystem(int index) => system.subs[index];
            public void AddSubEmitter(ParticleSystem subEmitter, ParticleSystemSubEmitterType type, ParticleSystemSubEmitterProperties properties)
            {
                system.subs.Add(subEmitter);
            }
        }

        MinMaxGradient startColor = new MinMaxGradient(Color.white);
        float duration = 5f;
        bool loop = true;
        readonly List<ParticleSystem> subs = new List<ParticleSystem>();
        bool playing;
        float playStart;

        public MainModule main => new MainModule(this);
        public SubEmittersModule subEmitters => new SubEmittersModule(this);

        // Playing from Play until Stop, or until the duration has passed when not looping.
        public bool isPlaying => playing && (loop || Time.time - playStart < duration);
        public int particleCount { get; private set; }

        public void Play(bool withChildren = true) { playing = true; playStart = Time.time; }
        public void Stop(bool withChildren = true) { playing = false; }
        public void Clear(bool withChildren = true) { particleCount = 0; }
        public void Emit(int count) { particleCount += count; }
    }

    public class ParticleSystemRenderer : Renderer { }
}
