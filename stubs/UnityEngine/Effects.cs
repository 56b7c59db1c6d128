// Stand-in for UnityEngine.ParticleSystem, Animator, Projector and CanvasGroup, written for this
// project; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps live particles and their lifetimes; draws nothing and emits only on Emit.</summary>
    public class ParticleSystem : Component
    {
        /// <summary>Seconds an emitted particle lives.</summary>
        private const float Lifetime = 5f;
        private const int MaxParticles = 1000;
        [NonSerialized] private List<Particle> _particles = new List<Particle>();

        [field: NonSerialized] public bool isPlaying { get; private set; }

        public MainModule main => new MainModule();

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && _particles.Count < MaxParticles; i++)
            {
                _particles.Add(new Particle { startColor = emitParams.startColor, remainingLifetime = Lifetime });
            }
        }

        /// <summary>Copies up to size live particles into the array and returns how many.</summary>
        public int GetParticles(Particle[] particles, int size)
        {
            int count = Math.Min(Math.Min(size, particles.Length), _particles.Count);
            _particles.CopyTo(0, particles, 0, count);
            return count;
        }

        /// <summary>The first size particles (all when -1) replace the live ones; those without lifetime left are dropped.</summary>
        public void SetParticles(Particle[] particles, int size = -1)
        {
            int count = size < 0 ? particles.Length : Math.Min(size, particles.Length);
            _particles = new List<Particle>();
            for (int i = 0; i < count && _particles.Count < MaxParticles; i++)
            {
                if (particles[i].remainingLifetime > 0f)
                {
                    _particles.Add(particles[i]);
                }
            }
        }

        internal override void EngineUpdate(float deltaTime)
        {
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                var particle = _particles[i];
                particle.remainingLifetime -= deltaTime;
                if (particle.remainingLifetime > 0f)
                {
                    _particles[i] = particle;
                }
                else
                {
                    _particles.RemoveAt(i);
                }
            }
        }

        /// <summary>A view of the system's settings; the project only reads them.</summary>
        public struct MainModule
        {
            public int maxParticles => MaxParticles;
        }

        public struct EmitParams
        {
            public Color32 startColor { get; set; }
        }

        public struct Particle
        {
            public Color32 startColor { get; set; }
            public float remainingLifetime { get; set; }
        }
    }

    /// <summary>Plays nothing; remembers which triggers are set.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] private List<string> _triggers = new List<string>();

        public void SetTrigger(string name)
        {
            if (!_triggers.Contains(name))
            {
                _triggers.Add(name);
            }
        }

        public void ResetTrigger(string name)
        {
            _triggers.Remove(name);
        }

        /// <summary>The stand-in's own: whether the trigger is set (no state machine consumes it).</summary>
        public bool IsTriggerSet(string name)
        {
            return _triggers.Contains(name);
        }
    }

    /// <summary>Projects nothing; only its enabled flag matters.</summary>
    public class Projector : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
