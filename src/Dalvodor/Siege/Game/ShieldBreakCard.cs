/*
 * Shield-break spell: at CardStart it takes the units in its circle and gives each a
 * ReduceMaxHPEffect, unless the unit already has one, plus a new IncreaseDamageTakenEffect set up
 * from ShieldBreakCardStat. SimulationUpdate removes the field effect once effectDuration has
 * passed. It drops the card at whichever of effectDuration and effectDisplayDuration is longer.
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
    public class ShieldBreakCard : Spell
    {
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public ShieldBreakCard() : base()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            RadiusSpellCardStat radiusSpellCardStats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(radiusSpellCardStats.spellId, this);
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
            ShieldBreakCardStat shieldBreakStats = cardStats as ShieldBreakCardStat;
            // Taken only when the display outlasts the effect. For example, effectDuration 4000
            // with effectDisplayDuration 6000 removes the field effect after 4000 ms and the card
            // after 6000 ms.
            if (accumulatedMilliseconds > shieldBreakStats.effectDisplayDuration && shieldBreakStats.effectDisplayDuration > shieldBreakStats.effectDuration)
            {
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
            if (accumulatedMilliseconds > shieldBreakStats.effectDuration)
            {
                visualization.RemoveFieldEffectNow();
                // When effectDuration is at least effectDisplayDuration, for example 5000 and
                // 2000, the field effect and the card go together after 5000 ms.
                if (shieldBreakStats.effectDuration >= shieldBreakStats.effectDisplayDuration)
                {
                    gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                }
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            ReduceUnitsDefense(hits);
            visualization.InitializeFieldEffect(cardStats as RadiusSpellCardStat, position);
        }

        void ReduceUnitsDefense(IEnumerable<Unit> hits)
        {
            ShieldBreakCardStat shieldBreakStats = cardStats as ShieldBreakCardStat;
            foreach (var targetObject in hits)
            {
                Unit unit = targetObject as Unit;
                ReduceMaxHPEffect reduceMaxHP = unit.GetUnitEffect<ReduceMaxHPEffect>();
                // Only one ReduceMaxHPEffect per unit: a later cast finds the existing one and
                // does not replace it or its stats reference.
                if (reduceMaxHP == null)
                {
                    reduceMaxHP = new ReduceMaxHPEffect();
                    reduceMaxHP.shieldBreakStats = shieldBreakStats;
                    unit.AddIntrinsicEffect(reduceMaxHP);
                }
                // Added on every cast, whatever the unit already carries. Its lifetime is the
                // radius stat's effectDuration, and its tick values are copied from this card's
                // stats.
                IncreaseDamageTakenEffect increaseDamageTaken = new IncreaseDamageTakenEffect();
                increaseDamageTaken.millisecondsTillEffectExpires = (cardStats as RadiusSpellCardStat).effectDuration;
                increaseDamageTaken.tickDuration = shieldBreakStats.tickDuration;
                increaseDamageTaken.damageIncreasePerTick = shieldBreakStats.damageIncreasePerTick;
                increaseDamageTaken.maxDamageIncrease = shieldBreakStats.maxDamageIncrease;
                unit.AddIntrinsicEffect(increaseDamageTaken);
            }
        }
    }
}
