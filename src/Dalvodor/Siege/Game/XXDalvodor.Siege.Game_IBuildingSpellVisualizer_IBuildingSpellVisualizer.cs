/*
 * Adds setup and removal of a building effect, tied to one Unit, to the spell visualizer contract.
 */
namespace Dalvodor.Siege.Game
{
	public interface IBuildingSpellVisualizer : ISpellVisualizer
	{
		void InitializeBuildingEffect(Unit building);

		void RemoveBuildingEffect();
	}
}
