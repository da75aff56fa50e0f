// Stand-in for the Unity engine's ParticleSystem, so the game's scripts run outside the engine; a system keeps its settings and its play/pause/stop state and runs its clock, but spawns no particles.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;

            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }

            public float constant { get => constantMax; set { constantMin = constantMax = value; mode = ParticleSystemCurveMode.Constant; } }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;

            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }

            public Color color { get => colorMax; set { colorMin = colorMax = value; mode = ParticleSystemGradientMode.Color; } }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Module structs are views onto their system: setting a property on a copy changes the system.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem s) { m_System = s; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = Math.Max(0.05f, value); }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem s) { m_System = s; }

            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
        }

        internal float m_Duration = 5f, m_SimulationSpeed = 1f;
        internal bool m_Loop = true, m_PlayOnAwake = true, m_EmissionEnabled = true;
        internal MinMaxCurve m_StartDelay = 0f, m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_RateOverTime = 10f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal int m_MaxParticles = 1000;

        bool m_Playing, m_Paused, m_Emitting;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public float time { get; set; }
        public bool isPlaying => m_Playing && !m_Paused;
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing && !m_Paused;
        public bool IsAlive(bool withChildren = true) => isPlaying;

        ParticleSystem[] Targets(bool withChildren) => withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren))
            {
                if (ps.m_Paused) { ps.m_Paused = false; continue; }
                if (!ps.m_Playing) ps.time = 0f;
                ps.m_Playing = true;
                ps.m_Emitting = true;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren)) if (ps.m_Playing) ps.m_Paused = true;
        }

        // With no particles alive, stopping emission leaves nothing to wait for.
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.m_Emitting = false;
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
                m_Emitting = false;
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
            m_Playing = m_Paused = m_Emitting = false;
            time = 0f;
        }
    }
}
