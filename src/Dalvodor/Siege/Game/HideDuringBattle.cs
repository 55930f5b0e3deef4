/*
 * Turns disablerObject on and off from GameMaster's menu-scene events: active when the menu scene
 * activates, inactive when it deactivates. Awake subscribes to both events and OnDestroy removes
 * both subscriptions.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class HideDuringBattle : MonoBehaviour
    {
        public GameObject disablerObject;
        private GameMaster savedInstance;

        void Awake()
        {
            // The instance is cached so that OnDestroy unsubscribes from the same object it
            // subscribed to. If no GameMaster exists at Awake, this component never reacts.
            savedInstance = GameMaster.instance;

            if (savedInstance != null)
            {
                savedInstance.menuSceneActivated += OnMenuSceneActivated;
                savedInstance.menuSceneDeactivated += OnMenuSceneDeactivated;
            }
        }

        void OnDestroy()
        {
            if (savedInstance != null)
            {
                savedInstance.menuSceneActivated -= OnMenuSceneActivated;
                savedInstance.menuSceneDeactivated -= OnMenuSceneDeactivated;
            }
        }

        private void OnMenuSceneActivated()
        {
            disablerObject.SetActive(true);
        }

        private void OnMenuSceneDeactivated()
        {
            disablerObject.SetActive(false);
        }
    }
}
