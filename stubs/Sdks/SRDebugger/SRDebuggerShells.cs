// Stand-in for SRDebugger (in-game debug console asset) and its CircularBuffer: empty declarations
// of the types that the service interfaces in src/SRDebugger name. Nothing in the game uses them.
namespace SRDebugger
{
    public enum PinAlignment
    {
    }
}

namespace SRDebugger.Internal
{
    public class OptionDefinition
    {
    }
}

namespace SRDebugger.Services
{
    public class ConsoleEntry
    {
    }

    public class BugReport
    {
    }
}

namespace CircularBuffer
{
    public class CircularBuffer<T>
    {
    }
}
