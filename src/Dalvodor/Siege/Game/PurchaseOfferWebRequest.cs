/*
 * Builds the client's per-endpoint requests to the game API: offer purchases, free, challenge and
 * champion chest opening, device and social-ID linking, clan creation and search, matchmaking
 * cancel, and replay header and battle-log fetches. Each class has the same two-step shape. Send
 * builds a URL from serverPaths.APIUrl, for most endpoints with the session token held by
 * GameMaster.instance.pmc, attaches form fields with AddPostData and calls SendRequest. The
 * callback onRequestFinished then parses the body, mostly with Json.NET, and pushes results into
 * the shared PlayerModelCoordinator and main-menu UI. The callback receives only the request and
 * response, so any per-call context is kept in instance fields, and a second Send on the same
 * instance would overwrite them.
 */
using UnityEngine;
using I2.Loc;
using BestHTTP;
using System.Collections.Generic;
using TiltingPoint;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Buys a special offer on a given track and, on success, plays the gem and gold header
    /// animations before queuing the card and chest rewards in the chest popup.
    /// </summary>
    public class PurchaseOfferWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Kept so the reply handler can name the offer in PurchaseTracking, since the callback
        /// gets no arguments from Send.
        /// </summary>
        string offerId;
        /// <summary>
        /// May be null; every use in the callback is guarded, so purchases started without an offer
        /// UI still complete.
        /// </summary>
        SpecialOfferUI offerSource;
        /// <summary>
        /// Track is needed again in the callback to look up the player's current offer for the IAP
        /// confirmation.
        /// </summary>
        string track;

        public PurchaseOfferWebRequest()
        {
        }

        /// <summary>
        /// The URL carries session token, track and offer as path segments, while the verification
        /// data travels as a form field. With track "daily" and offer "o7" the path ends in
        /// purchaseoffer/{token}/daily/o7.
        /// </summary>
        public void Send(string theTrack, string offer, string verificationData, SpecialOfferUI offerSource)
        {
			track = theTrack;
            offerId = offer;
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            this.offerSource = offerSource;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchaseoffer/{0}/{1}/{2}", GameMaster.instance.pmc.sessionToken, theTrack, offer), HTTPMethods.Post, onRequestFinished, 5, 20);
            AddPostData(request, "verificationData", verificationData);
            SendRequest();
        }

        /// <summary>
        /// Parses the reply into a MegaOfferPayload and settles client state in a fixed order: it
        /// clears the carousel's pending flag, confirms any pending store purchase, runs the
        /// success or error branch, and finally refreshes the player and reports achievements.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            MegaOfferPayload payload = JsonConvert.DeserializeObject<MegaOfferPayload>(resp.DataAsText);

		    PlayerModelCoordinator pmc = GameMaster.instance.pmc;
		    Player player = pmc.player;
		    // Clearing the pending flag comes before the result is inspected, so it is reset
		    // whether the purchase succeeded or failed.
		    if ( offerSource != null )
			    offerSource.carousel.specialOfferPurchasePending = false;
		
		    // The offer type is read from the player's local offer state for this track; only IAP
		    // offers are confirmed with the IAP manager, and this happens on both success and
		    // failure with the server's Succeeded flag and local price.
		    CurrentOffer currOffer = player.OfferState.GetCurrentOffer(track);
		    if( currOffer.Type == CurrentOffer.OfferPurchaseType.IAP )
			    GameMaster.instance.iapManager.ConfirmPendingPurchase(payload.Succeeded,payload.LocalPrice);

            if (payload.Succeeded)
            {
                // Input is blocked and the main menu scroll-locked while the header counters
                // animate. Both are released only inside the gold animation's completion delegate,
                // so the reward popup cannot be reached mid-animation.
                TutorialUI.instance.clickBlock.SetActive(true);
				pmc.mainMenu.SetScrollLock(true, -100);
                if (offerSource != null)
                    offerSource.carousel.specialOfferRewardAnimating = true;
                // The current gem and gold totals are read from the player before the refresh
                // further down, and are passed to the animations alongside the awarded amounts.
                HeaderStatAnimationUI.instance.AnimateGemAmount(payload.GemsAwarded, GameMaster.instance.pmc.player.PlayerProgress.Gems, new Vector3(1.5f, -1f, 0f));
				// The completion delegate captures pmc and payload, so the rewards queued later
				// come from this reply even if another request changes state meanwhile.
				HeaderStatAnimationUI.instance.AnimateGoldAmount(payload.GoldAwarded, pmc.player.PlayerProgress.Gold, Vector3.zero, payload.GemsAwarded, delegate
				{
					TutorialUI.instance.clickBlock.SetActive(false);
					pmc.mainMenu.SetScrollLock(false, -100);
                    pmc.mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player, offerSource);
				});

                // Spend tracking is sent only when the offer cost in-game currency; with GemsSpent
                // 0 and GoldSpent 0 no tracking event is sent.
                if (payload.GemsSpent > 0 || payload.GoldSpent > 0)
                {
                    PurchaseTracking(offerId, "Offer", 0, payload.GemsSpent, payload.GoldSpent, 0, 1);
                }
                pmc.RefreshRemotePlayer(payload.Player, false);
            }
            else if (!string.IsNullOrEmpty(payload.ErrorMessage))
                InfoPopupUI.instance.ShowInfo(payload.ErrorMessage,ScriptLocalization.Get("IAPErrorTitle"));

            // Runs on both branches, so the local player model is replaced with the server's copy
            // even after a failure.
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, false);
            GameMaster.instance.pmc.ReportAchievements(payload.AchievementPayloads);
        }
    }

    /// <summary>
    /// Opens the free chest. The chest popup is initialised before the request goes out and either
    /// receives the reward or is closed when the reply arrives.
    /// </summary>
    public class OpenFreeChestWebRequest : QueuedWebAPIRequest
    {
        public OpenFreeChestWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // Opening the popup first means it is already showing while the request is in flight;
            // every reply path in the callback either fills it or closes it.
            pmc.mainMenu.chestPopupUI.Initialize(1, 0);
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/openfreechest", pmc.sessionToken), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        /// <summary>
        /// A null payload or a payload without a reward closes the popup. The player refresh
        /// happens only when the server sent a player, and achievements are reported whenever a
        /// payload exists.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            ChestOpenPayload payload = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);
            
            if (payload != null)
            {
                if (payload.Reward != null)
                {
                    // Tracking runs only on the reward path, tagged with "FreeChest".
                    OpenChestTracking("FreeChest", payload);
                    ChestReward reward = payload.Reward;
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward,payload.Player);
                }
                else
                {
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
                }
                if (payload.Player != null)
                {
                    GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, true);
                }
                GameMaster.instance.pmc.ReportAchievements(payload.achievementPayloads);
            }
            else
            {
                GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
            }
        }
    }

    /// <summary>
    /// Opens the challenge chest and then returns the main menu to the challenge selection screen
    /// when a reward arrives.
    /// </summary>
    public class OpenChallengeChestWebRequest : QueuedWebAPIRequest
    {
        public OpenChallengeChestWebRequest()
        {
        }

        /// <summary>
        /// isDraft selects which ruleset chest ID initialises the popup: the chest named
        /// "ChallengeDraft" when true, "Challenge" otherwise. The request itself is the same in
        /// both cases.
        /// </summary>
        public void Send(bool isDraft)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            MetaRuleset ruleset = GameMaster.instance.MetaRuleset;
            pmc.mainMenu.chestPopupUI.Initialize(isDraft ? ruleset.GetChestIDByName("ChallengeDraft") : ruleset.GetChestIDByName("Challenge"), 0);
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/openchallengechest", pmc.sessionToken), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        /// <summary>
        /// Same reply handling as the free chest, except that a received reward also shows the
        /// challenge selection screen right after the popup is given the reward.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            ChestOpenPayload payload = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);

            if (payload != null)
            {
                if (payload.Reward != null)
                {
                    OpenChestTracking("ChallengeChest", payload);
                    ChestReward reward = payload.Reward;
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, payload.Player);
                    GameMaster.instance.pmc.mainMenu.challengeUI.ShowChallengeSelectionScreen();
                }
                else
                {
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
                }
                if (payload.Player != null)
                {
                    GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, true);
                }
                GameMaster.instance.pmc.ReportAchievements(payload.achievementPayloads);
            }
            else
            {
                GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
            }
        }
    }

    /// <summary>
    /// Asks the server for a device link string for the current player and hands the raw response
    /// text to the coordinator.
    /// </summary>
    public class GenerateDeviceLinkWebRequest : QueuedWebAPIRequest
    {
        public GenerateDeviceLinkWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/generatedevicelink", GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        /// <summary>
        /// The body is passed on as plain text without JSON parsing.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            string linkString = resp.DataAsText;
            GameMaster.instance.pmc.GotDeviceLinkString(linkString);
        }
    }

    /// <summary>
    /// Links this device to another player using a link string, posting the device's identifiers
    /// and platform details as form fields.
    /// </summary>
    public class LinkDeviceWebRequest : QueuedWebAPIRequest
    {
        public LinkDeviceWebRequest()
        {
        }

        public void Send(string deviceLink)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/linkdevicetoplayer/{1}", GameMaster.instance.pmc.sessionToken, deviceLink), HTTPMethods.Post, onRequestFinished, 5, 20);
			AddPostData(request, "deviceID", GameMaster.DeviceIdentifier());
			AddPostData(request, "platform", GameMaster.GetPlatform());
			AddPostData(request, "osVersion", SystemInfo.operatingSystem);
			AddPostData(request, "deviceModel", SystemInfo.deviceModel);
			// Each advertising or vendor identifier falls back to an empty string, so all eight
			// form fields are always present even when TPDeviceInfo has no value.
			AddPostData(request, "gaid", TPDeviceInfo.Gaid ?? string.Empty);
			AddPostData(request, "AndroidId", TPDeviceInfo.AndroidId ?? string.Empty);
			AddPostData(request, "idfa", TPDeviceInfo.Idfa ?? string.Empty);
			AddPostData(request, "idfv", TPDeviceInfo.Idfv ?? string.Empty);
            SendRequest();
        }

        /// <summary>
        /// Only a body exactly equal to "OK" counts as success and triggers a game restart; any
        /// other text, including an empty body, goes to GotDeviceLinkError.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (resp.DataAsText == "OK")
            {
                GameMaster.instance.TryARestart();
            }
            else
            {
                GameMaster.instance.pmc.GotDeviceLinkError();
            }
        }
    }

    /// <summary>
    /// Associates a social-network ID with the current player and reports the server's return code
    /// to the social manager.
    /// </summary>
    public class AssociateSocialIDWebRequest : QueuedWebAPIRequest
    {
	    /// <summary>
	    /// Platform and social ID are stored in Send because the callback must pass them on to
	    /// SocialAssociationComplete.
	    /// </summary>
	    string plat;
	    string sID;

        //use this because we can't access caller on the OnRequestFinished callback		
        public AssociateSocialIDWebRequest()
        {
        }

        public void Send(string platform, string sID_in)
        {
            sID = sID_in;
		    plat = platform;

            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            // Platform and social ID go into the URL path and are not escaped here.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/associatesocialidV2/{1}/{2}", GameMaster.instance.pmc.sessionToken, platform, sID), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        /// <summary>
        /// A "CrossLinkNotAllowed" code shows an error popup and records the ID in a per-device
        /// preference; every other code refreshes the player and forwards the other player's level
        /// and tier to the social manager.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            AssociateSocialIDPayload payload = JsonConvert.DeserializeObject<AssociateSocialIDPayload>(resp.DataAsText);

            if (payload.ReturnCode == "CrossLinkNotAllowed")
            {
                InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("CrossLinkNotAllowed"), ScriptLocalization.Get("GenericProblemHeader"));
                // The preference key is "DontaskToLink:" plus the device identifier, and each
                // refusal appends a comma and the ID. Starting empty, IDs "a1" then "b2" give
                // ",a1,b2".
                PlayerPrefs.SetString("DontaskToLink:" + GameMaster.DeviceIdentifier(), PlayerPrefs.GetString("DontaskToLink:" + GameMaster.DeviceIdentifier(), string.Empty) + "," + sID);
            }
            else
            {
                GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, false);
                SocialManager.instance.SocialAssociationComplete(plat, sID, payload.ReturnCode, payload.OtherPlayerLevel, payload.OtherPlayerTier);
            }
        }
    }

    /// <summary>
    /// Asks the server to clear the player's personal information. Only the session token goes into
    /// the URL, and the reply is written to the log.
    /// </summary>
    public class ClearPersonalInformationWebRequest : QueuedWebAPIRequest
    {
        public ClearPersonalInformationWebRequest()
        {
        }

        public void Send(string email, string firstname, string lastname, string gender, int age)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/clearpersonalinfo/", GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            Debug.Log("Cleared Personal Info: " + resp.DataAsText);
        }
    }

    //Given a authorized social network, move its social id to be the primary id for the player.
    //Device id, and other social profiles will exist as backup, 
    public class MoveSocialIDToPlayerWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Declared but never assigned; Send uses its parameter of the same name.
        /// </summary>
        string sID;

        public MoveSocialIDToPlayerWebRequest()
        {
        }

        public void Send(string platform, string sID)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/movesocialidtoplayer/{1}/{2}", GameMaster.instance.pmc.sessionToken, platform, sID), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        /// <summary>
        /// The reply is parsed directly as a Player object and replaces the local player model.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(player, false);
        }
    }

    /// <summary>
    /// Links this device to the player owning a given social ID, posting the same device fields as
    /// LinkDeviceWebRequest.
    /// </summary>
    public class LinkDeviceSocialWebRequest : QueuedWebAPIRequest
    {
        public LinkDeviceSocialWebRequest()
        {
        }

        public void Send(string platform, string sID)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/linkdevicetoplayersocial/{1}/{2}", GameMaster.instance.pmc.sessionToken, platform, sID), HTTPMethods.Post, onRequestFinished, 5, 20);
			AddPostData(request, "deviceID", GameMaster.DeviceIdentifier());
			AddPostData(request, "platform", GameMaster.GetPlatform());
			AddPostData(request, "osVersion", SystemInfo.operatingSystem);
			AddPostData(request, "deviceModel", SystemInfo.deviceModel);
			AddPostData(request, "gaid", TPDeviceInfo.Gaid ?? string.Empty);
			AddPostData(request, "AndroidId", TPDeviceInfo.AndroidId ?? string.Empty);
			AddPostData(request, "idfa", TPDeviceInfo.Idfa ?? string.Empty);
			AddPostData(request, "idfv", TPDeviceInfo.Idfv ?? string.Empty);
            SendRequest();
        }

        /// <summary>
        /// On exactly "OK" the game restarts; any other body is ignored, with no error callback.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (resp.DataAsText == "OK")
            {
                Debug.Log("Social linking success");
                GameMaster.instance.TryARestart();
            }
        }
    }

    /// <summary>
    /// Creates a clan from the chosen settings and, on success, stores it on the coordinator,
    /// rebuilds the clan screen and joins the clan chat.
    /// </summary>
    public class CreateClanWebRequest : QueuedWebAPIRequest
    {
        public CreateClanWebRequest()
        {

        }

        public void Send(string clanName, ClanLocationType locType, string locString, string desc, int icon, int background, int border, int minTier, ClanRecruitmentType recruitment, bool useGems)
        {
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "clans/createclan/{0}", GameMaster.instance.pmc.sessionToken), HTTPMethods.Post, onRequestFinished, 5, 20);
            AddPostData(request, "clanName", clanName);
            // Enum values are sent by name through ToString, and useGems is sent as "True" or
            // "False".
            AddPostData(request, "locationType", locType.ToString());
            AddPostData(request, "location", locString);
            AddPostData(request, "clanDesc", desc);
            AddPostData(request, "icon", icon.ToString());
            AddPostData(request, "background", background.ToString());
            AddPostData(request, "border", border.ToString());
            AddPostData(request, "minTier", minTier.ToString());
            AddPostData(request, "recruitment", recruitment.ToString());
            AddPostData(request, "useGems", useGems.ToString());
            SendRequest();
        }

        /// <summary>
        /// Nothing happens unless the payload parses and reports success. The clan is set before
        /// the screen is initialised so the screen can read it from pmc, and the chat join comes
        /// last.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            CreateClanPayload payload = JsonConvert.DeserializeObject<CreateClanPayload>(resp.DataAsText);
            if( payload != null && payload.Succeeded)
            {
                GameMaster.instance.pmc.playerClan = payload.Clan;
                GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, true);
                GameMaster.instance.pmc.mainMenu.clanScreen.Initialize(GameMaster.instance.pmc);
                new JoinClanChatWebRequest().Send();
            }
        }
    }

    /// <summary>
    /// Cancels a pending battle by token and leaves it locally if the relay connection has not yet
    /// reached a game.
    /// </summary>
    public class CancelMatchmakingWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Captured at Send time; LeaveBattle is later called on this captured coordinator.
        /// </summary>
        GameCoordinator requestedCancelCoordinator;

        public CancelMatchmakingWebRequest()
        {
        }

        public void Send(string battleToken)
        {
			requestedCancelCoordinator = GameCoordinator.instance;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/cancelbattle/{1}", GameMaster.instance.pmc.sessionToken, battleToken), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        /// <summary>
        /// The state check is made against the coordinator current when the reply arrives, and only
        /// a BattleRelayGameCoordinator whose connector is still WaitingForOpponent or Connecting
        /// leads to LeaveBattle. In any other state the reply is ignored.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            BattleRelayGameCoordinator brgc = GameCoordinator.instance as BattleRelayGameCoordinator;
            if (brgc != null)
            {
                if (brgc.battleRelayConnector.state == BattleRelayConnector.ConnectionState.WaitingForOpponent || brgc.battleRelayConnector.state == BattleRelayConnector.ConnectionState.Connecting)
                {
                    requestedCancelCoordinator.LeaveBattle();
                }
            }
        }
    }
    
    /// <summary>
    /// Fetches a player's battle headers and passes the parsed list to a caller-supplied callback.
    /// </summary>
    public class FetchReplayHeaders : WebAPIRequest
    {
        System.Action<List<BattleHeader>> finishAction;


		// Hack to prevent a client from fetching past replays. To do so would be a security violation for a number of
		// reasons, so just forcing you to know a password in plaintext does the trick
		private const string REPLAY_SECRET = "bad secret do not use";

        public FetchReplayHeaders()
        {
        }

        /// <summary>
        /// This overload requests all headers for the profile, without the session token.
        /// </summary>
        public void Send(string playerProfileId, System.Action<List<BattleHeader>> finish)
        {
            finishAction = finish;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "getplayerbattleheaders/{0}", playerProfileId), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

		/// <summary>
		/// This overload limits the count and adds the class constant as a third path segment. A
		/// limit of 10 gives getplayerbattleheaderscount/{profile}/10/{constant}.
		/// </summary>
		public void Send(string playerProfileId, System.Action<List<BattleHeader>> finish, int maxHeaders)
		{
			finishAction = finish;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "getplayerbattleheaderscount/{0}/{1}/{2}", playerProfileId, maxHeaders, REPLAY_SECRET), HTTPMethods.Get, onRequestFinished, 5, 20);
			SendRequest();
		}
    
        /// <summary>
        /// The list is parsed without checks and given to the stored callback.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            List<BattleHeader> headers = JsonConvert.DeserializeObject<List<BattleHeader>>(resp.DataAsText);
            finishAction(headers);
        }
    }

    /// <summary>
    /// Fetches one battle header by GUID for replay, with a fallback notice when no data comes
    /// back.
    /// </summary>
    public class GetBattleHeaderWebRequest : QueuedWebAPIRequest
    {
        System.Action<BattleHeader> finishAction;

        public GetBattleHeaderWebRequest()
        {
        }

        public void Send(string battleGUID, System.Action<BattleHeader> finish)
        {
            finishAction = finish;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "getbattleheader/{0}", battleGUID), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        /// <summary>
        /// The callback runs only for a non-empty body. Otherwise the "ReplayUnavailable" text is
        /// floated, and only if the main menu is still reachable; the caller's action is then never
        /// called.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            //catch server error here and don't die
            if (resp != null && !string.IsNullOrEmpty(resp.DataAsText))
            {
                BattleHeader header = JsonConvert.DeserializeObject<BattleHeader>(resp.DataAsText);
                finishAction(header);
            }
            else if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu!= null)
            {
                GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayUnavailable"), Color.white);
            }
        }
    }

    /// <summary>
    /// Fetches the full battle log for a match GUID and passes it to the caller's action, with the
    /// same empty-reply fallback as the header request.
    /// </summary>
    public class FetchBattleLog : QueuedWebAPIRequest
    {
        System.Action<BattleLog> completedAction;

        public FetchBattleLog()
        {
        }

        public void Send(string matchGUID, System.Action<BattleLog> finishAction)
        {
            completedAction = finishAction;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "getbattlelog/{0}", matchGUID), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            //catch server error here and don't die
            if (resp != null && !string.IsNullOrEmpty(resp.DataAsText))
            {
                BattleLog log = JsonConvert.DeserializeObject<BattleLog>(resp.DataAsText);
                completedAction(log);
            }
            else if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
            {
                GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayUnavailable"), Color.white);
            }
        }
    }

	/// <summary>
	/// Searches clans by text, score range, location, member range and recruitment status, then
	/// sorts the results locally before giving them to the clan browser.
	/// </summary>
	public class SearchClansWebRequest : QueuedWebAPIRequest
    {
		/// <summary>
		/// The sort order is not sent to the server; it is kept here and applied in the callback.
		/// </summary>
		ClanSearchSortOrder sorting;

        public SearchClansWebRequest()
        {

        }

		public void Send(string searchString, int minScore, int maxScore, ClanLocationType locType, string locCountry, string locContinent, int minMembers, int maxMembers, bool isOpen, bool isPrivate, bool isClosed, ClanSearchSortOrder sorting)
        {
			this.sorting = sorting;

			request = CreateNewRequest(serverPaths.APIUrl + "clans/searchclans", HTTPMethods.Post, onRequestFinished, 5, 20);
			AddPostData(request, "searchString", searchString);
			AddPostData(request, "locationType", locType.ToString());
			AddPostData(request, "locationCountry", locCountry);
			AddPostData(request, "locationContinent", locContinent);
			AddPostData(request, "minMembers", minMembers.ToString());
			AddPostData(request, "maxMembers", maxMembers.ToString());
			AddPostData(request, "minScore", minScore.ToString());
			AddPostData(request, "maxScore", maxScore.ToString());
			// The three recruitment filters are sent as "1" or "0" rather than as boolean text.
			AddPostData(request, "open", isOpen?"1":"0");
			AddPostData(request, "private", isPrivate?"1":"0");
			AddPostData(request, "closed", isClosed?"1":"0");
            SendRequest();
        }

        /// <summary>
        /// The result list is sorted in place and the same list is then passed to GotClans. If the
        /// main menu is unreachable the results are dropped.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            SearchClanPayload payload = JsonConvert.DeserializeObject<SearchClanPayload>(resp.DataAsText);

			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				List<Clan> clans = payload.Clans;
				// NameAZ sorts by ordinal-culture string compare, NameZA negates it, and Members
				// and every other order sort descending. For member counts A=12 and B=30, 30 - 12
				// = 18 is positive, so B is placed before A; unlisted orders sort by score the
				// same way.
				clans.Sort( new System.Comparison<Clan>(delegate (Clan clanA, Clan clanB)
					{
						switch(sorting)
						{
						case ClanSearchSortOrder.NameAZ: return string.Compare(clanA.Name, clanB.Name);
						case ClanSearchSortOrder.NameZA: return -string.Compare(clanA.Name, clanB.Name);
						case ClanSearchSortOrder.Members: return clanB.MemberCount - clanA.MemberCount;
						}
						return clanB.Score - clanA.Score;
					})
				);
				GameMaster.instance.pmc.mainMenu.clanScreen.clanBrowser.GotClans(payload.Clans);
			}
        }
    }

	/// <summary>
	/// Runs the default clan search, which filters by location only and then applies the same local
	/// sort as SearchClansWebRequest.
	/// </summary>
	public class SearchClansDefaultWebRequest : QueuedWebAPIRequest
    {
		ClanSearchSortOrder sorting;

        public SearchClansDefaultWebRequest()
        {

        }

		/// <summary>
		/// Only location type, country and continent are posted; sorting stays client-side.
		/// </summary>
		public void Send(ClanLocationType locType, string locCountry, string locContinent, ClanSearchSortOrder sorting)
        {
			this.sorting = sorting;

			request = CreateNewRequest(serverPaths.APIUrl + "clans/defaultclansearch", HTTPMethods.Post, onRequestFinished, 5, 20);
			AddPostData(request, "locationType", locType.ToString());
			AddPostData(request, "locationCountry", locCountry);
			AddPostData(request, "locationContinent", locContinent);
            SendRequest();
        }

        /// <summary>
        /// Handles the reply in the same way as the full search: in-place sort, then GotClans when
        /// the main menu exists.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            SearchClanPayload payload = JsonConvert.DeserializeObject<SearchClanPayload>(resp.DataAsText);

			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				List<Clan> clans = payload.Clans;
				clans.Sort( new System.Comparison<Clan>(delegate (Clan clanA, Clan clanB)
					{
						switch(sorting)
						{
						case ClanSearchSortOrder.NameAZ: return string.Compare(clanA.Name, clanB.Name);
						case ClanSearchSortOrder.NameZA: return -string.Compare(clanA.Name, clanB.Name);
						case ClanSearchSortOrder.Members: return clanB.MemberCount - clanA.MemberCount;
						}
						return clanB.Score - clanA.Score;
					})
				);
				GameMaster.instance.pmc.mainMenu.clanScreen.clanBrowser.GotClans(payload.Clans);
			}
        }
    }

	/// <summary>
	/// Opens the champion chest, initialising the popup with the rarity computed from the player
	/// and meta ruleset before sending.
	/// </summary>
	public class OpenChampionChestWebRequest : QueuedWebAPIRequest
    {
        public OpenChampionChestWebRequest()
        {
		}

        public void Send()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // The rarity comes from local player state at send time, so the popup reflects the
            // chest the client expects before the server answers.
            pmc.mainMenu.chestPopupUI.Initialize(pmc.player.CurrentChampionChestRarity(GameMaster.instance.MetaRuleset), 0);
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/openchampionchest", pmc.sessionToken), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        /// <summary>
        /// Same handling as the other chest replies, tagged "ChampionChest" for tracking; pmc is
        /// fetched once and reused for each UI and refresh call.
        /// </summary>
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            ChestOpenPayload payload = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (payload != null)
            {
                if (payload.Reward != null)
                {
                    OpenChestTracking("ChampionChest", payload);
                    ChestReward reward = payload.Reward;
					pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, payload.Player);
                }
                else
                {
					pmc.mainMenu.chestPopupUI.CloseUI();
                }
                if (payload.Player != null)
                {
                    pmc.RefreshRemotePlayer(payload.Player, true);
                }
                pmc.ReportAchievements(payload.achievementPayloads);
            }
            else
            {
				pmc.mainMenu.chestPopupUI.CloseUI();
            }
        }
    }
}
