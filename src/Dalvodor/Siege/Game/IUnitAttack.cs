/*
 * Attack behavior of one unit. It is initialized with that unit, given found targets by index,
 * advanced by elapsed milliseconds, and told of interruptions, kills, deaths and health changes,
 * while exposing its phase, current target and a settable retreat flag.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public interface IUnitAttack
	{
		AttackPhase currentAttackPhase{ get; }
		Unit currentTarget { get; }
		bool retreating { get; set; }

		void Initialize( Unit unit );
		void TargetFound( Unit unit, int targetIndex, Unit targetUnit );
		void OptionalTargetFound( Unit unit, int targetIndex, Unit targetUnit );
		void Attack( Unit unit, long elapsedMilliseconds );
		void InterruptAttacks( Unit unit );
		void KilledEnemy( Unit unit, Unit enemyUnit );
		void UnitDied( Unit unit, Unit deadUnit );

		void HandleHealthChange( Unit unit );
	}

}
