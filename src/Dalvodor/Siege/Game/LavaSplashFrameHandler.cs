using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A fire elemental's lava pool, left where its fireball hit. For lavaSplashLifetime it sets
    /// every enemy inside lavaSplashRadius burning for lavaSplashBurnDuration, ticking every
    /// lavaSplashBurnTickDuration for the elemental's damage by target type. It registers itself
    /// and removes itself when it runs out.
    /// </summary>
    public class LavaSplashFrameHandler : ILockstepFrameHandler
    {
        private GameSimulationContext context;
        private Unit fireElementalUnit;
        private Predicate<int> targetVerificationPredicate;
        private OverlapCircle overlapCircle = new OverlapCircle();
        private BurningDamageEffect burnEffect = new BurningDamageEffect();
        private long lifetimeRemaining;

        public LavaSplashFrameHandler()
        {
        }

        public void Initialize(Unit fireElementalUnit, Unit targetUnit)
        {
            this.context = fireElementalUnit.gameSimulationContext;
            this.fireElementalUnit = fireElementalUnit;
            this.targetVerificationPredicate = fireElementalUnit.unitStatsModifier.targetSearchStat.targetVerificationPredicate;

            FireElementalStat fireElementalStat = fireElementalUnit.unitStatsModifier.unitStats.titanStat as FireElementalStat;
            DamageStatModifier damageStat = fireElementalUnit.unitStatsModifier.damageStat;

            overlapCircle.centerPoint = targetUnit.Position;
            overlapCircle.shapeRadius = fireElementalStat.lavaSplashRadius;
            lifetimeRemaining = fireElementalStat.lavaSplashLifetime;

            // The burn is fixed when the pool lands, so later changes to the elemental's damage do
            // not change this pool.
            burnEffect.effectDuration = fireElementalStat.lavaSplashBurnDuration;
            burnEffect.tickDuration = fireElementalStat.lavaSplashBurnTickDuration;
            burnEffect.damagePerTick = fireElementalUnit.AdjustDamageDealt(damageStat.damage);
            burnEffect.damagePerTickVsBuildings = fireElementalUnit.AdjustDamageDealt(damageStat.damageVsBuilding);
            burnEffect.damagePerTickVsTitans = fireElementalUnit.AdjustDamageDealt(damageStat.damageVsTitan);

            context.lockstepSimulation.AddFrameHandler(this);
        }

        public void FrameBegin()
        {
        }

        /// <summary>
        /// Runs at the end of the frame, when the spatial partition holds this frame's units.
        /// </summary>
        public void FrameEnd()
        {
            foreach (Unit targetUnit in context.spatialPartition.ListOverlappedObjects(overlapCircle, targetVerificationPredicate))
            {
                burnEffect.ApplyDamageEffect(fireElementalUnit, targetUnit);
            }

            lifetimeRemaining -= GameConstants.GameFrameTurnLength;
            if (lifetimeRemaining <= 0)
            {
                context.lockstepSimulation.RemoveFrameHandler(this);
            }
        }
    }
}
