/*
 * Opens a popup through its PopupHandler and, from the store button, moves the main menu to the
 * gem shop and closes both this popup and the coins-for-gems popup. ShowPopup must run first so
 * the stored coordinator is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dalvodor.Siege.Game {
	public class NotEnoughGemsPopup : MonoBehaviour {
        public static NotEnoughGemsPopup instance;
        public PopupHandler disabler;
        private PlayerModelCoordinator pmc;

        private void Awake()
        {
            instance = this;
        }

        public void ShowPopup(PlayerModelCoordinator coordinator)
        {
            pmc = coordinator;
            disabler.Show();
        }

        public void VisitStoreButtonclick()
        {
            pmc.mainMenu.GotoGemShop();
            PurchaseCoinsForGemsPopup.instance.CloseWindow();
            CloseWindow();
        }

        public void CloseWindow()
        {
            disabler.Hide();
        }
    }
}
