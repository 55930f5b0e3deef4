/*
 * Asks the server to process the player's pending action queue, then applies the updated player.
 * Send records the current level so the callback can detect a level change. The callback also
 * checks whether any processed action granted donation XP, and stores the old experience before
 * the refresh so the clan hub can animate the gain. It can re-enable the donate buttons and then
 * reschedules notifications.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using BestHTTP;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	public class ProcessActionQueueWebRequest : QueuedWebAPIRequest
	{
        /// <summary>
        /// Snapshot taken from the local model in Send, before the server changes anything.
        /// </summary>
        private int previousLevel;
        /// <summary>
        /// Copied from the Send argument, so the default false leaves the donate buttons alone.
        /// </summary>
        private bool refreshDonateButtons;

		public ProcessActionQueueWebRequest() : base() {}
		
		public void Send(bool refreshDonateButtons = false)
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            this.refreshDonateButtons = refreshDonateButtons;
            previousLevel = pmc.player.PlayerProgress.Level;
			
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/processactionqueue",
                                                     GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished,
                                       5d, 20d );
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			ProcessActionQueuePayload actionResult = JsonConvert.DeserializeObject<ProcessActionQueuePayload>(resp.DataAsText);

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            bool donationRewardGranted = false;

            if (pmc.mainMenu != null)
            {
                if(actionResult.ProcessedActions != null && actionResult.ProcessedActions.Count > 0)
                {
                    // Stops at the first action with a nonzero donationXPReward, since one is
                    // enough to trigger the animation.
                    foreach(ProcessedAction action in actionResult.ProcessedActions)
                    {
                        if(action.donationXPReward != 0)
                        {
                            donationRewardGranted = true;
                            break;
                        }
                    }
                }

                // Any difference counts. For example, previousLevel 5 and returned level 6 set
                // levelUpPending.
                if(actionResult.Player.PlayerProgress.Level != this.previousLevel)
                {
                    pmc.mainMenu.levelUpPending = true;
                }

                if(donationRewardGranted)
                {
                    // Captured before RefreshRemotePlayer overwrites pmc.player, so prevXP keeps
                    // the old experience for the animation.
                    pmc.mainMenu.prevXP = pmc.player.PlayerProgress.Experience;
                }
            }
			
			// Called with one argument here, whereas the chest and card requests in this document
			// pass true as a second argument.
			pmc.RefreshRemotePlayer(actionResult.Player);

            // donationRewardGranted can only be true when mainMenu was non-null at the earlier
            // check.
            if(donationRewardGranted)
            {
                pmc.mainMenu.clanScreen.clanHub.AnimateDonationRewards(actionResult.ProcessedActions);
            }

            // The buttons are re-enabled only when the caller asked for it in Send.
            if(pmc.mainMenu != null && this.refreshDonateButtons)
            {
                GameMaster.instance.pmc.mainMenu.clanScreen.clanHub.SetDonateButtonInteractability(true);
            }

            NotificationManager.instance.SchedulePlayerNotifications(pmc.player);
        }
	}
}
