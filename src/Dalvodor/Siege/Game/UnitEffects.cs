/*
 * Unit effect lifecycle with a bool-returning timed update, plus a variant that reports a
 * percentage of healing reduced.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public interface IUnitEffect
	{
		bool UpdateEffect( Unit unit, long elapsedMilliseconds );
		void EffectAdded( Unit unit );
		void EffectRemoved( Unit unit );
	}

	public interface IUnitHealDampenEffect : IUnitEffect
	{
		long GetPercentHealingReduced();
	}

}
