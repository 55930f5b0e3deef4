using System;
using System.Linq;

namespace BestHTTP.SignalR
{
    /// <summary>
    /// Enumeration of the handled (and known) message types by the SignalR connection.
    /// </summary>
    public enum MessageTypes
    {
        /// <summary>
        /// Used as a heartbeat and the plugin should not do anything with it except when recording the last activity.
        /// </summary>
        KeepAlive,

        /// <summary>
        /// Holds the data sent from the connection to the clients.
        /// </summary>
        Data,

        /// <summary>
        /// Array of MessageTypes.Data.
        /// </summary>
        Multiple,

        /// <summary>
        /// Contains the result of an invocation method.
        /// </summary>
        Result,

        /// <summary>
        /// Contains the errors of an invocation method.
        /// </summary>
        Failure,

        /// <summary>
        /// The server wants to invoke a method on the client.
        /// </summary>
        MethodCall,

        /// <summary>
        /// Contains the current progress of a long running invocation method.
        /// </summary>
        Progress
    }
}

namespace BestHTTP.SignalR.Messages
{
    /// <summary>
    /// Every server message have to implement this interface.
    /// </summary>
    public interface IServerMessage
    {
        /// <summary>
        /// Type of the message.
        /// </summary>
        MessageTypes Type { get; }

        /// <summary>
        /// Deserialize the data object to its type.
        /// </summary>
        /// <param name="data">An object created by the Connection's Encoder (MS' or Mini's) from the raw json string .</param>
        void Parse(object data);
    }
}
