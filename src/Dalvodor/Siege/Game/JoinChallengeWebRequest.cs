/*
 * Joins a challenge by ID for the current session and acts on the server's verdict. On success,
 * the returned player replaces the local model. On failure, the error code either opens the gem
 * shortfall popup or serves as a localization key for a generic info popup.
 */
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
	public class JoinChallengeWebRequest : QueuedWebAPIRequest
	{
		public JoinChallengeWebRequest() : base() {}
		
		public void Send(string challengeId)
		{
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/joinchallenge/{1}", GameMaster.instance.pmc.sessionToken, challengeId)
                                       ,HTTPMethods.Get, onRequestFinished,
										5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			JoinChallengePayload payload = JsonConvert.DeserializeObject<JoinChallengePayload>(resp.DataAsText);
			
			if (payload.Succeeded)
			{
				GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, true);
			}
			else
			{
				// "NotEnoughGems" gets its own popup. Every other ErrorMessage is looked up as a
				// localization key, so each server error code needs a matching entry.
				if (payload.ErrorMessage == "NotEnoughGems")
				{
					NotEnoughGemsPopup.instance.ShowPopup(GameMaster.instance.pmc);
				}
				else
				{
					InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get(payload.ErrorMessage), ScriptLocalization.Get("GenericProblemHeader"));
				}
			}
		}
	}
}
