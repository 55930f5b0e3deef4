/*
 * Shows and hides a popup either by toggling a Canvas or by activating a GameObject, chosen by
 * disableType, and keeps back-button registration and the main menu's scroll lock in step with
 * visibility. Each instance takes an id from a shared counter in Awake and starts hidden.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{

	public class PopupHandler : MonoBehaviour 
	{
		/// <summary>
		/// Shared by all instances; each Awake takes the current value and increments it, so ids
		/// run 0, 1, 2 in Awake order.
		/// </summary>
		public static int handlerCount = 0;

		public Canvas canvasDisabler;
		public BackButtonComponent backButtonHandler;
		public GameObject disabler;
		public UIDisableType disableType;

		private int handlerID;

		public bool IsDisplayed
		{
			get
			{
				if ( disableType == UIDisableType.CanvasDisable && canvasDisabler != null )
					return canvasDisabler.enabled;
				
				if ( disableType == UIDisableType.GameObjectDeactivate )
					return disabler.activeSelf;
				
				// Any other disableType, or CanvasDisable with no canvas assigned, reads as
				// hidden.
				return false;
			}

			set
			{
				if ( disableType == UIDisableType.CanvasDisable && canvasDisabler != null )
					canvasDisabler.enabled = value;
				
				if ( disableType == UIDisableType.GameObjectDeactivate )
					disabler.SetActive(value);
				
				if ( backButtonHandler != null )
				{
					if ( value )
						backButtonHandler.Register();
					else
						backButtonHandler.Unregister();
                }

                if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
                    GameMaster.instance.pmc.mainMenu.SetScrollLock(value, handlerID);
				
			}
		}

        private void Awake( )
        {
            handlerID = handlerCount++;
            Hide();
        }

        private void OnDestroy( )
        {
            IsDisplayed = false;
        }

        public void Show( )
		{
			if ( IsDisplayed == false )
				IsDisplayed = true;
		}

		public void Hide( )
        {
            if (IsDisplayed == true )
				IsDisplayed = false;
		}
	}
}
