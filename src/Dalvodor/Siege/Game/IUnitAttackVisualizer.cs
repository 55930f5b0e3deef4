/*
 * Visual callbacks for attack start, hit, kill and interruption, keyed by attack index and naming
 * the other unit's visualizer.
 */
namespace Dalvodor.Siege.Game
{
	public interface IUnitAttackVisualizer
	{
		void AttackStarted( int attackIndex, IUnitVisualizer otherUnit );
		void AttackHitTarget( int attackIndex, IUnitVisualizer otherUnit );
		void AttackKilledEnemy( IUnitVisualizer otherUnit );
		void AttackInterrupted( int attackIndex );
	}
}
