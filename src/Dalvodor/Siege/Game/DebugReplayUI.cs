/*
 * Empty subclass of VirtualListScroller that adds no members of its own.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class DebugReplayUI : VirtualListScroller
    {
    }
}
