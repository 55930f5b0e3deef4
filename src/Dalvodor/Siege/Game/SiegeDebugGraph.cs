/*
 * Implements IDebugGraph by passing each named value to DebugGraph.Log.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class SiegeDebugGraph : IDebugGraph
    {
        public void Log(string name, long value)
        {
            DebugGraph.Log(name, value);
        }
    }
}
