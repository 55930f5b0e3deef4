/*
 * Fetches the store contents for the current session. The returned player is applied only when the
 * payload reports new store content.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    public class FetchStoreContentsWebRequest : QueuedWebAPIRequest
    {
        public FetchStoreContentsWebRequest() : base()
        { }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // Unlike the player/ endpoints, this URL puts the session token directly after
            // fetchstorecontents/.
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + "fetchstorecontents/{0}", GameMaster.instance.pmc.sessionToken),
                BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            if (GameMaster.instance != null)
            {
                StoreContentsPayload p = JsonConvert.DeserializeObject<StoreContentsPayload>(resp.DataAsText);
                // When NewStoreContent is false, the payload's player is ignored and no refresh
                // happens.
                if (p.NewStoreContent)
                {
                    GameMaster.instance.pmc.RefreshRemotePlayer(p.Player, true);
                }
            }
        }
    }
}
