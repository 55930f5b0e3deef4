/*
 * Drops a timed series of fireballs at random spots over the field. Initialize lays out
 * fireballCount positions in evenly spaced rows with random x and shuffles their order. It gives
 * the k-th fireball a spawn time of k times fireballSpawnOffset and an impact time impactDelay
 * later. Once CardStart sets Running, each update spawns visuals and applies area damage with
 * knockback as those times pass. After totalCardDuration the spell waits effectDisplayDuration
 * more and removes itself, and each fireball's visualizer is cleared in RemovedFromSimulation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class FireStormCard : Spell
    {

        /// <summary>
        /// State of one fireball; the spawned and impacted flags make each stage happen once.
        /// </summary>
        private class FireStormFireball
        {
            public Vector2Fixed position;
            public long spawnTime;
            public bool spawned;
            public long impactTime;
            public bool impacted;

            public ISpellVisualizer visualizer;

            public FireStormFireball()
            {
            }
        }

        public bool fillEffectInstantiated
        {
            get;
            set;
        }

        /// <summary>
        /// Time from start until after the last impact: 5 fireballs, offset 300 and impactDelay
        /// 1000 give 2500, while the last fireball spawns at 1200 and lands at 2200.
        /// </summary>
        public long totalCardDuration
        {
            get;
            private set;
        }

        /// <summary>
        /// Distinct units hit by any fireball; a unit hit twice appears once.
        /// </summary>
        List<Unit> unitsDamaged = new List<Unit>();
        List<FireStormFireball> fireballs = new List<FireStormFireball>();

        public FireStormCard()
        {

        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);

            FireStormCardStat castStats = (FireStormCardStat)cardStats;
            this.totalCardDuration = castStats.fireballCount * castStats.fireballSpawnOffset + castStats.impactDelay;

            List<FireStormFireball> possibilities = new List<FireStormFireball>();
            // Rows come from dividing 116000 into fireballCount + 2 parts and using parts 1 to
            // fireballCount, leaving a gap at both ends. With 4 fireballs, range is 19333 and y is
            // -38667, -19334, -1 and 19332.
            int numFireballs = castStats.fireballCount + 2;
            long range = 116000L / numFireballs;
            int leftRightRange = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX * 2;

            for (int i = 1; i <= castStats.fireballCount; i++)
            {
                FireStormFireball fireball = new FireStormFireball();
                // x is a random offset centred on zero, drawn with an upper bound of twice
                // FieldSpawnMaximumX and shifted down by FieldSpawnMaximumX.
                long x = gameSimulationContext.randomSystem.genrand_intToN(leftRightRange) - gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
                long y = i * range - 58000L;
                fireball.position = new Vector2Fixed(x, y);
                fireball.spawned = false;
                fireball.impacted = false;
                fireball.visualizer = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(castStats.spellId, this);
                possibilities.Add(fireball);
            }

            // Draws positions out of possibilities without replacement, so the fireballs fall in
            // random row order rather than sweeping from one end.
            for (int i = 0; i < castStats.fireballCount; i++)
            {
                if (possibilities.Count > 1)
                {
                    // The upper bound is Count, so any remaining element can be picked. All draws
                    // use the seeded random system, so every client builds the same order.
                    int next = gameSimulationContext.randomSystem.genrand_intToN(possibilities.Count);
                    fireballs.Add(possibilities[next]);
                    possibilities.RemoveAt(next);
                }
                else
                {
                    fireballs.Add(possibilities[0]);
                    possibilities.RemoveAt(0);
                }
            }
            // Spawn times follow the shuffled order, so the first fireball in the list spawns at
            // 0.
            for (int i = 0; i < fireballs.Count; i++)
            {
                fireballs[i].spawnTime = i * castStats.fireballSpawnOffset;
                fireballs[i].impactTime = fireballs[i].spawnTime + castStats.impactDelay;
            }
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others)
        {

        }

        public override void RemovedFromSimulation()
        {
            // Clears each fireball's field effect; afterwards fireballs and unitsDamaged are null,
            // so no update may run on this spell.
            for (int i = 0; i < fireballs.Count; i++)
            {
                if (fireballs[i].visualizer != null)
                {
                    fireballs[i].visualizer.RemoveFieldEffectNow();
                    fireballs[i].visualizer = null;
                }
            }

            fireballs.Clear();
            fireballs = null;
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
        /// Starts as NotStarted, the default value, so updates do nothing until CardStart sets
        /// Running.
        /// </summary>
        private SpellState state;

        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();


        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            FireStormCardStat castStats = (FireStormCardStat)cardStats;
            switch (state)
            {
                case SpellState.Running:
                    for (int i = 0; i < fireballs.Count; i++)
                    {
                        // The continue means a fireball never spawns and impacts in the same
                        // update, even when impactDelay is 0.
                        if (!fireballs[i].spawned && accumulatedMilliseconds >= fireballs[i].spawnTime)
                        {
                            fireballs[i].spawned = true;
                            fireballs[i].visualizer.InitializeFieldEffect(castStats, fireballs[i].position);
                            continue;
                        }
                        if (!fireballs[i].impacted && accumulatedMilliseconds >= fireballs[i].impactTime)
                        {
                            fireballs[i].impacted = true;
                            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, fireballs[i].position, cardStats);
                            DamageUnitsInRadius(hits, castStats, fireballs[i].position);
                            continue;
                        }
                    }
                    // Checked after the loop, so the final impacts are processed before the state
                    // changes.
                    if (accumulatedMilliseconds >= totalCardDuration)
                    {
                        state = SpellState.EffectDelay;
                    }
                    break;
                case SpellState.EffectDelay:
                    // The display wait is counted from totalCardDuration, not from the last
                    // impact.
                    if (accumulatedMilliseconds > totalCardDuration + castStats.effectDisplayDuration)
                    {
                        gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                    }
                    break;
            }
        }

        public override void CardStart()
        {
            base.CardStart();

            this.state = SpellState.Running;
        }

        /// <summary>
        /// Damage has no per-unit guard, so a unit inside several impact circles takes damage from
        /// each. Titans and buildings take plain damage; other units are pushed away from the
        /// impact point at knockbackSpeed for knockbackDuration.
        /// </summary>
        private void DamageUnitsInRadius(IEnumerable<Unit> hits, FireStormCardStat fireballStats, Vector2Fixed damagePos)
        
        {
            foreach (Unit unit in hits)
            {
                long damageToDeal = fireballStats.damage;
                // A titan building takes the larger of damageVsTitan and damageVsBuilding.
                if (unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
                {
                    damageToDeal = System.Math.Max(fireballStats.damageVsTitan, fireballStats.damageVsBuilding);
                }
                else if (unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    damageToDeal = fireballStats.damageVsBuilding;
                }
                else if (unit.unitStatsModifier.lifeStat.isTitan)
                {
                    damageToDeal = fireballStats.damageVsTitan;
                }
                if (unit.unitStatsModifier.lifeStat.isTitan || unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    unit.unitLife.TakeDamage(unit, damageToDeal);
                }
                else
                {
                    unit.unitLife.TakeDamageAndKnockback(unit, damageToDeal, (unit.Position - damagePos).Normalized, fireballStats.knockbackSpeed, fireballStats.knockbackDuration);
                }

                if (!unitsDamaged.Contains(unit))
                {
                    this.unitsDamaged.Add(unit);
                }
            }
        }
    }
}
