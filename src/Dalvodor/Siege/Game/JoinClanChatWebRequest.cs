/*
 * Requests a clan chat token for the current session, then passes the raw response text and the
 * session token to the player model coordinator.
 */
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;


namespace Dalvodor.Siege.Game
{
	public class JoinClanChatWebRequest : WebAPIRequest
	{
		public JoinClanChatWebRequest() : base() {}
		
		public void Send()
		{
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "clans/getclanchattoken/{0}"
                                                     ,GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished,
                                       5d, 20d );
			
			errorBehavior = WebRequestErrorHandling.ClanChatRetry;
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// The body is passed on as plain text without JSON parsing. The session token is read
			// again when the response arrives.
			GameMaster.instance.pmc.GotClanChatToken(resp.DataAsText, GameMaster.instance.pmc.sessionToken);
		}
	}
}
