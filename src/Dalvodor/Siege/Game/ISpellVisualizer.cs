/*
 * Presentation hooks for a spell: one field effect placed at a fixed-point origin, effects on
 * single units, immediate removal of either, and a reticle radius as a float.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public interface ISpellVisualizer
	{
		void InitializeFieldEffect( CardStat cardStats, Vector2Fixed origin );
		void InitializeUnitEffect( Unit unit );
		void RemoveFieldEffectNow();
		void RemoveUnitEffectNow( Unit unit );
		float GetTargetReticleRadius();
	}
}
