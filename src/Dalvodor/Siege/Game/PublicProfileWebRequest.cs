/*
 * Fetches a player's public profile by ID and passes the deserialized profile to the caller's
 * callback. Each instance holds a single callback.
 */
using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	public class PublicProfileWebRequest : WebAPIRequest
	{
        private Action<PlayerProfile> callback;

        public PublicProfileWebRequest() : base() {}
		
		public void Send(string playerProfileID, Action<PlayerProfile> finishAction)
		{
            callback = finishAction;

            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "playerpublicprofile/{0}" ,playerProfileID), HTTPMethods.Get, onRequestFinished,
                                       5d, 20d );
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// The body is parsed as it stands and handed straight to the callback.
			PlayerProfile profile = JsonConvert.DeserializeObject<PlayerProfile>(resp.DataAsText);

            callback(profile);
        }
	}
}
