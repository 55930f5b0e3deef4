/*
 * Receives animation events and forwards the bell and spear cues to the linked
 * MartyrUnitVisualizer.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class MartyrAnimEventHandler : MonoBehaviour
	{
		public MartyrUnitVisualizer unitVisualizer;

		public void RingBell()
		{
			unitVisualizer.PlayRingBellEffect();
		}

		public void DropSpears()
		{
			unitVisualizer.PlaySpearEffect();
		}
	}
}
