/*
 * A spell that raises a horizontal wall of spawned units across the field at the cast Y and ends
 * once a long enough run of adjacent segments is destroyed. Initialize fixes an odd segment count,
 * the number of spawn groups, the spacing and how many neighbours must also be dead. CardStart
 * moves the state machine to Spawning. In Spawning each update can place one group, the centre
 * first and then a pair at growing distance on both sides, and it interrupts attacks on targets
 * behind the wall. When all groups exist the segments are sorted by X, and Running watches for a
 * gap. On a gap the spell stops the segments, waits out the effect display time in EffectDelay and
 * removes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using UnityEngine;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Dalvodor.Siege.Game
{
    public class WallCard : Spell
    {
        /// <summary>
        /// After spawning ends this list is sorted by X, so list neighbours are neighbours along
        /// the wall, which the gap check relies on.
        /// </summary>
        List<Unit> wallSegments = new List<Unit>();
        
        private SpellState state = SpellState.NotStarted;

        private int wallSegmentsTotal;
        private int wallGroupsTotal;
        private int wallGroupsSpawned;
        /// <summary>
        /// This is one spawned-unit diameter (twice the radius), so the distance between
        /// neighbouring segments equals the unit's width.
        /// </summary>
        private long wallSpacing;
        /// <summary>
        /// This is how many following segments, beyond a dead one, must also be dead for the wall
        /// to count as breached.
        /// </summary>
        private int segmentsToCheck;

        public WallCard() { }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats) {
            WallCardStat wallCardStats = cardStats as WallCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);

            // The spawned unit's stats are resolved once, at spawned level, and stored on the card
            // stats object that the spawning step reads later.
            wallCardStats.spawnedUnitStats = this.gameSimulationContext.unitFactory.GetUnitStatForSpawn(wallCardStats.unitId, playerIndex, wallCardStats.spawnedUnitLevel, 0);

            // Spawning
            this.wallSegmentsTotal = wallCardStats.unitsPerSpawn;
            // Even counts, zero included, are raised to the next odd number so the wall is a
            // centre segment plus pairs: 0 becomes 1 and 4 becomes 5.
            if (this.wallSegmentsTotal % 2 == 0 || this.wallSegmentsTotal == 0) 
            {
                this.wallSegmentsTotal++;
            }

            this.wallGroupsTotal = 1;
            if (this.wallSegmentsTotal > 1)
            {
                // Uses the adjusted odd total: 5 gives 1 + 2 = 3 groups (centre plus two pairs),
                // and 4 is adjusted to 5, so it also gives 3 groups and 5 segments.
                this.wallGroupsTotal += (this.wallSegmentsTotal - 1) / 2;
            }

            this.wallSpacing = wallCardStats.spawnedUnitStats.spatialStat.unitRadius * 2;

            // For example, minimumGapSize 3 gives segmentsToCheck 2, so a dead segment and its
            // next two neighbours must all be dead. A size of 0 or 1 gives 0, so one dead segment
            // is enough.
            int gapWidth = Math.Max(1, wallCardStats.minimumGapSize);
            // Subtract 1 since the check is done in pairs
            this.segmentsToCheck = Math.Max(0, gapWidth - 1);

            this.visualization = this.gameSimulationContext.spellVisualizerFactory.CreateVisualizer(wallCardStats.spellId, this);
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others) {
        }

        public override void RemovedFromSimulation() {
            visualization = null;
        }

        public override void SimulationUpdate(long elapsedMilliseconds) {
            SpawnMultiUnitsCardStat spawnDropCardStats = this.cardStats as SpawnMultiUnitsCardStat;

            switch (this.state)
            {
                // Group n becomes due once accumulated time reaches spawnInMilliseconds times n.
                // With 200 ms, group 0 spawns at once, group 1 at 200 ms and group 2 at 400 ms. At
                // most one group spawns per update, so a late update only catches up one group at
                // a time.
                case SpellState.Spawning:
                    // Spawn units until we exhaust the number of waves.
                    if (this.wallGroupsSpawned < this.wallGroupsTotal && this.accumulatedMilliseconds >= spawnDropCardStats.spawnInMilliseconds * this.wallGroupsSpawned)
                    {
                        if (this.wallGroupsSpawned == 0)
                        {
                            // The centre segment is placed at X 0, not at the cast X; only the
                            // cast Y is used.
                            Unit singleUnit = this.gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted(spawnDropCardStats.playerIndex, spawnDropCardStats.spawnedUnitStats, new Vector2Fixed(0, this.position.Y));
                            this.wallSegments.Add(singleUnit);
                        }
                        else
                        {
                            // Group n sits n spacings from the centre on each side. For example,
                            // with a unit radius of 50 the spacing is 100, so group 2 lands at X
                            // 200 and X -200.
                            long offset = this.wallSpacing * this.wallGroupsSpawned;

                            // Spawn 2 units outward from the center.
                            Vector2Fixed leftSpawnPosition = new Vector2Fixed(offset, this.position.Y);
                            Unit unit0 = this.gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted(spawnDropCardStats.playerIndex, spawnDropCardStats.spawnedUnitStats, leftSpawnPosition);

                            Vector2Fixed rightSpawnPosition = new Vector2Fixed(-offset, this.position.Y);
                            Unit unit1 = this.gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted(spawnDropCardStats.playerIndex, spawnDropCardStats.spawnedUnitStats, rightSpawnPosition);

                            this.wallSegments.Add(unit0);
                            this.wallSegments.Add(unit1);
                        }

                        this.wallGroupsSpawned++;

                        // Interrupt units currently attacking them.
                        for (int i = 0; i < 2; i++)
                        {
                            // Pass 0 checks activePlayerUnits[0] against the blue castle, and pass
                            // 1 checks activePlayerUnits[1] against the red castle.
                            Unit castle = (i == 0) ? this.gameSimulationContext.blueCastleUnit : this.gameSimulationContext.redCastleUnit;
                            long castleY = castle.Position.Y;

                            for (int j = 0; j < this.gameSimulationContext.unitTracker.activePlayerUnits[i].Count; j++)
                            {
                                Unit checkUnit = this.gameSimulationContext.unitTracker.activePlayerUnits[i][j];

                                if (checkUnit.unitAttack.currentTarget != null)
                                {
                                    // Both distances are measured along Y from the castle toward
                                    // the field, with the sign flipped by which side of zero the
                                    // castle is on. A unit whose target is closer to that castle
                                    // than the wall, that is behind it, has its attacks
                                    // interrupted. For example, castle Y -1000, wall Y 0 and
                                    // target Y -400 give 600 < 1000, so the attack stops. This
                                    // runs after each spawned group.
                                    long distanceFromTarget = (castleY < 0) ? checkUnit.unitAttack.currentTarget.Position.Y - castleY : castleY - checkUnit.unitAttack.currentTarget.Position.Y;
                                    long distanceFromWall = (castleY < 0) ? this.position.Y - castleY : castleY - this.position.Y;

                                    if (distanceFromTarget < distanceFromWall)
                                    {
                                        checkUnit.unitAttack.InterruptAttacks(checkUnit);
                                    }
                                }
                            }
                        }
                    }
                    
                    // This is checked on every Spawning update, even one with no new group. The X
                    // sort makes list order match wall order for EnoughSegmentsDestroyed.
                    if (this.wallGroupsSpawned >= this.wallGroupsTotal)
                    {
                        this.wallSegments = this.wallSegments.OrderBy(u => u.Position.X).ToList();
                        this.state = SpellState.Running;
                    }

                    break;
                case SpellState.Running:
                    // Running does nothing until a breach is found; then every non-null segment
                    // loses the two lowest object flag bits and the spell moves to EffectDelay.
                    if (this.EnoughSegmentsDestroyed())
                    {
                        // Stop all the units.
                        for (int i = 0; i < this.wallSegments.Count; i++)
                        {
                            if (this.wallSegments[i] != null)
                            {
                                // The flags are rebuilt from the unit's base spatial flags with
                                // bits 0 and 1 cleared, so any other change made to
                                // gameUnitObjectFlags is overwritten.
                                this.wallSegments[i].gameUnitObjectFlags = ((int)this.wallSegments[i].unitStatsModifier.spatialStat.unitObjectFlags) & ~0x03;
                            }
                        }

                        this.state = SpellState.EffectDelay;
                    }

                    break;
                case SpellState.EffectDelay:
                    // This compares the same accumulated time used for spawning, not time spent in
                    // this state. If the breach came after effectDisplayDuration, removal happens
                    // on the next update.
                    if (this.accumulatedMilliseconds > spawnDropCardStats.effectDisplayDuration)
                    {
                        this.visualization.RemoveFieldEffectNow();
                        this.gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                    }

                    break;
            }
        }

        private bool EnoughSegmentsDestroyed()
        {
            // Each start index is tested that still has segmentsToCheck segments after it. A
            // segment counts as destroyed only when it is not alive and has no entering-play time
            // left. For example, with 5 segments and segmentsToCheck 2, starts 0 to 2 are tested,
            // and dead segments 2, 3 and 4 return true.
            for (int i = 0; i < this.wallSegments.Count - this.segmentsToCheck; i++)
            {
                if (!wallSegments[i].Alive && wallSegments[i].enteringPlayMillisecondsRemaining <= 0)
                {
                    // Check if next ones along are dead too
                    bool allDead = true;
                    for (int j = 1; j <= this.segmentsToCheck; j++)
                    {
                        // A neighbour that is alive, or dead but still entering play, breaks the
                        // run.
                        if (wallSegments[i + j].Alive || (!wallSegments[i + j].Alive && wallSegments[i + j].enteringPlayMillisecondsRemaining > 0))
                        {
                            allDead = false;
                        }
                    }

                    if (allDead)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void CardStart()
        {
            base.CardStart();

            // Spawning begins only here. Before CardStart the state is NotStarted, which no case
            // handles, so SimulationUpdate does nothing.
            this.state = SpellState.Spawning;
            
            SpawnMultiUnitsCardStat spawnDropCardStats = cardStats as SpawnMultiUnitsCardStat;
            visualization.InitializeFieldEffect(spawnDropCardStats, position);
        }
        
        private enum SpellState
        {
            NotStarted,
            Spawning,
            Running,
            EffectDelay
        }
    }
}
