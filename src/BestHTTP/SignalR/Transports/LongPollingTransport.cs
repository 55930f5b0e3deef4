using BestHTTP.Logger;
using BestHTTP.SignalR.Hubs;
using BestHTTP.SignalR.JsonEncoders;
using BestHTTP.SignalR.Messages;

using Newtonsoft.Json.Linq;

namespace BestHTTP.SignalR.Transports
{
    /// <summary>
    /// Called when the state of the transport changed.
    /// </summary>
    public delegate void OnTransportStateChangedDelegate(TransportBase transport, TransportStates oldState, TransportStates newState);
}
