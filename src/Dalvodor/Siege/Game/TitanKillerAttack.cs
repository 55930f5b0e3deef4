/*
 * Runs an attack that alternates between a single ranged shot reserved for titans and melee
 * strikes, with a cooldown after which a separate regen attack restores the ranged weapon. On each
 * Attack tick the cooldown grows while the weapon is missing, and then the phase machine advances.
 * A search is scheduled, ApproachingTarget decides whether any attack can launch, and
 * AttackStarted chooses the attack type from the weapon state and the target. The timing and
 * effect of StartingAttack, FinishingAttack and AttackLaunched all branch on that type.
 * hasRangedWeapon and weaponCooldownTime are the shared state: a ranged launch clears the weapon
 * and zeroes the cooldown, and a regen launch restores the weapon and zeroes the cooldown again.
 */
using System.Collections.Generic;

using Dalvodor;

using Dalvodor.Lockstep;

using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;


namespace Dalvodor.Siege.Game
{
    public class TitanKillerAttack : BaseAttack
    {
        /// <summary>
        /// Attack kinds, each tied to a visualizer attack index: light melee to MULTI_ATTACK_0,
        /// heavy to MULTI_ATTACK_1, ranged to MULTI_ATTACK_2 and weapon regen to MULTI_ATTACK_3.
        /// </summary>
        enum ActiveAttackType
        {
            Melee_Light,
            Melee_Heavy,
            Ranged,
            RegenWeapon
        }

        /// <summary>
        /// Set in AttackStarted and read by the later phases, AttackLaunched, AttackFinished and
        /// AttackInterrupted; it keeps its value between attacks.
        /// </summary>
        ActiveAttackType activeAttackType;

        TitanKillerStat titanKillerStat;

        /// <summary>
        /// Milliseconds since the ranged weapon was used; it grows only while hasRangedWeapon is
        /// false and is zeroed by both ranged and regen launches.
        /// </summary>
        long weaponCooldownTime = 0;

        /// <summary>
        /// Starts true at construction; Initialize resets the cooldown but not this flag.
        /// </summary>
        bool hasRangedWeapon = true;

        OverlapCircle overlapCircle = new OverlapCircle();

        public TitanKillerAttack()
        {
        }

        public override void Initialize(Unit unit)
        {
            weaponCooldownTime = 0;

            // The as cast gives null when titanStat is not a TitanKillerStat, and later reads of
            // its durations would then throw.
            titanKillerStat = unit.unitStatsModifier.unitStats.titanStat as TitanKillerStat;
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            // The cooldown is counted before the phase switch on every tick, including while
            // waiting for a target or mid-attack, so it can already be ready when the next
            // approach check runs.
            if (hasRangedWeapon == false)
            {
                weaponCooldownTime += elapsedMilliseconds;
            }

            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    {
                        if ((unit.unitMovement.MovementState == MovementState.Immobilized) ||
                            (unit.unitMovement.DesiredMovementState == MovementState.Immobilized))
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
                        // Lost or dead target: a new search is scheduled, and nothing below runs
                        // this tick.
                        if ((currentTarget == null) || (currentTarget.Alive == false))
                        {
                            // schedule a new target search
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);

                            currentAttackPhase = AttackPhase.WaitingForTarget;

                            return;
                        }

                        // Launch checks in priority order: with the weapon held, a titan within
                        // the ranged radius, where SearchForTitan may replace currentTarget with
                        // it; without the weapon, a finished cooldown at any distance; otherwise
                        // the current target within the melee range attackRanges[MULTI_ATTACK_0].
                        bool launchAttack = false;

                        // grapple at appropriate range
                        if (hasRangedWeapon && SearchForTitan(unit))
                        {
                            launchAttack = true;
                        }
                        else if (hasRangedWeapon == false && weaponCooldownTime >= titanKillerStat.weaponCooldownDuration)
                        {
                            launchAttack = true;
                        }
                        else if (SpatialPartition.ValidObjectInRadius(unit.Position, ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRanges[(int)MultipleAttackIndex.MULTI_ATTACK_0], currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                        {
                            launchAttack = true;
                        }

                        // Launching needs a successful Stop; otherwise the same checks repeat next
                        // tick, and SearchForTitan may pick a different titan then.
                        if (launchAttack)
                        {
                            if (unit.unitMovement.Stop(unit))
                            {
                                AttackStarted(unit);

                                // Seeds the timer with this tick's time, so the starting tick
                                // counts toward the damage delay.
                                currentAttackElapsedMilliseconds = elapsedMilliseconds;

                                currentAttackPhase = AttackPhase.StartingAttack;
                            }
                            else
                            {
                                // wait for unit to stop
                            }
                        }
                        else
                        {
                            // No launch and no movement order here: only one optional target
                            // search is queued while the flag stays set.
                            if (optionalTargetSearchScheduled == false)
                            {
                                optionalTargetSearchScheduled = true;

                                unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                            }
                        }
                    }
                    break;

                case AttackPhase.StartingAttack:
                    {
                        currentAttackElapsedMilliseconds += elapsedMilliseconds;

                        // Each type has its own damage delay: the light, heavy and ranged attacks
                        // read durationsUntilDamage at MULTI_ATTACK_0, 1 or 2, and the regen
                        // attack uses weaponAppearDuration.
                        bool launch = false;
                        if ((activeAttackType == ActiveAttackType.Melee_Light) && (currentAttackElapsedMilliseconds >= ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).durationsUntilDamage[(int)MultipleAttackIndex.MULTI_ATTACK_0]))
                        {
                            launch = true;
                        }
                        else if ((activeAttackType == ActiveAttackType.Melee_Heavy) && (currentAttackElapsedMilliseconds >= ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).durationsUntilDamage[(int)MultipleAttackIndex.MULTI_ATTACK_1]))
                        {
                            launch = true;
                        }
                        else if ((activeAttackType == ActiveAttackType.Ranged) && (currentAttackElapsedMilliseconds >= ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).durationsUntilDamage[(int)MultipleAttackIndex.MULTI_ATTACK_2]))
                        {
                            launch = true;
                        }
                        else if ((activeAttackType == ActiveAttackType.RegenWeapon) && (currentAttackElapsedMilliseconds >= titanKillerStat.weaponAppearDuration))
                        {
                            launch = true;
                        }

