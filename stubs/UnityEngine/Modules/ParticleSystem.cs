// Stand-in for the Unity engine's ParticleSystem, so the game's scripts run outside the engine; a system keeps its settings and its play/pause/stop state and runs its clock, but spawns no particles.

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        // Module structs are views onto their system: setting a property on a copy changes the system.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem s) { m_System = s; }

            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
        }

        internal float m_Duration = 5f, m_SimulationSpeed = 1f;
        internal bool m_Loop = true, m_PlayOnAwake = true;

        bool m_Playing, m_Paused;

        public MainModule main => new MainModule(this);

        public float time { get; set; }
        public bool isPlaying => m_Playing && !m_Paused;

        ParticleSystem[] Targets(bool withChildren) => withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren))
            {
                if (ps.m_Paused) { ps.m_Paused = false; continue; }
                if (!ps.m_Playing) ps.time = 0f;
                ps.m_Playing = true;
            }
        }

        // With no particles alive, stopping emission leaves nothing to wait for.
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.time = 0f;
            }
        }

        public void Clear(bool withChildren = true) { }



        void Advance(float dt)
        {
            time += dt;
            if (time < m_Duration) return;
            if (m_Loop) time %= m_Duration;
            else
            {
                time = m_Duration;
                m_Playing = false;
            }
        }

        void Update()
        {
            if (m_Playing && !m_Paused) Advance(Time.deltaTime * m_SimulationSpeed);
        }

        void OnEnable()
        {
            if (m_PlayOnAwake && !m_Playing) Play(false);
        }

        void OnDisable()
        {
            m_Playing = m_Paused = false;
            time = 0f;
        }
    }
}
