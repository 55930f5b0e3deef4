using System;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// On death, damages enemies inside explosionRadius around the dying unit and pushes the ones
    /// that can be moved away from it. Used for the "Explode" and "TriggeredExplode" deaths.
    /// </summary>
    public class ExplosionDeathHandler : DeathHandler
    {
        private OverlapCircle overlapCircle = new OverlapCircle();
        private Predicate<int> explosionTargetVerificationPredicate;
        private int explosionTargetSearchFlags;

        public ExplosionDeathHandler() : base()
        {
        }

        public override void HandleDeath(Unit unit)
        {
            // The dying unit's own death is processed before the explosion.
            base.HandleDeath(unit);

            ExplosionDeathStat explosionStat = unit.unitStatsModifier.unitStats.deathStat as ExplosionDeathStat;
            ExplosionDeathStatModifier statMod = unit.unitStatsModifier.deathStat as ExplosionDeathStatModifier;

            // The opposing side's team bit plus ground; air only when the stat allows it.
            explosionTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0 ? 2 : 1) | GameConstants.FLAG_GROUND;
            if (explosionStat.canTargetAir)
            {
                explosionTargetSearchFlags |= GameConstants.FLAG_FLYING;
            }
            explosionTargetVerificationPredicate = IsTargetFlagStateValid;

            overlapCircle.centerPoint = unit.Position;
            overlapCircle.shapeRadius = statMod.explosionRadius;

            foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, explosionTargetVerificationPredicate))
            {
                if (!TargetIsValid(targetUnit, explosionStat))
                {
                    continue;
                }

                // Buildings and titans take the larger of the base damage and their own value.
                long damage = statMod.explosionDamage;
                if (targetUnit.unitStatsModifier.lifeStat.isBuilding)
                {
                    damage = Math.Max(damage, statMod.explosionDamageVsBuilding);
                }
                if (targetUnit.unitStatsModifier.lifeStat.isTitan)
                {
                    damage = Math.Max(damage, statMod.explosionTitanDamage);
                }
                damage = unit.AdjustDamageDealt(damage);

                targetUnit.currentAttacker = unit;
                if (explosionStat.knockbackSpeed > 0 && !targetUnit.unitStatsModifier.lifeStat.isBuilding && !targetUnit.unitStatsModifier.lifeStat.isTitan)
                {
                    targetUnit.unitLife.TakeDamageAndKnockback(targetUnit, damage, targetUnit.Position - unit.Position, explosionStat.knockbackSpeed, explosionStat.knockbackDuration);
                }
                else
                {
                    targetUnit.unitLife.TakeDamage(targetUnit, damage);
                }
                targetUnit.currentAttacker = null;
            }
        }

        /// <summary>
        /// Rejects dead units, buildings or titans the stat excludes, and spell-immune units when
        /// the explosion counts as a spell.
        /// </summary>
        private bool TargetIsValid(Unit targetUnit, ExplosionDeathStat explosionStat)
        {
            if (!targetUnit.Alive)
            {
                return false;
            }
            if (!explosionStat.canTargetBuildings && targetUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }
            if (!explosionStat.canTargetTitans && targetUnit.unitStatsModifier.lifeStat.isTitan)
            {
                return false;
            }
            if (explosionStat.explosionIsSpell && targetUnit.unitStatsModifier.lifeStat.isSpellImmune)
            {
                return false;
            }
            return true;
        }

        private bool IsTargetFlagStateValid(int targetObjectFlags)
        {
            return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, explosionTargetSearchFlags);
        }
    }
}
