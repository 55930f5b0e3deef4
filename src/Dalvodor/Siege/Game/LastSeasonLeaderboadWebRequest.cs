/*
 * Fetches last season's leaderboard as a JSON array and hands it to the leaderboard UI.
 */
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class LastSeasonLeaderboadWebRequest : WebAPIRequest
	{
		public LastSeasonLeaderboadWebRequest() : base() {}
		
		public void Send()
		{
			string url = string.Format(serverPaths.APIUrl + "leaderboards/lastseason");
			request = CreateNewRequest(url, HTTPMethods.Get, onRequestFinished, 5d, 20d );
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// An empty body returns quietly, and the UI gets no call at all.
			if(string.IsNullOrEmpty(resp.DataAsText))
			{
				return;
			}
			
			// JArray.Parse expects the body to be a JSON array at its top level.
			var result = JArray.Parse(resp.DataAsText);

			LeaderboardUI.instance.GotLastSeasonData(result);
		}
	}
}
