/*
 * Visual hooks for one unit: death, damage, health change, forced movement duration, an attack
 * speed multiplier, celebration by winner flag, and an integer animation mode.
 */
namespace Dalvodor.Siege.Game
{
	public interface IUnitVisualizer
	{
		void Init( Unit unit );
		void HandleDeath();
		void HandleDamage( );
		void HandleHealthChange();
		void HandleForcedMovement( long duration );
		void HandleAttackSpeedChange( long multiplier );
		void PlayCelebration( bool winner );
		void SetAnimationMode(int mode);
	}
}
