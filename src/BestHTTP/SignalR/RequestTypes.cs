/*
 * Eight SignalR request kinds, implicitly numbered 0 for Negotiate through 7 for Ping.
 */
namespace BestHTTP.SignalR
{
    public enum RequestTypes
    {
        Negotiate,
        
        Connect,
        
        Start,
        
        Poll,
        
        Send,
        
        Reconnect,
        
        Abort,

        Ping,
    }
}
