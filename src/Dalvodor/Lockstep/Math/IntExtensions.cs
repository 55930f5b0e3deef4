namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// Integer helpers for the deterministic simulation. Both int and long receivers are needed,
    /// because an extension's receiver is never widened.
    /// </summary>
    public static class IntExtensions
    {
        public static int Max(this int a, int b)
        {
            return a > b ? a : b;
        }

        public static long Max(this long a, long b)
        {
            return a > b ? a : b;
        }

        public static int Min(this int a, int b)
        {
            return a < b ? a : b;
        }

        public static long Min(this long a, long b)
        {
            return a < b ? a : b;
        }

        public static int Clamp(this int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static long Clamp(this long value, long min, long max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        /// <summary>
        /// Floor of the square root, bit by bit so every client gets the same answer. Zero and
        /// negative values give 0.
        /// </summary>
        public static long ISqrt(this long value)
        {
            if (value <= 0)
            {
                return 0;
            }

            long remainder = value;
            long root = 0;
            long bit = 1L << 62;
            while (bit > remainder)
            {
                bit >>= 2;
            }

            while (bit != 0)
            {
                if (remainder >= root + bit)
                {
                    remainder -= root + bit;
                    root = (root >> 1) + bit;
                }
                else
                {
                    root >>= 1;
                }
                bit >>= 2;
            }
            return root;
        }

        /// <summary>
        /// Square root at the fixed-point scale of 1000: the input is a square already divided by
        /// 1000, so 2000 (a half-diagonal of 1000 by 1000) gives 1414.
        /// </summary>
        public static long ISqrtFixed(this long value)
        {
            return ISqrt(value * 1000L);
        }
    }
}
