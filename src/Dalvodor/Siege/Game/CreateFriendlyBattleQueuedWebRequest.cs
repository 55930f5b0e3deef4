/*
 * Requests a friendly-battle token and hands it, along with the chat message saved at send time,
 * to the player controller. A missing response cancels the friendly battle in the clan hub
 * instead.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /*
     * Create Friendly Battle
     */
    public class CreateFriendlyBattleQueuedWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Kept from Send so the callback, which receives only the request and response, can
        /// forward the message with the token.
        /// </summary>
        private string chatMessage;
        public CreateFriendlyBattleQueuedWebRequest() : base()
        { }

        public void Send(string chatMessage)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            this.chatMessage = chatMessage;
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + "player/{0}/createfriendlybattle", GameMaster.instance.pmc.sessionToken), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            if (GameMaster.instance != null && GameMaster.instance.pmc != null)
            {
                // A null response takes the cancel path below rather than parsing a body. Nothing
                // happens at all if the game master or its controller is gone.
                if (resp != null)
                {
                    BattleTokenPayload p = JsonConvert.DeserializeObject<BattleTokenPayload>(resp.DataAsText);
                    GameMaster.instance.pmc.GotCreateFriendlyBattleToken(p.battleToken, chatMessage);
                }
                else
                {
                    GameMaster.instance.pmc.mainMenu.clanScreen.clanHub.OnFriendlyBattleCancel();
                }
            }
        }
    }
}
