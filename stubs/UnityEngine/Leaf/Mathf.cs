// Stand-in for the Unity engine (UnityEngine): Mathf.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Public in Unity but internal here, so code outside this assembly cannot call
        /// Mathf.Clamp01.
        /// </summary>
        internal static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        /// <summary>
        /// Only the int overload exists here, while Unity also has float and params-array overloads
        /// of Min.
        /// </summary>
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static float LerpAngle(float a, float b, float t)
        {
            float delta = (b - a) % 360f;
            if (delta < 0f)
            {
                delta += 360f;
            }
            if (delta > 180f)
            {
                delta -= 360f;
            }
            return a + delta * Clamp01(t);
        }

        // Gradient noise (Perlin's improved noise), scaled to about 0..1 as Unity's is.
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)Math.Floor(x) & 255, yi = (int)Math.Floor(y) & 255;
            float xf = x - (float)Math.Floor(x), yf = y - (float)Math.Floor(y);
            float u = Fade(xf), v = Fade(yf);
            int aa = Perm[Perm[xi] + yi], ab = Perm[Perm[xi] + yi + 1];
            int ba = Perm[Perm[xi + 1] + yi], bb = Perm[Perm[xi + 1] + yi + 1];
            float x1 = Lerp(Grad(aa, xf, yf), Grad(ba, xf - 1f, yf), u);
            float x2 = Lerp(Grad(ab, xf, yf - 1f), Grad(bb, xf - 1f, yf - 1f), u);
            return (Lerp(x1, x2, v) + 1f) / 2f;
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        private static float Grad(int hash, float x, float y)
        {
            switch (hash & 3)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                default: return -x - y;
            }
        }

        private static readonly int[] Perm = BuildPermutation();

        private static int[] BuildPermutation()
        {
            int[] p = new int[512];
            System.Random random = new System.Random(0);
            int[] baseTable = new int[256];
            for (int i = 0; i < 256; i++)
            {
                baseTable[i] = i;
            }
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int tmp = baseTable[i];
                baseTable[i] = baseTable[j];
                baseTable[j] = tmp;
            }
            for (int i = 0; i < 512; i++)
            {
                p[i] = baseTable[i & 255];
            }
            return p;
        }
    }
}
