/*
 * Claims the reward for a finished match and applies it across the game. The response first goes
 * to the battle coordinator, when one is active. It can then trigger a friendly-battle replay send
 * between clanmates, clears the friendly-battle flag, marks a pending tier animation, refreshes
 * the player and reports achievements. Send stores the match GUID and profiles because the
 * callback needs them.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using BestHTTP;

namespace Dalvodor.Siege.Game
{
	public enum MatchOutcome
	{
		/// <summary>
		/// None is the first member, so it is the default value of any MatchOutcome field.
		/// </summary>
		None,
		Victory,
		Defeat,
		Draw
	}
	
	public class MatchRewardWebRequest : WebAPIRequest
	{
        /// <summary>
        /// Copied in Send and used only for the friendly replay call in the callback.
        /// </summary>
        private string mGUID = string.Empty;
        private PlayerProfile[] playerProfiles;

		public MatchRewardWebRequest() : base() {}
		
		public void Send(string matchBracket, string matchGUID, PlayerProfile[] playerProfiles)
		{
            this.mGUID = matchGUID;
            this.playerProfiles = playerProfiles;
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/getmatchreward/{1}/{2}", GameMaster.instance.pmc.sessionToken, matchBracket, matchGUID)
                                       ,HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			PlayerBattleRewardPayload result = JsonConvert.DeserializeObject<PlayerBattleRewardPayload>(resp.DataAsText);

			// The as-cast gives null when the current coordinator is some other kind, and the
			// battle-specific handling is then skipped.
			BattleRelayGameCoordinator battleGC = GameCoordinator.instance as BattleRelayGameCoordinator;
			if(battleGC != null)
			{
				// Only a client-side win in a non-friendly, non-challenge battle that got 0
				// victory points sends a trace. The trace records the mismatch and leaves the
				// result untouched.
				if(battleGC.ClientWonBattle() && result.VictoryPoints == 0 && !GameMaster.instance.inFriendlyBattle && !GameMaster.instance.latestBattleRequestIsChallenge)
				{
                    new WebTraceMessage().Send("Client: Empty Match Rewards", "Client thought they won but got 0 victory points.");
				}

				battleGC.BattleResultsFromServer(result);
			}

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            // Needs at least two profiles and a clan, and both of the first two ClanIDs must equal
            // the local clan id. A friendly between two members of the same clan qualifies, while
            // one against an outsider does not.
            if (GameMaster.instance.inFriendlyBattle && playerProfiles != null && playerProfiles.Length > 1 && pmc.playerClan != null && playerProfiles[0].ClanID == pmc.playerClan.id && playerProfiles[1].ClanID == pmc.playerClan.id)
            {
                pmc.SendFriendlyBattleReplay(mGUID, playerProfiles);
            }

            // Reset after the replay check, so that check still sees the flag from this battle.
            GameMaster.instance.inFriendlyBattle = false;

			if (result.TierChanged)
			{
				TierUI.tierChangeAnimationPending = true;
				// Read before RefreshRemotePlayer replaces the player, so it holds the tier from
				// before this reward.
				TierUI.PreviousTier = pmc.player.PlayerProgress.Tier;
			}

			pmc.RefreshRemotePlayer(result.Player, true);
			
			pmc.ReportAchievements(result.achievementPayloads);
		}
	}
}
