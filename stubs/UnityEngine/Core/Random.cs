// Stand-in for the engine's Random: seeded generator (fixed seed, InitState to change it).
namespace UnityEngine
{
    public static partial class Random
    {
        /// <summary>
        /// The seed is fixed, so every run yields the same sequence until InitState is called.
        /// Unity seeds its generator from an arbitrary value at startup.
        /// </summary>
        private static System.Random s_rng = new System.Random(12345);
        private static int s_seed = 12345;

        public static void InitState(int seed)
        {
            s_seed = seed;
            s_rng = new System.Random(seed);
        }

        public static float value
        {
            get { return (float)s_rng.NextDouble(); }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)s_rng.NextDouble() * (maxInclusive - minInclusive);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return s_rng.Next(minInclusive, maxExclusive);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.x * v.x + v.y * v.y <= 1f)
                    {
                        return v;
                    }
                }
            }
        }
    }
}
