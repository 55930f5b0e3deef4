
/*
 * A timed haste. On add it shortens the unit's attack durations and durations until damage by
 * attackSpeedMultiplierIncrease, raises movement speed by moveSpeedMultiplierIncrease and speeds
 * up the attack animation. On removal it reverses each change by the same values. Only
 * MultipleAttackStatModifier and SingleAttackStatModifier attack stats are changed; other types
 * keep their timing. The multiplier fields must not change while the effect is active, because
 * removal reverses with whatever values they hold then.
 */
namespace Dalvodor.Siege.Game
{
    public class HasteEffect : TimeLimitedEffect
    {
        public IUnitEffectVisualizer visualizer;
        public int attackSpeedMultiplierIncrease;
        public int moveSpeedMultiplierIncrease;

        public HasteEffect()
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        public override void EffectAdded(Unit unit)
        {
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Haste, unit);

            // decrease attack duration
            if (unit.unitStatsModifier.attackStat is MultipleAttackStatModifier)
            {
                MultipleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
                // Every attack in a multi-attack unit is shortened by the same multiplier.
                for (int i = 0; i < attackStat.attackDurations.Length; i++)
                {
                    attackStat.attackDurations[i].DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
                }
                // The time until damage is shortened as well, so damage lands at the same point
                // within the faster attack.
                for (int i = 0; i < attackStat.durationsUntilDamage.Length; i++)
                {
                    attackStat.durationsUntilDamage[i].DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
                }
            }
            else if (unit.unitStatsModifier.attackStat is SingleAttackStatModifier)
            {
                SingleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
                // A single-attack unit has one attack duration and one time until damage to
                // shorten.
                attackStat.attackDuration.DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
                attackStat.durationUntilDamage.DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
            }

            // movement speed
            if (unit.unitStatsModifier.movementStat != null)
            {
                // Units without a movement stat skip this; removal has the same check, so add and
                // remove stay balanced.
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(moveSpeedMultiplierIncrease);
            }

            // animation speed
            unit.unitVisualizer.HandleAttackSpeedChange(attackSpeedMultiplierIncrease);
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
                    // Reverses the decrease from EffectAdded on each of the same array entries.
                    attackStat.attackDurations[i].IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
                }
                for (int i = 0; i < attackStat.durationsUntilDamage.Length; i++)
                {
                    attackStat.durationsUntilDamage[i].IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
                }
            }
            else if (unit.unitStatsModifier.attackStat is SingleAttackStatModifier)
            {
                SingleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
                attackStat.attackDuration.IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
                attackStat.durationUntilDamage.IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
            }

            // movement speed
            if (unit.unitStatsModifier.movementStat != null)
            {
                // Takes back exactly the movement multiplier added in EffectAdded.
                unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(moveSpeedMultiplierIncrease);
            }

            // animation speed
            if (unit.unitVisualizer != null)
            {
                // The negated value undoes the animation speed change made on add.
                unit.unitVisualizer.HandleAttackSpeedChange(-attackSpeedMultiplierIncrease);
            }
        }
    }
}
