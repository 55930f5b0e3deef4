/*
 * Puts a new card into a deck position for the current session, applies the returned player, and
 * notifies both metagame tutorials. The URL path carries the deck index, the card type and new
 * card ID as integers, and the position index.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using BestHTTP;

namespace Dalvodor.Siege.Game
{
	public class SwapCardWebRequest : QueuedWebAPIRequest
	{
		public SwapCardWebRequest() : base() {}
		
		public void Send(int deckIndex, CardType cardType, CardId newCardId, int index)
		{
            // TimeoutRetryErrorRestart is set only while a tutorial is active. Otherwise
            // errorBehavior keeps its prior value.
            if(TutorialUI.activeTutorial != Tutorial.None)
            {
                errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            }

            // For example, deck 0, a card type that casts to 2, a card ID that casts to 15 and
            // index 3 give swapcard/0/2/15/3.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/swapcard/{1}/{2}/{3}/{4}"
			                                         ,GameMaster.instance.pmc.sessionToken, deckIndex, (int)cardType, (int)newCardId, index), HTTPMethods.Get, onRequestFinished,
                                       5d, 20d);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			Player result = JsonConvert.DeserializeObject<Player>(resp.DataAsText);

			GameMaster.instance.pmc.RefreshRemotePlayer(result, true);

            // Both tutorials receive CardSwapped. The null check skips this when no tutorial UI
            // instance exists.
            if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.CardSwapped);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.CardSwapped);
            }
        }
	}
}
