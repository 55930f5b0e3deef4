/*
 * Base for effects with a countdown: each update subtracts the elapsed time and returns false once
 * the remaining time reaches zero or below, which signals expiry. Subclasses supply the add and
 * remove hooks.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public abstract class TimeLimitedEffect : IUnitEffect
	{
		public long millisecondsTillEffectExpires;

        public virtual bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            millisecondsTillEffectExpires -= elapsedMilliseconds;

            if (millisecondsTillEffectExpires <= 0)
                return false;

			return true;
        }

        public abstract void EffectAdded (Unit unit);

        public abstract void EffectRemoved (Unit unit);
	}
}
