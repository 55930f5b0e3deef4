using BestHTTP.SignalR.Messages;
using BestHTTP.SignalR.Authentication;
using BestHTTP.SignalR.Transports;

namespace BestHTTP.SignalR
{
    /// <summary>
    /// WebSocket is 0, so an unset transport type reads as WebSocket rather than LongPoll.
    /// </summary>
    public enum TransportTypes
    {
        /// <summary>
        /// WebSocket transport.
        /// </summary>
        WebSocket,

        /// <summary>
        /// Server-Sent Event transport.
        /// </summary>
        ServerSentEvents,

        /// <summary>
        /// Long polling transport.
        /// </summary>
        LongPoll
    }
}
