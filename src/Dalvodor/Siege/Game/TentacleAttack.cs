/*
 * Runs a melee line attack for a unit that, on its first Attack tick, damages and knocks back
 * everything in its attack radius before doing anything else. After that a per-tick phase machine
 * schedules target searches, waits out an optional first-attack delay, and picks a random verified
 * unit in range to face, or a random direction if there is none. It then times the hit from
 * AttackStarted through AttackLaunched to AttackFinished. The hit damages every verified unit
 * inside a rectangle extending along the unit's facing, shoving ordinary units sideways off the
 * line and damaging buildings and titans without knockback. After each attack the phase returns to
 * ApproachingTarget and keeps the current target.
 */
using System.Collections.Generic;

using Dalvodor;

using Dalvodor.Lockstep;

using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class TentacleAttack : BaseAttack
    {
        /// <summary>
        /// Set by Initialize so the first Attack call performs the radius burst; it is cleared
        /// before use, so the burst happens once per Initialize.
        /// </summary>
        bool spawnDamagePending;

        /// <summary>
        /// Rectangle reused by every DamageUnitsInLine call; SetParameters places it again before
        /// each query.
        /// </summary>
        RectangleSearch rectangleSearch = new RectangleSearch();

        /// <summary>
        /// Shared by DamageUnitsInRadius and ChooseRandomTargetInRange; each of them sets
        /// centerPoint and shapeRadius before querying, so neither depends on the other's last use.
        /// </summary>
        OverlapCircle overlapCircle = new OverlapCircle();

        public TentacleAttack()
        {
        }

        public override void Initialize(Unit unit)
        {
            spawnDamagePending = true;
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            // The burst consumes the whole tick: the return skips the phase machine until the next
            // call.
            if (spawnDamagePending)
            {
                spawnDamagePending = false;

                DamageUnitsInRadius(unit, ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRange, true);

                return;
            }

            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    {
                        // Only the current movement state is checked here; while the unit is
                        // immobilized the phase stays unchanged and the check repeats next tick.
                        if (unit.unitMovement.MovementState == MovementState.Immobilized)
                        {
                            return;
                        }

                        // create a target search job
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);

                        currentAttackPhase = AttackPhase.WaitingForTarget;
                    }
                    break;

                case AttackPhase.WaitingForTarget:
                    {
                        // just wait
                    }
                    break;

                case AttackPhase.ApproachingTarget:
                    {
                        // With a positive firstAttackDelayDuration, ticks are only counted until
                        // the delay is reached, and those ticks do nothing else, so the first
                        // target check happens one tick after the delay completes. A delay of zero
                        // or less skips this entirely.
                        if ((((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).firstAttackDelayDuration > 0) && (firstAttackDelayComplete == false))
                        {
                            firstAttackElapsedMilliseconds += elapsedMilliseconds;

                            if (firstAttackElapsedMilliseconds >= ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).firstAttackDelayDuration)
                            {
                                firstAttackDelayComplete = true;
                            }
                        }
                        else
                        {
                            if ((currentTarget == null) || (currentTarget.Alive == false))
                            {
                                // schedule a new target search
                                unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);

                                currentAttackPhase = AttackPhase.WaitingForTarget;

                                return;
                            }

                            // in attack range?
                            if (ChooseRandomTargetInRange(unit, ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRange) == false)
                            {
                                // Reached only when no verified unit is in range: the unit is
                                // turned toward a random nearby point and the attack still starts
                                // below, striking whatever lies that way, while currentTarget
                                // keeps its previous live value for the visualizer calls.
                                Vector2Fixed seekPoint = unit.Position;
                                // genrand_intToN(360) supplies the angle passed to Trig.Cos and
                                // Trig.Sin; multiplying by 1000 and then dividing by 1000 leaves
                                // each Trig value unchanged before it is added to the position.
                                int radians = unit.gameSimulationContext.randomSystem.genrand_intToN(360);
                                seekPoint.X += (1000 * Trig.Cos(radians)) / 1000;
                                seekPoint.Y += (1000 * Trig.Sin(radians)) / 1000;

                                // forceFaceSeekPoint is set true here and false in
                                // ChooseRandomTargetInRange, so it is true only while facing the
                                // random point.
                                unit.unitMovement.forceFaceSeekPoint = true;

                                unit.SetSeekPoint(seekPoint, 100);
                            }

                            AttackStarted(unit);

                            // Seeds the timer with this tick's time, so the tick that starts the
                            // attack already counts toward durationUntilDamage.
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;

                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    break;

                case AttackPhase.StartingAttack:
                    {
                        currentAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (currentAttackElapsedMilliseconds >= ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).durationUntilDamage)
                        {
                            AttackLaunched(unit);
                            currentAttackPhase = AttackPhase.FinishingAttack;
                        }
                    }
                    break;

                case AttackPhase.FinishingAttack:
                    {
                        currentAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (currentAttackElapsedMilliseconds >= ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackDuration)
                        {
                            AttackFinished(unit);

                            // Returns straight to ApproachingTarget rather than to a new search,
                            // so the same target is attacked again for as long as it is alive and
                            // in range.
                            currentAttackPhase = AttackPhase.ApproachingTarget;

                            currentAttackElapsedMilliseconds = 0;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Needs a non-null currentTarget; the ApproachingTarget branch only reaches this call
        /// after checking it.
        /// </summary>
        protected override void AttackStarted(Unit unit)
        {
            ((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted((int)SingleAttackIndex.SINGLE_ATTACK, currentTarget.unitVisualizer);
        }

        protected override void AttackLaunched(Unit unit)
        {
            // Damage goes to everything in the rectangle ahead of the unit, not just to
            // currentTarget; the visualizer is told only about currentTarget.
            DamageUnitsInLine(unit);

            if ((unit != null) && (unit.unitVisualizer != null))
            {
                ((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget((int)SingleAttackIndex.SINGLE_ATTACK, currentTarget.unitVisualizer);
            }
        }

        protected override void AttackFinished(Unit unit)
        {
        }

        protected override void AttackInterrupted(Unit unit)
        {
            ((IUnitAttackVisualizer)unit.unitVisualizer).AttackInterrupted((int)SingleAttackIndex.SINGLE_ATTACK);
        }

        public override void KilledEnemy(Unit unit, Unit enemyUnit)
        {
        }

        public override void UnitDied(Unit unit, Unit deadUnit)
        {
        }

        public override void HandleHealthChange(Unit unit)
        {
        }

        /// <summary>
        /// Knocks every verified, non-spell-immune unit in the circle directly away from this unit,
        /// using the unit's knockback velocity and duration.
        /// </summary>
        void DamageUnitsInRadius(Unit unit, long radius, bool doKnockback)
        {
            overlapCircle.centerPoint = unit.Position;
            overlapCircle.shapeRadius = radius;

            var targetList = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);

            foreach (Unit targetUnit in targetList)
            {
                if (!targetUnit.unitStatsModifier.lifeStat.isSpellImmune)
                {
                    SimpleDamage.ApplyDamageKnockbackBasedOnTargetType(unit, targetUnit, (targetUnit.Position - unit.Position).Normalized, (int)unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity, (int)unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration);
                }
            }
        }

        /// <summary>
        /// Rotation is divided by 1000 to get an integer angle (a Rotation of 90000 gives 90), and
        /// forward is built as (Sin, Cos), so an angle of 0 faces +Y. Right and left are forward
        /// turned a quarter either way: forward (0, 1) gives right (1, 0) and left (-1, 0).
        /// </summary>
        void DamageUnitsInLine(Unit unit)
        {
            int angleInDegrees = (int)(unit.Rotation / 1000);

            Vector2Fixed forward = new Vector2Fixed(Trig.Sin(angleInDegrees), Trig.Cos(angleInDegrees));
            Vector2Fixed right = new Vector2Fixed(forward.Y, -forward.X);
            Vector2Fixed left = new Vector2Fixed(-forward.Y, forward.X);

            long lineLength = ((LineDamageStatModifier)unit.unitStatsModifier.damageStat).lineLength;
            long lineWidth = ((LineDamageStatModifier)unit.unitStatsModifier.damageStat).lineWidth;

            // The rectangle's centre sits half the line length ahead along forward, so the
            // searched area lies in front of the unit rather than around it.
            Vector2Fixed center = unit.Position + forward * (lineLength / 2);

            rectangleSearch.SetParameters(center, lineLength, lineWidth, unit.Rotation);

            var targetList = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(rectangleSearch, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);

            foreach (Unit targetUnit in targetList)
            {
                if (targetUnit == null)
                {
                    continue;
                }

                // Buildings and titans take plain damage with no push; spell-immune ones among
                // them take nothing.
                if (targetUnit.unitStatsModifier.lifeStat.isBuilding || targetUnit.unitStatsModifier.lifeStat.isTitan)
                {
                    // damage buildings in line, but no knockback for now
                    if (!targetUnit.unitStatsModifier.lifeStat.isSpellImmune)
                    {
                        SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit);
                    }
                    continue;
                }

                // The cross product picks the side: with forward (0, 1) it reduces to dir.X, so a
                // unit at dir (5, 2) is shoved right, one at (-5, 2) is shoved left, and one
                // exactly on the axis, with cross 0, is shoved right.
                Vector2Fixed dir = targetUnit.Position - unit.Position;
                Vector2Fixed shove = right;
                long cross = -forward.X * dir.Y + forward.Y * dir.X;
                if (cross < 0)
                {
                    shove = left;
                }

                int knockbackTime = (int)unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration;
                int knockbackVelocity = (int)unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity;

                // Spell-immune units are still pushed, with no damage, through ForceMovement along
                // the normalised shove scaled by the velocity; all other units get damage plus
                // knockback along shove.
                if (targetUnit.unitStatsModifier.lifeStat.isSpellImmune)
                {
                    targetUnit.unitMovement.ForceMovement(unit, knockbackTime, shove.Normalized * knockbackVelocity);
                }
                else
                {
                    SimpleDamage.ApplyDamageKnockbackBasedOnTargetType(unit, targetUnit, shove, knockbackVelocity, knockbackTime);
                }
            }
        }

        /// <summary>
        /// Picks among verified units in the circle in one pass: the k-th candidate replaces the
        /// choice when genrand_intToN(k) + 1 equals k. If genrand_intToN(k) is uniform over 0 to
        /// k-1, this is reservoir sampling: with three candidates, the second replaces the first
        /// with chance 1/2 and the third replaces either with chance 1/3. Each replacement also
        /// retargets the seek, so the last replacement wins.
        /// </summary>
        bool ChooseRandomTargetInRange(Unit unit, long radius)
        {
            bool foundTarget = false;

            overlapCircle.centerPoint = unit.Position;
            overlapCircle.shapeRadius = radius;

            int targetCount = 0;

            // count candidates
            var targetList = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);

            // One random draw is made per candidate, so the number of draws consumed depends on
            // how many units are in range; an empty list draws nothing and returns false, leaving
            // currentTarget unchanged.
            foreach (Unit targetUnit in targetList)
            {
                targetCount++;

                // pick one at random
                if (unit.gameSimulationContext.randomSystem.genrand_intToN(targetCount) + 1 == targetCount)
                {
                    currentTarget = targetUnit;

                    unit.unitMovement.forceFaceSeekPoint = false;

                    unit.SetSeekOther(currentTarget, 100);

                    foundTarget = true;
                }
            }

            return foundTarget;
        }
    }
}
