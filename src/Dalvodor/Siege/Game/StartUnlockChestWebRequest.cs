/*
 * Starts unlocking the chest in a slot for the current session and uses TimeoutRetryErrorRestart
 * handling. It replaces the local player with the player the server returns. When a tutorial UI
 * exists, it advances the chest-unlocking step of both metagame tutorials.
 */
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	public class StartUnlockChestWebRequest : QueuedWebAPIRequest
	{
		public StartUnlockChestWebRequest() : base() {}
		
		public void Send(int chestSlotIndex)
		{
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

 			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/startunlockchest/{1}"
			                                         ,GameMaster.instance.pmc.sessionToken, chestSlotIndex), HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// The response body is a bare Player, not a wrapped payload.
			Player result = JsonConvert.DeserializeObject<Player>(resp.DataAsText);

			GameMaster.instance.pmc.RefreshRemotePlayer(result, true);

            // Both metagame tutorials receive the event. The null check skips this when no
            // tutorial UI instance exists.
            if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestUnlocking);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestUnlocking);
            }
        }
	}
}
