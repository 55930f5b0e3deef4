// Stand-in for BestHTTP (Best HTTP/2 Pro): empty declarations of the connection, Server-Sent
// Events and SignalR types that the delegates and interfaces in src/BestHTTP name. Nothing in
// the game uses SignalR or Server-Sent Events.
namespace BestHTTP
{
    public class ConnectionBase
    {
    }
}

namespace BestHTTP.ServerSentEvents
{
    public class EventSource
    {
    }

    public class Message
    {
    }
}

namespace BestHTTP.SignalR
{
    public class Connection
    {
    }
}

namespace BestHTTP.SignalR.Hubs
{
    public class Hub
    {
    }
}

namespace BestHTTP.SignalR.Messages
{
    public struct ClientMessage
    {
    }

    public class MethodCallMessage
    {
    }

    public class ResultMessage
    {
    }

    public class FailureMessage
    {
    }

    public class ProgressMessage
    {
    }
}

namespace BestHTTP.SignalR.Authentication
{
    public interface IAuthenticationProvider
    {
    }
}

namespace BestHTTP.SignalR.Transports
{
    public class TransportBase
    {
    }
}
