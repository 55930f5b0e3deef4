using BestHTTP.Extensions;

namespace BestHTTP.ServerSentEvents
{
    /// <summary>
    /// All possible states that a user can implement eventsource client.
    /// </summary>
    public enum States
    {
        /// <summary>
        /// The event source is initialized.
        /// </summary>
        Initial,

        /// <summary>
        /// The plugin will try to connect to the server.
        /// </summary>
        Connecting,

        /// <summary>
        /// Once the connection has been established, the IEventSource is open, and event messages fired from the server are delivered to the client.
        /// </summary>
        Open,

        /// <summary>
        /// When the underlying connection is broken, or when the "retry" field is received from the server, the IEventSource enters a new "waiting/delayed" and "retrying" phase. The message will be resend after "retry" milliseconds.
        /// </summary>
        Retrying,

        /// <summary>
        /// The Close function called and the plugin is closing the connection.
        /// </summary>
        Closing,

        /// <summary>
        /// The IEventSource has been closed. The plugin has exhausted all available retry attempts and the client gave up, or the connection closed by the Close function.
        /// </summary>
        Closed
    }

    public delegate void OnGeneralEventDelegate(EventSource eventSource);

    /// <summary>
    /// Same signature as OnEventDelegate below, but a distinct type, so an instance of one cannot
    /// be assigned to the other.
    /// </summary>
    public delegate void OnMessageDelegate(EventSource eventSource, Message message);

    public delegate void OnErrorDelegate(EventSource eventSource, string error);

    /// <summary>
    /// The only delegate here that returns bool; with several handlers attached, only the last
    /// handler's result reaches the caller.
    /// </summary>
    public delegate bool OnRetryDelegate(EventSource eventSource);

    public delegate void OnEventDelegate(EventSource eventSource, Message message);

    /// <summary>
    /// Both the old and new state are passed, so handlers need not track the previous state
    /// themselves.
    /// </summary>
    public delegate void OnStateChangedDelegate(EventSource eventSource, States oldState, States newState);
}
