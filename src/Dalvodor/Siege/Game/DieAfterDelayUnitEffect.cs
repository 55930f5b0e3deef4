
/*
 * Counts the unit's remaining time down itself, without calling the base update. Once that time
 * reaches zero or below, it kills the unit through unitDeath and returns false.
 */
namespace Dalvodor.Siege.Game
{
	public class DieAfterDelayUnitEffect : TimeLimitedEffect
	{
		public DieAfterDelayUnitEffect()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			millisecondsTillEffectExpires -= elapsedMilliseconds;
			if (millisecondsTillEffectExpires <= 0)
			{
				unit.unitDeath.HandleDeath(unit);
				return false;
			}
			return true;
		}

		public override void EffectAdded(Unit unit)
		{
		}

		public override void EffectRemoved(Unit unit)
		{
		}
	}
}
