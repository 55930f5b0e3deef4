/*
 * Asks the player to confirm spending gems in a popup reached through a static instance set in
 * Awake. ShowPopup stores the cost, coordinator and callback, and colors the cost by current
 * affordability. The use button checks the balance again when pressed. It runs the callback and
 * closes only when there are enough gems; otherwise it opens the not-enough-gems popup.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class PurchaseCoinsForGemsPopup : MonoBehaviour
    {
        public static PurchaseCoinsForGemsPopup instance;

        public PopupHandler disabler;
        public TextMeshProUGUI gemsText;

        public Action callbackAction;

        PlayerModelCoordinator pmc;
        int gemsRequired;

        void Awake()
        {
            instance = this;
        }

        public void ShowPopup(int gems, Action okayAction, PlayerModelCoordinator coordinator)
        {
            gemsRequired = gems;
            pmc = coordinator;
            gemsText.text = gems.ToString("N0");

            callbackAction = okayAction;

            if (pmc.player.PlayerProgress.Gems < gemsRequired)
            {
                gemsText.color = ShopUI.instance.cantAffordColor;

            }

            else
            {
                gemsText.color = ShopUI.instance.canAffordColor;

            }

            disabler.Show();
        }

        public void UseGemsButtonClick()
        {
            if (pmc.player.PlayerProgress.Gems < gemsRequired)
            {
                NotEnoughGemsPopup.instance.ShowPopup(pmc);
            }

            else
            {
                callbackAction();
                CloseWindow();
            }
        }

        /// <summary>
        /// Hides only when the popup is showing, so closing twice is harmless.
        /// </summary>
        public void CloseWindow()
        {
            if (disabler.IsDisplayed)
            {
                disabler.Hide();
            }
        }
    }
}
