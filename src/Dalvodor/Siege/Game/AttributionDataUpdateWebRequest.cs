/*
 * Posts a player's attribution data and the platform name to the server. The reply then updates
 * two shared GameMaster flags: whether an attribution update is running, and whether the local
 * data still differs from the server's copy.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Send updated attribution data for a player to the server.
    /// </summary>
    public class AttributionDataUpdateWebRequest : QueuedWebAPIRequest
    {
        public AttributionDataUpdateWebRequest() : base()
        { }

        /// <summary>
        /// Send data updates
        /// </summary>
        /// <param name="data"></param>
        public void Send(AttributionData data)
        {
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + "player/{0}/attributiondataupdate", GameMaster.instance.pmc.sessionToken),
                BestHTTP.HTTPMethods.Post, onRequestFinished, 5, 20);
            // The two post fields are added only when GameMaster.AttributionData is set, not based
            // on the data argument. Otherwise the request goes out with no post data.
            if (GameMaster.AttributionData != null)
            {
                AddPostData(request, "attributionData", JsonConvert.SerializeObject(data));
                AddPostData(request, "platform", GameMaster.GetPlatform());
            }
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            GameMaster.AttributionDataUpdateInProgress = false;
            // AttributionDataChanged is cleared only when the body is exactly "SUCCESS". Any other
            // reply leaves it set, while the in-progress flag is reset every time.
            if (resp.DataAsText == "SUCCESS")
            {
                GameMaster.AttributionDataChanged = false;
            }
        } 
    }
}
