/*
 * Runs a chain lightning spell as a series of timed hops. CardStart strikes the nearest valid unit
 * in spellRadius and queues a LightningFork at it. Each fork waits forkDelay, then hits up to
 * maxChainTargets shuffled units within chainDistance of its centre. If it hit any, it queues a
 * new fork at the last unit hit, with one fork fewer. ChainLightningCard owns the shared
 * hitThisActivation list, so a unit is struck at most once per cast. It also owns the forksToAdd
 * and forksToRemove queues, which it merges into forks around each update, and it removes itself
 * once no forks remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Circle shape for one hop: the centerPoint and shapeRadius set in Initialize are what the
    /// spatial partition tests for overlap.
    /// </summary>
    public class LightningFork: OverlapCircle
    {
        GameSimulationContext gameSimulationContext;
        public ChainLightningCard spell;
        /// <summary>
        /// Milliseconds since this fork was created; it is never reset, because the fork acts once
        /// and is then queued for removal.
        /// </summary>
        public long accumulatedMilliseconds;

        Unit originator;
        /// <summary>
        /// Hops still allowed; a fork created with 0 does nothing when its delay ends, which stops
        /// the chain.
        /// </summary>
        int forksRemaining;
        long damageRemaining;
        long titanDamageRemaining;
        long damageVsBuildingRemaining;

     

        /// <summary>
        /// spell must be set before the first update, because SimulationUpdate reads its stats and
        /// visualizer. The circle is centred on the originator's position at this moment, so later
        /// movement of that unit does not move it.
        /// </summary>
        public void Initialize(GameSimulationContext gameSimulationContext, Unit originator, int forksRemaining, 
            long damageRemaining, long titanDamageRemaining, long damageVsBuildingRemaining, long currentRadius)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.originator = originator;
            this.forksRemaining = forksRemaining;
            this.damageRemaining = damageRemaining;
            this.titanDamageRemaining = titanDamageRemaining;
            this.damageVsBuildingRemaining = damageVsBuildingRemaining;
            this.shapeRadius = currentRadius;
            this.centerPoint = originator.Position;
        }

        public void SimulationUpdate(long elapsedMilliseconds)
        {
            accumulatedMilliseconds += elapsedMilliseconds;
            ChainLightningCardStat chainLightningStats = (ChainLightningCardStat)(this.spell.cardStats);
            // The fork fires on the first update at or past forkDelay and is queued for removal in
            // the same call. It goes through forksToRemove because ChainLightningCard is iterating
            // its forks list at this point.
            if (accumulatedMilliseconds >= chainLightningStats.forkDelay)
            {
                JumpToTargets(forksRemaining, damageRemaining, titanDamageRemaining, damageVsBuildingRemaining);

                IChainLightningSpellVisualizer spellVisualizer = ((IChainLightningSpellVisualizer)spell.visualization);
                spellVisualizer.RemoveForkEffect(this);

                spell.forksToRemove.Add(this);
            }
        }

        /// <summary>
        /// Damage values arrive unreduced from the parent hop and are cut here before any unit is
        /// hit, so every chained target takes reduced damage.
        /// </summary>
        private void JumpToTargets(int forksLeft, long damageLeft, long titanDamageLeft, long damageVsBuildingLeft)
        {
            ChainLightningCardStat chainLightningStats = (ChainLightningCardStat)(this.spell.cardStats);
            IChainLightningSpellVisualizer spellVisualizer = ((IChainLightningSpellVisualizer)spell.visualization);
            if (forksLeft > 0)
            {
                // chainDamageMultiplier is per mille, with truncating integer division: 1000
                // damage at 800 becomes 800 on this hop, then 640 on the next.
                damageLeft = damageLeft * chainLightningStats.chainDamageMultiplier / 1000;
                titanDamageLeft = titanDamageLeft * chainLightningStats.chainDamageMultiplier / 1000;
                damageVsBuildingLeft = damageVsBuildingLeft * chainLightningStats.chainDamageMultiplier / 1000;

                IEnumerable<ISpatialObject> overlapped = gameSimulationContext.spatialPartition.ListOverlappedObjects(this, chainLightningStats.FlagValidityCheck);
                List<Unit> validChainTargets = new List<Unit> { };
                List<Unit> completedChain = new List<Unit> { };
                // The originator goes first in completedChain so the visualizer gets the whole
                // path, starting where this hop began.
                completedChain.Add(this.originator);
                foreach (Unit target in overlapped)
                {
                    if (chainLightningStats.UnitValidityCheck(target))
                    {
                        validChainTargets.Add(target);
                    }
                }
                // Shuffles the candidates in place: k is drawn with the count before n is
                // decremented, then swapped with slot n, so targets are taken in a random order
                // drawn from the simulation's random system.
                int n = validChainTargets.Count;
                while (n > 1)
                {
                    int k = gameSimulationContext.randomSystem.genrand_intToN(n--);
                    Unit temp = validChainTargets[n];
                    validChainTargets[n] = validChainTargets[k];
                    validChainTargets[k] = temp;
                }

                int maxTargets = chainLightningStats.maxChainTargets;
                Unit lastHit = this.originator;
                foreach (Unit target in validChainTargets)
                {
                    // maxTargets counts only actual hits, so units skipped as already hit do not
                    // use up the allowance; a maxChainTargets of 0 means no one is struck and the
                    // chain ends.
                    if (maxTargets == 0)
                    {
                        break;
                    }
                    else if (spell.hitThisActivation.Contains(target))
                    {
                        continue;
                    }
                    else
                    {
                        completedChain.Add(target);
                        long damageToDeal = damageLeft;
                        // A unit that is both a building and a titan takes the larger special
                        // value; e.g. building 300 and titan 500 gives 500.
                        if (target.unitStatsModifier.lifeStat.isBuilding && target.unitStatsModifier.lifeStat.isTitan)
                        {
                            damageToDeal = Math.Max(damageVsBuildingLeft, titanDamageLeft);
                        }
                        else if (target.unitStatsModifier.lifeStat.isBuilding)
                        {
                            damageToDeal = damageVsBuildingLeft;
                        }
                        else if (target.unitStatsModifier.lifeStat.isTitan)
                        {
                            damageToDeal = titanDamageLeft;
                        }
                        target.unitLife.TakeDamage(target, damageToDeal);
                        maxTargets--;
                        spell.hitThisActivation.Add(target);

                        // Only the last unit struck becomes the next fork's origin, so the chain
                        // continues from the final target of this hop.
                        lastHit = target;
                    }
                }

                // If nothing was hit, the chain ends here even when forks remain.
                if (lastHit != this.originator)
                {
                    forksLeft--;
                    LightningFork fork = new LightningFork();
                    fork.spell = this.spell;
                    // The new fork gets the already reduced damage, so the reduction compounds
                    // with each hop. It sits in forksToAdd and joins forks at the start of the
                    // card's next update.
                    fork.Initialize(gameSimulationContext, lastHit, forksLeft, damageLeft, titanDamageLeft, damageVsBuildingLeft, chainLightningStats.chainDistance);
                    spell.forksToAdd.Add(fork);

                    spellVisualizer.InitializeForkEffect(fork, completedChain);
                }
            }
        }
    }

    /// <summary>
    /// Owns the fork lists for one cast and decides when the cast is over.
    /// </summary>
    public class ChainLightningCard : Spell
    {
        /// <summary>
        /// Every unit struck during this cast, the initial target included; forks skip these units.
        /// </summary>
        public List<Unit> hitThisActivation = new List<Unit> { };
        public List<LightningFork> forks = new List<LightningFork> { };

        /// <summary>
        /// These queues defer changes to forks, because forks add and remove themselves while the
        /// card is iterating that list, and modifying a List inside a foreach over it throws.
        /// </summary>
        public List<LightningFork> forksToRemove = new List<LightningFork> { };
        public List<LightningFork> forksToAdd = new List<LightningFork> { };
        public long removeMainEffectTime = -1;

        public ChainLightningCard()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            RadiusSpellCardStat radiusStats = (RadiusSpellCardStat)cardStats;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(radiusStats.spellId, this);
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others)
        {
        }

        public override void RemovedFromSimulation()
        {
            visualization = null;
        }

        /// <summary>
        /// Order matters: pending forks are merged first so they update this tick, then every fork
        /// updates, then finished forks are dropped.
        /// </summary>
        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            foreach (LightningFork fork in this.forksToAdd)
            {
                forks.Add(fork);
            }
            forksToAdd.Clear();
            foreach (LightningFork fork in this.forks)
            {
                fork.SimulationUpdate(elapsedMilliseconds);
            }
            foreach (LightningFork fork in this.forksToRemove)
            {
                forks.Remove(fork);
            }
            forksToRemove.Clear();

            // Ends the cast once no fork is active or pending, which also happens on the first
            // update after a CardStart that found no target.
            if (forks.Count == 0 && forksToAdd.Count == 0)
            {
                visualization.RemoveFieldEffectNow();

                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();

            ChainLightningCardStat castStats = (ChainLightningCardStat)cardStats;
            // Picks the single closest unit that passes both the flag check and
            // IsTargetSpatialObjectValid; the later hops filter with UnitValidityCheck instead.
            Unit nearest = GetNearestTargetInRadius(gameSimulationContext, position, castStats.spellRadius, castStats.FlagValidityCheck, castStats.ISpatialObjectValidityCheck);
            if (nearest != null)
            {
                // Uses the same damage choice as the hops, but with the undivided initial values.
                long damageToDeal = castStats.initialDamage;
                if (nearest.unitStatsModifier.lifeStat.isBuilding && nearest.unitStatsModifier.lifeStat.isTitan)
                {
                    damageToDeal = Math.Max(castStats.initialTitanDamage, castStats.initialDamageVsBuilding);
                }
                else if (nearest.unitStatsModifier.lifeStat.isBuilding)
                {
                    damageToDeal = castStats.initialDamageVsBuilding;
                }
                else if (nearest.unitStatsModifier.lifeStat.isTitan)
                {
                    damageToDeal = castStats.initialTitanDamage;
                }
                nearest.unitLife.TakeDamage(nearest, damageToDeal);
                this.hitThisActivation.Add(nearest);
                visualization.InitializeFieldEffect(castStats, nearest.Position);

                // The first fork starts at the struck unit with maxForks hops and the full initial
                // damage, which JumpToTargets reduces before dealing it.
                LightningFork longFork = new LightningFork();
                longFork.spell = this;
                longFork.Initialize(gameSimulationContext, nearest, castStats.maxForks, 
                    castStats.initialDamage, castStats.initialTitanDamage, castStats.initialDamageVsBuilding, castStats.chainDistance);
                forksToAdd.Add(longFork);
            }
            else
            {
                // With no target the field effect still plays at the cast position, and no fork is
                // created.
                visualization.InitializeFieldEffect(castStats, position);
            }
        }

        /// <summary>
        /// Returns null when nothing is in range or when the nearest object is not a Unit.
        /// </summary>
        public Unit GetNearestTargetInRadius(GameSimulationContext gameSimulationContext, Vector2Fixed origin, long radius, Predicate<int> FlagValidityCheck, Predicate<ISpatialObject> ObjectValidityCheck)
        {
            ISpatialObject nearest = gameSimulationContext.spatialPartition.GetNearestObjectInRadius(origin, radius, FlagValidityCheck, ObjectValidityCheck);
            return nearest as Unit;
        }
    }
}
