// Stand-in for UnityEngine.ParticleSystem and its modules (Unity engine), written for this project's
// stand-in engine. The stand-in makes no particles: a system holds its settings and whether it plays.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An effect that emits particles. Its modules are handles: a value set through a module copy
    /// changes the system itself, as in Unity.
    /// </summary>
    public class ParticleSystem : Component
    {
        [SerializeField]
        private MinMaxGradient StartColor = new MinMaxGradient(Color.white);

        [SerializeField]
        private MinMaxCurve StartLifetime = new MinMaxCurve(5f);

        [SerializeField]
        private int MaxParticles = 1000;

        [SerializeField]
        private MinMaxCurve RateOverTime = new MinMaxCurve(10f);

        [SerializeField]
        private MinMaxGradient ColorOverLifetime = new MinMaxGradient(new Gradient());

        [NonSerialized]
        private bool Playing;

        public bool isPlaying => Playing;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        /// <summary>
        /// Starts this system and the systems under it.
        /// </summary>
        public void Play() => SetPlaying(true);

        /// <summary>
        /// Stops this system and the systems under it from emitting.
        /// </summary>
        public void Stop() => SetPlaying(false);

        private void SetPlaying(bool playing)
        {
            foreach (var system in GetComponentsInChildren<ParticleSystem>(true))
            {
                system.Playing = playing;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem System;

            internal MainModule(ParticleSystem system)
            {
                System = system;
            }

            /// <summary>
            /// A copy of the colour particles start with; it changes the system when set back.
            /// </summary>
            public MinMaxGradient startColor
            {
                get => System.StartColor.Copy();
                set => System.StartColor = value.Copy();
            }

            public MinMaxCurve startLifetime
            {
                get => System.StartLifetime;
                set => System.StartLifetime = value;
            }

            public int maxParticles
            {
                get => System.MaxParticles;
                set => System.MaxParticles = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem System;

            internal EmissionModule(ParticleSystem system)
            {
                System = system;
            }

            /// <summary>
            /// Particles emitted a second.
            /// </summary>
            public MinMaxCurve rateOverTime
            {
                get => System.RateOverTime;
                set => System.RateOverTime = value;
            }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem System;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                System = system;
            }

            /// <summary>
            /// A copy of the colour over a particle's life; it changes the system when set back.
            /// </summary>
            public MinMaxGradient color
            {
                get => System.ColorOverLifetime.Copy();
                set => System.ColorOverLifetime = value.Copy();
            }
        }

        /// <summary>
        /// A number that particles take; the stand-in keeps the constant form.
        /// </summary>
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField]
            private float Constant;

            public MinMaxCurve(float constant)
            {
                Constant = constant;
            }

            public float constant
            {
                get => Constant;
                set => Constant = value;
            }

            /// <summary>
            /// The value at a point of the particle's life (0..1): the constant.
            /// </summary>
            public float Evaluate(float time) => Constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>
        /// A colour that particles take: one colour or a gradient over their life.
        /// </summary>
        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField]
            private Color Color;

            [SerializeField]
            private Gradient Gradient;

            public MinMaxGradient(Color color)
            {
                Color = color;
                Gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                Color = Color.white;
                Gradient = gradient;
            }

            public Color color
            {
                get => Color;
                set => Color = value;
            }

            public Gradient gradient
            {
                get => Gradient;
                set => Gradient = value;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);

            internal MinMaxGradient Copy()
            {
                var copy = this;
                if (Gradient != null)
                {
                    copy.Gradient = new Gradient();
                    copy.Gradient.SetKeys(Gradient.colorKeys, Gradient.alphaKeys);
                }
                return copy;
            }
        }
    }
}
