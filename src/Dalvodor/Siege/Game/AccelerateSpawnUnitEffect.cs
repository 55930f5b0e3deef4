/*
 * Spawns units from a host unit at intervals that shrink after each spawn down to a floor, and
 * kills the host when its lifetime runs out. Spawn timing uses the accumulator and SpawnUnit
 * inherited from SpawnUnitEffect.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class AccelerateSpawnUnitEffect : SpawnUnitEffect
    {
        public long millisecondsTillEffectExpires;
        public long spawnDuration;
        public long decreaseDurationPerSpawn;
        public long minSpawnDuration;

        public AccelerateSpawnUnitEffect() : base()
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            accumulatedMilliseconds += elapsedMilliseconds;

            if (accumulatedMilliseconds >= spawnDuration && unit.Alive)
            {
                // Example: spawnDuration 3000, decreaseDurationPerSpawn 500 and minSpawnDuration
                // 1000 give waits of 3000, 2500, 2000, 1500, 1000, then 1000 from then on.
                spawnDuration = IntExtensions.Max(spawnDuration - decreaseDurationPerSpawn, minSpawnDuration);
                // Resetting to zero drops any overshoot past spawnDuration.
                accumulatedMilliseconds = 0;
                SpawnUnit(unit);
            }

            millisecondsTillEffectExpires -= elapsedMilliseconds;
            if (millisecondsTillEffectExpires <= 0)
            {
                // Expiry kills the host through its own death handler, and returning false ends
                // the effect.
                unit.unitDeath.HandleDeath(unit);
                return false;
            }

            return true;
        }

        public override void EffectAdded(Unit unit)
        {
        }

        public override void EffectRemoved(Unit unit)
        {
        }
    }
}
