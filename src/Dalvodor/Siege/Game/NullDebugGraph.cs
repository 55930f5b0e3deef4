/*
 * Debug graph that discards every value; the context's default.
 */
namespace Dalvodor.Siege.Game {
    public class NullDebugGraph : IDebugGraph {
       public void Log(string name, long value) {
           //Do nothing!
       }
    }
}
