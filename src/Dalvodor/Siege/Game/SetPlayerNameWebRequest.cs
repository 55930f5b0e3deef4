/*
 * Submits a new display name by POST for the current session and reports the outcome to the
 * coordinator. On success it passes the returned player and its display name. On failure it passes
 * the server's error code.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using BestHTTP;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	public class SetPlayerNameWebRequest : QueuedWebAPIRequest
	{
		public SetPlayerNameWebRequest() : base() {}
		
		public void Send(string newName)
		{
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/setnamev2",
			                                         GameMaster.instance.pmc.sessionToken), HTTPMethods.Post, onRequestFinished,
                                       5d, 20d);

			AddPostData(request, "newName", newName);

			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			SetNamePayload result = JsonConvert.DeserializeObject<SetNamePayload>(resp.DataAsText);

		    if (result.Succeeded)
		    {
		        // The name comes from the server's returned player, not from the newName that was
		        // sent.
		        GameMaster.instance.pmc.PlayerNameUpdated(result.Player, result.Player.DisplayName);
		    }
		    else
		    {
		        // The coordinator receives only the errorCode, and the local player is not
		        // refreshed on this path.
		        GameMaster.instance.pmc.PlayerNameRejected(result.errorCode);
		    }
		}
	}
}
