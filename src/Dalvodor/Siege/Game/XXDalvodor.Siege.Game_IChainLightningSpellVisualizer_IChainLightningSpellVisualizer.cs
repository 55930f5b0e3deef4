/*
 * Adds per-fork effects: one call sets up a LightningFork with its target Units, and another
 * removes an effect by fork.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
	public interface IChainLightningSpellVisualizer : ISpellVisualizer
	{
		void InitializeForkEffect(LightningFork fork, List<Unit> targets);

		void RemoveForkEffect(LightningFork fork);
	}
}
