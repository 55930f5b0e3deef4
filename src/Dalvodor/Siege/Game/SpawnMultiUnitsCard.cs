/*
 * Spawns a group of units around the cast point. Initialize resolves the spawned unit's stats once
 * and stores them on the stat object, and CardStart sets the state to Running. When accumulated
 * time reaches spawnInMilliseconds, SimulationUpdate spawns either a fixed pattern or, for the
 * Bramble pattern, a pattern grown by random steps. It then waits in EffectDelay until
 * effectDisplayDuration, removes the field effect and leaves the simulation. All random values
 * come from the simulation's shared randomSystem, so adding or reordering draws shifts every later
 * value.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SpawnMultiUnitsCard : Spell
    {
        private enum SpellState
        {
            NotStarted,
            Running,
            EffectDelay
        }

        SpellState state = SpellState.NotStarted;

        public SpawnMultiUnitsCard() : base()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            SpawnMultiUnitsCardStat stats = cardStats as SpawnMultiUnitsCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            // Each spawned unit gets an equal share of manaCost in thousandths; for example,
            // manaCost 4 with unitsPerSpawn 3 passes 4000 / 3 = 1333. The result is stored on the
            // stats object, where both spawn methods read it later.
            stats.spawnedUnitStats = gameSimulationContext.unitFactory.GetUnitStatForSpawn(stats.unitId, playerIndex, stats.spawnedUnitLevel, stats.manaCost * 1000 / stats.unitsPerSpawn);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(stats.spellId, this);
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
            SpawnMultiUnitsCardStat stats = cardStats as SpawnMultiUnitsCardStat;
            switch (state)
            {
                case SpellState.Running:
                    // Spawning happens once, because the state leaves Running on the same update.
                    if (accumulatedMilliseconds >= stats.spawnInMilliseconds)
                    {
                        if (stats.spawnPattern == (int)WavePattern.Bramble)
                        {
                            SpawnBrambles(stats);
                        }
                        else
                        {
                            SpawnUnits(stats);
                        }
                        state = SpellState.EffectDelay;
                    }
                    break;
                case SpellState.EffectDelay:
                    // With effectDisplayDuration absent from the rule it is 0, so the card leaves
                    // on the first EffectDelay update with any time accumulated.
                    if (accumulatedMilliseconds > stats.effectDisplayDuration)
                    {
                        visualization.RemoveFieldEffectNow();
                        gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                    }
                    break;
            }
        }

        void SpawnUnits(SpawnMultiUnitsCardStat spawnMultiUnitsStats)
        {
            for (int n = 0; n < spawnMultiUnitsStats.unitsPerSpawn; n++)
            {
                Vector2Fixed relativePos = Vector2Fixed.Zero;
                // Pattern offsets wrap when there are more units than offsets. With 4 offsets and
                // 6 units the slots used are 0, 1, 2, 3, 0, 1, so the last two share positions
                // unless random jitter separates them.
                int index = n % GameConstants.spawnPointOffsets[(int)spawnMultiUnitsStats.spawnPattern].Length;

                relativePos = GameConstants.spawnPointOffsets[(int)spawnMultiUnitsStats.spawnPattern][index];

                // Offsets are in thousandths of the spell radius: an offset of (1000, 0) with
                // spellRadius 2500 becomes (2500, 0).
                relativePos = relativePos * (long)spawnMultiUnitsStats.spellRadius / 1000L;

                if (spawnMultiUnitsStats.spawnPositionOffset > 0)
                {
                    relativePos = GetRandomOffset(relativePos, spawnMultiUnitsStats.spawnPositionOffset);
                }

                Vector2Fixed spawnPos = position + relativePos;
                // Default facing is 180000 for player 1 and 0 otherwise, on the same scale as the
                // random draw below, which is up to 360000.
                long spawnRotation = ownerIndex == 1 ? 180000 : 0;

                if (spawnMultiUnitsStats.spawnRandomRotation)
                {
                    spawnRotation = gameSimulationContext.randomSystem.genrand_intToN(360000);
                }

                Unit spawnedUnit = gameSimulationContext.unitFactory.SpawnUnitOnField(spawnMultiUnitsStats.playerIndex, spawnMultiUnitsStats.spawnedUnitStats, spawnPos, spawnRotation);

                // Units whose movement is NoMovement get no MoveToEnemyCastleEffect; every other
                // unit carries it for noAvoidanceForMilliseconds.
                if(!(spawnedUnit.unitMovement is NoMovement))
                {
                    MoveToEnemyCastleEffect effect = new MoveToEnemyCastleEffect();
                    effect.millisecondsTillEffectExpires = spawnMultiUnitsStats.noAvoidanceForMilliseconds;
                    spawnedUnit.AddIntrinsicEffect(effect);
                }
            }
        }

        void SpawnBrambles(SpawnMultiUnitsCardStat spawnMultiUnitsStats)
        {
            int MAX_NUM_PARENT_CELLS = 8;
            // The loop runs IntExtensions.Max(8, unitsPerSpawn) times. The eight slots of
            // positionOffsetList hold the current tip of each branch.
            int numUnits = (int)IntExtensions.Max(MAX_NUM_PARENT_CELLS, spawnMultiUnitsStats.unitsPerSpawn);
            Vector2Fixed[] positionOffsetList = new Vector2Fixed[MAX_NUM_PARENT_CELLS];
            for (int n = 0; n < numUnits; n++)
            {
                Vector2Fixed relativePos = Vector2Fixed.Zero;
                // Units within the pattern's length are placed as in SpawnUnits and seed the
                // branch tips; every later unit extends a randomly chosen branch.
                if (n < GameConstants.spawnPointOffsets[(int)spawnMultiUnitsStats.spawnPattern].Length)
                {
                    int index = n % GameConstants.spawnPointOffsets[(int)spawnMultiUnitsStats.spawnPattern].Length;

                    relativePos = GameConstants.spawnPointOffsets[(int)spawnMultiUnitsStats.spawnPattern][index];

                    relativePos = relativePos * (long)spawnMultiUnitsStats.spellRadius / 1000L;

                    if (spawnMultiUnitsStats.spawnPositionOffset > 0)
                    {
                        relativePos = GetRandomOffset(relativePos, spawnMultiUnitsStats.spawnPositionOffset);
                    }
                    positionOffsetList[n % MAX_NUM_PARENT_CELLS] = relativePos;
                }
                else
                {
                    // Randomly select a parent position and then get an offset position relative to the parent position
                    int index = gameSimulationContext.randomSystem.genrand_intToN(MAX_NUM_PARENT_CELLS);
                    Vector2Fixed relativeParentPos = positionOffsetList[index];

                    // Each step is twice the spawned unit's radius, one unit diameter, so a new
                    // bramble sits next to its parent.
                    long offset = spawnMultiUnitsStats.spawnedUnitStats.spatialStat.unitRadius * 2;

                    // direction to a random neighbor
                    int angle = (int)Trig.Atan2Deg(relativeParentPos.Y, relativeParentPos.X);
                    // Atan2Deg of the parent's offset, plus a draw between -90000 and 90000, is
                    // divided by 1000 before it reaches Trig.Cos and Trig.Sin. For a parent whose
                    // Atan2Deg is 0, a draw of 45000 gives angle 45. The trig results are divided
                    // by 1000 below, so they are treated as thousandths.
                    angle += gameSimulationContext.randomSystem.genrand_intOnInterval(-90000, 90000);
                    angle = angle / 1000;

                    relativePos = relativeParentPos;

                    relativePos.X = relativePos.X + (offset * Trig.Cos(angle)) / 1000L;
                    relativePos.Y = relativePos.Y + (offset * Trig.Sin(angle)) / 1000L;

                    // The child replaces its parent in the slot, so the next step on that branch
                    // starts from the newest unit.
                    positionOffsetList[index] = relativePos;
                }

                Vector2Fixed spawnPos = position + relativePos;
                long spawnRotation = ownerIndex == 1 ? 180000 : 0;

                if (spawnMultiUnitsStats.spawnRandomRotation)
                {
                    spawnRotation = gameSimulationContext.randomSystem.genrand_intToN(360000);
                }

                Unit spawnedUnit = gameSimulationContext.unitFactory.SpawnUnitOnField(spawnMultiUnitsStats.playerIndex, spawnMultiUnitsStats.spawnedUnitStats, spawnPos, spawnRotation);

                DamageAndDecayEffect damageDecayEffect = spawnedUnit.GetUnitEffect<DamageAndDecayEffect>();
                if(damageDecayEffect != null)
                {
                    // Gives the effect this unit's distance from the cast point and the spell
                    // radius, but only when the spawned unit carries a DamageAndDecayEffect.
                    damageDecayEffect.distanceFromCenter = relativePos.Length;
                    damageDecayEffect.spellRadius = spawnMultiUnitsStats.spellRadius;
                }
            }
        }

        private Vector2Fixed GetRandomOffset(Vector2Fixed pos, int maxOffset)
        {
            // Random jitter uses two draws per call: a distance from genrand_intToN(maxOffset) and
            // an angle from genrand_intToN(360). They are added to pos as cosine and sine terms
            // divided by 1000.
            int offsetDistance = gameSimulationContext.randomSystem.genrand_intToN(maxOffset);
            int angle = gameSimulationContext.randomSystem.genrand_intToN(360);

            pos.X += offsetDistance * Trig.Cos(angle) / 1000L;
            pos.Y += offsetDistance * Trig.Sin(angle) / 1000L;
            return pos;
        }

        public override void CardStart()
        {
            base.CardStart();
            state = SpellState.Running;
            SpawnMultiUnitsCardStat stats = cardStats as SpawnMultiUnitsCardStat;
            visualization.InitializeFieldEffect(stats, position);
        }
    }
}
