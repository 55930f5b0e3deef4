/*
 * Creates the main menu, gameplay and tutorial UI prefabs on first request and keeps each instance
 * in the matching instantiated field, so later calls reuse it instead of creating a copy. Each new
 * instance is parented under this object, and each factory returns the matching component from the
 * instance. The main menu factory passes the coordinator and gameCamera to the menu's IGameUI on
 * every call, and the tutorial factory registers the coordinator when one is given.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class UIFactory: MonoBehaviour {
		public Camera gameCamera;
		public GameObject mainMenuUI;
        public GameObject gameplayUI;
        public GameObject tutorialUI;

        public SiegeCameraControl[] siegeCameraControl;
		public GameObject instantiatedMainMenuUI;
        public GameObject instantiatedGameplayUI;
        public GameObject instantiatedTutorialUI;

        /* Instantiates the game ui for the currently selected game board.
		 */
        public GameplayUI FactoryGameUI()
        {
            // Unity's overloaded == also treats a destroyed object as null, so a UI destroyed
            // elsewhere is created again here.
            if (null == instantiatedGameplayUI)
            {
                instantiatedGameplayUI = (GameObject)Instantiate(gameplayUI);
                // Passing false keeps the prefab's local position, rotation and scale under the
                // new parent.
                instantiatedGameplayUI.transform.SetParent(transform, false);
            }
            GameObject obj = instantiatedGameplayUI;
            return obj.GetComponent<GameplayUI>();
        }

        public MainMenuUI FactoryMainMenuUI( PlayerModelCoordinator coordinator )
		{
            // Create the main menu UI
			if( null == instantiatedMainMenuUI )
			{
				instantiatedMainMenuUI = (GameObject)Instantiate(mainMenuUI);
                instantiatedMainMenuUI.transform.SetParent(transform, false);
			}
			
			IGameUI uiInterface = instantiatedMainMenuUI.GetComponent (typeof(IGameUI)) as IGameUI;
            // This runs on every call, including calls that reuse an existing menu.
            uiInterface.InitializeMenuUI(coordinator, gameCamera);
			
			GameObject obj = instantiatedMainMenuUI;
			return obj.GetComponent<MainMenuUI>();
		}

        public TutorialUI FactoryTutorialUI(PlayerModelCoordinator coordinator)
        {
            // Create the tutorial UI
            if (null == instantiatedTutorialUI)
            {
                instantiatedTutorialUI = (GameObject)Instantiate(tutorialUI);
                instantiatedTutorialUI.transform.SetParent(transform, false);
            }

            TutorialUI tutorialUIComponent = instantiatedTutorialUI.GetComponent(typeof(TutorialUI)) as TutorialUI;
            // With a null coordinator the tutorial is still created or reused and returned, just
            // without a registration.
            if( coordinator != null )
            {
                tutorialUIComponent.RegisterPlayerModelCoordinator(coordinator);
            }

            GameObject obj = instantiatedTutorialUI;
            return obj.GetComponent<TutorialUI>();
        }

    }

} // namespace::Dalvodor.Siege
