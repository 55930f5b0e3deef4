/*
 * Builds a projectile, which registers itself with the simulation during InitializeProjectile,
 * then attaches and launches its visualizer. The shorter overloads default tracking to true and
 * the offset radius to 0.
 */
using Dalvodor.Lockstep.Math;
namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Given an set of inputs, it will return an projectile with the
    /// specified properties.
    /// </summary>
    public class ProjectileFactory
    {
        private GameSimulationContext gameSimulationContext;

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            this.gameSimulationContext = gameSimulationContext;
        }

        public Projectile SpawnProjectile(int damageIndex, Unit source, Unit target, long velocity, Vector2Fixed spawnPosition)
        {
            return this.SpawnProjectile(damageIndex, source, target, velocity, spawnPosition, true, 0L);
        }

        public Projectile SpawnProjectile(int damageIndex, Unit source, Unit target, long velocity, Vector2Fixed spawnPosition, bool tracking)
        {
            return SpawnProjectile(damageIndex, source, target, velocity, spawnPosition, tracking, 0L);
        }

        public Projectile SpawnProjectile(int damageIndex, Unit source, Unit target, long velocity, Vector2Fixed spawnPosition, bool tracking, long offsetRadius)
        {
            Projectile projectile = new Projectile();
            // The projectile is already added to the lockstep simulation at this point, before its
            // visualizer exists.
            projectile.InitializeProjectile(gameSimulationContext, spawnPosition, velocity, damageIndex, source, target, tracking, offsetRadius);  

            // The visualizer is chosen by the source unit's unitId and bound to this projectile.
            var visualizer = gameSimulationContext.projectileVisualizerFactory.CreateVisualizer(source.unitStatsModifier.unitStats.unitId, projectile);
            projectile.projectileVisualizer = visualizer;
            // ProjectileLaunched is called only after the visualizer has been stored on the
            // projectile.
            projectile.projectileVisualizer.ProjectileLaunched();

            return projectile;
        }
    }
}
