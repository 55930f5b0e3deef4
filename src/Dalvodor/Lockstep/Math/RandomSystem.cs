namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// Mersenne Twister (MT19937) random numbers for the lockstep simulation. Integer only, so
    /// every client seeded with the same value draws the same sequence; the order of the draws is
    /// part of the simulation state.
    /// </summary>
    public class RandomSystem
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MatrixA = 0x9908b0dfU;
        private const uint UpperMask = 0x80000000U;
        private const uint LowerMask = 0x7fffffffU;

        private readonly uint[] mt = new uint[N];
        /// <summary>
        /// N + 1 means not seeded yet; the first draw then seeds with 5489 as the reference
        /// implementation does.
        /// </summary>
        private int mti = N + 1;

        public void init_genrand(uint seed)
        {
            mt[0] = seed;
            for (mti = 1; mti < N; mti++)
            {
                mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
            }
        }

        /// <summary>
        /// Next 32-bit value of the sequence.
        /// </summary>
        private uint genrand_int32()
        {
            uint y;

            if (mti >= N)
            {
                if (mti == N + 1)
                {
                    init_genrand(5489U);
                }

                int kk;
                for (kk = 0; kk < N - M; kk++)
                {
                    y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
                    mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
                }
                for (; kk < N - 1; kk++)
                {
                    y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
                    mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
                }
                y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
                mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) * MatrixA);

                mti = 0;
            }

            y = mt[mti++];

            // Tempering
            y ^= (y >> 11);
            y ^= (y << 7) & 0x9d2c5680U;
            y ^= (y << 15) & 0xefc60000U;
            y ^= (y >> 18);

            return y;
        }

        /// <summary>
        /// Uniform in [0, n), e.g. n = 360 gives 0 to 359. n of 1 or less gives 0 and still uses
        /// one draw, so the sequence stays the same on every client.
        /// </summary>
        public int genrand_intToN(int n)
        {
            uint value = genrand_int32();
            if (n <= 1)
            {
                return 0;
            }
            return (int)(value % (uint)n);
        }

        /// <summary>
        /// Uniform in [min, max], both ends included, e.g. (1, 3) gives 1, 2 or 3. A max below min
        /// gives min.
        /// </summary>
        public int genrand_intOnInterval(int min, int max)
        {
            uint value = genrand_int32();
            long range = (long)max - min + 1;
            if (range <= 1)
            {
                return min;
            }
            return (int)(min + (long)(value % (ulong)range));
        }

        /// <summary>
        /// The state word the next draw starts from, mixed with the position in the state array,
        /// so it changes with every draw. Read for the frame hash; it draws nothing.
        /// </summary>
        public uint peek_state()
        {
            return mt[mti % N] ^ (uint)mti;
        }
    }
}
