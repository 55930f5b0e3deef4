/*
 * Updates a hydra visual from two flags, one for the freeze head and one for the burn head.
 */
namespace Dalvodor.Siege.Game
{
	public interface IHydraUnitVisualizer
	{
		void UpdateHeadLivelyness(bool freezeHeadAlive, bool burnHeadAlive);
	}
}
