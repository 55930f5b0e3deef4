using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    // Manages all other clan UI functionality and display
    public class ClanUI : MonoBehaviour
    {
        /// <summary>
        /// Parent for the instantiated panels is this object's transform; the canvas field is not
        /// used by the code shown here.
        /// </summary>
        public Canvas canvas;

        // Prefabs
        public GameObject headerPrefab;
        public LockedClanLabel lockedScreenPrefab;
        public ClanHubUI clanHubPrefab;
        public BrowseClansUI browseClansPrefab;
        public ClanInfoUI clanInfoPrefab;
        public ClanCreationOptionsUI clanCreationPrefab;
        public ClanCreationOptionsUI clanOptionsPrefab;
        public GameObject friendlyBattlePrefab;
        public DonationSelectionUI cardRequestPrefab;
        public ListSelectionUI languageSelectionPrefab;

        // Tab animation
        public float tabPunchScale;
        public float tabPunchDuration;
        public int tabPunchVibrato;
        public float tabPunchElasticity;
        // Used for reference within ClanUI class
        public GameObject header { get; set; }
        public LockedClanLabel lockedScreen { get; set; }
        public ClanHubUI clanHub { get; set; }
        public BrowseClansUI clanBrowser { get; set; }
        public ClanInfoUI clanInfo { get; set; }
        public ClanCreationOptionsUI clanCreation { get; set; }
        public ClanCreationOptionsUI clanOptions { get; set; }
        public GameObject friendlyBattleUI { get; set; }
        public DonationSelectionUI donationSelectionUI { get; set; }
        public ListSelectionUI selectionUI { get; set; }
        public enum ClanMenuTab { ClanHub, ClanBrowserRight, ClanBrowserLeft, ClanInfo, ClanCreation, ClanOptions }
        private PlayerModelCoordinator pmc;

        /// <summary>
        /// Safe to call more than once: each panel is created only while its reference is null, so
        /// a repeat call reuses existing panels and only swaps the coordinator and re-runs the home
        /// screen choice.
        /// </summary>
        public void Initialize(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;

            // Create Header
            if (null == header)
            {
                // The prefab is a GameObject, so Instantiate already returns a GameObject and the
                // cast is a no-op.
                header = Instantiate(headerPrefab, transform) as GameObject;
                // Scale is forced back to one after parenting so every panel starts at unit scale
                // under this transform.
                header.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create Locked Screen
            if (null == lockedScreen)
            {
                lockedScreen = Instantiate(lockedScreenPrefab, transform) as LockedClanLabel;
                lockedScreen.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create ClanHubUI
            if (null == clanHub)
            {
                clanHub = Instantiate(clanHubPrefab, transform) as ClanHubUI;
                clanHub.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create ClanBrowserUI
            if (null == clanBrowser)
            {
                clanBrowser = Instantiate(browseClansPrefab, transform) as BrowseClansUI;
                clanBrowser.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create ClanInfoUI
            if (null == clanInfo)
            {
                clanInfo = Instantiate(clanInfoPrefab, transform) as ClanInfoUI;
                clanInfo.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create ClanCreationUI
            if (null == clanCreation)
            {
                clanCreation = Instantiate(clanCreationPrefab, transform) as ClanCreationOptionsUI;
                clanCreation.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create ClanOptionsUI
            if (null == clanOptions)
            {
                clanOptions = Instantiate(clanOptionsPrefab, transform) as ClanCreationOptionsUI;
                clanOptions.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create FriendlyBattleUI
            if (null == friendlyBattleUI)
            {
                friendlyBattleUI = Instantiate(friendlyBattlePrefab, transform) as GameObject;
                friendlyBattleUI.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create Donation Selection UI
            if (null == donationSelectionUI)
            {
                donationSelectionUI = Instantiate(cardRequestPrefab, transform) as DonationSelectionUI;
                donationSelectionUI.transform.localScale = new Vector3(1, 1, 1);
            }

            // Create Language Selection UI
            if (null == selectionUI)
            {
                selectionUI = Instantiate(languageSelectionPrefab, transform) as ListSelectionUI;
                selectionUI.transform.localScale = new Vector3(1, 1, 1);
            }

            // The hub is handed the donation panel built here, so it must run after that panel
            // exists and before the hub is shown.
            clanHub.donationSelectionUI = donationSelectionUI;

            // Runs last because it reads lockedScreen, clanBrowser, clanHub and clanInfo, which
            // are only guaranteed to exist after the creation steps above.
            ShowHomeScreen();
        }

		/// <summary>
		/// Pressing clan menu will open clan browser if player isn't in clan 
        /// Pressing clan menu will open clan hub if player is in clan
		/// </summary>               
        public void ShowHomeScreen()
        {
            // Before Initialize has set the coordinator there is no player to inspect, so nothing
            // is shown.
            if (null == pmc)
            {
                return;
            }

            Player playerData = pmc.player;

            // Clans unlock at level 2; below that only the locked notice is turned on and the
            // other panels are left as they are.
            if (playerData.PlayerProgress.Level < 2)
            {
                lockedScreen.gameObject.SetActive(true);
            }
            else if (string.IsNullOrEmpty(pmc.player.ClanID))
            {
                // An empty or null clan ID means the player has no clan.
                ShowClanBrowser();
            }
            else
            {
                ShowClanHub();
            }
        }
        
        // Shows the clan browser UI.
        public void ShowClanBrowser()
        {
            // The browser path hides only the info panel and locked notice; the hub, options and
            // creation panels are not hidden here.
            clanInfo.Hide();
            clanBrowser.Show();
            lockedScreen.gameObject.SetActive(false);
        }

		// Shows the Clan Hub UI.
        public void ShowClanHub()
        {
            clanInfo.Hide();
            clanBrowser.Hide();
            clanOptions.Hide();
            clanCreation.Hide();
            lockedScreen.gameObject.SetActive(false);
            // Every other clan panel is closed first, so the hub is the only one left open.
            clanHub.Show();
        }

        // Shows the clan info UI.
        public void ShowClanInfo(ClanInfoPayload clanInfoPayload)
        {
            // Recieved clan info
            ClanEntryUI.outstandingClanInfoRequest = false;

            // Clearing the request flag first lets clan entries send a new info request once this
            // payload has arrived.
            // A failed request gives a null payload: nothing to show.
            if (clanInfoPayload == null) return;
            clanInfo.Show(pmc, clanInfoPayload);
        }

		// Shows the clan options UI.
        public void ShowClanOptions()
        {
            clanOptions.Show(pmc);
        }
		
		// Shows the clan creation UI.
		public void ShowClanCreation()
        {
            clanCreation.Show(pmc);
        }

        // Refreshes the UI for clans.
        public void RefreshUI()
        {
            // The notice refreshes every time, even when it is hidden.
            lockedScreen.RefreshUI();

            // Swaps screens in two cases: a locked player has now reached level 2, or the player
            // has a clan but the hub is not open, for example after an invite is accepted on
            // another device.
            if ((lockedScreen.gameObject.activeInHierarchy && pmc.player.PlayerProgress.Level >= 2) ||
                (!string.IsNullOrEmpty(pmc.player.ClanID) && !clanHub.gameObject.activeInHierarchy)) // The logic here is the player just joined a clan, but is not viewing the clan hub. We need the ->
            {                                                                                        // -> client to swap the UI to the clan hub when an invite is accepted from another device.
                ShowHomeScreen();
                // Chat is connected and old messages fetched only when the player ends up in a
                // clan, not when they leave the locked notice for the browser.
                if (!string.IsNullOrEmpty(pmc.player.ClanID))
                {
                    pmc.ConnectClanChat();
                    pmc.GetOldClanMessages();
                }
            }
        }
    }
}
