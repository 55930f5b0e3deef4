/*
 * Posts an existing battle token to join a friendly battle. On a successful reply it passes the
 * returned token payload to the battle relay coordinator, marks both the game master and the
 * victory reward UI as in a friendly battle, and loads the battle relay scene.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /*
     * Join Friendly Battle
     */
    public class JoinFriendlyBattleQueuedWebRequest : QueuedWebAPIRequest
    {
        public JoinFriendlyBattleQueuedWebRequest() : base()
        { }

        public void Send(string existingBattleToken)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + "player/{0}/joinfriendlybattle", GameMaster.instance.pmc.sessionToken), BestHTTP.HTTPMethods.Post, onRequestFinished, 5, 20);
            AddPostData(request, "token", existingBattleToken);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            // Null or unsuccessful responses do nothing, so no state changes and no scene loads.
            if (GameMaster.instance != null && resp != null && resp.IsSuccess)
            {
                BattleTokenPayload p = JsonConvert.DeserializeObject<BattleTokenPayload>(resp.DataAsText);
                // A body that deserializes to null stops here before any flag is set.
                if (p == null)
                    return;
                BattleRelayGameCoordinator.RelayTokenReceived(p);
                GameMaster.instance.inFriendlyBattle = true;
                GameMaster.instance.pmc.mainMenu.victoryRewardUI.inFriendlyBattle = true;
                GameMaster.instance.LoadBattleRelayScene(false);
            }
        }
    }
}
