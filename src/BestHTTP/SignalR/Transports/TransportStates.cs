using BestHTTP;
using BestHTTP.Logger;
using BestHTTP.SignalR.Messages;
using BestHTTP.SignalR.JsonEncoders;

namespace BestHTTP.SignalR.Transports
{
    /// <summary>
    /// A transport can be in one of the following states.
    /// </summary>
    public enum TransportStates
    {
        /// <summary>
        /// Prepared and ready to connect.
        /// </summary>
        Initial,

        /// <summary>
        /// The transport is connecting.
        /// </summary>
        Connecting,

        /// <summary>
        /// Connected.
        /// </summary>
        Connected,

        /// <summary>
        /// The transport is trying to reconnect.
        /// </summary>
        Reconnecting,

        /// <summary>
        /// Start is in progress.
        /// </summary>
        Starting,

        /// <summary>
        /// Abort or Stop is in progress.
        /// </summary>
        Closing,

        /// <summary>
        /// The connection is closed.
        /// </summary>
        Closed
    }
}
