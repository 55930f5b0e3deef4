/*
 * Receives animation events and forwards them to the MonkeyKingUnitVisualizer: cloud start and
 * stop, the slash effect, and the stretchStaff flag that LateUpdate reads to scale the staff.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class MonkeyKingAnimationEventHandler : MonoBehaviour
	{
		public MonkeyKingUnitVisualizer unitVisualizer;

		public void StartCloudEffect()
		{
			unitVisualizer.StartCloudEffect();
		}

		public void StopCloudEffect()
		{
			unitVisualizer.StopCloudEffect();
		}

		public void StartStaffStretch()
		{
			unitVisualizer.stretchStaff = true;
		}

		public void StopStaffStretch()
		{
			unitVisualizer.stretchStaff = false;
		}

		public void PlaySlashEffect()
		{
			unitVisualizer.PlaySlashEffect();
		}
	}
}
