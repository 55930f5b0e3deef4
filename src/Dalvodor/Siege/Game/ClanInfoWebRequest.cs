using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	public class ClanInfoWebRequest : WebAPIRequest
	{
		private Action<ClanInfoPayload> callback;

		public ClanInfoWebRequest() : base() {}
		
		public void Send(string clanID, Action<ClanInfoPayload> finishAction)
		{
			// Stored per instance; the callback gets the deserialized payload without a check.
			callback = finishAction;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "clans/getclaninfo/{0}" ,clanID),
                                       HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			ClanInfoPayload info = JsonConvert.DeserializeObject<ClanInfoPayload>(resp.DataAsText);
			
			callback(info);
		}
	}
}
