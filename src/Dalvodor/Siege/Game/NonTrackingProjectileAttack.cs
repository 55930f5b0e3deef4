/*
 * A ProjectileAttack whose launch step spawns one projectile at the current target from the unit's
 * position, passing false and the stat's projectile offset radius to the factory, then reports a
 * hit to the visualizer.
 */
namespace Dalvodor.Siege.Game
{
    [GamePool(GameSimulationPool.SubclassPool.NON_TRACKING_PROJECTILE_ATTACK)]
    public class NonTrackingProjectileAttack : ProjectileAttack
    {
        public NonTrackingProjectileAttack() : base()
        {

        }

        protected override void AttackLaunched(Unit unit)
        {
            unit.gameSimulationContext.projectileFactory.SpawnProjectile(0, unit, currentTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position, false, (long)unit.unitStatsModifier.projectileStat.projectileOffsetRadius);
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
        }
    }
}
