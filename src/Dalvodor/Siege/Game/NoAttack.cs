/*
 * Attack component for units that never attack: every callback does nothing, no target is ever
 * reported, and the phase always reads ApproachingTarget.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    [GamePool(GameSimulationPool.SubclassPool.NO_ATTACK)]
    public class NoAttack : IUnitAttack
    {
        public NoAttack() : base()
        {

        }

        public Unit currentTarget
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Holds whatever callers assign to it; nothing in this class reads it.
        /// </summary>
        public bool retreating
        {
            get;
            set;
        }

        /// <summary>
        /// A fixed value, so callers checking the phase see a unit that is approaching rather than
        /// mid-attack.
        /// </summary>
        public AttackPhase currentAttackPhase
        {
            get
            {
                return AttackPhase.ApproachingTarget;
            }
        }

        public void Initialize(Unit unit)
        {

        }

        public void Attack(Unit unit, long elapsedMilliseconds)
        {
            
        }

        public void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
        }

        public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
        }

        public void InterruptAttacks(Unit unit)
        {
            
        }

        public void KilledEnemy(Unit unit, Unit enemyUnit)
        {
            // no implementation needed
        }

        public void UnitDied(Unit unit, Unit deadUnit)
        {
            // no implementation needed
        }

        public void HandleHealthChange(Unit unit)
        {
            // no implementation needed
        }
    }
}
