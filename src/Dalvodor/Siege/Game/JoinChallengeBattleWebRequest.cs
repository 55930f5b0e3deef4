/*
 * Asks the server to join a challenge battle for the current session and hands a
 * BattleTokenPayload to the caller. The request is queued and uses TimeoutRetryErrorRestart
 * handling. Success passes the deserialized token payload. Failure passes a cancelable payload
 * with an empty token, so in both branches the callback gets a payload.
 */
using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class JoinChallengeBattleWebRequest : QueuedWebAPIRequest
	{
		private Action<BattleTokenPayload> responseAction;
		
		public JoinChallengeBattleWebRequest() : base() {}
		
		public void Send(Action<BattleTokenPayload> GotRelayServerToken)
		{
			responseAction = GotRelayServerToken;
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/joinchallengebattle", GameMaster.instance.pmc.sessionToken)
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
				// An empty battleToken is the failure signal the callback has to check.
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
