/*
 * Continuous health drain for a wall unit whose life stat is a WallDecayLifeStatModifier. Each
 * update counts friendly non-building units within friendlyDecayRadius that stand on the home
 * castle's side of the wall. It then deals unresistable damage equal to the base per-second drain
 * plus friendlyDecay for each counted unit, scaled by the elapsed time. EffectAdded caches the
 * stat, the search flags, the per-friend decay and the castle direction, and must run before the
 * first update.
 */
using Dalvodor.Lockstep.Unit;
using Dalvodor.Lockstep.SpatialSystem;
using System;

namespace Dalvodor.Siege.Game
{
	public class WallDecayEffect : IUnitEffect
    {
        private WallDecayLifeStatModifier stat;
        private long friendlyDecay;
        private int friendlyUnitSearchFlags;
        private readonly OverlapCircle overlapCircle = new OverlapCircle();
		private Predicate<int> friendlyUnitVerificationPredicate;

		private bool castleIsNorth;

		public WallDecayEffect()
        {
        }

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            overlapCircle.centerPoint = unit.Position;
            overlapCircle.shapeRadius = stat.friendlyDecayRadius;

            int friendlyCount = 0;

			foreach (Unit friendly in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle,
				friendlyUnitVerificationPredicate))
			{
				if (friendly.unitStatsModifier.lifeStat.isBuilding)
					continue;
				
				if ((castleIsNorth && friendly.Position.Y < unit.Position.Y)
					|| (!castleIsNorth && friendly.Position.Y > unit.Position.Y))
					friendlyCount++;
			}
			
            long healthRemoved = (stat.millihealthRemovedPerSecond + friendlyDecay * friendlyCount) * elapsedMilliseconds / 1000;
            unit.unitLife.TakeUnresistableDamage(unit, healthRemoved);

            return true;
        }

		public void EffectAdded (Unit unit)
		{
            stat = (unit.unitStatsModifier.lifeStat as WallDecayLifeStatModifier);
			friendlyUnitSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0 
				? 1 : 2) | 4;
			friendlyUnitVerificationPredicate = IsFriendlyUnit;

			// friendlyDecayMultiplier is in thousandths: a base drain of 2000 with a multiplier of
			// 500 adds 1000 per friend per second.
			friendlyDecay = (stat.millihealthRemovedPerSecond * stat.friendlyDecayMultiplier) / 1000;

			castleIsNorth = unit.GetHomeBase ().Position.Y > 0;
		}

		public void EffectRemoved (Unit unit)
		{
		}

		private bool IsFriendlyUnit(int targetObjectFlags)
		{
			return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, friendlyUnitSearchFlags);
		}
	}
}
