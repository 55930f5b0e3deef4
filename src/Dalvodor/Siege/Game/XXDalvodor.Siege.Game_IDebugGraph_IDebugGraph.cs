/*
 * Records named long values for a debug graph.
 */
namespace Dalvodor.Siege.Game
{
	public interface IDebugGraph
	{
		void Log(string name, long value);
	}
}
