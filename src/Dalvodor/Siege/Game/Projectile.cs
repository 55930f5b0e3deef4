/*
 * A projectile flies through the lockstep simulation from a spawn point to its target and applies
 * damage when it arrives. InitializeProjectile fixes the aim point and registers the projectile as
 * both a simulant and a hash contributor. Each frame, SimulationPostUpdate moves it by velocity
 * times elapsed time; once that step reaches the remaining distance, it calls ApplyProjectile,
 * which deals damage, plays the hit, destroys the visualizer and unregisters the projectile. A
 * tracking projectile follows the target unit, while a non-tracking one flies to a fixed point and
 * damages only through its splash radius. Products of fixed-point values are divided by 1000 to
 * return to scale.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Math = System.Math;

namespace Dalvodor.Siege.Game
{
    public class Projectile : ILockstepSimulant, IHashContributor
    {
        private GameSimulationContext gameSimulationContext;

        public Vector2Fixed Position;
        /// <summary>
        /// Position at the start of the latest update. Both removal paths set it equal to Position,
        /// so the two match once the projectile stops.
        /// </summary>
        public Vector2Fixed lastSimulationPosition;
        public bool Alive { get; set; }
        public int damageIndex { get; private set; }
        public Unit sourceUnit { get; private set; }
        public Unit targetUnit { get; private set; }
        public Vector2Fixed targetPosition { get; private set; }
        public long velocity;
        /// <summary>
        /// Square of the target's radius in the same scale as LengthSquared; for example, radius
        /// 500 gives 500*500/1000 = 250. It is subtracted from a tracking shot's squared distance
        /// so the shot hits before it reaches the target's centre.
        /// </summary>
        private long targetUnitSqRadius;
        public bool trackTargetUnit { get; set; }
        public IProjectileVisualizer projectileVisualizer;
        public long placedParticleSystemDuration;

        /// <summary> Initializes a Projectile object.</summary>
        /// <param name="position">The spawning position of projectile object.</param>
        /// <param name="target">The target it will aim for.</param>
        public void InitializeProjectile(GameSimulationContext gameSimulationContext, Vector2Fixed position, long velocity, int damageIndex, Unit source, Unit target, bool tracking, long offsetRadius)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.Position = position;
            this.lastSimulationPosition = position;
            this.damageIndex = damageIndex;
            this.sourceUnit = source;
            this.targetUnit = target;
            this.velocity = velocity;
            Alive = true;
            trackTargetUnit = tracking;

            // target must be non-null, because its Position is read here.
            targetPosition = targetUnit.Position;
            if (!trackTargetUnit)
            {
                // A non-tracking shot moves its aim point from the target's centre toward the
                // source by the target's radius. For example, a target at (10,0), a source at
                // (0,0) and radius 1 give an aim point of (9,0), the near edge.
                this.targetPosition += (sourceUnit.Position - targetUnit.Position).Normalized * targetUnit.spRadius;
            }

            if (offsetRadius > 0)
            {
                // Both values come from the shared random system in a fixed order, radius then
                // angle, so every peer running the same simulation draws the same offset.
                var randomRadius = source.gameSimulationContext.randomSystem.genrand_intToN((int)offsetRadius);
                var randomAngle = source.gameSimulationContext.randomSystem.genrand_intToN(360);
                var randomOffset = Vector2Fixed.Zero;
                // Polar offset: each product of radius and a Trig value is divided by 1000 to
                // return to position scale.
                randomOffset.X += (randomRadius * Trig.Cos(randomAngle)) / 1000L;
                randomOffset.Y += (randomRadius * Trig.Sin(randomAngle)) / 1000L;

                targetPosition += randomOffset;
            }

            targetUnitSqRadius = targetUnit.spRadius * targetUnit.spRadius / 1000L;
            // Registration comes last, after every field that the update and the hash read has
            // been set.
            AddToSimulation();
        }

        public void SimulationPreUpdate(long elapsedMilliseconds)
        {
            // If the target unit is destroyed before the projectile hits it, do not apply the damage.
            if (trackTargetUnit && targetUnit == null)
            {
                projectileVisualizer.DestroyVisualizer();
                lastSimulationPosition = Position;
                RemoveFromSimulation();
            }
        }

        public void SimulationUpdate(long elapsedMilliseconds)
        {

        }

        public void SimulationPostUpdate(long elapsedMilliseconds)
        {
            // Saved before the move, so after this method it holds the position from the start of
            // this frame.
            lastSimulationPosition = Position;
            // Calculates the direction the projectile needs to travel and updates the position of the projectile
            // accondigly, if it's seeking the unit directly.
            if (trackTargetUnit)
            {
                if (targetUnit != null)
                {
                    targetPosition = targetUnit.Position;
                }
                else
                {
                    // A tracking shot whose target is gone neither moves nor hits here;
                    // SimulationPreUpdate removes it.
                    return;
                }
            }

            // Calculate remaining distance to travel toward target.
            var direction = targetPosition - Position;
            var distanceSquared = direction.LengthSquared;

            if (trackTargetUnit)
            {
                distanceSquared -= targetUnitSqRadius;
            }

            // Clamped at zero, because subtracting the squared radius goes negative once the shot
            // is inside the target's radius.
            distanceSquared = Math.Max(distanceSquared, 0L);

            // Calculate delta movement based on elapsed time.
            var deltaMovement = velocity * elapsedMilliseconds / 1000L;
            // Worked case: velocity 5000 over 100 ms gives a step of 5000*100/1000 = 500 and a
            // squared step of 250000, which is 250 after /1000. A remaining squared distance of
            // 250 or less counts as a hit this frame.
            var deltaMovementSquared = deltaMovement * deltaMovement;

            // If the delta movement is greater or equal to the distance needed to travel, it hit.
            if (deltaMovementSquared / 1000L >= distanceSquared)
            {
                var normalizedForm = direction.Normalized;
                // Moves exactly the remaining distance, the square root of distanceSquared, so the
                // shot ends on the hit point instead of overshooting.
                this.Position += normalizedForm * (long)IntExtensions.ISqrtFixed(distanceSquared);

                // Apply the damage.
                ApplyProjectile(targetUnit);
            }
            // Otherwise, update the normalized position by deltaMovement.
            else
            {
                var normalizedForm = direction.Normalized;
                this.Position += normalizedForm * deltaMovement;
            }
        }

        public void CleanupReferences(IList<ILockstepSimulant> others)
        {

        }

        public void RemovedFromSimulation()
        {
            // Alive turns false once the simulation reports the removal, and Alive feeds the frame
            // hash.
            Alive = false;
        }

        private void AddToSimulation()
        {
            // Registered in both lists so the projectile is updated and included in the frame
            // hash; RemoveFromSimulation undoes both.
            gameSimulationContext.lockstepSimulation.AddSimulant(this);
            gameSimulationContext.lockstepSimulation.AddHashContributor(this);
        }

        private void RemoveFromSimulation()
        {
            gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            gameSimulationContext.lockstepSimulation.RemoveHashContributor(this);
        }

        public virtual void ApplyProjectile(Unit target)
        {
            if (trackTargetUnit)
            {
                if (target != null)
                {
                    // Damage goes to the targetUnit field; the target parameter only decides
                    // whether damage is applied.
                    sourceUnit.unitDamage.ApplyDamage(damageIndex, sourceUnit, targetUnit);
                }
            }
            else
            {
                // For a non-tracking shot, a splash radius of zero or less means no damage at all,
                // but the hit effect and removal below still run.
                if (sourceUnit.unitStatsModifier.projectileStat.projectileSplashRadius > 0)
                {
                    var overlapCircle = new OverlapCircle();
                    overlapCircle.centerPoint = this.Position;
                    overlapCircle.shapeRadius = sourceUnit.unitStatsModifier.projectileStat.projectileSplashRadius;

                    // Collects the units inside the circle around the landing point that pass the
                    // source unit's target verification predicate; each one takes the same
                    // damageIndex hit.
                    var overlappedUnits = sourceUnit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle,
                        sourceUnit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);

                    foreach (Unit unit in overlappedUnits)
                    {
                        if (unit != null)
                        {
                            sourceUnit.unitDamage.ApplyDamage(damageIndex, sourceUnit, unit);
                        }
                    }
                }
            }

            // Runs on every branch, whether or not any damage was dealt.
            projectileVisualizer.ApplyHitEffect();
            projectileVisualizer.DestroyVisualizer();
            lastSimulationPosition = Position;
            RemoveFromSimulation();
        }

        public virtual ulong ContributeToHash(ulong hashValue)
        {
            // Hashes Alive, then Position. The incremental FNV chain depends on this order, so
            // every peer must hash the fields in the same sequence.
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(this.Alive, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(this.Position, hashValue);
            return hashValue;
        }
    }
}
