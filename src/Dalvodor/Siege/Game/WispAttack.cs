/*
 * Removes the unit's wispEffect whenever the unit's default target is within attack range and
 * passes the target predicate. It deals no damage and ignores targets offered through TargetFound
 * and OptionalTargetFound; every other method is empty.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class WispAttack : IUnitAttack
    {
        public Unit currentTarget
        {
            get;
            private set;
        }

        public bool retreating
        {
            get;
            set;
        }

        /// <summary>
        /// Never assigned in this class, so it keeps its default value.
        /// </summary>
        public AttackPhase currentAttackPhase
        {
            get;
            protected set;
        }

        /// <summary>
        /// Public so the effect can be assigned from outside; Attack removes it from the unit.
        /// </summary>
        public WispEffect wispEffect;

        public void Initialize(Unit unit)
        {

        }

        public void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {

        }

        public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {

        }

        public void Attack(Unit unit, long elapsedMilliseconds)
        {
			// Evaluated on every tick, so RemoveEffect is called again on each tick the default
			// target stays in range, including after the first removal.
			if (SpatialPartition.ValidObjectInRadius(unit.Position, (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange, unit.GetDefaultTarget(), unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				unit.RemoveEffect(wispEffect);
			}
        }

        protected void AttackStarted(Unit unit)
        {
            
        }

        protected void AttackLaunched(Unit unit)
        {
            
        }

        protected void AttackFinished(Unit unit)
        {

        }

        public void InterruptAttacks(Unit unit)
        {

        }

        protected void AttackInterrupted(Unit unit)
        {

        }

        public void KilledEnemy(Unit unit, Unit enemyUnit)
        {

        }

        public void UnitDied(Unit unit, Unit deadUnit)
        {

        }

        public void HandleHealthChange(Unit unit)
        {

        }
    }
}
