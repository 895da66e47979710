// Stand-in for the engine's ParticleSystem: settings kept on the component, modules as structs
// that read and write them back; Play/Stop only track the playing state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Circle = 10
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1
    }

    public enum ParticleSystemSortMode
    {
        None = 0,
        Distance = 1
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2
    }

    public partial class ParticleSystem : Component
    {
        private bool m_playing;

        // Main module.
        internal float m_duration = 5f;
        internal bool m_loop = true;
        internal bool m_prewarm;
        internal bool m_playOnAwake = true;
        internal int m_maxParticles = 1000;
        internal MinMaxCurve m_startLifetime = new MinMaxCurve(5f);
        internal MinMaxCurve m_startSpeed = new MinMaxCurve(5f);
        internal MinMaxCurve m_startSize = new MinMaxCurve(1f);
        internal MinMaxCurve m_startRotation = new MinMaxCurve(0f);
        internal MinMaxCurve m_gravityModifier = new MinMaxCurve(0f);
        internal MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        internal ParticleSystemSimulationSpace m_simulationSpace = ParticleSystemSimulationSpace.Local;

        // Emission module.
        internal MinMaxCurve m_rateOverTime = new MinMaxCurve(10f);
        internal Burst[] m_bursts = new Burst[0];

        // Shape module.
        internal bool m_shapeEnabled = true;
        internal ParticleSystemShapeType m_shapeType = ParticleSystemShapeType.Cone;
        internal float m_shapeRadius = 1f;
        internal float m_shapeRadiusThickness = 1f;
        internal Vector3 m_shapeRotation = Vector3.zero;
        internal Vector3 m_shapeScale = Vector3.one;

        // Colour over lifetime module.
        internal bool m_colorOverLifetimeEnabled;
        internal MinMaxGradient m_colorOverLifetime = new MinMaxGradient(Color.white);

        // Size over lifetime module.
        internal bool m_sizeOverLifetimeEnabled;
        internal MinMaxCurve m_sizeOverLifetime = new MinMaxCurve(1f);

        // Rotation over lifetime module.
        internal bool m_rotationOverLifetimeEnabled;
        internal MinMaxCurve m_rotationOverLifetimeZ = new MinMaxCurve(0f);

        // Velocity over lifetime module.
        internal bool m_velocityOverLifetimeEnabled;
        internal MinMaxCurve m_velocityX = new MinMaxCurve(0f);
        internal MinMaxCurve m_velocityY = new MinMaxCurve(0f);
        internal MinMaxCurve m_velocityZ = new MinMaxCurve(0f);
        internal MinMaxCurve m_orbitalY = new MinMaxCurve(0f);
        internal ParticleSystemSimulationSpace m_velocitySpace = ParticleSystemSimulationSpace.Local;

        public bool isPlaying { get { return m_playing; } }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }
        public RotationOverLifetimeModule rotationOverLifetime { get { return new RotationOverLifetimeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        private IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (withChildren && gameObject != null)
            {
                return GetComponentsInChildren<ParticleSystem>(true);
            }
            return new ParticleSystem[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_playing = true;
            }
        }

        /// <summary>
        /// stopBehavior is ignored and no particles exist, so both behaviours only clear the
        /// playing flag; in Unity, StopEmittingAndClear also removes the particles already alive at
        /// once.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_playing = false;
            }
        }

        /// <summary>
        /// This does nothing here, unlike Unity, where Clear removes every live particle from the
        /// system and, when withChildren is true, from its child systems too.
        /// </summary>
        public void Clear(bool withChildren = true)
        {
        }

        public partial struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public int cycleCount;
            public float repeatInterval;
            public float probability;

            public Burst(float time, short count)
            {
                this.time = time;
                this.count = new MinMaxCurve(count);
                cycleCount = 1;
                repeatInterval = 0.01f;
                probability = 1f;
            }
        }

        [Serializable]
        public partial struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            /// <summary>
            /// Here constant and constantMax are separate fields, so writing one after construction
            /// leaves the other unchanged; in Unity both properties read and write the same stored
            /// value.
            /// </summary>
            public float constant;
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                this.constant = constant;
                constantMin = constant;
                constantMax = constant;
                curveMultiplier = 1f;
                curve = null;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constant = max;
                constantMin = min;
                constantMax = max;
                curveMultiplier = 1f;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                mode = ParticleSystemCurveMode.Curve;
                constant = multiplier;
                constantMin = 0f;
                constantMax = multiplier;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [Serializable]
        public partial struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            /// <summary>
            /// Here color and colorMax are separate fields, so changing one leaves the other stale;
            /// in Unity both properties read and write the same stored value.
            /// </summary>
            public Color color;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
                colorMin = color;
                colorMax = color;
                gradient = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                mode = ParticleSystemGradientMode.TwoColors;
                color = max;
                colorMin = min;
                colorMax = max;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
                color = Color.white;
                colorMin = Color.white;
                colorMax = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public partial struct MainModule
        {
            private readonly ParticleSystem m_ps;

            internal MainModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            /// <summary>
            /// The setter writes the value even while the system is playing; Unity instead refuses
            /// to change the duration of a playing system and logs an error asking to stop it
            /// first.
            /// </summary>
            public float duration { get { return m_ps.m_duration; } set { m_ps.m_duration = value; } }
            public bool loop { get { return m_ps.m_loop; } set { m_ps.m_loop = value; } }
            public bool prewarm { get { return m_ps.m_prewarm; } set { m_ps.m_prewarm = value; } }
            public bool playOnAwake { get { return m_ps.m_playOnAwake; } set { m_ps.m_playOnAwake = value; } }
            public int maxParticles { get { return m_ps.m_maxParticles; } set { m_ps.m_maxParticles = value; } }
            public MinMaxCurve startLifetime { get { return m_ps.m_startLifetime; } set { m_ps.m_startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m_ps.m_startSpeed; } set { m_ps.m_startSpeed = value; } }
            public MinMaxCurve startSize { get { return m_ps.m_startSize; } set { m_ps.m_startSize = value; } }
            public MinMaxCurve startRotation { get { return m_ps.m_startRotation; } set { m_ps.m_startRotation = value; } }
            public MinMaxCurve gravityModifier { get { return m_ps.m_gravityModifier; } set { m_ps.m_gravityModifier = value; } }
            public MinMaxGradient startColor { get { return m_ps.m_startColor; } set { m_ps.m_startColor = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_ps.m_simulationSpace; } set { m_ps.m_simulationSpace = value; } }
        }

        public partial struct EmissionModule
        {
            private readonly ParticleSystem m_ps;

            internal EmissionModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            public MinMaxCurve rateOverTime { get { return m_ps.m_rateOverTime; } set { m_ps.m_rateOverTime = value; } }

            public void SetBursts(Burst[] bursts)
            {
                m_ps.m_bursts = bursts != null ? (Burst[])bursts.Clone() : new Burst[0];
            }
        }

        public partial struct ShapeModule
        {
            private readonly ParticleSystem m_ps;

            internal ShapeModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            public bool enabled { get { return m_ps.m_shapeEnabled; } set { m_ps.m_shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return m_ps.m_shapeType; } set { m_ps.m_shapeType = value; } }
            public float radius { get { return m_ps.m_shapeRadius; } set { m_ps.m_shapeRadius = value; } }
            public float radiusThickness { get { return m_ps.m_shapeRadiusThickness; } set { m_ps.m_shapeRadiusThickness = value; } }
            public Vector3 rotation { get { return m_ps.m_shapeRotation; } set { m_ps.m_shapeRotation = value; } }
            public Vector3 scale { get { return m_ps.m_shapeScale; } set { m_ps.m_shapeScale = value; } }
        }

        public partial struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_ps;

            internal ColorOverLifetimeModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            public bool enabled { get { return m_ps.m_colorOverLifetimeEnabled; } set { m_ps.m_colorOverLifetimeEnabled = value; } }
            public MinMaxGradient color { get { return m_ps.m_colorOverLifetime; } set { m_ps.m_colorOverLifetime = value; } }
        }

        public partial struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem m_ps;

            internal SizeOverLifetimeModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            public bool enabled { get { return m_ps.m_sizeOverLifetimeEnabled; } set { m_ps.m_sizeOverLifetimeEnabled = value; } }
            public MinMaxCurve size { get { return m_ps.m_sizeOverLifetime; } set { m_ps.m_sizeOverLifetime = value; } }
        }

        public partial struct RotationOverLifetimeModule
        {
            private readonly ParticleSystem m_ps;

            internal RotationOverLifetimeModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            public bool enabled { get { return m_ps.m_rotationOverLifetimeEnabled; } set { m_ps.m_rotationOverLifetimeEnabled = value; } }
            public MinMaxCurve z { get { return m_ps.m_rotationOverLifetimeZ; } set { m_ps.m_rotationOverLifetimeZ = value; } }
        }

        public partial struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_ps;

            internal VelocityOverLifetimeModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            public bool enabled { get { return m_ps.m_velocityOverLifetimeEnabled; } set { m_ps.m_velocityOverLifetimeEnabled = value; } }
            public MinMaxCurve x { get { return m_ps.m_velocityX; } set { m_ps.m_velocityX = value; } }
            public MinMaxCurve y { get { return m_ps.m_velocityY; } set { m_ps.m_velocityY = value; } }
            public MinMaxCurve z { get { return m_ps.m_velocityZ; } set { m_ps.m_velocityZ = value; } }
            public MinMaxCurve orbitalY { get { return m_ps.m_orbitalY; } set { m_ps.m_orbitalY = value; } }
            public ParticleSystemSimulationSpace space { get { return m_ps.m_velocitySpace; } set { m_ps.m_velocitySpace = value; } }
        }
    }

    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public ParticleSystemSortMode sortMode { get; set; } = ParticleSystemSortMode.None;
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
    }
}
