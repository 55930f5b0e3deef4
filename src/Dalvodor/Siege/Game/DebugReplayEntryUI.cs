/*
 * Empty subclass of VirtualListEntry that adds no members of its own.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class DebugReplayEntryUI : VirtualListEntry
    {

    }
}
