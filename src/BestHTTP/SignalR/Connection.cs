using System.Linq;

using BestHTTP.Logger;
using BestHTTP.SignalR.Authentication;
using BestHTTP.SignalR.Hubs;
using BestHTTP.SignalR.JsonEncoders;
using BestHTTP.SignalR.Messages;
using BestHTTP.SignalR.Transports;

using Newtonsoft.Json.Linq;

namespace BestHTTP.SignalR
{
    public delegate void OnClosedDelegate(Connection connection);

    public delegate void OnConnectedDelegate(Connection connection);

    /// <summary>
    /// Shares its name with the ServerSentEvents OnErrorDelegate but takes a Connection; importing
    /// both namespaces makes the bare name ambiguous.
    /// </summary>
    public delegate void OnErrorDelegate(Connection connection, string error);

    public delegate void OnNonHubMessageDelegate(Connection connection, object data);

    /// <summary>
    /// The type argument tells a handler which request it receives, for example
    /// RequestTypes.Negotiate.
    /// </summary>
    public delegate void OnPrepareRequestDelegate(Connection connection, HTTPRequest req, RequestTypes type);

    /// <summary>
    /// Receives both ends of the transition, so handlers can react to specific moves such as
    /// Connected to Reconnecting.
    /// </summary>
    public delegate void OnStateChanged(Connection connection, ConnectionStates oldState, ConnectionStates newState);

    /// <summary>
    /// Indicates the state that the Connection is currently in.
    /// </summary>
    public enum ConnectionStates
    {
        /// <summary>
        /// Initial state of the connection.
        /// </summary>
        Initial = 0,

        /// <summary>
        /// If an IAuthenticationProvider is set in the Connection's Credentials property, and the IAuthenticationProvider returns true from its IsPreAuthRequired() function, then the plugin will send an authentication request to the server before the real connection process would start.
        /// </summary>
        Authenticating = 1,

        /// <summary>
        /// At the moment, the plugin is executing the 'negotiate' HTTP request.
        /// </summary>
        Negotiating = 2,

        /// <summary>
        /// At the moment, the plugin is executing the 'connect', 'start' and 'poll' HTTP requests.
        /// </summary>
        Connecting = 3,

        /// <summary>
        /// The connection is up and running.
        /// </summary>
        Connected = 4,

        /// <summary>
        /// The connection is up but at the moment the plugin is executing the 'reconnect' HTTP request. This state machine is reachable from the Connected state.
        /// </summary>
        Reconnecting = 5,

        /// <summary>
        /// Connection is closed.
        /// </summary>
        Closed = 6
    }
}
