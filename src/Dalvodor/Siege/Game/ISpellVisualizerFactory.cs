/*
 * Builds one spell visualizer for a given card id and spell.
 */
using Dalvodor.Siege.SharedDataDefinitions;
namespace Dalvodor.Siege.Game
{
	public interface ISpellVisualizerFactory
	{
		ISpellVisualizer CreateVisualizer ( CardId cardIdentifier, Spell spell );
	}
}
