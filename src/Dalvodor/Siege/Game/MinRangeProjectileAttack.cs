using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Projectile attack that cannot hit targets inside the minimum search radius of its target
    /// stat ("NearestMin" or "PriorityBuildingMin"): a target that comes that close is dropped and
    /// a new one searched for, as the finders for those stats skip such targets.
    /// </summary>
    public class MinRangeProjectileAttack : ProjectileAttack
    {
        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            // Only checked before an attack starts, so a shot already winding up still fires.
            long minimumRadius = MinimumRadius(unit);
            if (currentAttackPhase == AttackPhase.ApproachingTarget && minimumRadius > 0 && currentTarget != null && currentTarget.Alive &&
                SpatialPartition.ValidObjectInRadius(unit.Position, minimumRadius, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                currentAttackPhase = AttackPhase.WaitingForTarget;
                return;
            }

            base.Attack(unit, elapsedMilliseconds);
        }

        private static long MinimumRadius(Unit unit)
        {
            MinRangeSearchStatModifier minRangeStat = unit.unitStatsModifier.targetSearchStat as MinRangeSearchStatModifier;
            if (minRangeStat != null)
            {
                return minRangeStat.minimumSearchRadius;
            }
            PriorityMinimumSearchStatModifier priorityMinimumStat = unit.unitStatsModifier.targetSearchStat as PriorityMinimumSearchStatModifier;
            if (priorityMinimumStat != null)
            {
                return priorityMinimumStat.minimumSearchRadius;
            }
            return 0;
        }
    }
}
