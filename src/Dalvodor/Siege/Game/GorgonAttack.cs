/*
 * Adds a cooldown-limited petrify attack next to the unit's ordinary melee attack. Attack counts
 * the cooldown down on every tick. When the cooldown has run out and the unit is approaching a
 * live target that can be petrified and is in range, Attack switches activeAttackType to Petrify
 * and starts the attack itself; otherwise it passes the tick to the base class. The AttackStarted,
 * AttackLaunched and AttackInterrupted overrides branch on activeAttackType, so that field must be
 * set before the phase changes. A launched petrify damages and stuns the matching units in a cone,
 * restarts the cooldown and returns to melee.
 */
namespace Dalvodor.Siege.Game {

    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;

    public class GorgonAttack : BaseAttack {

        /// <summary>
        /// Read from the unit's titanStat in Initialize; every method below reads stone ranges,
        /// angles, durations and target rules from it.
        /// </summary>
        private GorgonStat gorgonStat;
        /// <summary>
        /// Melee is 0 and Petrify is 1 in the enum, matching the literal indices the visualizer
        /// calls below pass for each mode.
        /// </summary>
        private ActiveAttackType activeAttackType;

        /// <summary>
        /// Starts at 0, so the first petrify is available at once. It drifts negative while unused
        /// and is reset to stoneCooldownDuration only when a petrify launches.
        /// </summary>
        private long stoneCooldownRemaining;
        private System.Predicate<int> stoneTargetVerificationPredicate;
        private int stoneTargetSearchFlags;

        private ConeSearch coneSearch;

        public override void Initialize(Unit unit) {
            gorgonStat = unit.unitStatsModifier.unitStats.titanStat as GorgonStat;
            activeAttackType = ActiveAttackType.Melee;

            stoneTargetVerificationPredicate = IsTargetFlagStateValid;
            // Builds the flag mask for cone targets: one bit chosen by the owning player's index,
            // plus 4, plus 8 when the stat allows air targets. IsTargetFlagStateValid tests each
            // object against this mask.
            stoneTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0 ? 2 : 1) | 4;
            if (gorgonStat.canTargetAir) {
                stoneTargetSearchFlags |= 8;
            }

            // Reused for every cone query; PetrifyUnitsInCone overwrites its parameters before
            // each search.
            coneSearch = new ConeSearch();
        }

        public override void Attack(Unit unit, long elapsedMilliseconds) {
            // Counted down on every tick, even during melee swings, so the cooldown keeps running
            // between petrifies.
            stoneCooldownRemaining -= elapsedMilliseconds;

            if (stoneCooldownRemaining <= 0 && currentAttackPhase == AttackPhase.ApproachingTarget) {
                if (currentTarget == null || !currentTarget.Alive) {
                    // A lost target sends the unit back to searching at slot 0, and the return
                    // skips base.Attack for this tick.
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    return;
                }
                // Stop is last in the chain, so the unit halts only when the target can be
                // petrified and lies within stoneRange. If Stop fails, the tick falls through to
                // the normal melee logic and the petrify is tried again later.
                if ( TargetIsValidForStoneEffect(currentTarget) &&
                     SpatialPartition.ValidObjectInRadius(unit.Position, (int)gorgonStat.stoneRange, currentTarget,
                                                          unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate) &&
                     unit.unitMovement.Stop(unit)) {
                    activeAttackType = ActiveAttackType.Petrify;
                    AttackStarted(unit);
                    // Seeds the phase timer with this tick's time, then returns so base.Attack
                    // does not also advance the attack in the same tick.
                    currentAttackElapsedMilliseconds = elapsedMilliseconds;
                    currentAttackPhase = AttackPhase.StartingAttack;
                    return;
                }
            }
            base.Attack(unit, elapsedMilliseconds);
        }

