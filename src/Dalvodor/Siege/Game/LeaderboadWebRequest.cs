/*
 * Loads one leaderboard view and filter and delivers the parsed array to the leaderboard UI. The
 * Friends view takes a separate POST path that sends the friend ID list. Other views build a GET
 * URL from the numeric view, the numeric filter and a location segment. The view is kept on the
 * instance so the shared callback can route the result to the friends handler or the general
 * handler.
 */
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class LeaderboadWebRequest : WebAPIRequest
	{
		private LeaderboardView lbView;
		private LeaderboardFilter lbFilter;

		public LeaderboadWebRequest() : base() {}
		
		public void Send(LeaderboardView view, LeaderboardFilter filter, Player p)
		{
			// Stored before the Friends branch so that onRequestFinished can tell which handler to
			// call.
			lbView = view;
			lbFilter = filter;

			if(view == LeaderboardView.Friends)
			{
				SendFriendLB();
				return;
			}
			
			// The URL ends in a slash and always gets one location segment. For example, if the
			// view casts to 2, the filter to 1, and the filter is Country with CountryCode "DE",
			// the path ends in leaderboards/2/1/DE.
			string url = string.Format(serverPaths.APIUrl + "leaderboards/{0}/{1}/", (int)lbView, (int)lbFilter);
			switch(filter)
			{
			case LeaderboardFilter.Country:
				if(string.IsNullOrEmpty(p.Info.CountryCode))
				{
					// The literal "null" fills the segment when the code is missing or empty, so
					// the path keeps the same shape.
					url += "null";
				}
				else
				{
					url += p.Info.CountryCode;
				}
				break;
			case LeaderboardFilter.Regional:
				if(string.IsNullOrEmpty(p.Info.ContinentCode))
				{
					url += "null";
				}
				else
				{
					url += p.Info.ContinentCode;
				}
				break;
			default:
				// Filters other than Country and Regional send no location.
				url += "null";
				break;
			}
			
			request = CreateNewRequest(url, HTTPMethods.Get, onRequestFinished, 5d, 20d );
			
			SendRequest();
		}

		public void SendFriendLB()
		{
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "leaderboards/friends/{0}"
                                                     ,GameMaster.instance.pmc.sessionToken), HTTPMethods.Post, onRequestFinished,
                                       5d, 20d );
			
			// Friend IDs are posted as one JSON-serialized array under the "friends" key.
			AddPostData(request, "friends", JsonConvert.SerializeObject(SocialManager.instance.GetFriendIDs()));
			
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			if(string.IsNullOrEmpty(resp.DataAsText))
			{
				return;
			}
			
			var result = JArray.Parse(resp.DataAsText);

			if(lbView == LeaderboardView.Friends)
			{
				LeaderboardUI.instance.GotFriendLeaderboardData(result);
			}
			else
			{
				LeaderboardUI.instance.GotLeaderboardData(result, lbView);
			}
		}
	}
}
