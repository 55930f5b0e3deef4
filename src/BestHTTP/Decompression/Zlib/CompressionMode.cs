/*
 * Two modes; Compress is 0, so it is the default value.
 */
namespace BestHTTP.Decompression.Zlib
{
    public enum CompressionMode
    {
        Compress,
        Decompress
    }
}
