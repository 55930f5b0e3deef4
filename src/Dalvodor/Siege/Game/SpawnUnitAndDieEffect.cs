/*
 * Timed transformation: after stat.spawnInMilliseconds of accumulated time, it spawns
 * stat.spawnUnitId at the unit's position for the unit's player and then kills the unit. Until
 * then, the elapsed time is passed to the effect visualizer, which is created on the first update
 * where the unit has a visualizer.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class SpawnUnitAndDieEffect : IUnitEffect
	{
		public TitanUnitSpawnStat stat;
		long accumulatedMilliseconds;
        public IUnitEffectVisualizer visualizer;

		public SpawnUnitAndDieEffect ()
		{
		}

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
            if (unit.unitVisualizer != null && visualizer == null)
            {
                visualizer = unit.gameSimulationContext.unitVisualizerFactory
                    .CreateEffectVisualizer(GameConstants.UnitEffectId.SpawnAndDie, unit);
            }

			accumulatedMilliseconds += elapsedMilliseconds;

			// The spawn happens only while the unit is alive. The else branch just updates the
			// visualizer while the time has not passed the threshold.
			if (accumulatedMilliseconds >= stat.spawnInMilliseconds 
				&& unit.Alive)
			{
				SpawnAndDie (unit);
			}
			else if(accumulatedMilliseconds <= stat.spawnInMilliseconds
				&& visualizer != null)
			{
				visualizer.UpdateEffect (unit, accumulatedMilliseconds);
			}

			return true;
		}

		public void EffectAdded (Unit unit)
		{
		}

		public void EffectRemoved (Unit unit)
		{
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
		}

		/// <summary>
		/// Virtual so subclasses can change what happens at the threshold. It spawns through the
		/// unrestricted call, then calls HandleDeath.
		/// </summary>
		public virtual void SpawnAndDie(Unit unit)
		{
			unit.gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted (unit.playerIndex, 
				stat.spawnUnitId, unit.Position);
			unit.unitDeath.HandleDeath (unit);
		}
	}
}
