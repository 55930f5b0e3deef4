/*
 * Asks the server to check the player's challenges. If the game master still exists and the reply
 * has a body, it replaces the local player with the returned one by calling RefreshRemotePlayer
 * with true.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    public class CheckChallengesWebRequest : QueuedWebAPIRequest
    {
        public CheckChallengesWebRequest() : base()
        { }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + "player/{0}/checkchallenges", GameMaster.instance.pmc.sessionToken),
                 BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            // A null or empty body skips the refresh entirely, leaving the local player untouched.
            if (GameMaster.instance != null && !string.IsNullOrEmpty(resp.DataAsText))
            {
                Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
                GameMaster.instance.pmc.RefreshRemotePlayer(player, true);
            }
        }
    }
}
