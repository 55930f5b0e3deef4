namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// Table-driven trigonometry in integers, so every client computes the same values. Sin and
    /// Cos take whole degrees, any value, wrapped to 0..359, and return thousandths: Cos(0) is
    /// 1000. Atan2Deg returns thousandths of a degree.
    /// </summary>
    public static class Trig
    {
        /// <summary>
        /// sin(d) * 1000, rounded, for d = 0..90; the other quadrants come from symmetry.
        /// </summary>
        private static readonly int[] sinTable =
        {
            0, 17, 35, 52, 70, 87, 105, 122, 139, 156, 174, 191, 208, 225, 242, 259, 276, 292, 309, 326,
            342, 358, 375, 391, 407, 423, 438, 454, 469, 485, 500, 515, 530, 545, 559, 574, 588, 602, 616, 629,
            643, 656, 669, 682, 695, 707, 719, 731, 743, 755, 766, 777, 788, 799, 809, 819, 829, 839, 848, 857,
            866, 875, 883, 891, 899, 906, 914, 921, 927, 934, 940, 946, 951, 956, 961, 966, 970, 974, 978, 982,
            985, 988, 990, 993, 995, 996, 998, 999, 999, 1000, 1000
        };

        /// <summary>
        /// atan(2^-i) in millionths of a degree, the rotation angles of the CORDIC steps in Atan2Deg.
        /// </summary>
        private static readonly long[] cordicAngles =
        {
            45000000, 26565051, 14036243, 7125016, 3576334, 1789911, 895174, 447614,
            223811, 111906, 55953, 27976, 13988, 6994, 3497, 1749,
            874, 437, 219, 109, 55, 27, 14, 7
        };

        public static int Sin(int degrees)
        {
            int angle = degrees % 360;
            if (angle < 0)
            {
                angle += 360;
            }

            if (angle <= 90)
            {
                return sinTable[angle];
            }
            if (angle <= 180)
            {
                return sinTable[180 - angle];
            }
            if (angle <= 270)
            {
                return -sinTable[angle - 180];
            }
            return -sinTable[360 - angle];
        }

        public static int Cos(int degrees)
        {
            // The remainder is taken first so adding 90 cannot overflow.
            return Sin(degrees % 360 + 90);
        }

        /// <summary>
        /// Angle of (x, y) in thousandths of a degree, measured from +X towards +Y, in
        /// -180000..180000. (0, 0) gives 0.
        /// </summary>
        public static long Atan2Deg(long y, long x)
        {
            if (x == 0 && y == 0)
            {
                return 0;
            }

            long ax = x < 0 ? -x : x;
            long ay = y < 0 ? -y : y;

            // First-quadrant angle in millidegrees; the axes are exact.
            long firstQuadrant;
            if (ay == 0)
            {
                firstQuadrant = 0;
            }
            else if (ax == 0)
            {
                firstQuadrant = 90000;
            }
            else
            {
                // Both components are scaled so the larger lies in [2^39, 2^40): the shifts
                // below then keep their precision and the CORDIC gain of about 1.65 cannot
                // overflow.
                long larger = ax > ay ? ax : ay;
                while (larger >= (1L << 40))
                {
                    ax >>= 1;
                    ay >>= 1;
                    larger >>= 1;
                }
                while (larger < (1L << 39))
                {
                    ax <<= 1;
                    ay <<= 1;
                    larger <<= 1;
                }

                // Vectoring mode: rotate the vector onto the X axis, summing the angles turned.
                long cx = ax;
                long cy = ay;
                long microDegrees = 0;
                for (int i = 0; i < cordicAngles.Length; i++)
                {
                    long nx;
                    if (cy > 0)
                    {
                        nx = cx + (cy >> i);
                        cy = cy - (cx >> i);
                        microDegrees += cordicAngles[i];
                    }
                    else
                    {
                        nx = cx - (cy >> i);
                        cy = cy + (cx >> i);
                        microDegrees -= cordicAngles[i];
                    }
                    cx = nx;
                }
                firstQuadrant = (microDegrees + 500) / 1000;
            }

            if (x >= 0)
            {
                return y >= 0 ? firstQuadrant : -firstQuadrant;
            }
            return y >= 0 ? 180000 - firstQuadrant : firstQuadrant - 180000;
        }
    }
}
