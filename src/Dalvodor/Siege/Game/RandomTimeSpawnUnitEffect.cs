/*
 * Periodic unit spawner whose interval varies around the configured spawn time, and which spawns
 * only while the host's life fraction is at or above minHealthPercentToSpawn. Each spawn draws a
 * new interval through SetDurationOffset and resets the accumulator it shares with
 * SpawnUnitEffect. The first update that finds health below the threshold ticks the effect
 * visualizer once, and removal tears that visualizer down.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class RandomTimeSpawnUnitEffect : SpawnUnitEffect
	{
        public GameConstants.UnitEffectId unitEffectId = GameConstants.UnitEffectId.BoarTowerBurn;
        public long maxDurationOffsetPerSpawn;
        public long minHealthPercentToSpawn;
        public IUnitEffectVisualizer visualizer;
        private long currentSpawnDuration;
        private long prevDurationOffset;
        private bool minHealthEffectTriggered;

        public RandomTimeSpawnUnitEffect ()
		{
		}

		public override bool UpdateEffect (Unit unit, long elapsedMilliseconds)
		{
            if (visualizer == null)
            {
                visualizer = unit.gameSimulationContext.unitVisualizerFactory
                    .CreateEffectVisualizer(unitEffectId, unit);
            }

			accumulatedMilliseconds += elapsedMilliseconds;

            if (unit.unitLife.currentLifeFraction >= minHealthPercentToSpawn)
            {
                if (unit.Alive && accumulatedMilliseconds >= currentSpawnDuration)
                {
                    for (int i = 0; i < stat.unitsPerSpawn; i++)
                        SpawnUnit(unit);

                    SetDurationOffset(unit);
                    accumulatedMilliseconds = 0;
                }
            }
            else if (!minHealthEffectTriggered)
            {
                minHealthEffectTriggered = true;
                visualizer.TickEffect();
            }

			return true;
		}

		public override void EffectAdded (Unit unit)
		{
            SetDurationOffset(unit);
		}

		public override void EffectRemoved (Unit unit)
		{
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
		}

        private void SetDurationOffset(Unit unit)
        {
            // The offset is drawn from 1 to maxDurationOffsetPerSpawn and negated whenever the
            // previous offset was positive, so offsets alternate in sign: with spawnInMilliseconds
            // 10000 and draws of 300 then 200, the intervals are 10300 and then 9800.
            long offset = unit.gameSimulationContext.randomSystem.genrand_intOnInterval(1, (int)maxDurationOffsetPerSpawn);
            // this will force a lower spawn time for the current spawn duration
            if (prevDurationOffset > 0)
                offset *= -1L;

            currentSpawnDuration = stat.spawnInMilliseconds + offset;
            prevDurationOffset = offset;
        }
	}
}
