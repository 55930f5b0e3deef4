/*
 * Six request methods stored in a byte, Get being 0 and Patch 5.
 */
namespace BestHTTP
{
    public enum HTTPMethods : byte
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }
}
