/*
 * Adds arrow launching from card stats, and arrow cleanup, to the spell visualizer contract.
 */
namespace Dalvodor.Siege.Game
{
	public interface IArrowStormSpellVisualizer : ISpellVisualizer
	{
		void LaunchArrows(ArrowStormCardStat cardStats);

		void CleanUpArrows();
	}
}
