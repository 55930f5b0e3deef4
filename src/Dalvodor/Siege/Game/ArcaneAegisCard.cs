/*
 * Runs a radius spell that gives spell immunity to units. When the card starts, every unit
 * returned by the radius targeting handler loses all of its current spell effects and gets a fresh
 * immunity effect lasting the card's effect duration. A field effect is then shown at the cast
 * position. Initialize must run first: it creates the visualizer that CardStart and
 * SimulationUpdate use. SimulationUpdate removes the spell from the lockstep simulation once its
 * accumulated time reaches that same duration. The card stats must be a RadiusSpellCardStat;
 * otherwise the `as` casts give null and the first member access throws.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege;
using Dalvodor.Lockstep.Simulation;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    public class ArcaneAegisCard : Spell
    {
        #region Private Varibles

        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
        #endregion

        #region Public Methods
        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            // Cast before the base call so the spell id is ready for the visualizer lookup right
            // after the base has stored the context.
            var myStats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            this.visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(myStats.spellId, this);
        }
        public override void CleanupReferences(IList<ILockstepSimulant> others) { }

        public override void RemovedFromSimulation()
        {
            visualization = null;
        }

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            if (accumulatedMilliseconds >= (cardStats as RadiusSpellCardStat).effectDuration)
            {
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                // Clears the field effect in the same frame the spell leaves the simulation, so
                // the visual lasts exactly the effect duration.
                visualization.RemoveFieldEffectNow();
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            var initialTargets = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            SetUnitImmunityInRadius(initialTargets);
            visualization.InitializeFieldEffect(cardStats as RadiusSpellCardStat, position);
        }
        #endregion

        #region Private Methods
        private void SetUnitImmunityInRadius(IEnumerable<Unit> hits)
        {
            foreach (Unit unit in hits)
            {
                //remove any other spell effects
                List<IUnitSpellEffect> unitEffects = unit.GetUnitEffects<IUnitSpellEffect>();

                // RemoveEffects takes a List<IUnitEffect>, so the list of spell effects is widened
                // element by element.
                List<IUnitEffect> customEffects = unitEffects.ConvertAll<IUnitEffect>(x => x);

                unit.RemoveEffects(customEffects);

                // Each unit gets its own effect instance so each one can count down its expiry on
                // its own.
                SpellImmunityEffect effect = new SpellImmunityEffect();
                effect.millisecondsTillEffectExpires = (cardStats as RadiusSpellCardStat).effectDuration;
                unit.AddIntrinsicEffect(effect);

            }
        }
        #endregion
    }
}
