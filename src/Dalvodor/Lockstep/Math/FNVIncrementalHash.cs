namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// 64-bit FNV-1a, folded one value at a time into a running hash: each byte is XORed in and
    /// then multiplied by the FNV prime. Values are taken as little-endian bytes, and a vector as
    /// X then Y, so the same values in the same order give the same hash on every client.
    /// </summary>
    public static class FNVIncrementalHash
    {
        /// <summary>
        /// Starting value for a new running hash.
        /// </summary>
        public const ulong OffsetBasis = 14695981039346656037UL;

        private const ulong Prime = 1099511628211UL;

        public static ulong CalculateIncrementalHash(byte value, ulong hashValue)
        {
            return (hashValue ^ value) * Prime;
        }

        public static ulong CalculateIncrementalHash(bool value, ulong hashValue)
        {
            return CalculateIncrementalHash(value ? (byte)1 : (byte)0, hashValue);
        }

        public static ulong CalculateIncrementalHash(int value, ulong hashValue)
        {
            return HashBytes((uint)value, 4, hashValue);
        }

        public static ulong CalculateIncrementalHash(long value, ulong hashValue)
        {
            return HashBytes((ulong)value, 8, hashValue);
        }

        /// <summary>Folds in the low byteCount bytes of bits, lowest first.</summary>
        private static ulong HashBytes(ulong bits, int byteCount, ulong hashValue)
        {
            for (int i = 0; i < byteCount; i++)
            {
                hashValue = CalculateIncrementalHash((byte)bits, hashValue);
                bits >>= 8;
            }
            return hashValue;
        }

        public static ulong CalculateIncrementalHash(Vector2Fixed value, ulong hashValue)
        {
            hashValue = CalculateIncrementalHash(value.X, hashValue);
            return CalculateIncrementalHash(value.Y, hashValue);
        }
    }
}
