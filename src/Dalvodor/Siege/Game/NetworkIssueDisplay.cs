/*
 * Keeps a single persistent instance that shows two overlays, one for network issues and one for
 * waiting on a match, each tied to its own main-menu scroll lock key. Showing an overlay sets its
 * lock and hiding it clears the lock. Every menu call first checks the GameMaster, pmc and
 * mainMenu chain for null, so the overlays still toggle when no menu exists.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class NetworkIssueDisplay : MonoBehaviour
	{
		public static NetworkIssueDisplay instance;

		public GameObject disabler;
		public GameObject waitingDisabler;
		

		void Awake()
		{
			// A second instance destroys itself, so the first one, kept across scene loads, stays
			// the shared instance.
			if (instance != null)
			{
				Destroy(gameObject);
				return;
			}

			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		void OnDestroy()
		{
			// Both lock keys are released so the menu can scroll again after the display is gone.
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(false, (int)MainMenuLockoutKeys.LockedNetworkIssueDisplay);
				// If we don't destroy this, it means we disconnected while waiting, and now we are just back at the main screen
				GameMaster.instance.pmc.mainMenu.SetScrollLock(false, (int)MainMenuLockoutKeys.LockedIsWaitingForMatch);
			}
		}

		public void ShowIssueDisplay()
		{
			disabler.SetActive(true);
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(true, (int)MainMenuLockoutKeys.LockedNetworkIssueDisplay);
			}
		}

		public void HideIssueDisplay()
		{
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(false, (int)MainMenuLockoutKeys.LockedNetworkIssueDisplay);
			}
			disabler.SetActive(false);
		}

		public bool IssueDisplayVisible()
		{
			return disabler.activeSelf;
		}

		public void ShowWaitingDisplay()
		{
			// Repeated calls are ignored while the overlay is already shown, so the lock is set
			// once.
			if (waitingDisabler.activeSelf)
				return;
			waitingDisabler.SetActive(true);
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(true, (int)MainMenuLockoutKeys.LockedIsWaitingForMatch);
			}
		}

		public void HideWaitingDisplay()
		{
			// Hiding an overlay that is already hidden does nothing and leaves the lock untouched.
			if (!waitingDisabler.activeSelf)
				return;

			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(false, (int)MainMenuLockoutKeys.LockedIsWaitingForMatch);
			}
			waitingDisabler.SetActive(false);
		}
	}
}
