using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Given a tutorial number and the number of completed actions in the tutorial, asks the server
    /// to mark the completed actions for that tutorial.
    /// </summary>
    public class UpdateTutorialWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Kept from Send so the response handler can check for the finished-tutorial case.
        /// </summary>
        private Tutorial current;
        private int completed;

        public UpdateTutorialWebRequest() : base()
        { }

        public void Send(Tutorial currentTutorial, int completedActions)
        {
            current = currentTutorial;
            completed = completedActions;

            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // For example, tutorial value 2 with 3 completed actions gives a path ending in
            // "/settutorial/2/3".
            request = CreateNewRequest(string.Format(
                WebAPIRequest.serverPaths.APIUrl + "player/{0}/settutorial/{1}/{2}",
                GameMaster.instance.pmc.sessionToken,
                (int)currentTutorial,
                completedActions
                ), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            TutorialUpdatePayload p = JsonConvert.DeserializeObject<TutorialUpdatePayload>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(p.Player, false);

            // Only the pair None with zero actions calls TutorialFinished. Any other
            // update just refreshes the player.
            if (current == Tutorial.None && completed == 0)
            {
                SocialManager.instance.TutorialFinished();
            }
        }
    }
}
