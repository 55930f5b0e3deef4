/*
 * Three deflate flavors, implicitly numbered 0, 1 and 2 in order.
 */
namespace BestHTTP.Decompression.Zlib
{
    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }
}
