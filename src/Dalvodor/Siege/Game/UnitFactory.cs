/*
 * Builds each player's unit stat sets from the match ruleset and creates units from them at
 * clamped, de-duplicated positions. Initialize must run first: it stores the shared context, seeds
 * both players' stat lists with castle and tower stats, and sizes the per-pattern spawn cycle
 * arrays. AddUnitStat fills further stats through GenerateUnitStats, which also records spawned
 * unit ids in the required-visualizer set that LoadRequiredUnits later loads. The spawn entry
 * points look stats up by player and id, pass positions through RestrictSpawnPosition or
 * RestrictSpawnPositionFullField, then build the unit in CreateUnit. Castle spawns walk a cycle of
 * offsets per pattern, placed around a castle or, when one is set, the player's portal.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class UnitFactory
    {
        /// <summary>
        /// Pre-incremented in CreateUnit, so the first unit created gets index 1 and each later one
        /// a number one higher.
        /// </summary>
        private int nextUnitIndexNumber;

        GameSimulationContext gameSimulationContext;

        /// <summary>
        /// Unit ids whose visual resources LoadRequiredUnits will load; being a set, an id marked
        /// twice is loaded once.
        /// </summary>
        private HashSet<int> requiredUnitVisualizers = new HashSet<int>();

        /// <summary>
        /// One list per player index (0 and 1); GetUnitStats searches it in insertion order.
        /// </summary>
        List<UnitStats>[] playerUnitStats;

        /// <summary>
        /// Both arrays are indexed by spawn pattern, not by player, so both players advance and
        /// reset the same cycle for a given pattern.
        /// </summary>
        int[] currentSpawnCycleIndexes;
        long[] lastSpawnCycleUseTimestamps;

        /// <summary>
        /// At most one portal per player index; a null entry means castle spawns use the castle
        /// position.
        /// </summary>
        PortalCard[] unitSpawnPortals;


        public UnitFactory()
        { }

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            this.gameSimulationContext = gameSimulationContext;

            // Castle and tower ids are marked here, and the spawn ids of units met later are added
            // by GenerateUnitStats, so LoadRequiredUnits covers everything only if it runs after
            // all AddUnitStat calls.
            MarkUnitRequired(gameSimulationContext.ruleset.MatchRuleset.CastleUnit);
            MarkUnitRequired(gameSimulationContext.ruleset.MatchRuleset.TowerUnit);

            playerUnitStats = new List<UnitStats>[2];

            for (int i = 0; i < 2; ++i)
            {
                playerUnitStats[i] = new List<UnitStats>();
                // The level is the player's profile level capped at MaxCardLevel, and mana per
                // unit is 0 for castle and tower.
                AddUnitStat(gameSimulationContext.ruleset.MatchRuleset.CastleUnit, i, System.Math.Min(gameSimulationContext.ruleset.MatchRuleset.MaxCardLevel, gameSimulationContext.playerProfiles[i].Level), 0);
                AddUnitStat(gameSimulationContext.ruleset.MatchRuleset.TowerUnit, i, System.Math.Min(gameSimulationContext.ruleset.MatchRuleset.MaxCardLevel, gameSimulationContext.playerProfiles[i].Level), 0);
            }

            // One slot per spawn pattern in GameConstants.spawnPointOffsets;
            // GetNextUnitSpawnPosition indexes both arrays by pattern.
            currentSpawnCycleIndexes = new int[GameConstants.spawnPointOffsets.Length];
            lastSpawnCycleUseTimestamps = new long[GameConstants.spawnPointOffsets.Length];

            unitSpawnPortals = new PortalCard[2];
        }

        public void MarkUnitRequired(int unitId)
        {
            requiredUnitVisualizers.Add(unitId);
        }
        public void LoadRequiredUnits()
        {
            foreach (int unitId in requiredUnitVisualizers)
            {
                gameSimulationContext.unitVisualizerFactory.LoadUnitResources(unitId);
            }
        }

        /// <summary>
        /// Registers stats for a unit a player can later spawn by id; the spawned-unit stats it
        /// builds are attached to this entry only and are not added to the player's list.
        /// </summary>
        public void AddUnitStat(int unitId, int playerIndex, int level, int milliManaPerUnit)
        {
            UnitStats unitStats = new UnitStats();
            unitStats.unitId = unitId;
            unitStats.playerIndex = playerIndex;
            // Caps the level a second time, so a caller passing level 12 with MaxCardLevel 10 gets
            // level 10.
            unitStats.level = System.Math.Min(gameSimulationContext.ruleset.MatchRuleset.MaxCardLevel, level);
            GenerateUnitStats(unitStats, milliManaPerUnit);
            playerUnitStats[playerIndex].Add(unitStats);

            // The spawn stat, when present, comes from UnitBuilder.CreateUnitSpawnStat inside
            // GenerateUnitStats, so this check must follow that call.
            if (unitStats.spawnStat != null)
            {
                unitStats.spawnStat.spawnedUnitStats = GetUnitStatForSpawn(unitStats.spawnStat.spawnUnitId, playerIndex, unitStats.spawnStat.spawnedUnitLevel, unitStats.spawnStat.spawnMilliManaPerUnit);
            }
        }

        /// <summary>
        /// Builds a standalone stat set for a unit spawned by another unit, recursing down the
        /// spawn chain until a unit has no spawn stat; the result is returned, not stored in the
        /// player's list.
        /// </summary>
        public UnitStats GetUnitStatForSpawn(int unitId, int playerIndex, int unitLevel, int milliManaPerUnit)
        {
            UnitStats newUnitStats = new UnitStats();
            newUnitStats.unitId = unitId;
            newUnitStats.playerIndex = playerIndex;
            newUnitStats.level = System.Math.Min(gameSimulationContext.ruleset.MatchRuleset.MaxCardLevel, unitLevel);
            GenerateUnitStats(newUnitStats, milliManaPerUnit);

            if (newUnitStats.spawnStat != null)
            {
                newUnitStats.spawnStat.spawnedUnitStats = GetUnitStatForSpawn(newUnitStats.spawnStat.spawnUnitId, playerIndex, newUnitStats.spawnStat.spawnedUnitLevel, newUnitStats.spawnStat.spawnMilliManaPerUnit);
            }

            return newUnitStats;
        }

        /// <summary>
        /// Returns the very object stored for the player, so changes to it affect every unit later
        /// created from that id; it throws like GetUnitStats when the id is not registered.
        /// </summary>
        public UnitStats GetUnitStatForTutorial(int unitId, int playerIndex)
        {
            UnitStats newUnitStats = GetUnitStats(unitId, playerIndex);


            return newUnitStats;
        }

        /// <summary>
        /// Fills every stat group from the unit's rule through UnitBuilder, in a fixed order that
        /// ends with the spawn and special stats.
        /// </summary>
        private void GenerateUnitStats(UnitStats unitStats, int milliManaValue)
        {
            UnitRule unitRule = gameSimulationContext.ruleset.GetUnitRule(unitStats.unitId);
            // A SpawnsUnit of 0 means the unit spawns nothing, so only non-zero ids are marked for
            // loading.
            if (unitRule.SpawnsUnit != 0)
            {
                requiredUnitVisualizers.Add(unitRule.SpawnsUnit);
            }

            UnitBuilder.CreateUnitLifeStat(unitStats, unitRule, milliManaValue);
            UnitBuilder.CreateUnitTargetStat(unitStats, unitRule);
            UnitBuilder.CreateUnitMoveStat(unitStats, unitRule);
            UnitBuilder.CreateUnitAttackStat(unitStats, unitRule);
            UnitBuilder.CreateUnitDamageStat(unitStats, unitRule);
            UnitBuilder.CreateUnitFaceStat(unitStats, unitRule);
            UnitBuilder.CreateUnitDeathStat(unitStats, unitRule);
            UnitBuilder.CreateUnitSpawnStat(unitStats, unitRule);
            UnitBuilder.CreateUnitSpecialStat(unitStats, unitRule);
        }

        /// <summary>
        /// Linear search that returns the first entry with a matching id, so if an id was added
        /// twice the earliest entry wins.
        /// </summary>
        private UnitStats GetUnitStats(int unitIdentifier, int playerIndex)
        {
            for (int index = 0; index < playerUnitStats[playerIndex].Count; ++index)
            {
                UnitStats thisControllerUnitStats = playerUnitStats[playerIndex][index];
                if (thisControllerUnitStats.unitId == unitIdentifier)
                {
                    return thisControllerUnitStats;
                }
            }

            // Spawning or querying an id that was never added for that player ends here with an
            // InvalidOperationException.
            throw new InvalidOperationException(string.Format("Player {0} does not have stats for unit Id: {1}", playerIndex, unitIdentifier));
        }

        /// <summary>
        /// Used where the player's half of the field applies: the position is clamped to that half
        /// and pushed away from buildings using the unit's radius before the unit is built.
        /// </summary>
        public Unit SpawnUnitOnField(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition)
        {
            UnitStats unitStats = GetUnitStats(unitIdentifier, playerIndex);
            spawnPosition = RestrictSpawnPosition(playerIndex, spawnPosition, unitStats.spatialStat.unitRadius);

            //Stop units from spawning in the same position
            gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
            {
                // The captured spawnPosition is updated in place, so each match moves it one step
                // along X and later simulants are compared against the moved position.
                if (simulant is Unit && ((Unit)simulant).Position == spawnPosition)
                    spawnPosition += new Vector2Fixed(1, 0);
            });

            Unit newUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
            // Each SpawnUnitOnField and SpawnUnitOnFieldUnrestricted overload applies the
            // entering-play delay; units built by SpawnUnitsAtCastle do not get it.
            newUnit.SetEnteringPlayDelay();

            return newUnit;
        }
        /// <summary>
        /// Takes prebuilt stats, such as the spawned-unit stats from GetUnitStatForSpawn, and
        /// clamps to the whole field with no radius, so no building-overlap search runs.
        /// </summary>
        public Unit SpawnUnitOnField(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition)
        {
            spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);

            //Stop units from spawning in the same position
            gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
            {
                if (simulant is Unit && ((Unit)simulant).Position == spawnPosition)
                    spawnPosition += new Vector2Fixed(1, 0);
            });

            Unit newUnit = CreateUnit(unitStats, playerIndex, spawnPosition);
            newUnit.SetEnteringPlayDelay();

            return newUnit;
        }
        /// <summary>
        /// Same as the overload above, but keeps the caller's rotation instead of the per-player
        /// default chosen in CreateUnit.
        /// </summary>
        public Unit SpawnUnitOnField(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition, long spawnRotation)
        {
            spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);

            //Stop units from spawning in the same position
            gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
            {
                if (simulant is Unit && ((Unit)simulant).Position == spawnPosition)
                    spawnPosition += new Vector2Fixed(1, 0);
            });

            Unit newUnit = CreateUnit(unitStats, playerIndex, spawnPosition, spawnRotation);
            newUnit.SetEnteringPlayDelay();

            return newUnit;
        }
        public Unit SpawnUnitOnFullField(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition)
        {
            spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);

            //Stop units from spawning in the same position
            gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
            {
                if (simulant is Unit && ((Unit)simulant).Position == spawnPosition)
                    spawnPosition += new Vector2Fixed(1, 0);
            });

            Unit newUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
            newUnit.SetEnteringPlayDelay();

            return newUnit;
        }
        /// <summary>
        /// Skips clamping and the same-position nudge, so the unit is placed exactly at the given
        /// position.
        /// </summary>
        public Unit SpawnUnitOnFieldUnrestricted(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition)
        {
            Unit newUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
            newUnit.SetEnteringPlayDelay();

            return newUnit;
        }
        public Unit SpawnUnitOnFieldUnrestricted(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition)
        {
            Unit newUnit = CreateUnit(unitStats, playerIndex, spawnPosition);
            newUnit.SetEnteringPlayDelay();

            return newUnit;
        }

        /// <summary>
        /// Clamps X to the range from minus to plus FieldSpawnMaximumX; with a maximum of 10000, an
        /// X of 12000 becomes 10000 and -15000 becomes -10000.
        /// </summary>
        public Vector2Fixed RestrictSpawnPosition(int playerIndex, Vector2Fixed spawnPosition, long spawnRadius = 0)
        {
            if (spawnPosition.X > gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
            {
                spawnPosition.X = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
            }
            if (spawnPosition.X < -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
            {
                spawnPosition.X = -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
            }

            // Player 0 may reach from -58000 up to a limit chosen by blueTowerCount, and player 1
            // is the mirror, from minus the limit chosen by redTowerCount up to 58000.
            if (playerIndex == 0)
            {
                spawnPosition.Y = System.Math.Min(spawnPosition.Y, gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[gameSimulationContext.blueTowerCount]);
                spawnPosition.Y = System.Math.Max(spawnPosition.Y, -58000L);
            }
            else
            {
                spawnPosition.Y = System.Math.Max(spawnPosition.Y, -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[gameSimulationContext.redTowerCount]);
                spawnPosition.Y = System.Math.Min(spawnPosition.Y, 58000L);
            }

            spawnPosition = MovePositionOutOfTowers(playerIndex, spawnPosition, spawnRadius);

            return spawnPosition;
        }

        /// <summary>
        /// Keeps both X and Y inside the field bounds on either side, regardless of player, and
        /// applies only the tower push without a radius.
        /// </summary>
        public Vector2Fixed RestrictSpawnPositionFullField(int playerIndex, Vector2Fixed spawnPosition)
        {
            if (spawnPosition.X > gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
            {
                spawnPosition.X = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
            }
            if (spawnPosition.X < -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
            {
                spawnPosition.X = -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
            }

            spawnPosition.Y = System.Math.Min(spawnPosition.Y, 58000L);
            spawnPosition.Y = System.Math.Max(spawnPosition.Y, -58000L);

            spawnPosition = MovePositionOutOfTowers(playerIndex, spawnPosition);

            return spawnPosition;
        }

        /// <summary>
        /// Moves a position out of the four towers and, when a radius is given, off any building or
        /// navigation blocker.
        /// </summary>
        public Vector2Fixed MovePositionOutOfTowers(int playerIndex, Vector2Fixed spawnPosition, long spawnRadius = 0)
        {
            // The four tower tests are an else-if chain, so at most one tower moves the point, and
            // only its X changes, to that tower's edge; a point inside the band of two towers is
            // moved for the first one matched only.
            if (spawnPosition.Y > gameSimulationContext.redBackTowerUnit.Position.Y - gameSimulationContext.redBackTowerUnit.spRadius
                && spawnPosition.Y < gameSimulationContext.redBackTowerUnit.Position.Y + gameSimulationContext.redBackTowerUnit.spRadius
                && spawnPosition.X < gameSimulationContext.redBackTowerUnit.Position.X + gameSimulationContext.redBackTowerUnit.spRadius)
            {
                spawnPosition.X = gameSimulationContext.redBackTowerUnit.Position.X + gameSimulationContext.redBackTowerUnit.spRadius;
            }
            else if (spawnPosition.Y > gameSimulationContext.redForeTowerUnit.Position.Y - gameSimulationContext.redForeTowerUnit.spRadius
                && spawnPosition.Y < gameSimulationContext.redForeTowerUnit.Position.Y + gameSimulationContext.redForeTowerUnit.spRadius
                && spawnPosition.X > gameSimulationContext.redForeTowerUnit.Position.X - gameSimulationContext.redForeTowerUnit.spRadius)
            {
                spawnPosition.X = gameSimulationContext.redForeTowerUnit.Position.X - gameSimulationContext.redForeTowerUnit.spRadius;
            }
            else if (spawnPosition.Y > gameSimulationContext.blueBackTowerUnit.Position.Y - gameSimulationContext.blueBackTowerUnit.spRadius
               && spawnPosition.Y < gameSimulationContext.blueBackTowerUnit.Position.Y + gameSimulationContext.blueBackTowerUnit.spRadius
               && spawnPosition.X > gameSimulationContext.blueBackTowerUnit.Position.X - gameSimulationContext.blueBackTowerUnit.spRadius)
            {
                spawnPosition.X = gameSimulationContext.blueBackTowerUnit.Position.X - gameSimulationContext.blueBackTowerUnit.spRadius;
            }
            else if (spawnPosition.Y > gameSimulationContext.blueForeTowerUnit.Position.Y - gameSimulationContext.blueForeTowerUnit.spRadius
              && spawnPosition.Y < gameSimulationContext.blueForeTowerUnit.Position.Y + gameSimulationContext.blueForeTowerUnit.spRadius
              && spawnPosition.X < gameSimulationContext.blueForeTowerUnit.Position.X + gameSimulationContext.blueForeTowerUnit.spRadius)
            {
                spawnPosition.X = gameSimulationContext.blueForeTowerUnit.Position.X + gameSimulationContext.blueForeTowerUnit.spRadius;
            }

            // With radius 0 the overlap search is skipped entirely, which is the case for both
            // full-field callers.
            if (spawnRadius > 0)
            {
                OverlapCircle overlapCircle = new OverlapCircle();
                overlapCircle.shapeRadius = spawnRadius;
                overlapCircle.centerPoint = spawnPosition;

                // The flag value is passed unchanged to
                // GameConstants.DoesTargetObjectMatchPhysicalSearchFlags to choose which spatial
                // objects are tested.
                int targetSearchFlags = 7;
                bool positionHasBuildingOverlap = false;
                // Sets how many steps toward the origin can be tried: a point 10000 from the
                // origin with radius 1000 gives 11, testing the start and nine points 1000 apart
                // before the last pass returns Zero.
                long spawnRetries = (spawnPosition.Length / spawnRadius) + 1;
                for (int i = 0; i < spawnRetries; i++)
                {
                    // On the final pass the position falls back to Zero; when the point is closer
                    // to the origin than one radius the count is 1, so Zero is returned without
                    // any overlap test.
                    if (i == (spawnRetries - 1))
                    {
                        spawnPosition = Vector2Fixed.Zero;
                        break;
                    }

                    IEnumerable<ISpatialObject> overlappedNavigationObjects = gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, (int targetObjectFlags) =>
                    {
                        return GameConstants.DoesTargetObjectMatchPhysicalSearchFlags(targetObjectFlags, targetSearchFlags);
                    });

                    foreach (ISpatialObject spatialObject in overlappedNavigationObjects)
                    {
                        Unit overlappedUnit = spatialObject as Unit;
                        NavigationBlocker overlappedNavigationBlocker = spatialObject as NavigationBlocker;
                        // Only buildings, identified through the life stat of the unit's stat
                        // modifier, and navigation blockers stop the search; other units may
                        // overlap.
                        if (overlappedUnit != null && overlappedUnit.unitStatsModifier != null && overlappedUnit.unitStatsModifier.lifeStat != null && overlappedUnit.unitStatsModifier.lifeStat.isBuilding)
                        {
                            positionHasBuildingOverlap = true;
                            break;
                        }
                        if (overlappedNavigationBlocker != null)
                        {
                            positionHasBuildingOverlap = true;
                            break;
                        }
                    }

                    if (!positionHasBuildingOverlap)
                    {
                        // The returned point is the shifted circle centre, not the position the
                        // caller passed in.
                        spawnPosition = overlapCircle.centerPoint;
                        break;
                    }
                    else
                    {
                        // The flag is reused on the next pass, so it is cleared before testing the
                        // next circle.
                        positionHasBuildingOverlap = false;
                        // The step direction comes from spawnPosition, which stays unchanged
                        // inside the loop, so every step moves the circle one radius further along
                        // the same line toward the origin.
                        overlapCircle.centerPoint += (-spawnPosition.Normalized * spawnRadius);
                    }
                }
            }

            return spawnPosition;
        }

        /// <summary>
        /// Replacing a portal first removes the previous one through RemovePortal, so each player
        /// has a single active portal.
        /// </summary>
        public void AddSpawnPortal(PortalCard newPortal, int playerIndex)
        {
            RemoveSpawnPortal(playerIndex);
            unitSpawnPortals[playerIndex] = newPortal;
        }
        public void RemoveSpawnPortal(int playerIndex)
        {
            if (unitSpawnPortals[playerIndex] != null)
            {
                unitSpawnPortals[playerIndex].RemovePortal();
            }
            unitSpawnPortals[playerIndex] = null;
        }

        /// <summary>
        /// Each unit takes the next offset of the pattern; when the player has a portal, every
        /// created unit is registered with it, whatever the pattern.
        /// </summary>
        public void SpawnUnitsAtCastle(int playerIndex, int unitIdentifier, int unitsToSpawn, int spawnPattern)
        {
            for (int i = 0; i < unitsToSpawn; i++)
            {
                Vector2Fixed spawnPosition = GetNextUnitSpawnPosition(playerIndex, spawnPattern);
                Unit newUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
                if (unitSpawnPortals[playerIndex] != null && newUnit != null)
                {
                    unitSpawnPortals[playerIndex].AddSpawnedUnit(newUnit);
                }
            }
        }
        public Vector2Fixed GetNextUnitSpawnPosition(int playerIndex, int spawnPattern)
        {
            int cycleIndex = currentSpawnCycleIndexes[spawnPattern];
            long lastCycleTimestamp = lastSpawnCycleUseTimestamps[spawnPattern];
            // The timestamp is the simulation frame times 50, so frame 100 gives 5000.
            long currentTimestamp = ((long)gameSimulationContext.lockstepSimulation.SimulationFrame) * 50L;

            // A pattern left unused for at least 1000 timestamp units restarts at offset 0; last
            // use at 4000 and now 5000 resets the cycle, while last use at 4100 continues it.
            if (lastCycleTimestamp + 1000L <= currentTimestamp)
            {
                cycleIndex = 0;
            }

            Vector2Fixed spawnPosition = GameConstants.spawnPointOffsets[spawnPattern][cycleIndex];

            // Wraps the index, so with four offsets, index 3 is followed by 0.
            currentSpawnCycleIndexes[spawnPattern] = (cycleIndex + 1) % GameConstants.spawnPointOffsets[spawnPattern].Length;
            lastSpawnCycleUseTimestamps[spawnPattern] = currentTimestamp;

            Vector2Fixed globalSpawnPosition = Vector2Fixed.Zero;
            // Pattern 0 always uses the castle even when a portal exists; other patterns use the
            // portal position, then clamp to the whole field.
            if (spawnPattern != 0 && unitSpawnPortals[playerIndex] != null)
            {
                // Player 0 adds the offset and player 1 subtracts it, mirroring the same pattern
                // for the opposite side.
                if (playerIndex == 0)
                {
                    globalSpawnPosition = unitSpawnPortals[playerIndex].position + spawnPosition;
                }
                else
                {
                    globalSpawnPosition = unitSpawnPortals[playerIndex].position - spawnPosition;
                }
                globalSpawnPosition = RestrictSpawnPositionFullField(playerIndex, globalSpawnPosition);
            }
            else if (playerIndex == 0)
            {
                globalSpawnPosition = GameConstants.redCastlePosition + spawnPosition;
            }
            else
            {
                globalSpawnPosition = GameConstants.blueCastlePosition - spawnPosition;
            }

            return globalSpawnPosition;
        }

        /// <summary>
        /// Throws like GetUnitStats when the player has no stats for the id.
        /// </summary>
        public long GetUnitStatRadius(int playerIndex, int unitIdentifier)
        {
            UnitStats unitStats = GetUnitStats(unitIdentifier, playerIndex);

            return unitStats.spatialStat.unitRadius;
        }

        private Unit CreateUnit(int unitIdentifier, int playerIndex, Vector2Fixed position)
        {
            UnitStats unitStats = GetUnitStats(unitIdentifier, playerIndex);
            return CreateUnit(unitStats, playerIndex, position);
        }
        private Unit CreateUnit(UnitStats unitStats, int playerIndex, Vector2Fixed position)
        {
            // Player 1 gets rotation 180000 and any other player index gets 0.
            long rotation = playerIndex == 1 ? 180000 : 0;
            return CreateUnit(unitStats, playerIndex, position, rotation);
        }
        /// <summary>
        /// The unit's components are built from its rule and stats in a fixed order, and Initialize
        /// runs only after all of them exist.
        /// </summary>
        private Unit CreateUnit(UnitStats unitStats, int playerIndex, Vector2Fixed position, long rotation)
        {
            UnitRule unitRule = gameSimulationContext.ruleset.GetUnitRule(unitStats.unitId);

            Unit newUnit = new Unit(gameSimulationContext.avoidanceAgentParameters, ++nextUnitIndexNumber);
            newUnit.gameSimulationContext = gameSimulationContext;
            newUnit.Position = position;
            // The last-simulation position and rotation start equal to the current values, so the
            // new unit has no earlier pose recorded.
            newUnit.lastSimulationPosition = newUnit.Position;
            newUnit.Rotation = rotation;
            newUnit.lastSimulationRotation = newUnit.Rotation;
            newUnit.unitStatsModifier = new UnitStatsModifier(unitStats);
            UnitBuilder.CreateUnitLife(newUnit, unitRule, unitStats);
            UnitBuilder.CreateUnitTarget(newUnit, unitRule, unitStats);
            UnitBuilder.CreateUnitMove(newUnit, unitRule, unitStats);
            UnitBuilder.CreateUnitAttack(newUnit, unitRule, unitStats);
            UnitBuilder.CreateUnitDamage(newUnit, unitRule, unitStats);
            UnitBuilder.CreateUnitFace(newUnit, unitRule, unitStats);
            UnitBuilder.CreateUnitDeath(newUnit, unitRule, unitStats);
            UnitBuilder.CreateUnitSpawn(newUnit, unitRule, unitStats);
            UnitBuilder.CreateUnitSpecial(newUnit, unitRule, unitStats);

            newUnit.Initialize();

            return newUnit;
        }
    }
}
