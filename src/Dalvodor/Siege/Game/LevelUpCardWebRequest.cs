/*
 * Wraps one game server endpoint per class, for card upgrades, kingdom and deck changes,
 * matchmaking, store purchases, inbox, clans, drafts and offers. Each Send stores in fields any
 * values its callback will need, sets errorBehavior, builds a URL from serverPaths.APIUrl plus the
 * session token and path segments, may attach post data, and calls SendRequest. The callback
 * parses the JSON body into a payload with Json.NET. It usually hands the returned Player to
 * GameMaster.instance.pmc.RefreshRemotePlayer and then updates menu UI, header animations or
 * purchase tracking. Because the callback reads fields set in Send, each instance serves one
 * request.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TiltingPoint;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using I2.Loc;


namespace Dalvodor.Siege.Game
{
    public class LevelUpCardWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Set in Send and read in the callback to name the card in tracking and to look up its
        /// level.
        /// </summary>
        private CardId leveledUpCard;

        public LevelUpCardWebRequest() : base() { }

        /// <summary>
        /// Booleans format as "True" or "False", so a card whose integer value is 5 with spendGems
        /// true requests ".../levelupcard/5/True".
        /// </summary>
        public void Send(CardId cardId, bool spendGems)
        {
            leveledUpCard = cardId;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/levelupcard/{1}/{2}",
                GameMaster.instance.pmc.sessionToken, (int)cardId, spendGems), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            UpgradeCardPayload up = JsonConvert.DeserializeObject<UpgradeCardPayload>(resp.DataAsText);
            // A null payload or an unsuccessful one changes nothing on the client.
            if (up != null && up.Succeeded)
            {
                if(pmc.mainMenu != null)
                {
                    // The previous XP is captured from the local player before RefreshRemotePlayer
                    // receives the server's player further down, so the menu keeps the old value.
                    pmc.mainMenu.prevXP = pmc.player.PlayerProgress.Experience;
                    // The gain is the server's XP minus the local XP. For example, 1200 returned
                    // against 1000 held shows an upgrade of 200.
                    pmc.mainMenu.infoPanel.ShowUpgrade(up.Player.PlayerProgress.Experience - pmc.player.PlayerProgress.Experience);
                    if (up.PlayerLeveledUp)
                    {
                        pmc.mainMenu.levelUpPending = true;
                    }
                }

                // Amounts spent are negated so they record as losses: 30 gold spent becomes -30.
                // The card's level comes from the local player, which has not yet been refreshed
                // at this point.
                List<EconomyWrapper> tempEconList = new List<EconomyWrapper>
                {                        
                    EconomyWrapper.CreateHardCurrency("gems", -up.gemsSpent),
                    EconomyWrapper.CreateSoftCurrency("gold", -up.goldSpent),
                    EconomyWrapper.CreateItem(ScriptLocalization.Get(leveledUpCard + "_Name"), pmc.player.GetCardById(leveledUpCard).DisplayLevel())
                };
                TiltingPointSDK.Instance.TrackGameCurrencyChange("updgrade_card", tempEconList, ScriptLocalization.Get(leveledUpCard + "_Name"), 1, "card_info", null);

                // The false argument here differs from the true used by the kingdom, deck and card
                // purchase handlers.
                pmc.RefreshRemotePlayer(up.Player, false);
                if (pmc.mainMenu != null)
                {
                    pmc.mainMenu.RefreshGold();
                    pmc.mainMenu.RefreshGems();
                }
                pmc.ReportAchievements(up.achievementPayloads);
            }
		}
    }

    public class SetKingdomWebRequest : QueuedWebAPIRequest
    {
        public SetKingdomWebRequest() : base() { }

        public void Send(KingdomId kingdomID)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // The kingdom enum is sent as its integer value in the last path segment.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/setkingdom/{1}",
                GameMaster.instance.pmc.sessionToken, (int)kingdomID), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // The response body is the whole player object, not a wrapper payload, so it goes
            // straight to RefreshRemotePlayer.
            Player p = JsonConvert.DeserializeObject<Player>(resp.DataAsText);

            GameMaster.instance.pmc.RefreshRemotePlayer(p, true);
        }
    }

    public class SwitchDeckWebRequest : QueuedWebAPIRequest
    {
        public SwitchDeckWebRequest() : base() { }

        public void Send(int newDeckIndex)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // The deck index is formatted as-is into the path; no range check happens here.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/switchdeck/{1}",
                GameMaster.instance.pmc.sessionToken, newDeckIndex), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            Player p = JsonConvert.DeserializeObject<Player>(resp.DataAsText);

            GameMaster.instance.pmc.RefreshRemotePlayer(p, true);
        }
    }

    public class CopyDeckWebRequest : QueuedWebAPIRequest
    {
        public CopyDeckWebRequest() : base() { }

        public void Send(int newDeckIndex, List<CardId> deckSpells, List<CardId> deckTroops)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/copydeck/{1}",
                GameMaster.instance.pmc.sessionToken, newDeckIndex), HTTPMethods.Get, onRequestFinished);

            // Each card id is turned into its integer so the lists serialize as plain JSON number
            // arrays such as [3,7].
            List<int> spells = deckSpells.Cast<int>().ToList();
            List<int> troops = deckTroops.Cast<int>().ToList();
            AddPostData(request, "spells", JsonConvert.SerializeObject(spells));
            AddPostData(request, "troops", JsonConvert.SerializeObject(troops));

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            Player p = JsonConvert.DeserializeObject<Player>(resp.DataAsText);

            GameMaster.instance.pmc.RefreshRemotePlayer(p, true);
        }
    }

    /// <summary>
    /// Derives from WebAPIRequest rather than QueuedWebAPIRequest, as do RatedGameWebRequest,
    /// WebTraceMessage and ClearSessionTokenWebRequest.
    /// </summary>
    public class IncreaseMatchmakingWebRequest : WebAPIRequest
    {
        /// <summary>
        /// The coordinator is held only so that the callback can report back to it.
        /// </summary>
        private BattleRelayGameCoordinator coordinator;

        public IncreaseMatchmakingWebRequest() : base() { }

        public void Send(BattleRelayGameCoordinator c, string battleToken, int increaseCount)
        {
            coordinator = c;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/increasematchmaking/{1}/{2}",
                GameMaster.instance.pmc.sessionToken, battleToken, increaseCount), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // Tested for truth rather than compared to null, so a coordinator that no longer
            // exists gets no callback.
            if (coordinator)
            {
                // The body is parsed only for a successful response. Otherwise the coordinator
                // receives false and a null payload.
                BattleTokenPayload p = resp.IsSuccess ? JsonConvert.DeserializeObject<BattleTokenPayload>(resp.DataAsText) : null;
                coordinator.HandleIncreaseMatchMakingResponse(resp.IsSuccess, p);
            }
        }
    }

    public class RefreshDealsWebRequest : QueuedWebAPIRequest
    {
        public RefreshDealsWebRequest() : base() { }

        public void Send()
        {
            // Uses ErrorRestart without the timeout retry, as do the purchase requests.
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "refreshdeals/{0}",
                GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            RefreshDealsPayload rewardPayload = JsonConvert.DeserializeObject<RefreshDealsPayload>(resp.DataAsText);
            if (rewardPayload.Succeeded)
            {
                PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                // The gold award is animated from the gold held before the refresh. Only gems are
                // refreshed on the menu afterwards, because the gold total is shown by this
                // animation.
                HeaderStatAnimationUI.instance.AnimateGoldAmount(rewardPayload.GoldAward, pmc.player.PlayerProgress.Gold, Vector3.zero);
                pmc.RefreshRemotePlayer(rewardPayload.Player, false);
                if (pmc.mainMenu != null)
                {
                    pmc.mainMenu.RefreshGems();
                }
            }
        }
    }

    public class PurchaseCardWebRequest : QueuedWebAPIRequest
    {
        private CardId theCard;

        public PurchaseCardWebRequest() : base() { }

        public void Send(CardId card, bool purchaseAll, int slot, bool useGems)
        {
            // Kept for the tracking call, which uses both the enum name and its integer value.
            theCard = card;
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            // For example, buying all copies of the card with value 12 from slot 2 with gold
            // formats ".../purchasecard/{token}/12/True/2/False".
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchasecard/{0}/{1}/{2}/{3}/{4}",
                GameMaster.instance.pmc.sessionToken, (int)theCard, purchaseAll, slot, useGems), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {            
            PurchaseCardPayload payload = JsonConvert.DeserializeObject<PurchaseCardPayload>(resp.DataAsText);
            if (payload.Succeeded)
            {
                GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, true);
                // The quantity comes from the server payload, so a purchase-all records the number
                // actually bought.
                PurchaseTracking(theCard.ToString(), "Card", (int)theCard, payload.gemsSpent, payload.goldSpent, 0, payload.quantity);
            }
            
        }
    }

    public class PurchaseGoldWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Read in the callback to find the shop tile to animate from and to tag the tracking
        /// event.
        /// </summary>
        private GoldStoreItemId item;

        public PurchaseGoldWebRequest() : base() { }

        public void Send(GoldStoreItemId theitem)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            item = theitem;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchasegold/{0}/{1}",
                GameMaster.instance.pmc.sessionToken, (int)item), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            PurchaseGoldPayload payload = JsonConvert.DeserializeObject<PurchaseGoldPayload>(resp.DataAsText);
            // Without an open shop there is no animation or tracking, but the player is still
            // refreshed below.
            if (payload.Succeeded && ShopUI.instance != null)
            {
                // Gold items are indexed from one, so item value 1 maps to goldUIItems[0].
                Vector3 pos = ShopUI.instance.goldUIItems[((int)item) - 1].goldImage.rectTransform.position;
                HeaderStatAnimationUI.instance.AnimateGoldAmount(payload.GoldAmount, pmc.player.PlayerProgress.Gold, pos);
                PurchaseTracking(item.ToString(), "Gold", (int)item, payload.gemsSpent, 0, payload.GoldAmount, 1);
            }
            pmc.RefreshRemotePlayer(payload.Player, false);
            if (pmc.mainMenu != null)
            {
                pmc.mainMenu.RefreshGems();
            }
        }
    }

    public class RatedGameWebRequest : WebAPIRequest
    {
        public RatedGameWebRequest() : base() { }

        public void Send()
        {
            // The second path segment is a fixed string literal, not a value read at run time.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/hasratedgame/{1}",
                GameMaster.instance.pmc.sessionToken, "1.6.146"), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        /// <summary>
        /// The handler is empty, so the response is ignored.
        /// </summary>
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
        }
    }

    public class WebTraceMessage : WebAPIRequest
    {
        public WebTraceMessage() : base() { }

        public void Send(string header, string message)
        {
            // No callback is given, so nothing reads the response. The header goes in the path and
            // the message text in the post data.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "maintenance/trace/{0}/{1}",
                GameMaster.instance.pmc.sessionToken, header), HTTPMethods.Get);
            AddPostData(request, "message", message);
            SendRequest();
        }
    }

    public class ClearSessionTokenWebRequest : WebAPIRequest
    {
        public ClearSessionTokenWebRequest() : base() { }

        public void Send()
        {
            // Uses the token saved in PlayerPrefs under "lastKnownSessionToken" rather than pmc's
            // current session token.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "clearsessiontoken/{0}",
                PlayerPrefs.GetString("lastKnownSessionToken", string.Empty)), HTTPMethods.Get);
            SendRequest();
        }
    }

    public class RemoveInboxMessageRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Remembers whether the caller had a chest popup open, so that a failed removal can close
        /// it.
        /// </summary>
        private bool hasChestReward;

        public RemoveInboxMessageRequest() : base() { }

        public void Send(string messageid, bool hasChestReward = false)
        {
            this.hasChestReward = hasChestReward;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/removeinboxmessage/{1}",
                GameMaster.instance.pmc.sessionToken, messageid), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            RemoveInboxMessagePayload payload = JsonConvert.DeserializeObject<RemoveInboxMessagePayload>(resp.DataAsText);
            // A reward in the payload is shown in the chest popup together with the returned
            // player.
            if(payload != null && payload.Player != null)
            {
                GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, false);
                if (payload.Reward != null)
                {
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.ReceiveChestReward(payload.Reward, payload.Player);
                }
            }
            else if (hasChestReward)
            {
                // Closes a popup the caller opened when no usable player comes back.
                GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
            }
        }
    }

    public class JoinClanWebRequest : QueuedWebAPIRequest
    {
        private string mID;

        public JoinClanWebRequest() : base() { }

        public void Send(string clanID, string messageID)
        {
            // May be null when the join does not come from an inbox message.
            mID = messageID;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // Unlike most endpoints here, the clan id comes before the session token in the path.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "clans/joinclan/{0}/{1}",
                clanID, GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            JoinClanPayload payload = JsonConvert.DeserializeObject<JoinClanPayload>(resp.DataAsText);
            if (mID != null)
            {
                // The invitation message is removed both on success and when the clan is full, so
                // a full clan's invite does not stay in the inbox.
                if (payload.result == JoinClanRequestResult.ClanFull
                || payload.result == JoinClanRequestResult.Success)
                {
                    new RemoveInboxMessageRequest().Send(mID);
                }
            }
            switch (payload.result)
            {
                case JoinClanRequestResult.ClanFull:
                    InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("ClanFullDesc"), ScriptLocalization.Get("ClanFullTitle"), false);
                    break;
                case JoinClanRequestResult.NotMinimumTier:
                    InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("ClanTierReqDesc"), ScriptLocalization.Get("ClanTierReqTitle"), false);
                    break;
            }

            // Any result other than Success stops here, including results that show no popup.
            if (payload.result != JoinClanRequestResult.Success)
            {
                return;
            }
            // The clan is stored before the player refresh and before the clan screen is
            // initialized from pmc.
            GameMaster.instance.pmc.playerClan = payload.Clan;
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, true);
            GameMaster.instance.pmc.mainMenu.clanScreen.Initialize(GameMaster.instance.pmc);
        }
    }

    public class PurchaseGemsWebRequest : QueuedWebAPIRequest
    {
        private string item;

        public PurchaseGemsWebRequest() : base() { }

        public void Send(string itemID, string verificationData)
        {
            item = itemID;
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchasegems/{0}/{1}",
                GameMaster.instance.pmc.sessionToken, itemID), HTTPMethods.Post, onRequestFinished);
            AddPostData(request, "verificationData", verificationData);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PurchaseGemsPayload payload = JsonConvert.DeserializeObject<PurchaseGemsPayload>(resp.DataAsText);
            // The pending store purchase is confirmed or rejected from the server's verdict before
            // any UI work.
            GameMaster.instance.iapManager.ConfirmPendingPurchase(payload.Succeeded, payload.LocalPrice);
            if (payload.Succeeded && ShopUI.instance != null)
            {
                GemId gid = GameMaster.instance.MetaRuleset.StoreRules.GemIDForStoreIAPID(item);
                // Unlike the gold tiles, gem tiles are indexed directly by the GemId value taken
                // from the store rules.
                Vector3 pos = ShopUI.instance.gemUIItems[((int)gid)].gemImage.rectTransform.position;
                HeaderStatAnimationUI.instance.AnimateGemAmount(payload.GemAmount, GameMaster.instance.pmc.player.PlayerProgress.Gems, pos);
            }
            else if (!string.IsNullOrEmpty(payload.ErrorMessage))
            {
                InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, ScriptLocalization.Get("IAPErrorTitle"), false);
            }
            // Runs whether or not the purchase succeeded.
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, false);
        }
    }

    public class PurchaseChestWebRequest : QueuedWebAPIRequest
    {
        private int itemID;

        public PurchaseChestWebRequest() : base() { }

        public void Send(int chestId)
        {
            itemID = chestId;
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // The chest popup is initialized with this chest before the request goes out, so it is
            // already showing while the response is pending.
            pmc.mainMenu.chestPopupUI.Initialize(chestId, 0);
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchasechest/{0}/{1}",
                pmc.sessionToken, itemID), HTTPMethods.Get, OnRequestFinished);
            SendRequest();
        }

        private void OnRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            ChestOpenPayload chestReward = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);
            if (chestReward != null)
            {
                if (chestReward.Succeeded)
                {
                    ChestReward reward = chestReward.Reward;
                    PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                    pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, chestReward.Player);
                    // The tracking name appends " Chest" to the chest's name from the ruleset, so
                    // a chest named X is tracked as "X Chest".
                    PurchaseTracking(GameMaster.instance.MetaRuleset.GetChestById(itemID).ChestName + " Chest", "Chest", itemID, chestReward.gemsSpent, 0, 0, 1);
                    OpenChestTracking("Purchase", chestReward);
                    pmc.RefreshRemotePlayer(chestReward.Player, true);
                    pmc.ReportAchievements(chestReward.achievementPayloads);
                }
                else
                {
                    // A failed purchase or an unparseable body closes the popup opened in Send.
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
                }
            }
            else
            {
                GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
            }
        }
    }

    public class PurchaseTierBundleV2WebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Looked up from the store id in Send. The callback reads rule.Chest from it after the
        /// gold animation.
        /// </summary>
        private TierBundleRuleV2 rule;

        public PurchaseTierBundleV2WebRequest() : base() { }

        public void Send(string storeID, string verificationData)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            rule = GameMaster.instance.MetaRuleset.StoreRules.GetTierBundleRuleV2ByStoreId(storeID);

            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchasetierbundleV2/{0}/{1}",
                pmc.sessionToken, rule.bundleID), HTTPMethods.Get, onRequestFinished);
            AddPostData(request, "verificationData", verificationData);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PurchaseTierBundlePayload rewardPayload = JsonConvert.DeserializeObject<PurchaseTierBundlePayload>(resp.DataAsText);
            if (rewardPayload != null)
            {
                GameMaster.instance.iapManager.ConfirmPendingPurchase(rewardPayload.Succeeded, rewardPayload.LocalPrice);
                if (rewardPayload.Succeeded)
                {
                    ChestReward reward = rewardPayload.Reward;
                    PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                    // Input and menu scrolling are blocked while the gem and gold amounts animate.
                    // The delegate passed to the gold animation lifts both blocks and only then
                    // opens the chest popup with the reward.
                    TutorialUI.instance.clickBlock.SetActive(true);
                    pmc.mainMenu.SetScrollLock(true);
                    HeaderStatAnimationUI.instance.AnimateGemAmount(rewardPayload.GemAmount, GameMaster.instance.pmc.player.PlayerProgress.Gems, new Vector3(1.5f, -1f, 0f));
                    // The gem amount is also passed to the gold animation.
                    HeaderStatAnimationUI.instance.AnimateGoldAmount(rewardPayload.GoldAmount, pmc.player.PlayerProgress.Gold, Vector3.zero, rewardPayload.GemAmount, delegate
                    {
                        TutorialUI.instance.clickBlock.SetActive(false);
                        pmc.mainMenu.SetScrollLock(false);

                        pmc.mainMenu.chestPopupUI.Initialize(rule.Chest, 0);
                        pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, rewardPayload.Player);
                    });
                    
                    // Called right after the animations are started, while the chest popup still
                    // waits on the delegate.
                    pmc.RefreshRemotePlayer(rewardPayload.Player, true);
                    pmc.ReportAchievements(rewardPayload.achievementPayloads);
                }
                else
                {
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
                }
            }
            else
            {
                GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
            }
        }
    }

    public class ApplyDraftChoices : QueuedWebAPIRequest
    {
        public ApplyDraftChoices() : base() { }

        public void Send(List<List<int>> choiceIndexes)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/draftselection",
                GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished);
            // The nested lists serialize as nested JSON arrays, for example [[0,2],[1]].
            AddPostData(request, "draftChoices", JsonConvert.SerializeObject(choiceIndexes));
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            APIPlayerPayload payload = JsonConvert.DeserializeObject<APIPlayerPayload>(resp.DataAsText);
            if(payload != null)
            {
                PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                // Called without the second argument the other handlers pass.
                pmc.RefreshRemotePlayer(payload.Player);
            }
        }
    }

    public class PurchaseMegaOfferWebRequest : QueuedWebAPIRequest
    {
        private string offerId;

        public PurchaseMegaOfferWebRequest() : base() { }

        public void Send(string offer, string verificationData)
        {
            offerId = offer;
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchasemegaoffer/{0}/{1}",
                GameMaster.instance.pmc.sessionToken, offer), HTTPMethods.Post, onRequestFinished);
            AddPostData(request, "verificationData", verificationData);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            MegaOfferPayload payload = JsonConvert.DeserializeObject<MegaOfferPayload>(resp.DataAsText);
            // The offer is looked up first as an offer id and then as a SKU.
            MegaOfferRule rule = GameMaster.instance.MetaRuleset.StoreRules.GetMegaOfferRule(offerId) ??
                GameMaster.instance.MetaRuleset.StoreRules.GetMegaOfferRuleBySKU(offerId);

            // The store purchase is confirmed only for offers bought through a SKU.
            if (rule.PurchaseType == OfferPurchaseType.SKU)
            {
                GameMaster.instance.iapManager.ConfirmPendingPurchase(payload.Succeeded, payload.LocalPrice);
            }
            if (payload.Succeeded)
            {
                PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                TutorialUI.instance.clickBlock.SetActive(true);
                pmc.mainMenu.SetScrollLock(true);
                HeaderStatAnimationUI.instance.AnimateGemAmount(payload.GemsAwarded, GameMaster.instance.pmc.player.PlayerProgress.Gems, new Vector3(1.5f, -1f, 0f));
                // The reward popup queue is filled only inside the delegate, after the blocks set
                // just above are lifted.
                HeaderStatAnimationUI.instance.AnimateGoldAmount(payload.GoldAwarded, pmc.player.PlayerProgress.Gold, Vector3.zero, payload.GemsAwarded, delegate
                {
                    TutorialUI.instance.clickBlock.SetActive(false);
                    pmc.mainMenu.SetScrollLock(false);
                    pmc.mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player);
                });
                // Tracking runs only when gems or gold were spent, with 0 as the item id.
                if (payload.GemsSpent > 0 || payload.GoldSpent > 0)
                {
                    PurchaseTracking(offerId, "MegaOffer", 0, payload.GemsSpent, payload.GoldSpent, 0, 1);
                }
                pmc.RefreshRemotePlayer(payload.Player, true);
            }
            else if (!string.IsNullOrEmpty(payload.ErrorMessage))
            {
                InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, ScriptLocalization.Get("IAPErrorTitle"), false);
            }
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, false);
            GameMaster.instance.pmc.ReportAchievements(payload.AchievementPayloads);
        }
    }

    public class CheckNewOffersRequest : QueuedWebAPIRequest
    {
        public CheckNewOffersRequest() : base() { }

        /// <summary>
        /// Static, so it is shared by every instance and readable without one.
        /// </summary>
        public static bool OfferInRoute { get; set; }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/checknewoffers",
                GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished);
            // Raised just before the request is sent.
            OfferInRoute = true;
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (resp == null)
            {
                Debug.Log("checknewoffers response was null!");
                return;
            }

            // An empty body leaves the player untouched, without logging.
            if (string.IsNullOrEmpty(resp.DataAsText))
            {
                return;
            }

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            Player p = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            pmc.RefreshRemotePlayer(p);
        }
    }
}
