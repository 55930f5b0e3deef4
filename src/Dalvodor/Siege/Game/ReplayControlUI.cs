/*
 * Runs the on-screen controls during a replay. A static instance gives other code access to it.
 * Its methods pause, play at normal speed or play at triple speed by setting Time.timeScale; they
 * can also switch the viewed player or leave the replay. Awake hides the controls,
 * ActivateReplayControls shows them, and DisableReplayControls hides them again and restores
 * normal time. Each speed change also resets the menu's auto-retract delay to the value captured
 * in Awake.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;


namespace Dalvodor.Siege.Game
{
    public class ReplayControlUI : MonoBehaviour
    {
        public static ReplayControlUI instance;

        public GameObject uiDisabler;

        public GameObject changeViewpointUI;

        public ExpandingMenuUI expandingMenu;


        private float defaultRetractDelay;
        private long pauseFrame = long.MaxValue;


        private void Awake()
        {
            instance = this;
            uiDisabler.SetActive(false);
            changeViewpointUI.SetActive(false);

            // The delay is read once here, so each speed button can put the menu back to the value
            // it had at Awake.
            defaultRetractDelay = expandingMenu.autoRetractDelay;
        }

        public void ActivateReplayControls()
        {
            uiDisabler.SetActive(true);
            changeViewpointUI.SetActive(true);
        }

        public void DisableReplayControls()
        {
            // Resetting the time scale here stops a paused or 3x replay from leaving the game
            // frozen or sped up after the controls close.
            Time.timeScale = 1;
            uiDisabler.SetActive(false);
            changeViewpointUI.SetActive(false);
        }

        public void OpenControls()
        {
            expandingMenu.ToggleDisplay();
        }

        public void ExitReplay()
        {
            if (BattleTransitionUI.instance != null) { BattleTransitionUI.instance.FadeToBlack(); }
            // After leaving the battle, the replay list is fetched again through the main menu's
            // replay popup.
            GameCoordinator.instance.LeaveBattle();
            GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.LoadReplayHeaders();
        }

        public void PauseReplay()
        {
            Time.timeScale = 0;
            expandingMenu.autoRetractDelay = defaultRetractDelay;
            AudioManager.instance.PauseAudio(true);
        }

        public void ReplayNormalSpeed()
        {
            AudioManager.instance.PauseAudio(false);
            Time.timeScale = 1;
            expandingMenu.autoRetractDelay = defaultRetractDelay;
        }

        public void ReplayFastSpeed()
        {
            AudioManager.instance.PauseAudio(false);
            Time.timeScale = 3;
            expandingMenu.autoRetractDelay = defaultRetractDelay;
        }

        /// <summary>
        /// GameCoordinator.instance must be a ReplayGameCoordinator; any other type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public void ChangeViewpointPlayer()
        {
            ((ReplayGameCoordinator)GameCoordinator.instance).ChangeViewpointPlayer();
        }

        public void Update()
        {
            // Escape only exits while the controls are active. GetKeyDown is true only on the press
            // frame, so ExitReplay runs once per press.
            if (uiDisabler.activeInHierarchy && Input.GetKeyDown(KeyCode.Escape))
            {
                ExitReplay();
            }
        }
    }
}
