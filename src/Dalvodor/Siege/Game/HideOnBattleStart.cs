/*
 * Deactivates disablerObject once the coordinator's simulation is running or complete, then stops
 * checking, so this component never shows the object again.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class HideOnBattleStart : MonoBehaviour
    {
        public GameObject disablerObject;

        /// <summary>
        /// Cleared after the first hide, which makes the check run to completion only once.
        /// </summary>
        bool checkForHide = true;

        // Update is called once per frame
        void Update()
        {
            if (checkForHide && GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null)
            {
                if (GameCoordinator.instance.gameSimulationContext.gameRunning || GameCoordinator.instance.gameSimulationContext.gameComplete)
                {
                    checkForHide = false;
                    disablerObject.SetActive(false);
                }
            }
        }
    }
}
