namespace BestHTTP.Decompression.Zlib
{
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers; Default is 0 and is what an
    /// unset field holds.
    /// </summary>
    public enum CompressionStrategy
    {
        /// <summary>
        /// The default strategy. It is most useful for general purpose compression, where
        /// the exact flavor of compression does not matter.
        /// </summary>
        Default = 0,

        /// <summary>
        /// The Filtered strategy is most suitable for compressing input data that contains mostly small values (0..49).
        /// </summary>
        Filtered = 1,

        /// <summary>
        /// The Huffman strategy is meant to be used when the input data is known to be highly random already.
        /// </summary>
        HuffmanOnly = 2,
    }
}
