// Stand-in for SwrveUnity (Swrve SDK for Unity): empty declarations of the types that the
// interfaces in src/SwrveUnity name. Nothing in the game uses them.
namespace SwrveUnity
{
    public class SwrveAssetsQueueItem
    {
    }
}

namespace SwrveUnity.Helpers
{
    public class RESTResponse
    {
    }
}

namespace SwrveUnity.Messaging
{
    public class SwrveMessage
    {
    }

    public class SwrveMessageFormat
    {
    }
}
