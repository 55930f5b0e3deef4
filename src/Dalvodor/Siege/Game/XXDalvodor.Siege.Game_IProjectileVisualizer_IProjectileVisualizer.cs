/*
 * Signals a projectile visual's launch and its hit, and tears the visual down.
 */
namespace Dalvodor.Siege.Game
{
	public interface IProjectileVisualizer
	{
		void ProjectileLaunched();

		void ApplyHitEffect();

		void DestroyVisualizer();
	}
}
