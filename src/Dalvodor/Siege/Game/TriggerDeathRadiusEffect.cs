/*
 * Proximity-triggered self-destruct. Before activation, timerDuration counts down, and every
 * tickDuration the effect searches triggerRadius around the unit using the unit's own target
 * predicate. The first match that passes the building and flying filters activates it, and so does
 * the timer running out. Once activated, the unit switches animation mode and dies after a
 * countdown drawn in EffectAdded between countdownDurationMin and countdownDurationMax, and the
 * update then returns false.
 */
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class TriggerDeathRadiusEffect : IUnitEffect
	{
		public long timerDuration;
		public long tickDuration;
        public int countdownDurationMin;
        public int countdownDurationMax;
        public long triggerRadius;
	    public bool triggeredByFlying;
	    public bool triggeredByBuildings;

		long countdownDuration;
		bool activated;
		long accumulatedTickMilliseconds;
		long accumulatedCountdownMilliseconds;
		OverlapCircle overlapCircle = new OverlapCircle();

		public TriggerDeathRadiusEffect()
		{
		}

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
		    if (activated)
		    {
		        accumulatedCountdownMilliseconds += elapsedMilliseconds;
		        if (accumulatedCountdownMilliseconds >= countdownDuration)
		        {
					unit.unitDeath.HandleDeath (unit);
		            return false;
		        }
                return true;
            }

		    timerDuration -= elapsedMilliseconds;

		    if (timerDuration <= 0)
		    {
		        Activate(unit);
		        return true;
		    }
            
            accumulatedTickMilliseconds += elapsedMilliseconds;
            if(accumulatedTickMilliseconds >= tickDuration)
            { 
                // Subtracting tickDuration keeps the leftover time: with 120 ms accumulated and a
                // tickDuration of 100, the next tick starts from 20.
                accumulatedTickMilliseconds -= tickDuration;
                overlapCircle.centerPoint = unit.Position;
                overlapCircle.shapeRadius = triggerRadius;

                foreach(Unit enemyNearbyUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                {
					if (!triggeredByBuildings && enemyNearbyUnit.unitStatsModifier.lifeStat.isBuilding)
						continue;
                    // Units with bit 8 of avoidanceSearchFlags set are skipped unless
                    // triggeredByFlying is true.
                    if(!triggeredByFlying && (enemyNearbyUnit.avoidanceSearchFlags & 8) != 0)
                        continue;

                    Activate(unit);
                    return true;
                }
            }

		    return true;
		}

	    void Activate(Unit unit)
	    {
	        activated = true;
            unit.unitVisualizer.SetAnimationMode(1);
        }

		public void EffectAdded (Unit unit)
		{
            countdownDuration = unit.gameSimulationContext.randomSystem.genrand_intOnInterval(
                this.countdownDurationMin, this.countdownDurationMax);
		}

		public void EffectRemoved (Unit unit)
		{
		}
	}
}
