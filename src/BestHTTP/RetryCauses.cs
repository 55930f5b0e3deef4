/*
 * Four retry causes; None is 0, so it is the default value.
 */
namespace BestHTTP
{
    internal enum RetryCauses
    {
        None,

        Reconnect,

        Authenticate,

        ProxyAuthenticate,
    }
}
