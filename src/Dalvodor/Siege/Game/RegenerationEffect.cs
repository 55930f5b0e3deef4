/*
 * Time-limited heal over time: each update heals millihealthPerSecond scaled by the elapsed time,
 * and TimeLimitedEffect decides expiry.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class RegenerationEffect : TimeLimitedEffect
	{
        public long millihealthPerSecond;

		public RegenerationEffect ()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
		    // Integer division truncates, so 500 per second over 16 ms heals 8.
		    long addedHealth = millihealthPerSecond * elapsedMilliseconds / 1000;
            unit.unitLife.HealDamage(unit, addedHealth);
		    return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded (Unit unit)
		{
		}

        public override void EffectRemoved(Unit unit)
		{
		}
	}
}
