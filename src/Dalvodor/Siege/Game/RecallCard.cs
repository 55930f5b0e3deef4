/*
 * Recall spell: after a delay it collects the units in its radius and moves each one to its
 * owner's next spawn position, given by the unit factory. After a display period it clears the
 * effects and leaves the simulation. CardStart switches the state from NotStarted to Running.
 * SimulationUpdate moves from Running to Finishing once returnDelay has passed, then removes the
 * card once effectDisplayDuration has passed. Both thresholds are measured from the cast on the
 * same accumulatedMilliseconds: returnDelay 1000 with effectDisplayDuration 3000 recalls at 1000
 * ms and cleans up at 3000 ms.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class RecallCard : Spell
    {
        private enum SpellState
        {
            NotStarted,
            Running,
            Finishing
        }

        /// <summary>
        /// Starts as NotStarted, the enum default, in which SimulationUpdate does nothing until
        /// CardStart runs.
        /// </summary>
        SpellState state;

        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        /// <summary>
        /// Units moved by this cast, kept so the Finishing step can remove the per-unit effect from
        /// each of them.
        /// </summary>
        List<Unit> recalledUnits = new List<Unit>();

        public RecallCard() : base()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            RadiusSpellCardStat radiusSpellCardStats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(radiusSpellCardStats.spellId, this);
        }

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            RecallCardStat recallCardStat = cardStats as RecallCardStat;
            switch(state)
            {
                case SpellState.Running:
                    if (accumulatedMilliseconds >= recallCardStat.returnDelay)
                    {
                        // Targets are gathered at the moment of recall, not at the cast, so units
                        // that enter the circle during the delay are included.
                        IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
                        RecallUnitsInRadius(hits);
                        state = SpellState.Finishing;
                    }
                    break;
                case SpellState.Finishing:
                    // If effectDisplayDuration is not above returnDelay, this condition already
                    // holds on the first update after the recall.
                    if (accumulatedMilliseconds >= recallCardStat.effectDisplayDuration)
                    {
                        foreach(Unit unit in recalledUnits)
                        {
                            visualization.RemoveUnitEffectNow(unit);
                        }
                        visualization.RemoveFieldEffectNow();
                        gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                    }
                    break;
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            state = SpellState.Running;
            RadiusSpellCardStat radiusSpellCardStats = cardStats as RadiusSpellCardStat;
            visualization.InitializeFieldEffect(radiusSpellCardStats, position);
        }

        void RecallUnitsInRadius(IEnumerable<Unit> hits)
        {
            foreach (Unit unit in hits)
            {
                // The destination depends on the unit's own playerIndex, so each unit is sent to
                // its own side's spawn position, whoever cast the spell.
                Vector2Fixed spawnPos = gameSimulationContext.unitFactory.GetNextUnitSpawnPosition(unit.playerIndex, 0);

                unit.doAvoidance = false;
                unit.unitAttack.InterruptAttacks(unit);
                visualization.InitializeUnitEffect(unit);

                // Teleport unit to spawn position
                unit.Position = spawnPos;
                recalledUnits.Add(unit);
            }

            // After the teleports the field effect is set up again and removed at once here; the
            // Finishing step calls RemoveFieldEffectNow again later.
            RadiusSpellCardStat radiusSpellStats = cardStats as RadiusSpellCardStat;
            visualization.InitializeFieldEffect(radiusSpellStats, position);
            visualization.RemoveFieldEffectNow();
        }
    }
}
