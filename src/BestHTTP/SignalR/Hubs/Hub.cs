using BestHTTP.SignalR.Messages;
using BestHTTP.SignalR.Transports;
using BestHTTP.SignalR.JsonEncoders;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BestHTTP.SignalR.Hubs
{
    /// <summary>
    /// Used to get response or progress for a SendTracked call.
    /// </summary>
    public delegate void OnMethodCallCallbackDelegate(Hub hub, MethodCallMessage methodCall);

    /// <summary>
    /// Called when a method is called on the server. This delegate type should be used for methods declared on the client-side and mapped to server methods.
    /// </summary>
    public delegate void OnMethodCallDelegate(Hub hub, string method, params object[] args);
}
