/*
 * Adds the same building effect setup and removal pair to the unit effect visualizer contract
 * instead.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public interface IBuildingUnitEffectVisualizer : IUnitEffectVisualizer
	{
		void InitializeBuildingEffect(Unit building);

		void RemoveBuildingEffect();
	}
}
