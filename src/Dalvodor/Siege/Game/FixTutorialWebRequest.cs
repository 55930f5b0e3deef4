using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Given a tutorial number and the number of completed actions in the tutorial, asks the server
    /// to fix the player's tutorial state, then restarts the game.
    /// </summary>
    public class FixTutorialWebRequest : QueuedWebAPIRequest
    {
        public FixTutorialWebRequest() : base()
        { }

        /// <summary>
        /// Uses the same URL shape as the settutorial request, but with fixtutorial.
        /// </summary>
        public void Send(Tutorial currentTutorial, int completedActions)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(
            WebAPIRequest.serverPaths.APIUrl + "player/{0}/fixtutorial/{1}/{2}",
            GameMaster.instance.pmc.sessionToken,
            (int)currentTutorial,
            completedActions
            ), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            // The response body is never read. Any finished request leads to a restart attempt.
            GameMaster.instance.TryARestart();
        }
    }
}
