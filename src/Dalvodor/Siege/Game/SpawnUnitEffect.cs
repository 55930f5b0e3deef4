/*
 * Periodic spawner: while the host is alive, every stat.spawnInMilliseconds it spawns
 * stat.unitsPerSpawn copies of stat.spawnedUnitStats near the host. Each spawned unit gets an
 * intrinsic MoveToEnemyCastleEffect lasting stat.noAvoidanceForMilliseconds.
 * accumulatedMilliseconds is protected so that subclasses such as RandomTimeSpawnUnitEffect can
 * run their own timing around SpawnUnit.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class SpawnUnitEffect : IUnitEffect
    {
        public SpawnUnitStat stat;
        protected long accumulatedMilliseconds;

        public SpawnUnitEffect ()
        {
        }

        public virtual bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			accumulatedMilliseconds += elapsedMilliseconds;

			if (accumulatedMilliseconds >= stat.spawnInMilliseconds 
				&& unit.Alive)
			{
				// The accumulator is reset to zero rather than reduced by the interval, so any
				// overshoot within the frame is dropped.
				accumulatedMilliseconds = 0;
				for(int i = 0; i < stat.unitsPerSpawn; i++)
					SpawnUnit (unit);
			}

			return true;
        }

        public virtual void EffectAdded (Unit unit)
        {
        }

        public virtual void EffectRemoved (Unit unit)
        {
        }

        protected void SpawnUnit(Unit unit)
		{
            Vector2Fixed spawnOffset = Vector2Fixed.Zero;
            if (stat.spawnPositionOffset > 0)
            {
                // Picks a random polar offset inside spawnPositionOffset. The trig results are
                // divided by 1000, treating them as thousandths, so the offset length stays within
                // the drawn radius.
                int spawnOffsetRadius = unit.gameSimulationContext.randomSystem.genrand_intToN(stat.spawnPositionOffset);
                int spawnOffsetAngle = unit.gameSimulationContext.randomSystem.genrand_intToN(360);
                spawnOffset.X += (spawnOffsetRadius * Trig.Cos(spawnOffsetAngle)) / 1000;
                spawnOffset.Y += (spawnOffsetRadius * Trig.Sin(spawnOffsetAngle)) / 1000;
            }  

			Vector2Fixed spawnPosition = unit.Position  + spawnOffset;

            Unit spawnedUnit = unit.gameSimulationContext.unitFactory.SpawnUnitOnField(unit.playerIndex, stat.spawnedUnitStats, 
				spawnPosition);

            MoveToEnemyCastleEffect moveToEnemyCastleEffect = new MoveToEnemyCastleEffect();
            moveToEnemyCastleEffect.millisecondsTillEffectExpires = stat.noAvoidanceForMilliseconds;
            spawnedUnit.AddIntrinsicEffect(moveToEnemyCastleEffect);

            if (unit.unitVisualizer != null)
                unit.unitVisualizer.HandleAttackSpeedChange(0);
        }
	}
}
