/*
 * Slows a unit step by step while it stands inside a blizzard circle, restores speed step by step
 * once it leaves, and freezes it if it is still inside when the effect is removed. Each update
 * inside the circle adds one step of attack and move slowdown to running totals, and each update
 * outside takes one step back. The effect ends itself once the move total reaches the card maximum
 * or falls back to zero. Removal undoes whatever total remains in one go, then freezes the unit if
 * it is still in the circle.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class BlizzardEffect : IUnitEffect, IUnitSpellEffect
    {
        public IUnitEffectVisualizer visualizer;
        public BlizzardCard blizzardCard;
        public int blizzardRadius;
        public BlizzardCardStat blizzardStats;

        /// <summary>
        /// Per-update steps are set in EffectAdded as 50/1000 of the card decrease values: a
        /// decrease of 400 gives a step of 20.
        /// </summary>
        private int attackSpeedPerUpdate;
        private int moveSpeedPerUpdate;

        /// <summary>
        /// Lets the very first update run before the end check, since both totals start at zero.
        /// </summary>
        private bool updatedAtLeaseOnce;

        public BlizzardEffect()
        {
        }

        public int accumulatedAttackSpeedMultiplier { get; private set; }

        public int accumulatedMoveSpeedMultiplier { get; private set; }

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            if (updatedAtLeaseOnce)
            {
                // With a step of 20 and a maximum of 200, ten updates inside the circle end the
                // effect. Leaving and backing off to 0 ends it too.
                if (accumulatedMoveSpeedMultiplier >= blizzardStats.maxMoveSpeedMultiplierDecrease ||
                    accumulatedMoveSpeedMultiplier <= 0)
                {
                    return false;
                }
            }

            updatedAtLeaseOnce = true;
            // A null blizzardCard counts as outside, so the slowdown only unwinds.
            if (blizzardCard != null &&
                SpatialPartition.ObjectInRadius(blizzardCard.blizzardCenter, blizzardRadius, unit))
            {
                accumulatedMoveSpeedMultiplier += moveSpeedPerUpdate;
                accumulatedAttackSpeedMultiplier += attackSpeedPerUpdate;
                DecreaseAttackAndMoveSpeed(unit);
            }
            else if (accumulatedMoveSpeedMultiplier > 0)
            {
                // Takes back exactly the step added earlier, one step per update.
                accumulatedMoveSpeedMultiplier -= moveSpeedPerUpdate;
                accumulatedAttackSpeedMultiplier -= attackSpeedPerUpdate;
                IncreaseAttackAndMoveSpeed(unit, false);
            }

            // The visualizer is created in EffectAdded, which therefore must run before any
            // update.
            visualizer.TickEffect();

            return true;
        }

        public void EffectAdded(Unit unit)
        {
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(
                GameConstants.UnitEffectId.Blizzard, unit);

            moveSpeedPerUpdate = blizzardStats.moveSpeedMultiplierDecrease * 50 / 1000;
            attackSpeedPerUpdate = blizzardStats.attackSpeedMultiplierDecrease * 50 / 1000;
        }

        public void EffectRemoved(Unit unit)
        {
            // Passing true reverses the accumulated totals instead of one step, so all remaining
            // slowdown is removed.
            IncreaseAttackAndMoveSpeed(unit, true);

            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }

            // A unit still inside the circle when the effect is removed is damaged and frozen.
            if (SpatialPartition.ObjectInRadius(blizzardCard.blizzardCenter, blizzardRadius, unit)) FreezeUnit(unit);
        }

        /// <summary>
        /// Slowing means longer attack durations, hence IncreaseDurationWithMutiplier, plus a
        /// smaller move speed multiplier. The visualizer gets the negative step.
        /// </summary>
        private void DecreaseAttackAndMoveSpeed(Unit unit)
        {
            MultipleAttackStatModifier multAttackStat =
                unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;

            if (multAttackStat != null)
            {
                for (int i = 0; i < multAttackStat.attackDurations.Length; i++)
                {
                    multAttackStat.attackDurations[i].IncreaseDurationWithMutiplier(attackSpeedPerUpdate);
                }

                for (int i = 0; i < multAttackStat.durationsUntilDamage.Length; i++)
                {
                    multAttackStat.durationsUntilDamage[i].IncreaseDurationWithMutiplier(attackSpeedPerUpdate);
                }
            }
            else
            {
                SingleAttackStatModifier singleAttack = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;

                if (singleAttack != null)
                {
                    singleAttack.attackDuration.IncreaseDurationWithMutiplier(attackSpeedPerUpdate);
                    singleAttack.durationUntilDamage.IncreaseDurationWithMutiplier(attackSpeedPerUpdate);
                }
            }

            if (unit.unitStatsModifier.movementStat != null)
                unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(moveSpeedPerUpdate);

            if(unit.unitVisualizer != null) unit.unitVisualizer.HandleAttackSpeedChange(-attackSpeedPerUpdate);
        }

        private void IncreaseAttackAndMoveSpeed(Unit unit, bool reset)
        {
            // With reset false, one step is undone; with reset true, the whole accumulated total
            // is undone.
            int conversionFactorAttackSpeed = attackSpeedPerUpdate;
            if (reset) conversionFactorAttackSpeed = accumulatedAttackSpeedMultiplier;
            int conversionFactorMoveSpeed = moveSpeedPerUpdate;
            if (reset) conversionFactorMoveSpeed = accumulatedMoveSpeedMultiplier;

            MultipleAttackStatModifier multAttackStat =
                unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;

            if (multAttackStat != null)
            {
                for (int i = 0; i < multAttackStat.attackDurations.Length; i++)
                {
                    multAttackStat.attackDurations[i].DecreaseDurationWithMultiplier(conversionFactorAttackSpeed);
                }

                for (int i = 0; i < multAttackStat.durationsUntilDamage.Length; i++)
                {
                    multAttackStat.durationsUntilDamage[i].DecreaseDurationWithMultiplier(conversionFactorAttackSpeed);
                }
            }
            else
            {
                SingleAttackStatModifier singleAttack = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;

                if (singleAttack != null)
                {
                    singleAttack.attackDuration.DecreaseDurationWithMultiplier(conversionFactorAttackSpeed);
                    singleAttack.durationUntilDamage.DecreaseDurationWithMultiplier(conversionFactorAttackSpeed);
                }
            }

            if (unit.unitStatsModifier.movementStat != null)
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(conversionFactorMoveSpeed);

            if(unit.unitVisualizer != null) unit.unitVisualizer.HandleAttackSpeedChange(conversionFactorAttackSpeed);
        }

        private void FreezeUnit(Unit unit)
        {
            //Do damage
            int damage = blizzardStats.freezeDamage;
            // Titans take freezeDamageVsTitans instead of freezeDamage.
            if (unit.unitStatsModifier.lifeStat.isTitan)
                damage = blizzardStats.freezeDamageVsTitans;

            unit.unitLife.TakeDamage(unit, damage);

            // The stun is only added if the freeze damage left the unit alive. The visualizer is
            // told of a forced movement of the same length.
            if (unit != null && unit.Alive)
            {
                //Apply freeze effect
                SpellStunEffect freeze = new SpellStunEffect();
                freeze.millisecondsTillEffectExpires = blizzardStats.freezeDuration;
                freeze.effectId = GameConstants.UnitEffectId.Frozen;
                unit.AddIntrinsicEffect(freeze);
                unit.unitVisualizer.HandleForcedMovement(blizzardStats.freezeDuration);
            }
        }
    }
}
