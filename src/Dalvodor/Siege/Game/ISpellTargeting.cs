/*
 * Chooses a spell's first target units from a simulation context, a fixed-point origin and card
 * stats.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public interface ISpellTargeting
	{
		IEnumerable<Unit> GetInitialTargets( GameSimulationContext gameSimulationContext, Vector2Fixed origin, CardStat cardStats );
	}
}
