/*
 * Fetches a clan's info by ID and hands the deserialized payload to a callback supplied by the
 * caller. A missing or unsuccessful response passes null instead, so callers must handle null.
 */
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
			// Stored per instance; the callback gets the deserialized payload, or null on failure.
			callback = finishAction;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "clans/getclaninfo/{0}" ,clanID),
                                       HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// A null response and a non-success status both come here. The callback still fires
			// once, so anything waiting on it is told.
			if (resp == null || !resp.IsSuccess)
			{
				callback(null);
				return;
			}
			// The body is parsed only after a successful status.
			ClanInfoPayload info = JsonConvert.DeserializeObject<ClanInfoPayload>(resp.DataAsText);
			
			callback(info);
		}
	}
}
