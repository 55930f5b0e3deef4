/*
 * Freezes every unit the radius targeting handler returns at the cast point. CardStart gives each
 * unit a Frozen SpellStunEffect lasting effectDuration, tells its visualizer about forced movement
 * for the same time, then starts the field effect. SimulationUpdate removes the spell once its
 * elapsed time passes effectDuration. The stuns count down on the units themselves, and nothing in
 * the spell removes them.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class ColdsnapCard : Spell
    {
        /// <summary>
        /// Set in Initialize and read on every update to find the end time.
        /// </summary>
        RadiusSpellCardStat radiusStats;
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public ColdsnapCard()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            radiusStats = (RadiusSpellCardStat)cardStats;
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

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            // Strictly greater, so the spell lasts until the first update past effectDuration;
            // accumulatedMilliseconds comes from Spell.
            if (accumulatedMilliseconds > radiusStats.effectDuration)
            {
                visualization.RemoveFieldEffectNow();

                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();

            RadiusSpellCardStat castStats = (RadiusSpellCardStat)cardStats;

            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            FreezeUnitsInRadius(hits, castStats);
            visualization.InitializeFieldEffect(castStats, position);
        }

        private void FreezeUnitsInRadius(IEnumerable<Unit> hits, RadiusSpellCardStat radiusStats)
        {
            // A new stun object is created per unit, so each unit counts down its own copy.
            foreach (Unit unit in hits)
            {
                {
                    SpellStunEffect stun = new SpellStunEffect();
                    long duration = ((RadiusSpellCardStat)cardStats).effectDuration;
                    stun.millisecondsTillEffectExpires = duration;
                    stun.effectId = GameConstants.UnitEffectId.Frozen;
                    unit.AddIntrinsicEffect(stun);
                    unit.unitVisualizer.HandleForcedMovement(duration);
                }
            }
        }


    }

}
