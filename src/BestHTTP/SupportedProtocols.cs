using BestHTTP.Decompression.Zlib;
using BestHTTP.Extensions;

namespace BestHTTP
{
    /// <summary>
    /// Enumeration of the currently supported protocols by the plugin.
    /// </summary>
    public enum SupportedProtocols
    {
        /// <summary>
        /// Unknown is 0, so an unset protocol reads as Unknown rather than HTTP.
        /// </summary>
        Unknown,
        
        HTTP,

        WebSocket,

        ServerSentEvents,
    }
}
