/*
 * Gives every unit the radius targeting handler returns at the cast point a DamageIncreaseEffect
 * lasting effectDuration, then shows the field effect. Each effect holds a reference to the card's
 * EnrageCardStat, so all enraged units read the same stat object. The spell removes itself on the
 * first update where its elapsed time reaches effectDuration, while the effects count down on the
 * units.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class EnrageCard : Spell
    {
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public EnrageCard()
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

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            RadiusSpellCardStat radiusStats = (RadiusSpellCardStat)cardStats;

            // Uses >=, so an effectDuration of 1000 ends the spell on the update that reaches
            // exactly 1000.
            if (accumulatedMilliseconds >= radiusStats.effectDuration)
            {
                visualization.RemoveFieldEffectNow();

                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();

            RadiusSpellCardStat radiusStats = (RadiusSpellCardStat)cardStats;

            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            EnrageUnitsInRadius(hits, radiusStats);
            visualization.InitializeFieldEffect(radiusStats, position);
        }

        private void EnrageUnitsInRadius(IEnumerable<Unit> hits, RadiusSpellCardStat radiusStats)
        {
            // Cast here because the effect needs the enrage multipliers, not only the radius
            // values.
            EnrageCardStat enrageCard = (EnrageCardStat)cardStats;
            foreach (Unit unit in hits)
            {
                // A fresh effect for each unit, so each unit's expiry is tracked separately.
                DamageIncreaseEffect effect = new DamageIncreaseEffect();
                effect.millisecondsTillEffectExpires = ((RadiusSpellCardStat)cardStats).effectDuration;
                effect.enrageStats = enrageCard;
                unit.AddIntrinsicEffect(effect);
            }
        }


    }

}
