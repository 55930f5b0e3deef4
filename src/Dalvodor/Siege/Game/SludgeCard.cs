/*
 * Sludge spell: after impactDelay a puddle lasts for puddleDuration. On every update in that
 * window, units in the circle that have no SlowEffect get one lasting effectDuration. After the
 * window the field effect is removed once, and the card leaves the simulation effectDuration
 * later. For example, impactDelay 500, puddleDuration 3000 and effectDuration 2000 slow units from
 * 500 ms up to 3500 ms, clear the puddle at 3500 ms and remove the card at 5500 ms.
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
    public class SludgeCard : Spell
    {
        /// <summary>
        /// Set in CardStart and cleared right after the single RemoveFieldEffectNow call, so the
        /// field removal happens only once.
        /// </summary>
        bool poolOut = false;

        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public SludgeCard() : base()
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
            SludgeCardStat sludgeStats = cardStats as SludgeCardStat;
            // Nothing happens before impact; the field effect is still shown, since CardStart has
            // already set it up.
            if (accumulatedMilliseconds < sludgeStats.impactDelay) return;
            if (accumulatedMilliseconds < sludgeStats.puddleDuration + sludgeStats.impactDelay)
            {
                SludgeUnitsInPuddle(sludgeStats);
            }
            else if(poolOut)
            {
                visualization.RemoveFieldEffectNow();
                poolOut = false;
            }
            // The card's end lies effectDuration past the end of the puddle, the same length as a
            // slow applied on the puddle's last update.
            if (accumulatedMilliseconds >= sludgeStats.effectDuration + sludgeStats.puddleDuration + sludgeStats.impactDelay)
            {
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        void SludgeUnitsInPuddle(SludgeCardStat sludgeStats)
        {
            // The circle is queried again on each update of the puddle window, so units walking in
            // are caught.
            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            foreach (var targetObject in hits)
            {
                Unit unit = targetObject as Unit;
                // A unit that already has a SlowEffect is skipped, so its existing slow is not
                // extended or replaced.
                if(unit.GetUnitEffect<SlowEffect>() == null)
                {
                    SlowEffect slowEffect = new SlowEffect();
                    slowEffect.millisecondsTillEffectExpires = sludgeStats.effectDuration;
                    slowEffect.sludgeStats = sludgeStats;
                    unit.AddIntrinsicEffect(slowEffect);
                }
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            RadiusSpellCardStat radiusStats = cardStats as RadiusSpellCardStat;
            visualization.InitializeFieldEffect(radiusStats, position);
            poolOut = true;
        }
    }
}
