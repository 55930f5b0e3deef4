using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Gets the most recent news and displays it in the news section of the menus.
    /// </summary>
    public class GetNewsWebRequest : WebAPIRequest
    {
        public GetNewsWebRequest() : base()
        { }

        public void Send()
        {
            // Unlike the others, this uses the news URL with no session token and is not a queued
            // request.
            request = CreateNewRequest(WebAPIRequest.serverPaths.newsUrl, BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            // An empty or missing body leaves the news section as it was.
            if (string.IsNullOrEmpty(resp.DataAsText))
            {
                return;
            }

            NewsUI.instance.GotTheNews(resp.DataAsText);
        }
    }
}
