/*
 * Downloads the battle ruleset for a given version string and passes the deserialized ruleset to
 * the caller's completion action. It uses TimeoutRetryErrorRestart handling. The action receives
 * whatever JsonConvert produces from the body.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;
using BestHTTP;
using Newtonsoft.Json;


namespace Dalvodor.Siege.Game
{
	public class LoadBattleRulesetWebRequest : WebAPIRequest
	{
		Action<BattleRuleset> completedAction;

		public LoadBattleRulesetWebRequest() : base() {}
		
		public void Send(string rulesetVersion, Action<BattleRuleset> loadCompleted)
		{
			// Kept on the instance because the callback has no other way to reach the caller.
			completedAction = loadCompleted;

			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "battlerules/{0}", rulesetVersion)
                                       ,HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			BattleRuleset result = JsonConvert.DeserializeObject<BattleRuleset>(resp.DataAsText);

			completedAction(result);
		}
	}
}
