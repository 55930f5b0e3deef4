// Stand-in for DebugGraph (an on-screen debug graph utility): there is no screen to draw on, so
// values are dropped.
public static class DebugGraph
{
    public static void Log(string name, long value)
    {
    }
}
