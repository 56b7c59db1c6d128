// Stand-in for UnityEngine (Unity's math types), written for this project; not Unity's code.

namespace UnityEngine
{
    /// <summary>
    /// Random numbers from one shared System.Random (jobs run on the calling thread, so no
    /// two callers meet).
    /// Range(int, int) excludes max; Range(float, float) and value
    /// include both ends.
    /// </summary>
    public static class Random
    {
        private static System.Random _random = new System.Random();

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return NextUnit(); }
        }

        /// <summary>
        /// An int in [minInclusive, maxExclusive); minInclusive when the two are equal. When max is
        /// below min the result lies in (maxExclusive, minInclusive].
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + _random.NextInt64((long)maxExclusive - minInclusive));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - _random.NextInt64((long)minInclusive - maxExclusive));
            }
            return minInclusive;
        }

        /// <summary>A float in [minInclusive, maxInclusive], both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * NextUnit();
        }

        /// <summary>A point uniformly distributed inside the unit sphere.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(NextSigned(), NextSigned(), NextSigned());
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        // [0, 1] inclusive.
        private static float NextUnit()
        {
            return (float)(_random.Next() / (double)(int.MaxValue - 1));
        }

        // [-1, 1].
        private static float NextSigned()
        {
            return NextUnit() * 2f - 1f;
        }
    }
}
