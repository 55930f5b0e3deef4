/*
 * Supplies BaseAttack's hooks for a single melee attack. Start sends visualizer index 0, launch
 * applies damage index 0 to the current target and reports the hit, and interrupt reports index 0.
 * Initialize and the remaining callbacks do nothing.
 */
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class MeleeAttack : BaseAttack
	{
		public MeleeAttack()
		{
		}
		

		public override void Initialize(Unit unit)
		{

		}

		protected override void AttackStarted(Unit unit)
		{
			(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
		}
		
		protected override void AttackLaunched(Unit unit)
		{
			unit.unitDamage.ApplyDamage(0, unit, currentTarget);
			if (unit != null && unit.unitVisualizer != null)
			{
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
			}
		}
		
		protected override void AttackFinished(Unit unit)
		{
			
		}
		
		protected override void AttackInterrupted(Unit unit)
		{
			(unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
		}
		
		public override void KilledEnemy(Unit unit, Unit enemyUnit)
		{
			
		}
		
		public override void UnitDied(Unit unit, Unit deadUnit)
		{

		}
		
		public override void HandleHealthChange(Unit unit)
		{

		}
	}
}
