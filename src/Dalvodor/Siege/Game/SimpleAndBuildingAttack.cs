/*
 * Uses the base attack's phase ticking with two attack slots chosen by the current target:
 * buildings get index 1, with damage through MultipleDamage, and everything else gets index 0. The
 * target's isBuilding flag is read fresh in each start, launch and interrupt call, so the slot
 * follows whatever currentTarget is at that moment.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class SimpleAndBuildingAttack : BaseAttack
    {
        public override void Initialize(Unit unit)
        {
        }

        protected override void AttackStarted(Unit unit)
        {
            // Buildings play start animation 1 and all other targets animation 0.
            if (this.currentTarget.unitStatsModifier.lifeStat.isBuilding)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, this.currentTarget.unitVisualizer);
            }
            else
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, this.currentTarget.unitVisualizer);
            }
        }

        protected override void AttackLaunched(Unit unit)
        {
            // Building damage goes through MultipleDamage slot 1; other targets take slot 0
            // through the plain damage interface.
            if (this.currentTarget.unitStatsModifier.lifeStat.isBuilding)
            {
                (unit.unitDamage as MultipleDamage).ApplyDamage(1, unit, this.currentTarget);
                if (unit != null && unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, this.currentTarget.unitVisualizer);
                }
            }
            else
            {
                unit.unitDamage.ApplyDamage(0, unit, this.currentTarget);
                if (unit != null && unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, this.currentTarget.unitVisualizer);
                }
            }
        }

        protected override void AttackFinished(Unit unit)
        {

        }

        protected override void AttackInterrupted(Unit unit)
        {
            // A null target falls through to the index 0 interrupted animation instead of
            // dereferencing it.
            if (this.currentTarget != null && this.currentTarget.unitStatsModifier.lifeStat.isBuilding)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(1);
            }
            else
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
            }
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
