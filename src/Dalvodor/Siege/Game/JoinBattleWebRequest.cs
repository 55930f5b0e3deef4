/*
 * Asks the server to join a battle for the current session and passes the result to the caller as
 * a BattleTokenPayload. The request goes through the queued base class with
 * TimeoutRetryErrorRestart handling. A failed response becomes a payload with an empty token
 * marked cancelable, so in both branches the callback gets a non-null payload.
 */
using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class JoinBattleWebRequest : QueuedWebAPIRequest
	{
		private Action<BattleTokenPayload> responseAction;
		
		public JoinBattleWebRequest() : base() {}
		
		public void Send(Action<BattleTokenPayload> GotRelayServerToken)
		{
			responseAction = GotRelayServerToken;
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/joinbattle", GameMaster.instance.pmc.sessionToken)
                                       ,HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
            if (resp.IsSuccess)
            {
                BattleTokenPayload payload = JsonConvert.DeserializeObject<BattleTokenPayload>(resp.DataAsText);

                responseAction(payload);
            }
            else
            {
                // Failure is reported inside the payload, not as null. An empty battleToken marks
                // it, and isCancelable is true.
                BattleTokenPayload payload = new BattleTokenPayload
                {
                    battleToken = string.Empty,
                    isCancelable = true
                };

                responseAction(payload);
            }
		}
	}
}
