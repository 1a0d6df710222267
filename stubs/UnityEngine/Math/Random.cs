// Stand-in for Unity's UnityEngine.Random (engine stand-in): seedable xorshift128 generator, deterministic from the seed.
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        static int s_seed;
        static uint s_x, s_y, s_z, s_w;

        static Random() { Init(Environment.TickCount); }

        static void Init(int value)
        {
            s_seed = value;
            s_x = (uint)value;
            s_y = s_x * 1812433253u + 1u;
            s_z = s_y * 1812433253u + 1u;
            s_w = s_z * 1812433253u + 1u;
            if ((s_x | s_y | s_z | s_w) == 0) s_w = 1u;
        }

        static uint Next()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y; s_y = s_z; s_z = s_w;
            s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
            return s_w;
        }

        public static int seed
        {
            get { return s_seed; }
            set { Init(value); }
        }

        // In [0, 1], both ends included.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        // min and max included.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // min included, max excluded (min when they are equal; in (max, min] when max < min).
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + (long)(Next() % (ulong)((long)max - min)));
            if (min > max) return (int)(min - (long)(Next() % (ulong)((long)min - max)));
            return min;
        }
    }
}
