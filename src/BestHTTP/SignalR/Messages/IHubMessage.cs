using System;

namespace BestHTTP.SignalR.Messages
{
    /// <summary>
    /// Methods return values -hub messages- can be sent back to as a response.
    /// </summary>
    public interface IHubMessage
    {
        /// <summary>
        /// UInt64, so ids are unsigned and compare directly with IHub.HasSentMessageId.
        /// </summary>
        UInt64 InvocationId { get; }
    }
}
