/*
 * Asks the server to award the first or second tutorial chest. It then refreshes the local player
 * from the player JSON in the reply and, when a tutorial UI exists, fires the tutorial event that
 * matches that chest. Send stores the chest number in a field because the callback receives only
 * the HTTP request and response.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Given a tutorial chest number, asks the server to award a tutorial chest if the player
    /// qualifies.
    /// </summary>
    public class AwardTutorialChestWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Set by Send just before the request is created and read by onRequestFinished to pick the
        /// tutorial event. It stays at its previous value if Send rejects the number.
        /// </summary>
        private int chestNum;

        public AwardTutorialChestWebRequest() : base()
        { }

        public void Send(int tutorialChestNumber)
        {
            string str = "player/{0}/";
            // Only 1 and 2 map to endpoints. Any other number logs an error and returns before a
            // request is created, so no callback ever runs for it.
            switch (tutorialChestNumber)
            {
                case 1:
                    str += "tutorialonechest/";
                    break;
                case 2:
                    str += "tutorialtwochest/";
                    break;
                default:
                    Debug.LogError("Invalid tutorial chest number given: " + tutorialChestNumber);
                    return;
            }

            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            chestNum = tutorialChestNumber;
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + str, GameMaster.instance.pmc.sessionToken), BestHTTP.HTTPMethods.Get, onRequestFinished,
                5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            // The reply body is parsed as a full Player record, which is applied without checking
            // the chest outcome.
            Player p = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(p, false);

            // Without an active TutorialUI the player is still refreshed, but no tutorial event
            // fires.
            if (TutorialUI.instance != null)
            {
                switch (chestNum)
                {
                    case 1:
                        TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ReceiveFirstTutorialChest);
                        break;
                    case 2:
                        TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ReceiveSecondTutorialChest);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
