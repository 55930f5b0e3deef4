/*
 * Shows and hides a trainer control panel through one GameObject and handles the Escape key while
 * that panel is active. Awake registers the component as the static instance and hides the panel,
 * so Escape does nothing until ActivateTrainerControls runs. When the exit menu's retract state is
 * Delaying, Escape fades to black if a transition UI exists and leaves the battle; when it is
 * Begin, Escape toggles the exit menu.
 */
using UnityEngine;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class TrainerControlUI : MonoBehaviour
    {
        public static TrainerControlUI instance;

        public GameObject uiDisabler;

        public ExpandingMenuUI exitMenuExpander;

        private void Awake()
        {
            instance = this;
            uiDisabler.SetActive(false);
        }

        public void ActivateTrainerControls()
        {
            uiDisabler.SetActive(true);
        }

        public void DisableTrainerControls()
        {
            uiDisabler.SetActive(false);
        }

        public void ExitTrainer()
        {
            if (BattleTransitionUI.instance != null)
            {
                BattleTransitionUI.instance.FadeToBlack();
            }
            GameCoordinator.instance.LeaveBattle();
        }

        public void Update()
        {
            // GetKeyDown fires once per press of Escape.
            if (uiDisabler.activeInHierarchy && Input.GetKeyDown(KeyCode.Escape))
            {
                // Any other retract state ignores the press, so Escape during the menu's other
                // animation states has no effect.
                if (exitMenuExpander.retractState == ExpandingMenuUI.AnimState.Delaying)
                {
                    ExitTrainer();
                }
                else if (exitMenuExpander.retractState == ExpandingMenuUI.AnimState.Begin)
                {
                    exitMenuExpander.ToggleDisplay();
                }
            }
        }
    }
}
