/*
 * Creates unit visualizers from an integer unit id and player index, creates effect visualizers
 * from an effect id, and loads the resources for a unit id.
 */
namespace Dalvodor.Siege.Game
{
	public interface IUnitVisualizerFactory
	{
		IUnitVisualizer CreateVisualizer ( int unitIdentifier, Unit unit, int playerIndex );
		IUnitEffectVisualizer CreateEffectVisualizer ( GameConstants.UnitEffectId effectIdentifier, Unit unit );
		void LoadUnitResources ( int unitIdentifier );
	}
}
