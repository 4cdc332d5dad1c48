// Stand-in for Unity's engine (not the real engine): float maths.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Float maths over System.Math: each function works in double and casts its result back to
    /// float.
    /// </summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }
}
