/*
 * Asks the server to process the player's champion chests. It replaces the local player with the
 * Player in the reply body, passing true to RefreshRemotePlayer.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    public class ProcessChampionChestsWebRequest : QueuedWebAPIRequest
    {
        public ProcessChampionChestsWebRequest() : base()
        { }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + "player/{0}/processchampionchests", GameMaster.instance.pmc.sessionToken),
                 BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            // Only a missing game master skips the refresh; otherwise the body is always parsed as
            // a Player.
            if (GameMaster.instance != null)
            {
                Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
                GameMaster.instance.pmc.RefreshRemotePlayer(player, true);
            }
        }
    }
}
