/*
 * Loads the profiles of both battle players into the simulation context. FetchBattlePlayerProfiles
 * starts two separate requests, one for each player slot. Each instance remembers its slot, so its
 * response lands in the matching entry of playerProfiles. Nothing here sets an order between the
 * two responses.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using BestHTTP;

namespace Dalvodor.Siege.Game
{
	public class BattleProfileWebRequest : WebAPIRequest
	{
		/// <summary>
		/// Set in Send and read in the callback, so one instance serves exactly one slot.
		/// </summary>
		private int playerIndex;

		public BattleProfileWebRequest() : base() {}

		public static void FetchBattlePlayerProfiles()
		{
			new BattleProfileWebRequest().Send(0);
			new BattleProfileWebRequest().Send(1);
		}

		public void Send(int index)
		{
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

			// One index picks both the ID to fetch and the slot written back. For example, Send(1)
			// fetches playerIds[1] and later fills playerProfiles[1].
			string profileIDToGet = GameCoordinator.instance.playerIds[index];
			playerIndex = index;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "getbattleprofile/{0}", profileIDToGet)
                                       ,HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			PlayerProfile result = JsonConvert.DeserializeObject<PlayerProfile>(resp.DataAsText);

			GameCoordinator.instance.gameSimulationContext.playerProfiles[playerIndex] = result;

		}
	}
}
