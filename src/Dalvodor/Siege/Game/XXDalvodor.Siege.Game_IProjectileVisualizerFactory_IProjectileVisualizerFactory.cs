/*
 * Creates a projectile visualizer from a unit identifier and a Projectile.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public interface IProjectileVisualizerFactory
	{
		IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile);
	}
}
