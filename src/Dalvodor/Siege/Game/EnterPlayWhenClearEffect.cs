/*
 * Holds a unit back until no non-building unit is near it, or until maxEnterTime has passed.
 * Before minEnterTime nothing is checked. After that, a circle of clearRadius is scanned once per
 * tickDuration, and the effect returns false as soon as a scan finds only buildings or nothing. On
 * removal, a unit whose titan stat is a CorruptedZombieStat switches to the running animation.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class EnterPlayWhenClearEffect : IUnitEffect
	{
		public long minEnterTime;
		public long maxEnterTime;
		public long tickDuration;
		public long clearRadius;
		
		private long accumulatedMilliseconds;		
		private long accumulatedTickMilliseconds;
		private OverlapCircle overlapCircle = new OverlapCircle();

		public EnterPlayWhenClearEffect()
		{
		}

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			accumulatedMilliseconds += elapsedMilliseconds;
			// The comparison is strict, so at exactly maxEnterTime the unit is still waiting.
			if (accumulatedMilliseconds > maxEnterTime)
			{
				// forced enter
				return false;
			}
			if (accumulatedMilliseconds > minEnterTime)
			{
				// The tick clock only starts once minEnterTime is passed, and that first update's
				// full elapsed time counts toward it. For example, with a minimum of 1000 ms and a
				// 200 ms tick, the first scan comes about 200 ms after the minimum is crossed.
				accumulatedTickMilliseconds += elapsedMilliseconds;
				if (accumulatedTickMilliseconds >= tickDuration)
				{
					accumulatedTickMilliseconds -= tickDuration;

					overlapCircle.centerPoint = unit.Position;
					overlapCircle.shapeRadius = clearRadius;

					bool clear = true;
					foreach (Unit u in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
					{
						// A single non-building in range is enough to keep waiting, so the loop
						// stops there.
						if (!u.unitStatsModifier.lifeStat.isBuilding)
						{
							clear = false;
							break;
						}
					}
					if (clear)
					{
						// if no non buildings are in radius
						return false;
					}
				}
			}
			return true;
		}

		public void EffectAdded(Unit unit)
		{
		}

		public void EffectRemoved(Unit unit){
			if (unit.unitStatsModifier.unitStats.titanStat is CorruptedZombieStat) {
				unit.unitVisualizer.SetAnimationMode (GameConstants.AnimationMode.Running);
			}
		}
	}
}
