/*
 * Registers itself as the static instance and hides both boot-error displays on Awake until
 * something shows one.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class BootErrorCanvas : MonoBehaviour
	{
		public static BootErrorCanvas instance;

		public GameObject versionErrorDisplay;
		public GameObject serverStatusDisplay;

		private void Awake()
		{
			instance = this;

			versionErrorDisplay.SetActive(false);
			serverStatusDisplay.SetActive(false);
		}
	}
}
