/*
 * Adds a shrink call and an enlarge-by-factor call for a unit to the unit effect visualizer
 * contract.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public interface IGrowSpellVisualizer : IUnitEffectVisualizer
	{
		void ShrinkVisualizer(Unit unit);

		void StartEnlargeVisualizer(int growFactor, Unit target);
	}
}
