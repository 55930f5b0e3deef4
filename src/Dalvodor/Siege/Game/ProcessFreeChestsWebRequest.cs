/*
 * Asks the server to process the player's free chests. It then replaces the local player with the
 * returned Player, passing true to RefreshRemotePlayer.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    public class ProcessFreeChestsWebRequest : QueuedWebAPIRequest
    {
        public ProcessFreeChestsWebRequest() : base()
        { }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + "player/{0}/processfreechests", GameMaster.instance.pmc.sessionToken),
                 BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            // Only a missing game master skips the refresh; otherwise the body is always parsed.
            if (GameMaster.instance != null)
            {
                Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
                GameMaster.instance.pmc.RefreshRemotePlayer(player, true);
            }
        }
    }
}
