/*
 * Drops one fireball on the cast point. CardStart shows the field effect and sets Running. The
 * first update at or past impactDelay damages every unit the radius targeting handler returns,
 * adds a per-unit effect and moves to EffectDelay. Once the elapsed time passes
 * effectDisplayDuration, the unit effects and then the field effect are removed and the spell
 * leaves the simulation.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class FireballCard : Spell
    {

        public FireballCard()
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

        /// <summary>
        /// Nulls unitsDamaged, so SimulationUpdate must not run after this.
        /// </summary>
        public override void RemovedFromSimulation()
        {
            visualization = null;
            unitsDamaged.Clear();
            unitsDamaged = null;
        }

        private enum SpellState
        {
            NotStarted,
            Running,
            EffectDelay
        }

        /// <summary>
        /// The default NotStarted keeps updates idle until CardStart.
        /// </summary>
        private SpellState state;

        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        private List<Unit> unitsDamaged = new List<Unit>();

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            FireballCardStat fireballStats = (FireballCardStat)cardStats;
            switch (state)
            {
                case SpellState.Running:
                    if (accumulatedMilliseconds >= fireballStats.impactDelay)
                    {
                        IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
                        DamageUnitsInRadius(hits, fireballStats.damage, fireballStats.titanDamage, fireballStats.damageVsBuilding, fireballStats);
                        // Damage is applied once, because the state leaves Running in the same
                        // update.
                        state = SpellState.EffectDelay;
                    }
                    break;
                case SpellState.EffectDelay:
                    // effectDisplayDuration is measured from the cast, not from impact: with
                    // impactDelay 1000 and a display time of 2500, the effects go on the first
                    // update past 2500. If the display time is shorter than impactDelay, removal
                    // comes on the next update after impact.
                    if (accumulatedMilliseconds > fireballStats.effectDisplayDuration)
                    {
                        // Unit effects are removed by walking unitsDamaged, which holds every unit
                        // that was given one.
                        for (int i = 0; i < unitsDamaged.Count; i++)
                        {
                            visualization.RemoveUnitEffectNow(unitsDamaged[i]);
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

            FireballCardStat castStats = (FireballCardStat)cardStats;

            visualization.InitializeFieldEffect(castStats, position);
        }

        /// <summary>
        /// unitsDamaged stops the same unit being damaged twice. Only titans skip knockback here;
        /// every other unit, buildings included, is pushed away from the cast point.
        /// </summary>
        private void DamageUnitsInRadius(IEnumerable<Unit> hits, int damage, int damageVsTitan, int damageVsBuilding, FireballCardStat fireballStats)
        {
            foreach (Unit unit in hits)
            {
                if (!this.unitsDamaged.Contains(unit))
                {
                    long damageToDeal = damage;
                    if (unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        // A titan building takes the larger special value; e.g. titan 400 and
                        // building 250 gives 400.
                        damageToDeal = System.Math.Max(damageVsTitan, damageVsBuilding);
                    }
                    else if (unit.unitStatsModifier.lifeStat.isBuilding)
                    {
                        damageToDeal = damageVsBuilding;
                    }
                    else if (unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        damageToDeal = damageVsTitan;
                    }
                    if (unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        unit.unitLife.TakeDamage(unit, damageToDeal);
                    }
                    else
                    {
                        unit.unitLife.TakeDamageAndKnockback(unit, damageToDeal, (unit.Position - position).Normalized, fireballStats.knockbackSpeed, fireballStats.knockbackDuration);
                    }
                    visualization.InitializeUnitEffect(unit);
                    this.unitsDamaged.Add(unit);
                }
            }
        }
    }
}
