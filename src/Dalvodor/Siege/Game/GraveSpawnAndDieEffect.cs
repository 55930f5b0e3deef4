using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Spawn-and-die that first fears nearby units, then runs the base spawn and death.
	/// </summary>
	public class GraveSpawnAndDieEffect : SpawnUnitAndDieEffect 
	{
		private OverlapCircle overlapCirle = new OverlapCircle();
		public FearDamageStatModifier fearStat;
	

		public GraveSpawnAndDieEffect(){

		}


		public override void SpawnAndDie(Unit unit){
			// Must run before the base call, while this unit and its position are still valid.
			FearUnitsInRadius (unit);
			base.SpawnAndDie (unit);

		}


		private void FearUnitsInRadius(Unit unit){
			overlapCirle.centerPoint = unit.Position;
			overlapCirle.shapeRadius = (long)unit.unitStatsModifier.damageStat.splashRadius;

			// Any dead unit, building, titan or fear-causing unit met here is skipped, and the
			// units after it are still checked.
			foreach (Unit u in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCirle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				// if unit is dead, skip it
				if (!u.Alive)
				{
					continue;
				}
				// if unit is a building, skip it
				if (u.unitStatsModifier.lifeStat.isBuilding)
				{
					continue;
				}
				// if unit is titan, skip it
				if (u.unitStatsModifier.lifeStat.isTitan)
				{
					continue;
				}
				FearDamageStatModifier targetFearStat = u.unitStatsModifier.damageStat as FearDamageStatModifier;
				// If the unit is a fear causer , skip it
				if (targetFearStat != null)
				{
					continue;
				}
				// fear all Zombie units
				FearEffect fearEffect = u.GetUnitEffect<FearEffect>();
				if (fearEffect == null)
				{
					fearEffect = new FearEffect();
					// stopDuration is added so that the flee lasts the full fearEffectDuration
					// before the stop phase.
					fearEffect.millisecondsTillEffectExpires = fearStat.fearEffectDuration + fearEffect.stopDuration;
					u.AddEffect(fearEffect);
				}
				else
				{
					// A unit already feared has its timer reset, not extended. A fresh stop phase
					// is included.
					fearEffect.millisecondsTillEffectExpires = fearStat.fearEffectDuration + fearEffect.stopDuration;
				}
			}
		}

	}
}
