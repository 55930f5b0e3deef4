/*
 * Contract for a protocol object that reports whether it is closed and handles pending events.
 */
namespace BestHTTP
{
    public interface IProtocol
    {
        bool IsClosed { get; }

        void HandleEvents();
    }
}
