
/*
 * A timed effect that speeds up a unit's attacks by
 * holdTheLineStats.attackSpeedMultiplierIncrease. On add it shortens the attack durations and
 * durations until damage and speeds up the attack animation. On removal it lengthens them by the
 * same value. Unlike HasteEffect it leaves movement speed alone. holdTheLineStats must be set
 * before the effect is added and stay the same until removal, or the reversal will not match.
 */
namespace Dalvodor.Siege.Game
{
	public class HoldTheLineEffect : TimeLimitedEffect, IUnitSpellEffect, IUnitEffect
	{
		public IUnitEffectVisualizer visualizer;
		public HoldTheLineCardStat holdTheLineStats;
		
		public HoldTheLineEffect()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			// The visual is created first, and EffectRemoved only removes it when it exists.
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.HoldTheLine, unit);

            // decrease attack duration
            if (unit.unitStatsModifier.attackStat is MultipleAttackStatModifier)
            {
                MultipleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
                // Every attack duration in the array gets the same decrease, and removal walks the
                // same array to reverse it.
                for (int i = 0; i < attackStat.attackDurations.Length; i++)
                {
                    attackStat.attackDurations[i].DecreaseDurationWithMultiplier(holdTheLineStats.attackSpeedMultiplierIncrease);
                }
                // The durations until damage shrink with the attack durations, so damage still
                // lands at the same point within each faster attack.
                for (int i = 0; i < attackStat.durationsUntilDamage.Length; i++)
                {
                    attackStat.durationsUntilDamage[i].DecreaseDurationWithMultiplier(holdTheLineStats.attackSpeedMultiplierIncrease);
                }
            }
            else if (unit.unitStatsModifier.attackStat is SingleAttackStatModifier)
            {
                // A single-attack unit has one attack duration and one time until damage; attack
                // stats of any other type keep their timing.
                SingleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
                attackStat.attackDuration.DecreaseDurationWithMultiplier(holdTheLineStats.attackSpeedMultiplierIncrease);
                attackStat.durationUntilDamage.DecreaseDurationWithMultiplier(holdTheLineStats.attackSpeedMultiplierIncrease);
            }

            // animation speed
            unit.unitVisualizer.HandleAttackSpeedChange(holdTheLineStats.attackSpeedMultiplierIncrease);
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
			// increase attack duration
			if (unit.unitStatsModifier.attackStat is MultipleAttackStatModifier)
			{
				MultipleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
				for (int i = 0; i < attackStat.attackDurations.Length; i++)
				{
					// Reverses the decrease made on add for each entry, using the same stat value.
					attackStat.attackDurations[i].IncreaseDurationWithMutiplier(holdTheLineStats.attackSpeedMultiplierIncrease);
				}
				for (int i = 0; i < attackStat.durationsUntilDamage.Length; i++)
				{
					// The durations until damage are restored in the same way, keeping them paired
					// with the attack durations.
					attackStat.durationsUntilDamage[i].IncreaseDurationWithMutiplier(holdTheLineStats.attackSpeedMultiplierIncrease);
				}
			}
			else if (unit.unitStatsModifier.attackStat is SingleAttackStatModifier)
			{
				SingleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
				// The single-attack case mirrors the add path.
				attackStat.attackDuration.IncreaseDurationWithMutiplier(holdTheLineStats.attackSpeedMultiplierIncrease);
				attackStat.durationUntilDamage.IncreaseDurationWithMutiplier(holdTheLineStats.attackSpeedMultiplierIncrease);
			}

			// animation speed
			if (unit.unitVisualizer != null)
			{
				// The negated value undoes the animation speed change made on add.
				unit.unitVisualizer.HandleAttackSpeedChange(-holdTheLineStats.attackSpeedMultiplierIncrease);
			}
		}
	}
}
