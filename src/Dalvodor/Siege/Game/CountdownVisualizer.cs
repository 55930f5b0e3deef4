using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Countdown shown on a unit that spawns another unit after a wait: the countdown in the
	/// unit's team colour is switched on, and its fill grows with the elapsed share of the wait.
	/// </summary>
	public class CountdownVisualizer : MonoBehaviour
	{
		public GameObject redCountdown;
		public GameObject blueCountdown;
		public Transform countdownFill;

		/// <summary>
		/// Colour index 0 is the red team and 1 the blue team.
		/// </summary>
		public void Init(int colorIndex)
		{
			redCountdown.SetActive(colorIndex == 0);
			blueCountdown.SetActive(colorIndex != 0);
			UpdateCountDown(0f);
		}

		/// <summary>
		/// fraction is the elapsed share of the wait, 0 at the start and 1 when the unit spawns.
		/// </summary>
		public void UpdateCountDown(float fraction)
		{
			countdownFill.localScale = new Vector3(Mathf.Clamp01(fraction), 1f, 1f);
		}
	}
}
