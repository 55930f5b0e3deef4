using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Monkey King titan attack. Each attack takes the next entry of an attack sequence
    /// (MonkeyKingStat.attackSequences, one picked at random through the simulation's random
    /// system whenever the last one is used up); the entries are the visualizer's attack indices.
    /// 1 is the spear swing; 3 is a heal of healMultiplier thousandths of max health, played only
    /// below minHealthForHeal and with chanceToHeal in a thousand; 4 is a leap of up to
    /// lineJumpDistance toward the target that hits every enemy in a lineAttackLength by
    /// lineAttackWidth line ahead on landing, played only with minEnemyCountForLine enemies within
    /// specialSearchRadius. Every other entry, or a special whose condition fails, is the plain
    /// swing 0. Swings use the attack stat's timing; the leap lands after baseJumpDuration and the
    /// heal lands at healTotalDuration.
    /// </summary>
    public class MonkeyKingAttack : BaseAttack
    {
        private const int SwingAttackIndex = 0;
        private const int SpearAttackIndex = 1;
        private const int HealAttackIndex = 3;
        private const int LeapAttackIndex = 4;

        private MonkeyKingStat monkeyKingStat;
        private List<int> attackSequenceKeys;
        private List<int> currentAttackSequence;
        private int attackSequencePosition;
        private int activeAttackIndex;

        private OverlapCircle overlapCircle = new OverlapCircle();
        private RectangleSearch rectangleSearch = new RectangleSearch();

        /// <summary>
        /// Speed of the current leap against the unit's own move speed, in thousandths and never
        /// below minSpeedMultiplier; 1500 is one and a half times as fast.
        /// </summary>
        public long jumpSpeedMultiplier { get; private set; }

        public MonkeyKingAttack()
        {
        }

        public override void Initialize(Unit unit)
        {
            monkeyKingStat = unit.unitStatsModifier.unitStats.titanStat as MonkeyKingStat;
            // Sorted, so every client picks from the same order.
            attackSequenceKeys = new List<int>(monkeyKingStat.attackSequences.Keys);
            attackSequenceKeys.Sort();
            jumpSpeedMultiplier = System.Math.Max(1000, monkeyKingStat.minSpeedMultiplier);
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            // Heal and leap have their own timing; swings use the phase machine's.
            if ((activeAttackIndex == HealAttackIndex || activeAttackIndex == LeapAttackIndex) &&
                (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack))
            {
                long launchTime = monkeyKingStat.healTotalDuration;
                long finishTime = monkeyKingStat.healTotalDuration;
                if (activeAttackIndex == LeapAttackIndex)
                {
                    launchTime = monkeyKingStat.baseJumpDuration;
                    finishTime = System.Math.Max(monkeyKingStat.baseJumpDuration, (long)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration);
                }
                StepSwing(unit, elapsedMilliseconds, launchTime, finishTime);
                return;
            }

            base.Attack(unit, elapsedMilliseconds);
        }

        protected override void AttackStarted(Unit unit)
        {
            activeAttackIndex = NextAttackIndex(unit);

            if (activeAttackIndex == LeapAttackIndex)
            {
                StartLeap(unit);
            }

            (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(activeAttackIndex, currentTarget.unitVisualizer);
        }

        protected override void AttackLaunched(Unit unit)
        {
            if (activeAttackIndex == HealAttackIndex)
            {
                unit.unitLife.HealDamagePercent(unit, monkeyKingStat.healMultiplier, long.MaxValue);
            }
            else if (activeAttackIndex == LeapAttackIndex)
            {
                DamageUnitsInLine(unit);
            }
            else
            {
                unit.unitDamage.ApplyDamage(0, unit, currentTarget);
            }

            if (unit != null && unit.unitVisualizer != null)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(activeAttackIndex, currentTarget.unitVisualizer);
            }
        }

        protected override void AttackFinished(Unit unit)
        {
            activeAttackIndex = SwingAttackIndex;
        }

        protected override void AttackInterrupted(Unit unit)
        {
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(activeAttackIndex);
            activeAttackIndex = SwingAttackIndex;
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

        private int NextAttackIndex(Unit unit)
        {
            if (attackSequenceKeys.Count == 0)
            {
                return SwingAttackIndex;
            }

            if (currentAttackSequence == null || attackSequencePosition >= currentAttackSequence.Count)
            {
                int key = attackSequenceKeys[unit.gameSimulationContext.randomSystem.genrand_intToN(attackSequenceKeys.Count)];
                currentAttackSequence = monkeyKingStat.attackSequences[key];
                attackSequencePosition = 0;
                if (currentAttackSequence.Count == 0)
                {
                    return SwingAttackIndex;
                }
            }

            int entry = currentAttackSequence[attackSequencePosition];
            attackSequencePosition++;

            if (entry == SpearAttackIndex)
            {
                return SpearAttackIndex;
            }
            if (entry == HealAttackIndex)
            {
                // The chance is rolled only below the health threshold.
                if (unit.unitLife.currentLifeFraction < monkeyKingStat.minHealthForHeal &&
                    unit.gameSimulationContext.randomSystem.genrand_intToN(1000) < monkeyKingStat.chanceToHeal)
                {
                    return HealAttackIndex;
                }
                return SwingAttackIndex;
            }
            if (entry == LeapAttackIndex && CountEnemiesInRadius(unit, monkeyKingStat.specialSearchRadius) >= monkeyKingStat.minEnemyCountForLine)
            {
                return LeapAttackIndex;
            }
            return SwingAttackIndex;
        }

        private int CountEnemiesInRadius(Unit unit, long radius)
        {
            overlapCircle.centerPoint = unit.Position;
            overlapCircle.shapeRadius = radius;

            int count = 0;
            foreach (Unit enemyUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                if (enemyUnit.Alive)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Jumps edge to edge toward the target, at most lineJumpDistance, over baseJumpDuration.
        /// Below 200 the units are nearly touching and the unit stays where it is.
        /// </summary>
        private void StartLeap(Unit unit)
        {
            Vector2Fixed displacement = currentTarget.Position - unit.Position;
            long jumpDistance = System.Math.Min(monkeyKingStat.lineJumpDistance, displacement.Length - (currentTarget.spRadius + unit.spRadius));
            long jumpDuration = System.Math.Max(1L, monkeyKingStat.baseJumpDuration);
            // Speed per second, e.g. 3000 over 1000 ms gives 3000.
            long jumpSpeed = System.Math.Max(0L, jumpDistance) * 1000 / jumpDuration;

            long moveSpeed = unit.unitStatsModifier.movementStat.movementSpeed;
            jumpSpeedMultiplier = monkeyKingStat.minSpeedMultiplier;
            if (moveSpeed > 0)
            {
                jumpSpeedMultiplier = System.Math.Max(monkeyKingStat.minSpeedMultiplier, jumpSpeed * 1000 / moveSpeed);
            }

            if (jumpDistance >= 200)
            {
                unit.unitMovement.ForceMovement(unit, jumpDuration, displacement.Normalized * jumpSpeed);
            }
        }

        private void DamageUnitsInLine(Unit unit)
        {
            Vector2Fixed forward = (currentTarget.Position - unit.Position).Normalized;
            long lineLength = monkeyKingStat.lineAttackLength;
            // Centred half its length ahead, so the line runs from the unit out to its length.
            rectangleSearch.SetParameters(unit.Position + forward * (lineLength / 2), lineLength, monkeyKingStat.lineAttackWidth, Vector2Fixed.Heading(unit.Position, currentTarget.Position));

            foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(rectangleSearch, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                if (targetUnit != null)
                {
                    SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit);
                }
            }
        }
    }
}
