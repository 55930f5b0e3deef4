/*
 * Sends the platform and push token for the session and applies the player returned in the reply.
 * A static flag, shared by every instance, keeps at most one such request in flight. The flag is
 * set before sending and cleared either in the callback's finally block or in HandleResponse when
 * no response arrives.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /*
     * Push Token Update
     */
    public class PushTokenUpdateWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Static, so it guards across all instances. While it is true, Send returns without
        /// building a request.
        /// </summary>
        public static bool requestEnRoute = false;
        public PushTokenUpdateWebRequest() : base()
        { }

        public void Send(string platform, string token)
        {
            // don't accidentally send more than one update request if a previous is already waiting
            if (requestEnRoute)
            {
                return;
            }

            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl
                    + "player/{0}/pushtokenupdate/{1}/{2}",
                GameMaster.instance.pmc.sessionToken,
                platform, token
                ), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            // Set before SendRequest, so any Send made before the reply arrives is dropped rather
            // than queued.
            requestEnRoute = true;
            SendRequest();
        }

        protected override bool HandleResponse(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp, BestHTTP.OnRequestFinishedDelegate callback)
        {
            // A timeout never reaches onRequestFinished, so the flag is cleared here for it.
            if (resp == null)
            {
                requestEnRoute = false;
            }
            // The base handler still runs after the flag is reset, whatever the response.
            return base.HandleResponse(req, resp, callback);
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            try
            {
                Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);

                GameMaster.instance.pmc.RefreshRemotePlayer(player, false);
            }
            finally
            {
                // The finally block clears the flag even if parsing or refreshing throws, so a bad
                // reply cannot block later token updates.
                requestEnRoute = false;
            }
        }
    }
}
