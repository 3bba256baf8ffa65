// Stand-in for the Unity engine: Random, a seedable (deterministic per seed) random number source.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = 0;
        static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            get => s_Seed;
            set { s_Seed = value; s_Rng = new System.Random(value); }
        }
        public static void InitState(int seed) => Random.seed = seed;

        // Uniform in [0, 1], both ends included.
        public static float value => s_Rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static float Range(float min, float max) => min + (max - min) * value;

        // min inclusive, max exclusive; if max < min the result lies in (max, min]; equal bounds give min.
        public static int Range(int min, int max)
        {
            if (min < max) return (int)s_Rng.NextInt64(min, max);
            if (min > max) return (int)((long)min - s_Rng.NextInt64(0, (long)min - max));
            return min;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Rng.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(value);
                return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_Rng.NextDouble() * 2.0 - 1.0;
                double angle = s_Rng.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
