/*
 * Relays four parameterless breath-effect calls to the assigned hydra visualizer, and does nothing
 * while no hydra is assigned.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class HydraAnimationController : MonoBehaviour
	{
		public HydraUnitVisualizer hydra;

		public void StartFireEffect()
		{
			if(hydra != null)
			{
				hydra.StartFireEffect();
			}
		}

		public void StopFireEffect()
		{
			if (hydra != null)
			{
				hydra.StopFireEffect();
			}
		}

		public void StartIceEffect()
		{
			if (hydra != null)
			{
				hydra.StartIceEffect();
			}
		}

		public void StopIceEffect()
		{
			if (hydra != null)
			{
				hydra.StopIceEffect();
			}
		}
	}
}
