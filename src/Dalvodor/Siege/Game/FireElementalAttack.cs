using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Fire elemental attack. Its plain attack (index 0) throws a fireball whose damage is the
    /// lava splash left at the target (FireElementalDamage index 0). Whenever empowerCooldown has
    /// run out and fewer than maximumEmpowerSteps are stacked, the next attack is an erupt
    /// (index 1) instead, with its own eruptTimeTillDamage and eruptAttackDuration: it deals plain
    /// damage and adds one empower step, raising all damage the elemental deals by
    /// empowerMultiplier.
    /// </summary>
    public class FireElementalAttack : BaseAttack
    {
        /// <summary>
        /// Values are the attack and damage indices.
        /// </summary>
        private enum ActiveAttackType
        {
            Fireball,
            Erupt
        }

        private FireElementalStat fireElementalStat;
        private ActiveAttackType activeAttackType;
        private long empowerCooldownRemaining;
        private int empowerSteps;

        public FireElementalAttack()
        {
        }

        public override void Initialize(Unit unit)
        {
            fireElementalStat = unit.unitStatsModifier.unitStats.titanStat as FireElementalStat;
            activeAttackType = ActiveAttackType.Fireball;
            empowerCooldownRemaining = fireElementalStat.empowerCooldown;
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            empowerCooldownRemaining -= elapsedMilliseconds;

            // An erupt only begins from ApproachingTarget, once any first-attack delay is over,
            // so a swing in progress is never swapped out partway.
            SingleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
            if (currentAttackPhase == AttackPhase.ApproachingTarget && !repositioning &&
                (attackStat.firstAttackDelayDuration <= 0 || firstAttackDelayComplete) &&
                empowerCooldownRemaining <= 0 && empowerSteps < fireElementalStat.maximumEmpowerSteps &&
                currentTarget != null && currentTarget.Alive &&
                SpatialPartition.ValidObjectInRadius(unit.Position, attackStat.attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate) &&
                unit.unitMovement.Stop(unit))
            {
                activeAttackType = ActiveAttackType.Erupt;
                AttackStarted(unit);
                currentAttackElapsedMilliseconds = elapsedMilliseconds;
                currentAttackPhase = AttackPhase.StartingAttack;
                return;
            }

            if (activeAttackType == ActiveAttackType.Erupt &&
                (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack))
            {
                StepSwing(unit, elapsedMilliseconds, fireElementalStat.eruptTimeTillDamage, fireElementalStat.eruptAttackDuration);
                return;
            }

            base.Attack(unit, elapsedMilliseconds);
        }

        protected override void AttackStarted(Unit unit)
        {
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted((int)activeAttackType, currentTarget.unitVisualizer);
        }

        protected override void AttackLaunched(Unit unit)
        {
            unit.unitDamage.ApplyDamage((int)activeAttackType, unit, currentTarget);

            if (activeAttackType == ActiveAttackType.Erupt)
            {
                // The step is added after the erupt's own hit, so it raises the damage from the
                // next attack on.
                empowerSteps++;
                unit.AddDamageMultiplier(fireElementalStat.empowerMultiplier);
                empowerCooldownRemaining = fireElementalStat.empowerCooldown;
            }

            if (unit != null && unit.unitVisualizer != null)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)activeAttackType, currentTarget.unitVisualizer);
            }
        }

        protected override void AttackFinished(Unit unit)
        {
            activeAttackType = ActiveAttackType.Fireball;
        }

        /// <summary>
        /// An interrupted erupt adds no step and leaves the cooldown run out, so it is tried again
        /// on the next attack.
        /// </summary>
        protected override void AttackInterrupted(Unit unit)
        {
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted((int)activeAttackType);
            activeAttackType = ActiveAttackType.Fireball;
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
    }
}
