/*
 * Simulates a boulder that drops on a point and then rolls forward, shoving and damaging units
 * until it explodes or its duration runs out. Until impactDelay it only waits. At impact it hits
 * everything in radius once, and it explodes at once if a building or titan that can trigger it is
 * close enough. After that, each update moves the centre, pushes ordinary units away, may trigger
 * an explosion, and deals tick damage on a fixed period. Explode deals the explosion damage,
 * removes the visual and takes the spell out of the simulation, and reaching effectDuration forces
 * an explosion.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    public class BoulderCard : Spell
    {

        /// <summary>
        /// Current boulder position; it starts at the restricted spawn point and moves during the
        /// rolling phase.
        /// </summary>
        Vector2Fixed centerPoint;
        /// <summary>
        /// Rolling time since the last damage tick; any remainder carries over to the next tick.
        /// </summary>
        long accumulatedTickMilliseconds;
        /// <summary>
        /// True until the one-time impact, after which the boulder rolls.
        /// </summary>
        bool falling;
        /// <summary>
        /// Set by Explode; it blocks later trigger checks and tick damage after an explosion.
        /// </summary>
        bool exploded;
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
        public BoulderCard()
        {

        }
        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            var stats = cardStats as BoulderCardStat;
            // The unit factory clamps the spawn point using half the spell radius before the base
            // class stores it.
            position = gameSimulationContext.unitFactory.RestrictSpawnPosition(playerIndex, position, stats.spellRadius / 2);
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            this.visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(stats.spellId, this);
            centerPoint = position;
            falling = true;
            exploded = false;
        }
        public override void CleanupReferences(IList<ILockstepSimulant> others)
        {

        }

        public override void RemovedFromSimulation()
        {
            visualization = null;
        }
        
        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            var boulderStats = cardStats as BoulderCardStat;
            if (accumulatedMilliseconds < boulderStats.effectDuration)
            {
                if (falling)
                {
                    if (accumulatedMilliseconds >= boulderStats.impactDelay)
                    {
                        falling = false;
                        var explode = false;

                        var hits = targetingHandler.GetInitialTargets(gameSimulationContext, centerPoint, cardStats);

                        // The loop stops at the first trigger. A unit that is both building and
                        // titan is tested only by the building rule.
                        foreach (var unit in hits)
                        {
                            if (unit.unitStatsModifier.lifeStat.isBuilding)
                            {
                                if (boulderStats.explodeOnBuilding && !exploded && SpatialPartition.ObjectInRadius(centerPoint, boulderStats.explosionTriggerRadius, unit))
                                {
                                    explode = true;
                                    break;
                                }
                            }
                            else if (boulderStats.explodeOnTitan && unit.unitStatsModifier.lifeStat.isTitan && !exploded && SpatialPartition.ObjectInRadius(centerPoint, boulderStats.titanTriggerRadius, unit))
                            {
                                explode = true;
                                break;
                            }
                        }

                        if (explode)
                        {
                            Explode(hits, boulderStats);
                        }
                        else
                        {
                            // With no trigger, the impact uses the normal damage values with
                            // knockback turned on.
                            DamageUnitsInRadius(hits, boulderStats, boulderStats.damage, boulderStats.damageVsTitan, boulderStats.damageVsBuilding, true);
                        }

                    }
                }
                else
                {
                    // speed is applied per millisecond here; for example, speed 2 over a 50 ms
                    // step moves 100 times moveVector.
                    centerPoint += boulderStats.moveVector * boulderStats.speed * elapsedMilliseconds;
                    var hits = targetingHandler.GetInitialTargets(gameSimulationContext, centerPoint, cardStats);
                    KnockbackUnitsInRadius(hits, boulderStats, elapsedMilliseconds);

                    accumulatedTickMilliseconds += elapsedMilliseconds;
                    // Tick damage uses the normal values without knockback. It is skipped once
                    // exploded, including after an explosion set off earlier in this update.
                    if (!exploded && accumulatedTickMilliseconds >= boulderStats.damageTickDuration)
                    {
                        DamageUnitsInRadius(hits, boulderStats);
                        accumulatedTickMilliseconds -= boulderStats.damageTickDuration;
                    }
                }
            }
            else
            {
                // When effectDuration runs out, the boulder explodes wherever it is.
                var hits = targetingHandler.GetInitialTargets(gameSimulationContext, centerPoint, cardStats);
                Explode(hits, boulderStats);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            var stats = cardStats as BoulderCardStat;
            visualization.InitializeFieldEffect(stats, position);
        }

        void KnockbackUnitsInRadius(IEnumerable<Unit> hits, BoulderCardStat boulderStats, long elapsedMilliseconds)
        {
            foreach (var unit in hits)
            {
                // Buildings are never pushed; they can only trigger the explosion.
                if (unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    if (boulderStats.explodeOnBuilding && !exploded && SpatialPartition.ObjectInRadius(centerPoint, boulderStats.explosionTriggerRadius, unit))
                    {
                        // The loop carries on after an explosion, so the remaining units are still
                        // pushed this step; the exploded check stops a second trigger.
                        Explode(hits, boulderStats);
                    }
                }
                else
                {
                    if (boulderStats.explodeOnTitan && unit.unitStatsModifier.lifeStat.isTitan && !exploded && SpatialPartition.ObjectInRadius(centerPoint, boulderStats.titanTriggerRadius, unit))
                    {
                        Explode(hits, boulderStats);
                    }

                    long knockbackFactor = unit.unitStatsModifier.lifeStat.isTitan ? boulderStats.titanKnockbackFactor : boulderStats.knockbackFactor;
                    var movement = (unit.Position - centerPoint).Normalized;
                    // Push strength is speed times the titan or normal knockback factor times 500.
                    // It is applied as forced movement for twice the step length, for example 100
                    // ms for a 50 ms step.
                    movement = movement * boulderStats.speed * knockbackFactor * 500;
                    unit.unitMovement.ForceMovement(unit, elapsedMilliseconds * 2, movement);
                }
            }
        }

        void Explode(IEnumerable<Unit> hits, BoulderCardStat boulderStats)
        {
            exploded = true;
            // Explosion damage always asks for knockback, but DamageUnitsInRadius still withholds
            // it from buildings and titans.
            DamageUnitsInRadius(hits, boulderStats, boulderStats.explosionDamage, boulderStats.explosionDamageVsTitan, boulderStats.explosionDamageVsBuilding, true);
            visualization.RemoveFieldEffectNow();
            gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
        }

        void DamageUnitsInRadius(IEnumerable<Unit> hits, BoulderCardStat boulderStats)
        {
            DamageUnitsInRadius(hits, boulderStats, boulderStats.damage, boulderStats.damageVsTitan, boulderStats.damageVsBuilding);
        }

        void DamageUnitsInRadius(IEnumerable<Unit> hits, BoulderCardStat boulderStats,  int damage, int damageVsTitan, int damageVsBuilding, bool shouldKnockback = false)
        {
            
            foreach (var unit in hits)
            {
                var finalDamage = (long)damage;
                // Only plain units can be knocked back; buildings and titans only take damage.
                bool knockback = true;
                if (unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
                {
                    // Building titans take the larger of the two values; for example, 50 and 80
                    // give 80.
                    finalDamage = Math.Max(damageVsTitan, damageVsBuilding);
                    knockback = false;
                }
                else if (unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    finalDamage = damageVsBuilding;
                    knockback = false;
                }
                else if (unit.unitStatsModifier.lifeStat.isTitan)
                {
                    finalDamage = damageVsTitan;
                    knockback = false;
                }

                // Knockback pushes along the direction from the boulder centre to the unit, using
                // knockbackSpeed and knockbackDuration.
                if (knockback && shouldKnockback)
                {
                    unit.unitLife.TakeDamageAndKnockback(unit, finalDamage, (unit.Position - centerPoint).Normalized, boulderStats.knockbackSpeed, boulderStats.knockbackDuration);
                }
                else
                {
                    unit.unitLife.TakeDamage(unit, finalDamage);
                }
            }
        }

    }
}