        protected override void AttackStarted(Unit unit) {

            if (activeAttackType == ActiveAttackType.Petrify) {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, currentTarget.unitVisualizer);
            } else {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
            }
        }

        protected override void AttackLaunched(Unit unit) {

            if (activeAttackType == ActiveAttackType.Petrify) {
                PetrifyUnitsInCone(unit);
                if (unit != null && unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, currentTarget.unitVisualizer);
                }
                // The cooldown restarts only after a petrify lands. An interrupted petrify leaves
                // the expired cooldown in place, so it is attempted again on the next approach.
                stoneCooldownRemaining = gorgonStat.stoneCooldownDuration;
                activeAttackType = ActiveAttackType.Melee;

            } else {
                // Attack index 0 is the ordinary melee hit on the single current target.
                unit.unitDamage.ApplyDamage(0,unit, currentTarget);
                if (unit != null && unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
                }
            }
        }

        protected override void AttackFinished(Unit unit) { }

        protected override void AttackInterrupted(Unit unit) {

            if (activeAttackType == ActiveAttackType.Petrify)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(1);
                // Reverting here keeps the next swing from being treated as a petrify by the
                // launch and interrupt callbacks.
                activeAttackType = ActiveAttackType.Melee;
            }
            else
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
            }
        }

        public override void KilledEnemy(Unit unit, Unit enemyUnit) { }

        public override void UnitDied(Unit unit, Unit deadUnit) { }

        public override void HandleHealthChange(Unit unit) { }

        private void PetrifyUnitsInCone(Unit unit) {
            // The cone starts at the unit's position, reaches stoneRange and turns with the unit's
            // rotation, spanning the stat's minimum to maximum angle.
            coneSearch.SetParameters(unit.Position, (int)gorgonStat.stoneRange, (int)unit.Rotation, gorgonStat.stoneConeMinAngle, gorgonStat.stoneConeMaxAngle);
            var explosionDeathStat = unit.unitStatsModifier.deathStat as StoneExplosionDeathStatModifier;

            foreach (Unit target in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(coneSearch, stoneTargetVerificationPredicate)) {

                // Damage starts at explosionDamage and is only ever raised by Max. Example:
                // explosionDamage 100 with explosionDamageVsBuilding 300 gives a building 300,
                // while a vsBuilding value of 50 leaves it at 100. A unit that is both a building
                // and a titan takes the largest of the three values.
                long stoneDamage = explosionDeathStat.explosionDamage;
                if ((bool)target.unitStatsModifier.lifeStat.isBuilding) {
                    stoneDamage = System.Math.Max(stoneDamage, explosionDeathStat.explosionDamageVsBuilding);
                }
                if ((bool)target.unitStatsModifier.lifeStat.isTitan) {
                    stoneDamage = System.Math.Max(stoneDamage, explosionDeathStat.explosionTitanDamage);
                }

                // Damage lands before the stun check, so cone units that cannot be petrified, such
                // as other Gorgons, still take it. A unit killed by this damage fails the Alive
                // test and gets no stun.
                target.unitLife.TakeDamage(target, unit.AdjustDamageDealt(stoneDamage));

                if (TargetIsValidForStoneEffect(target)) {
                    ApplyPetrifyEffect(unit, target);
                }

            }
        }

        private bool TargetIsValidForStoneEffect(Unit targetUnit) {
            if (!targetUnit.Alive) {
                return false;
            }
            if (!gorgonStat.canTargetBuildings && (bool)targetUnit.unitStatsModifier.lifeStat.isBuilding) {
                return false;
            }
            if (!gorgonStat.canTargetTitans && (bool)targetUnit.unitStatsModifier.lifeStat.isTitan) {
                return false;
            }
            // Any unit whose titan stat is a GorgonStat is immune to the stone effect.
            if (targetUnit.unitStatsModifier.unitStats.titanStat as GorgonStat != null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes rather than stacks. If the target already has a Petrify stun, its remaining
        /// time is reset to stoneEffectDuration; otherwise a new stun is added. The visualizer is
        /// told about the forced movement in both cases.
        /// </summary>
        public void ApplyPetrifyEffect(Unit fromUnit, Unit toUnit) {

            StunEffect existingEffect = null;
            // If several Petrify stuns are present, the last one in the list is the one refreshed.
            foreach (StunEffect effect in toUnit.GetUnitEffects<StunEffect>()) {
                if (effect.effectId == GameConstants.UnitEffectId.Petrify) {
                    existingEffect = effect;
                }
            }
            if (existingEffect == null) {
                var petrifyEffect = new StunEffect();
                petrifyEffect.millisecondsTillEffectExpires = gorgonStat.stoneEffectDuration;
                petrifyEffect.effectId = GameConstants.UnitEffectId.Petrify;
                toUnit.AddEffect(petrifyEffect);
            } else {
                existingEffect.millisecondsTillEffectExpires = gorgonStat.stoneEffectDuration;
            }
            toUnit.unitVisualizer.HandleForcedMovement(gorgonStat.stoneEffectDuration);
        }

        private bool IsTargetFlagStateValid(int targetObjectFlags) {
            return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, stoneTargetSearchFlags);
        }

        private enum ActiveAttackType {
            Melee,
            Petrify
        }

    }

}
