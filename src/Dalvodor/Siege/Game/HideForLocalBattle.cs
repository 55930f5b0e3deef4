/*
 * Each frame, keeps disablerObject inactive while a GameCoordinator with a simulation context
 * exists, and active otherwise.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class HideForLocalBattle : MonoBehaviour
    {
        public GameObject disablerObject;

        void Update()
        {
            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null)
            {
                disablerObject.SetActive(false);
            }
            else
            {
                disablerObject.SetActive(true);
            }
        }
    }
}
