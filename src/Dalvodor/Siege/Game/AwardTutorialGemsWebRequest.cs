/*
 * Requests the tutorial gem award and reads a TutorialGemsPayload reply. On success, if a tutorial
 * UI exists, it fires the gem tutorial event and, when the shop UI is also up, animates the header
 * gem counter. The payload's player is applied afterwards whether or not Succeeded is set.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /*
    * AwardTutorialGems
    */
    public class AwardTutorialGemsWebRequest : QueuedWebAPIRequest
    {
        public AwardTutorialGemsWebRequest() : base()
        { }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(WebAPIRequest.serverPaths.APIUrl + "player/{0}/awardtutorialgems/", GameMaster.instance.pmc.sessionToken),
                BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            TutorialGemsPayload p = JsonConvert.DeserializeObject<TutorialGemsPayload>(resp.DataAsText);
            if (p.Succeeded)
            {
                if (TutorialUI.instance != null)
                {
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ReceivedTutorialGems);
                    // ensure shop is initialized
                    if (ShopUI.instance != null)
                    {
                        // The animation uses the awarded amount, the player's current gem total
                        // and the position of the first gem shop item's image, so gemUIItems needs
                        // at least one entry.
                        HeaderStatAnimationUI.instance.AnimateGemAmount(p.GemsAmount, GameMaster.instance.pmc.player.PlayerProgress.Gems, ShopUI.instance.gemUIItems[0].gemImage.rectTransform.position);
                    }
                }

            }

            // Placed after the success branch, so the local player is replaced even when Succeeded
            // is false.
            GameMaster.instance.pmc.RefreshRemotePlayer(p.Player, false);
        }
    }
}
