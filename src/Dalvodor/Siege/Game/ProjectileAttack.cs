/*
 * Uses the base attack's phase ticking with one attack at index 0: AttackStarted plays the start
 * animation, AttackLaunched spawns a projectile and plays the hit visual at once, and an interrupt
 * plays the interrupted animation.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class ProjectileAttack : BaseAttack
    {
        public override void Initialize(Unit unit)
        {
        }

        protected override void AttackStarted(Unit unit)
        {
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, this.currentTarget.unitVisualizer);
        }

        protected override void AttackLaunched(Unit unit)
        {
            // The projectile starts at the unit's current position and is given the projectile
            // velocity from the unit's stats.
            unit.gameSimulationContext.projectileFactory.SpawnProjectile(0, unit, this.currentTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);

            (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, this.currentTarget.unitVisualizer);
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
