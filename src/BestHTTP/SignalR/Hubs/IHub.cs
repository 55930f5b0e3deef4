using System;
using BestHTTP.SignalR.Messages;

namespace BestHTTP.SignalR.Hubs
{
    /// <summary>
    /// Called when a method that a client invoked returned with a result message.
    /// </summary>
    public delegate void OnMethodResultDelegate(Hub hub, ClientMessage originalMessage, ResultMessage result);

    /// <summary>
    /// Called when a method that a client invoked returned with a failure.
    /// </summary>
    public delegate void OnMethodFailedDelegate(Hub hub, ClientMessage originalMessage, FailureMessage error);

    /// <summary>
    /// Called when a method that a client invoked report some progress. For example long running upload or download.
    /// </summary>
    public delegate void OnMethodProgressDelegate(Hub hub, ClientMessage originialMessage, ProgressMessage progress);
    
    /// <summary>
    /// Contract between a Connection and one hub: inbound method calls and server messages arrive
    /// through OnMethod and OnMessage, and outbound ones leave through Call. HasSentMessageId takes
    /// a UInt64, the same type as IHubMessage.InvocationId.
    /// </summary>
    public interface IHub
    {
        /// <summary>
        /// Settable, so the Connection can be attached after the hub is created.
        /// </summary>
        Connection Connection { get; set; } 

        /// <summary>
        /// Called by the Connection to handle an incoming MethodCallMessage
        /// </summary>
        void OnMethod(MethodCallMessage msg);

        /// <summary>
        /// Called by the Connection to handle an incoming ResultMessage
        /// </summary>
        void OnMessage(IServerMessage msg); 
        
        /// <summary>
        /// Called by the Connection to send a ClientMessage
        /// </summary>
        bool Call(ClientMessage msg);

        /// <summary>
        /// Return true if a message with the specified id is still registered in the hub for a result.
        /// </summary>
        bool HasSentMessageId(UInt64 id);

        /// <summary>
        /// Called by the Connection when the Connection is closing, because of a call to Connection.Close()
        /// </summary>
        void Close();
    }
}
