using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    #region Shared Components

    public class Achievement
    {
        public AchievementId AchievementId { get; set; }
        public int Progress { get; set; }
        public bool Achieved { get; set; }
        public bool Rewarded { get; set; }
    }

    /// Parent class of all payloads; serializes itself to JSON.
    public class APIPayload
    {
        /// <summary>
        /// Json.NET serializes the runtime type, so subclasses print all their own public fields
        /// and properties through this override.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// Payloads for client version check.
    /// </summary>
    public class VersionCheckPayload : APIPayload
    {
        //Did we pass the version and hash check with out game compiled file?
        public VersionCeckStatus status;
        /// <summary>
        /// Public fields, not properties, but Json.NET includes them in the output just the same.
        /// </summary>
        public string updateURL;
        public string versionCanUpdateTo;
    }

    public class MetaRulesPayload : APIPayload
    {
        /// The full meta data file we would give them on server
        public string metaRulesJSON { get; set; }
        /// The full meta data hash
        public string metaRulesHash { get; set; }
    }

    /// Payload that give back two items that is crucial for getting the file that contains the battle rules.
    public class BattleRulesPayload : APIPayload
    {
        /// The full battle rules file we would give them on server
        public string battleRulesJSON { get; set; }
        /// The full battle rules hash
        public string battleRulesHash { get; set; }
    }

    /// 99% of the time, this will be what our API data class will be inheriting from.
    /// It holds a player object, perfect when most of the time we will be trying to update the player.
    public class APIPlayerPayload : APIPayload
    {
        /// <summary>
        /// The player's full state. Every subclass carries it, including the nested
        /// AchievementReportPayload and ChestOpenPayload entries inside other payloads.
        /// </summary>
        public Player Player { get; set; }
    }

    public class AssociateSocialIDPayload : APIPlayerPayload
    {
        /// <summary>
        /// A string, not a number, so callers compare against string codes.
        /// </summary>
        public string ReturnCode { get; set; }//0 success, 1 unsuccessful, 2 social id already in use.
        public int OtherPlayerLevel { get; set; }
        public int OtherPlayerTier { get; set; }

    }

    //======================================
    //=============CLAN SEARCHING
    //======================================
    public class SearchClanPayload : APIPayload
    {
        /// <summary>
        /// Derives from APIPayload, not APIPlayerPayload, so a search result carries no Player.
        /// </summary>
        public List<Clan> Clans { get; set; }
    }

    /// <summary>
    /// ======================================
    /// =============CREATE CLAN
    /// ======================================
    /// </summary>
    public class CreateClanPayload : APIPlayerPayload
    {
        public Clan Clan { get; set; }
        public bool Succeeded { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// ======================================
    /// =============JOIN CLAN
    /// ======================================
    /// </summary>
    public class JoinClanPayload : APIPlayerPayload
    {
        public JoinClanRequestResult result { get; set; }
        public Clan Clan { get; set; }
    }

    /// <summary>
    /// ======================================
    /// =============LEAVE CLAN
    /// ======================================
    /// </summary>
    public class LeaveClanPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public string Error { get; set; }
    }

    /// ======================================
    /// =============CLAN INFO
    /// ======================================
    public class ClanInfoPayload : APIPayload
    {
        public Clan clan { get; set; }
        public List<PlayerProfile> members { get; set; }
        public List<string> onlineMemberIds { get; set; }
        /// <summary>
        /// Sent separately from onlineMemberIds. Nothing here keeps the two in step.
        /// </summary>
        public int onlineCount { get; set; }
    }

    //======================================
    //=============CLAN CHAT
    //======================================
    public class ClanChatPayload : APIPayload
    {
        public List<SiegeMessage> chatMessages { get; set; }
    }

    /// ======================================
    /// =============FINISHING BATTLE
    /// ======================================
    ///TRY TO MINIMIZE THE AMOUNT OF THINGS PROMPTED AT A SINGLE TIME
    public class PlayerBattleRewardPayload : APIPlayerPayload
    {
        //If the player upgraded tiers, we will have an award
        public ChestSlot Chest { get; set; }
        //The number of victory points the player just earned
        public int VictoryPoints { get; set; }
        //If the player went to another tier, we need to tell the UI to prompt the player to play in diff bracket
        public bool TierChanged { get; set; }
        public int GoldAward { get; set; }
        /// <summary>
        /// Each entry is a full AchievementReportPayload with its own Player property.
        /// </summary>
        public List<AchievementReportPayload> achievementPayloads { get; set; }
        public int DestructionPoints { get; set; }
        //Challenge rewards.
        public GenericRewardPayload ChallengeRewards { get; set; }
        //If true, the challenge rewards attached are the final challenge loss rewards
        public bool ChallengeCompleted { get; set; }
        public bool PlayerWon { get; set; }
    }

    /// <summary>
    /// ======================================
    /// =============GENERIC
    /// ======================================
    /// </summary>
    public class GenericRewardPayload : APIPlayerPayload
    {
        public int GoldAwarded { get; set; }
        public int GemsAwarded { get; set; }
        public List<ChestOpenPayload> ChestPayloads { get; set; }
        public List<CardRewardObject> CardPayloads { get; set; }
        public List<AchievementReportPayload> AchievementPayloads { get; set; }
    }

    /// ======================================
    /// =============MEGA OFFERS
    /// ======================================
    public class MegaOfferPayload : GenericRewardPayload
    {
        /// <summary>
        /// Inherits the reward lists from GenericRewardPayload and adds purchase outcome and spend.
        /// </summary>
        public bool Succeeded { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The price is a double, so it is a display or reporting value, not an exact currency
        /// amount.
        /// </summary>
        public double LocalPrice { get; set; }
        public int GemsSpent { get; set; }
        public int GoldSpent { get; set; }
    }

    /// <summary>
    /// Same shape as MegaOfferPayload. The separate type only lets the two responses be told apart.
    /// </summary>
    public class PurchaseOfferPayload : MegaOfferPayload
    {
    }

    /// <summary>
    /// Adds no fields. It returns only the GenericRewardPayload rewards and Player.
    /// </summary>
    public class ChallengeOneTimeOfferPayload : GenericRewardPayload
    {
    }

    /// <summary>
    /// ======================================
    /// =============JoinChallenge
    /// ======================================
    /// </summary>
    public class JoinChallengePayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public int EntryFee { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// ======================================
    /// =============CHEST OPEN
    /// ======================================
    public class ChestOpenPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public string ErrorMessage { get; set; }
        public int ChestId { get; set; }
        public int Tier { get; set; }
        /// <summary>
        /// Null when the open fails, since nothing else signals failure besides Succeeded and
        /// ErrorMessage.
        /// </summary>
        public ChestReward Reward { get; set; }
        public int gemsSpent { get; set; }
        public List<AchievementReportPayload> achievementPayloads { get; set; }
    }

    /// ======================================
    /// =============STORE DATA
    /// ======================================
    //Same as APIPayload for how the data is passed back, but it has an added one (entry for NewStoreContent)
    //to let the server check when next to fetch store contents
    public class StoreContentsPayload : APIPlayerPayload
    {
        //New store content is now there, so you need to fetch it.
        public bool NewStoreContent { get; set; }
    }

    /// ======================================
    /// =============TUTORIAL UPDATE
    /// ======================================
    public class TutorialUpdatePayload : APIPlayerPayload
    {
        public bool NewTutorialAvailable { get; set; }
    }

    /// ======================================
    /// =============TUTORIAL GEMS
    /// ======================================
    public class TutorialGemsPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public int GemsAmount { get; set; }
    }

    /// ======================================
    /// =============REFRESH DEALS
    /// ======================================
    public class RefreshDealsPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public int GoldAward { get; set; }
    }

    /// =====================================
    ///============ PurchaseCard
    /// =====================================
    public class PurchaseCardPayload : APIPlayerPayload
    {
        //To let know if we succeeded, if failed return
        public bool Succeeded { get; set; }
        //If we succeeded, then return the card we bought for item making sprites reference.
        public CardId PurchasedCard { get; set; }
        //We return how many cards we have that way we will know what to update with. (just in case we need to change cards)
        public int NewCardCount { get; set; }
        //New store content is now there, so you need to fetch it.
        public bool NewStoreContent { get; set; }
        public int gemsSpent { get; set; }
        public int goldSpent { get; set; }
        public int goldValue { get; set; }
        public int quantity { get; set; }
    }

    /// =====================================
    ///============ PurchaseGold
    /// =====================================
    public class PurchaseGoldPayload : APIPlayerPayload
    {
        //To let know if we succeeded, if failed return
        public bool Succeeded { get; set; }

        //If we succeeded, then return the gold we bought.
        public int GoldAmount { get; set; }

        //New store content is now there, so you need to fetch it.
        public bool NewStoreContent { get; set; }
        public int gemsSpent { get; set; }
    }

    /// =====================================
    ///============ PURCHASE GEMS
    /// =====================================
    public class PurchaseGemsPayload : APIPlayerPayload
    {
        //To let know if we succeeded, if failed return
        public bool Succeeded { get; set; }

        public int GemAmount { get; set; }
        public double LocalPrice { get; set; }
        public bool NewStoreContent { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class PurchaseTierBundlePayload : APIPlayerPayload
    {
        /// <summary>
        /// To let know if we succeeded, if failed it will get the error message
        /// </summary>
        public bool Succeeded { get; set; }

        /// <summary>
        /// The number of gems we gained.
        /// </summary>
        public int GemAmount { get; set; }

        /// <summary>
        /// The amount of gold we gained.
        /// </summary>
        public int GoldAmount { get; set; }

        /// <summary>
        /// The price we paid
        /// </summary>
        public double LocalPrice { get; set; }

        /// <summary>
        /// Whether a new tier bundle offer has become available
        /// </summary>
        public bool NewStoreContent { get; set; }

        /// <summary>
        /// The chest we given by the tier bundle offer.
        /// </summary>
        public ChestReward Reward { get; set; }

        public List<AchievementReportPayload> achievementPayloads { get; set; }

        /// <summary>
        /// The error message
        /// </summary>
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// ======================================
    /// =============SERVER PING
    /// ======================================
    /// </summary>
    public class ServerPingPayload : APIPayload
    {
        /// <summary>
        /// Json.NET writes DateTime as ISO 8601 text, and DateTimeKind decides whether an offset or
        /// Z is included.
        /// </summary>
        public DateTime ServerDateTime { get; set; }
        public bool CheckStoreContent { get; set; }
        public bool CheckFreeChests { get; set; }
        public bool CheckChampionChests { get; set; }
        public bool CheckActionQueue { get; set; }
        public bool CheckChallenges { get; set; }
        public bool CheckChallengeRules { get; set; }
    }

    /// <summary>
    /// ======================================
    /// =============UPGRADE CARD
    /// ======================================
    /// </summary>
    public class UpgradeCardPayload : APIPlayerPayload
    {
        /// <summary>
        /// A card upgrade can level the player up, and the returned Player already reflects it.
        /// </summary>
        public bool PlayerLeveledUp { get; set; }
        public bool Succeeded { get; set; }
        public int gemsSpent { get; set; }
        public int goldSpent { get; set; }
        public List<AchievementReportPayload> achievementPayloads { get; set; }
    }

    /// ======================================
    /// =============LOGIN
    /// ======================================
    /// This payload should be returned from login requests. In the case of log in through GPS/GPGS there will be no connection token
    /// and the client will have to send one through the client command to the server as soon as possible.
    public class LoginPayload : APIPlayerPayload
    {
        public string sessionToken { get; set; }
        public string activeBattleToken { get; set; }
        /// <summary>
        /// A free-form string, not an enum, so server and client must agree on its exact spelling.
        /// </summary>
        public string LoginResult { get; set; }//Success, Failure, Ban
        public int banDays { get; set; }
        public string currentEmoteSet { get; set; }
        public Clan playerClan { get; set; }
        // Any actions that the player has that has been processed when they were offline
        public List<ProcessedAction> processedActions { get; set; }
    }

    public class SetNamePayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public string errorCode { get; set; }
    }

    /// <summary>
    /// Plain data entries. Unlike APIPayload subclasses, they have no JSON ToString override.
    /// </summary>
    public class InfoFriendForRequest
    {
        public string socialID { get; set; }
        public SocialSource source { get; set; }
    }

    public class FriendInfoRequestData : APIPayload
    {
        public List<InfoFriendForRequest> friendsInfo { get; set; }
    }

    public class SiegeSocialInfo
    {
        public string socialID { get; set; }
        public SocialSource source { get; set; }
        public string gameName { get; set; }
        public string publicProfileId { get; set; }
    }

    public class SiegeSocialDataPayload : APIPayload
    {
        List<SiegeSocialInfo> socialInfo { get; set; }
    }

    /// =====================================
    ///============ Achievement
    /// =====================================
    public class AchievementReportPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public AchievementId AchievementId { get; set; }
        public bool JustCompleted { get; set; }
        public int GoldReward { get; set; }
        public int GemReward { get; set; }

        //New progression just occurred.
        public bool NewProgress { get; set; }
        public int Increment { get; set; }
    }

    /// <summary>
    /// Not an APIPayload, so ToString is the default type name, not JSON.
    /// </summary>
    public class IAPVerifyInfo
    {
        public string id { get; set; }
        public string playerId { get; set; }
        public string playerPublicId { get; set; }
        public string iapID { get; set; }
        public string googlePurchaseData { get; set; }
        public string googleSignature { get; set; }
        public string appleReceipt { get; set; }
        public string platform { get; set; }
        public bool sandbox { get; set; }
        /// <summary>
        /// Timestamp. The same Json.NET DateTimeKind rules apply as for ServerDateTime.
        /// </summary>
        public DateTime ts { get; set; }
        public string transactionID { get; set; }
        public string currencyCode { get; set; }
        public double localizedPrice { get; set; }
        public string localizedPriceString { get; set; }
        public string build { get; set; }
        public string payload { get; set; }
        public string culture { get; set; }
    }

    public class BattleTokenPayload : APIPayload
    {
        public string battleToken { get; set; }
        public int increaseRangeRequestInterval { get; set; }
        public bool isCancelable { get; set; }
    }

    public class ProcessActionQueuePayload : APIPlayerPayload
    {
        // Actions that have been processed on the server when you were disconnected
        public List<ProcessedAction> ProcessedActions { get; set; }
    }

    public class RemoveInboxMessagePayload : APIPlayerPayload
    {
        public ChestReward Reward { get; set; }
    }

    public class ProcessedAction
    {
        // Donations
        public int donationGoldReward { get; set; }
        public int donationXPReward { get; set; }
        public string donationRequestID { get; set; }
    }

    /// <summary>
    /// Not derived from APIPayload, so it carries no Player and no JSON ToString.
    /// </summary>
    public class ReplayDisplayPayload
    {
        public string ShareMessage { get; set; }
        public string P1DisplayName { get; set; }
        public string P1ClanName { get; set; }
        public string P2DisplayName { get; set; }
        public string P2ClanName { get; set; }
        public int P1ClanBackground { get; set; }
        public int P1ClanBorder { get; set; }
        public int P1ClanIcon { get; set; }
        public int P2ClanBackground { get; set; }
        public int P2ClanBorder { get; set; }
        public int P2ClanIcon { get; set; }
    }

    public class FriendlyBattleMessagePayload
    {
        public string ChallengeText { get; set; }
        public int InitiatorVictoryPoints { get; set; }
        public int InitiatorTier { get; set; }
    }

    public class UseChinaRoutePayload : APIPayload
    {
        public bool UseChinaRoute { get; set; }
    }

    public class CurrentChallengesPayload : APIPayload
    {
        public string challengeRulesHash { get; set; }
        // The minimum player level for this rule set, do not allow them to click challenges if they aren't at this level yet
        public int minPlayerLevel { get; set; }
        /// <summary>
        /// FindChallenge iterates this list, so it must be set before lookup.
        /// </summary>
        public List<ChallengeRule> Challenges { get; set; }

        /// <summary>
        /// Linear search. It returns the first rule with a matching Id, or null when none matches.
        /// A null Challenges list makes the foreach throw.
        /// </summary>
        public ChallengeRule FindChallenge(string challengeID)
        {
            foreach (ChallengeRule rule in Challenges)
            {
                // String == is an ordinal, case-sensitive comparison.
                if (rule.Id == challengeID)
                {
                    return rule;
                }
            }
            return null;
        }
    }
    #endregion Shared Components
}
