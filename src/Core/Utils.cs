/*
 * Shared helpers: turning Engine's 1/10000 s ticks into seconds, a lock-guarded random generator,
 * small number and color math, and joining arrays.
 */
using System;

namespace SollaLin.Core
{
    public static class Utils
    {
        #region Methods

        /// <summary>
        /// 25,000 ticks give 2.5 s.
        /// </summary>
        public static double Ticks2Secs(long ticks) { return ticks / 10000d; }

        static readonly System.Random m_Random = new System.Random();

        /// <summary>
        /// A random double from min up to max.
        /// </summary>
        public static double Random(double min, double max)
        {
            // System.Random is not thread-safe, so every call takes the lock. NextDouble is below
            // 1, so the result lies in [min, max).
            lock (m_Random)
                return min + m_Random.NextDouble() * (max - min);
        }


        #endregion

        #region Classes

        public static class Math
        {
            #region Fields

            public const float PI = 3.1415926535897931f;

            #endregion

            #region Methods

            public static ushort avg(params ushort[] numbers)
            {
                // Summing in long keeps the total from overflowing. The division truncates, so
                // avg(1, 2) is 1, and an empty list throws DivideByZeroException.
                long sum = 0;
                foreach (ushort num in numbers)
                    sum += num;
                return (ushort)(sum / numbers.Length);
            }

            public static System.Drawing.Color avg(params System.Drawing.Color[] colors)
            {
                int l = colors.Length;
                int rt = 0, gt = 0, bt = 0, at = 0;
                foreach (var c in colors)
                {
                    rt += c.R;
                    gt += c.G;
                    bt += c.B;
                    at += c.A;
                }
                // Each channel is averaged with truncation: opaque (255,0,0) and (0,0,255) give
                // (127,0,127) at alpha 255. An empty array divides by zero.
                return System.Drawing.Color.FromArgb(at / l, rt / l, gt / l, bt / l);
            }

            public static float abs(float a) { return System.Math.Abs(a); }

            public static float sin(float a) { return (float)System.Math.Sin(a); }

            public static float cos(float a) { return (float)System.Math.Cos(a); }

            public static int dist(int x1, int y1, int x2, int y2)
            {
                long dx = x2 - x1;
                long dy = y2 - y1;
                // The square root is truncated: (0,0) to (3,4) gives 5, and (0,0) to (1,1) gives
                // 1.
                return (int)System.Math.Sqrt(dx * dx + dy * dy);
            }

            public static ushort clamp(int val, ushort min, ushort max)
            {
                if (val < min) return min;
                if (val > max) return max;
                return (ushort)val;
            }

            public static float clamp1(float v)
            {
                // Keeps v within 0.0001..0.9999, never exactly 0 or 1. NaN fails both comparisons
                // and is returned unchanged.
                if (v < 0.0001f) return 0.0001f;
                else if (v > 0.9999f) return 0.9999f;
                else return v;
            }

            public static ushort clamp(long val, ushort min, ushort max)
            {
                if (val < min) return min;
                if (val > max) return max;
                return (ushort)val;
            }

            /// <summary>
            /// Clamps to the full ushort range: -5 gives 0 and 70000 gives 65535.
            /// </summary>
            public static ushort clamp16(int val) { return clamp(val, 0, ushort.MaxValue); }

            public static ushort clamp16(long val) { return clamp(val, 0, ushort.MaxValue); }

            #endregion

        }

        public static class Arrays
        {
            /// <summary>
            /// The items of the first array, then those of the second.
            /// </summary>
            public static T[] Join<T>(T[] first, T[] second)
            {
                T[] res = new T[first.Length + second.Length];
                first.CopyTo(res, 0);
                // The second array starts right after the last index of the first.
                second.CopyTo(res, first.Length);
                return res;
            }
        }

        #endregion
    }
}
