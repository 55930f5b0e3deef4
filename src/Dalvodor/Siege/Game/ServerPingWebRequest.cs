/*
 * Pings the server with the build region and the cached challenge rules hash, then applies the
 * reply through GameMaster. Outside a battle, flags in the reply start follow-up requests for free
 * chests, champion chests, store contents, the action queue and challenge rules. During a battle,
 * only GotServerPing runs. Error handling also depends on whether a battle is in progress.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using BestHTTP;

namespace Dalvodor.Siege.Game
{
	public class ServerPingWebRequest : WebAPIRequest
	{
		public ServerPingWebRequest() : base() {}
		
		public void Send()
		{
			// In a battle a failed ping is dropped. Outside one, errors are handled with
			// ErrorRestart.
			if(GameMaster.instance.IsInABattle())
			{
				errorBehavior = WebRequestErrorHandling.FireAndForget;
			}
			else
			{
				errorBehavior = WebRequestErrorHandling.ErrorRestart;
			}
			
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/ping"
			                                         ,GameMaster.instance.pmc.sessionToken), HTTPMethods.Post, onRequestFinished,
                                       5d, 20d);

            AddPostData(request, "buildRegion", "global");
            // "nocache" is sent when no challenges are loaded or their hash is empty.
            AddPostData(request, "challengesHash", GameMaster.instance.CurrentChallenges != null && !string.IsNullOrEmpty(GameMaster.instance.CurrentChallenges.challengeRulesHash) ? GameMaster.instance.CurrentChallenges.challengeRulesHash : "nocache");

            SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			if(resp == null)
			{
				UnityEngine.Debug.Log("Ping response was null!");
				return;
			}
			
			ServerPingPayload result = JsonConvert.DeserializeObject<ServerPingPayload>(resp.DataAsText);
			
			GameMaster.instance.GotServerPing(result);

            // Battle state is checked again on arrival, because it may have changed since Send.
            if (GameMaster.instance.IsInABattle())
            {
                return;
            }

            // Each flag is checked on its own, so one ping can start several follow-up requests.
            if (result.CheckFreeChests)
			{
				new ProcessFreeChestsWebRequest().Send();
			}
			
			if(result.CheckChampionChests)
			{
				new ProcessChampionChestsWebRequest().Send();
			}
			
			if(result.CheckStoreContent)
			{
				new FetchStoreContentsWebRequest().Send();
			}

			if(result.CheckActionQueue)
			{
				new ProcessActionQueueWebRequest().Send();
			}
			
			if(result.CheckChallengeRules)
			{
				new CurrentChallengeRulesWebRequest().Send();
			}

			if (result.CheckChallenges)
			{
				new CurrentChallengeRulesWebRequest().Send();
			}
		}
	}
}
