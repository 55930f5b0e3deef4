/*
 * Opens the chest in a given slot, optionally paying gems, and shows the reward. Send prepares the
 * chest popup with the slot's rarity before the request leaves. The callback then fills the popup
 * with the reward, records tracking, refreshes the player, reports achievements, advances both
 * metagame tutorials and reschedules notifications.
 */
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	public class OpenChestWebRequest : QueuedWebAPIRequest
	{
		/// <summary>
		/// Kept from Send so the callback knows whether gem spending should be tracked.
		/// </summary>
		private bool useGems;

		public OpenChestWebRequest() : base() {}
		
		public void Send(int chestSlotIndex, bool spendGems)
		{
			useGems = spendGems;

			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			
			// The rarity comes from the local model, so chestSlotIndex must be a valid index into
			// CurrentChests. The popup opens before the server answers.
			pmc.mainMenu.chestPopupUI.Initialize(pmc.player.PlayerProgress.CurrentChests[chestSlotIndex].Rarity,0);

			// spendGems is formatted into the path as "True" or "False".
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/openchest/{1}/{2}"
			                                         ,pmc.sessionToken, chestSlotIndex, spendGems), HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            ChestOpenPayload result = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);
			ChestReward reward = result.Reward;
			
			WebAPIRequest.OpenChestTracking("Victory", result);

            // Tracked only when gems were requested and the server reports more than zero spent. A
            // gemsSpent of 0 records no purchase.
            if (useGems && result.gemsSpent > 0)
            {
                WebAPIRequest.PurchaseTracking(GameMaster.instance.MetaRuleset.GetChestById(result.ChestId).ChestName + "Chest", "Speedup", result.ChestId, result.gemsSpent, 0, 0, 1);
            }
			
			// The popup receives the returned player before RefreshRemotePlayer applies it to the
			// coordinator.
			pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, result.Player);
			pmc.RefreshRemotePlayer(result.Player, true);
			
			pmc.ReportAchievements(result.achievementPayloads);

            // Both metagame tutorials get the event. The null check skips this when no tutorial UI
            // instance exists.
            if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestOpened);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestOpened);
            }

            NotificationManager.instance.SchedulePlayerNotifications(pmc.player);
        }
	}
}
