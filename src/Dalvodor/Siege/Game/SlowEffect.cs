/*
 * Time-limited spell effect that slows a unit, using the sludge card stats to lengthen its attack
 * timings and lower its movement speed. EffectAdded applies the changes and EffectRemoved applies
 * the inverse operations with the same values, so the two must stay paired for the stats to return
 * to their base values. Attack timings are adjusted for either a multiple-attack or a
 * single-attack modifier, and TimeLimitedEffect handles expiry.
 */
using Dalvodor.Lockstep.Unit;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class SlowEffect : TimeLimitedEffect, IUnitSpellEffect
    {
        public IUnitEffectVisualizer visualizer;
        public SludgeCardStat sludgeStats;

        public SlowEffect()
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        public override void EffectAdded(Unit unit)
        {
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer
                    (GameConstants.UnitEffectId.Slow, unit);

            // Only one kind of attack modifier is adjusted. A multiple-attack modifier takes
            // precedence, and a unit with neither kind keeps its attack timings.
            MultipleAttackStatModifier multipleAttackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
            if (multipleAttackStat != null)
            {
                for (int i = 0; i < multipleAttackStat.attackDurations.Length; i++)
                    multipleAttackStat.attackDurations[i].IncreaseDurationWithMutiplier(sludgeStats.attackSpeedMultiplierDecrease);

                // Stretches the delay before damage by the same multiplier as the attack
                // durations.
                for (int i = 0; i < multipleAttackStat.durationsUntilDamage.Length; i++)
                    multipleAttackStat.durationsUntilDamage[i].IncreaseDurationWithMutiplier(sludgeStats.attackSpeedMultiplierDecrease);
            }
            else
            {
                SingleAttackStatModifier singleAttackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
                if (singleAttackStat != null)
                {
                    singleAttackStat.attackDuration.IncreaseDurationWithMutiplier(sludgeStats.attackSpeedMultiplierDecrease);
                    singleAttackStat.durationUntilDamage.IncreaseDurationWithMutiplier(sludgeStats.attackSpeedMultiplierDecrease);
                }
            }

            // A unit without a movement stat gets only the attack slowdown.
            if (unit.unitStatsModifier.movementStat != null)
                unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(sludgeStats.moveSpeedMultiplierDecrease);

            // The unit visualizer receives the negated multiplier here and the positive value on
            // removal, so the two animation speed changes cancel out.
            if (unit.unitVisualizer != null)
                unit.unitVisualizer.HandleAttackSpeedChange(-sludgeStats.attackSpeedMultiplierDecrease);
        }

        public override void EffectRemoved(Unit unit)
        {
            // Mirrors EffectAdded: each Increase or Subtract there is undone here by Decrease or
            // Add with the same multiplier. Changing one side without the other leaves the unit's
            // stats permanently altered.
            MultipleAttackStatModifier multipleAttackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
            if (multipleAttackStat != null)
            {
                for (int i = 0; i < multipleAttackStat.attackDurations.Length; i++)
                    multipleAttackStat.attackDurations[i].DecreaseDurationWithMultiplier(sludgeStats.attackSpeedMultiplierDecrease);

                for (int i = 0; i < multipleAttackStat.durationsUntilDamage.Length; i++)
                    multipleAttackStat.durationsUntilDamage[i].DecreaseDurationWithMultiplier(sludgeStats.attackSpeedMultiplierDecrease);
            }
            else
            {
                SingleAttackStatModifier singleAttackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
                if (singleAttackStat != null)
                {
                    singleAttackStat.attackDuration.DecreaseDurationWithMultiplier(sludgeStats.attackSpeedMultiplierDecrease);
                    singleAttackStat.durationUntilDamage.DecreaseDurationWithMultiplier(sludgeStats.attackSpeedMultiplierDecrease);
                }
            }
            if (unit.unitStatsModifier.movementStat != null)
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(sludgeStats.moveSpeedMultiplierDecrease);

            if (unit.unitVisualizer != null)
                unit.unitVisualizer.HandleAttackSpeedChange(sludgeStats.attackSpeedMultiplierDecrease);

            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }
    }
}