                        if (launch)
                        {
                            AttackLaunched(unit);
                            currentAttackPhase = AttackPhase.FinishingAttack;
                        }
                    }
                    break;

                case AttackPhase.FinishingAttack:
                    {
                        // The timer keeps counting from the start of the attack, so each finish
                        // threshold covers both phases: with weaponAppearDuration 400 and
                        // weaponRegenDuration 1000, a regen launches when the timer reaches 400
                        // and finishes at 1000 in total, not at 1400.
                        currentAttackElapsedMilliseconds += elapsedMilliseconds;

                        bool finish = false;
                        if ((activeAttackType == ActiveAttackType.Melee_Light) && (currentAttackElapsedMilliseconds >= ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackDurations[(int)MultipleAttackIndex.MULTI_ATTACK_0]))
                        {
                            finish = true;
                        }
                        else if ((activeAttackType == ActiveAttackType.Melee_Heavy) && (currentAttackElapsedMilliseconds >= ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackDurations[(int)MultipleAttackIndex.MULTI_ATTACK_1]))
                        {
                            finish = true;
                        }
                        else if ((activeAttackType == ActiveAttackType.Ranged) && (currentAttackElapsedMilliseconds >= ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackDurations[(int)MultipleAttackIndex.MULTI_ATTACK_2]))
                        {
                            finish = true;
                        }
                        else if ((activeAttackType == ActiveAttackType.RegenWeapon) && (currentAttackElapsedMilliseconds >= titanKillerStat.weaponRegenDuration))
                        {
                            finish = true;

                        }

                        if (finish)
                        {
                            AttackFinished(unit);

                            // Returns to ApproachingTarget with the same target, so the next
                            // launch decision is made again from the current weapon state.
                            currentAttackPhase = AttackPhase.ApproachingTarget;

                            currentAttackElapsedMilliseconds = 0;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Chooses the type: ranged when the weapon is held and the target is a titan; otherwise
        /// regen once weaponCooldownTime reaches weaponCooldownDuration; otherwise light melee. A
        /// cooldown-triggered launch from ApproachingTarget therefore becomes a regen attack. A
        /// held weapon against a non-titan normally falls to light melee, because
        /// weaponCooldownTime stays zero while the weapon is held.
        /// </summary>
        protected override void AttackStarted(Unit unit)
        {
            if (hasRangedWeapon && currentTarget.unitStatsModifier.lifeStat.isTitan)
            {
                ((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted((int)MultipleAttackIndex.MULTI_ATTACK_2, currentTarget.unitVisualizer);
                activeAttackType = ActiveAttackType.Ranged;
            }
            else if (weaponCooldownTime >= titanKillerStat.weaponCooldownDuration)
            {
                ((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted((int)MultipleAttackIndex.MULTI_ATTACK_3, currentTarget.unitVisualizer);
                activeAttackType = ActiveAttackType.RegenWeapon;
            }
            else
            {
                ((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted((int)MultipleAttackIndex.MULTI_ATTACK_0, currentTarget.unitVisualizer);
                activeAttackType = ActiveAttackType.Melee_Light;
            }
        }

        protected override void AttackLaunched(Unit unit)
        {
            if (activeAttackType == ActiveAttackType.Ranged)
            {
                // Ranged spends the weapon: a projectile is spawned from the unit's position at
                // the projectile stat's velocity, and then the weapon is cleared and the cooldown
                // restarts from zero, counting from the next tick.
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(1, unit, currentTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);

                ((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget((int)MultipleAttackIndex.MULTI_ATTACK_2, currentTarget.unitVisualizer);

                hasRangedWeapon = false;
                weaponCooldownTime = 0;
            }
            else if (activeAttackType == ActiveAttackType.Melee_Heavy)
            {
                ((MultipleDamage)unit.unitDamage).ApplyDamage((int)MultipleDamageIndex.MULTI_DAMAGE_1, unit, currentTarget);

                if ((unit != null) && (unit.unitVisualizer != null))
                {
                    ((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget((int)MultipleAttackIndex.MULTI_ATTACK_1, currentTarget.unitVisualizer);
                }
            }
            else if (activeAttackType == ActiveAttackType.RegenWeapon)
            {
                // Regen restores the weapon and zeroes the cooldown; it deals no damage.
                hasRangedWeapon = true;
                weaponCooldownTime = 0;

                if ((unit != null) && (unit.unitVisualizer != null))
                {
                    ((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget((int)MultipleAttackIndex.MULTI_ATTACK_3, currentTarget.unitVisualizer);
                }
            }
            else
            {
                ((MultipleDamage)unit.unitDamage).ApplyDamage((int)MultipleDamageIndex.MULTI_DAMAGE_0, unit, currentTarget);

                if ((unit != null) && (unit.unitVisualizer != null))
                {
                    ((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget((int)MultipleAttackIndex.MULTI_ATTACK_0, currentTarget.unitVisualizer);
                }
            }
        }

        protected override void AttackFinished(Unit unit)
        {
            // Only the regen attack notifies the visualizer on finishing, and it does so through
            // AttackInterrupted with MULTI_ATTACK_3.
            if (activeAttackType == ActiveAttackType.RegenWeapon)
            {
                ((IUnitAttackVisualizer)unit.unitVisualizer).AttackInterrupted((int)MultipleAttackIndex.MULTI_ATTACK_3);
            }
        }

        protected override void AttackInterrupted(Unit unit)
        {
            // Interrupting a regen attack reports MULTI_ATTACK_3; every other type, ranged
            // included, reports MULTI_ATTACK_0.
            if (activeAttackType == ActiveAttackType.RegenWeapon)
            {
                ((IUnitAttackVisualizer)unit.unitVisualizer).AttackInterrupted((int)MultipleAttackIndex.MULTI_ATTACK_3);
            }
            else
            {
                ((IUnitAttackVisualizer)unit.unitVisualizer).AttackInterrupted((int)MultipleAttackIndex.MULTI_ATTACK_0);
            }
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
        /// Picks one titan at random within the ranged radius attackRanges[MULTI_ATTACK_2] in one
        /// pass: the k-th titan found replaces the choice when genrand_intToN(k) + 1 equals k. Only
        /// titans count and draw random numbers; with two titans and a soldier in range, exactly
        /// two draws are made. The pick is written straight into currentTarget, so a true result
        /// also retargets the attack.
        /// </summary>
        bool SearchForTitan(Unit unit)
        {
            overlapCircle.centerPoint = unit.Position;

            overlapCircle.shapeRadius = ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRanges[(int)MultipleAttackIndex.MULTI_ATTACK_2];

            int titanCount = 0;

            bool foundTitan = false;

            // count candidates
            var targetList = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);

            foreach (Unit targetUnit in targetList)
            {
                if (targetUnit.unitStatsModifier.lifeStat.isTitan)
                {
                    titanCount++;

                    // pick one at random
                    if (unit.gameSimulationContext.randomSystem.genrand_intToN(titanCount) + 1 == titanCount)
                    {
                        currentTarget = targetUnit;
                        foundTitan = true;
                    }
                }
            }

            return foundTitan;
        }
    }
}
