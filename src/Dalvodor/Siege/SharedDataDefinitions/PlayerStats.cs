/*
 * Holds the per-player records kept beside a profile: lifetime statistics, linked identities,
 * store-deal and offer state, progress with cards, chests and achievements, store contents,
 * location and attribution details, challenge state and an inbox. Most types only hold values and
 * have no behaviour. PlayerProgress carries the logic: it looks up or creates Card and Achievement
 * entries, prices cards and chests from a MetaRuleset and StoreContents, picks a tier from victory
 * points and pays achievement rewards into gold and gems. PlayerInbox keeps its list short by
 * replacing duplicates when a message is added and trimming entries once it grows past ten.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PlayerStats
    {
        /// <summary>
        /// Only cardPlayCount is created here; the DateTime properties start at DateTime.MinValue
        /// and the counters at 0 until set.
        /// </summary>
        public PlayerStats()
        {
            cardPlayCount = new Dictionary<int, int>();
        }

        public int LoginCount
        {
            get;
            set;
        }

        public DateTime LastLogin
        {
            get;
            set;
        }

        public DateTime NextToLastLogin
        {
            get;
            set;
        }

        public DateTime FirstLogin
        {
            get;
            set;
        }

        public string LastClientVersion
        {
            get;
            set;
        }

        public int Wins
        {
            get;
            set;
        }

        public int Losses
        {
            get;
            set;
        }

        public int Draws
        {
            get;
            set;
        }

        public int TotalGames
        {
            get;
            set;
        }

        public DateTime NextDailyChallenge
        {
            get;
            set;
        }

        public int GemsBought
        {
            get;
            set;
        }

        public int GoldBought
        {
            get;
            set;
        }

        public int ThreeStarWins
        {
            get;
            set;
        }

        /// <summary>
        /// Maps an int key to an int count; the constructor creates it empty, so callers can add to
        /// it without a null check.
        /// </summary>
        public Dictionary<int, int> cardPlayCount
        {
            get;
            set;
        }

        public int HighestVictoryPoints
        {
            get;
            set;
        }

        public int ChestsBought
        {
            get;
            set;
        }

        public int ChestsWon
        {
            get;
            set;
        }

        public int FreeChestsOpened
        {
            get;
            set;
        }

        public int ChampionChestsOpened
        {
            get;
            set;
        }

        public int TotalDonationsRecieved
        {
            get;
            set;
        }

        public int TotalDonated
        {
            get;
            set;
        }

        public int CurrentWinStreak
        {
            get;
            set;
        }

        public int CurrentLossStreak
        {
            get;
            set;
        }

        public int CurrentDrawStreak
        {
            get;
            set;
        }

        public int CurrentNonWinStreak
        {
            get;
            set;
        }

        public DateTime LastBattle
        {
            get;
            set;
        }

        public DateTime LastWin
        {
            get;
            set;
        }

        public DateTime LastRatedGame
        {
            get;
            set;
        }

        public string LastRatedVersion
        {
            get;
            set;
        }

        public int CardsDonatedToday
        {
            get;
            set;
        }

        public int DonationGoldEarnedToday
        {
            get;
            set;
        }

        public DateTime LastNewCardDate
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds one optional id per sign-in service, and each id starts as null.
    /// </summary>
    public class PlayerIdentities
    {
        public PlayerIdentities()
        {
        }

        public string FacebookID
        {
            get;
            set;
        }

        public string GameCenterID
        {
            get;
            set;
        }

        public string GooglePlayID
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Store-deal refresh settings and counters with no logic; the constructor sets nothing, so the
    /// bool starts false and the date at DateTime.MinValue.
    /// </summary>
    public class PlayerStoreDealState
    {
        public PlayerStoreDealState()
        {
        }

        public bool CanRefreshDeals
        {
            get;
            set;
        }

        public DateTime LastTimePlayerRefreshedDeals
        {
            get;
            set;
        }

        public int NumberOfDealRefreshesLeftToday
        {
            get;
            set;
        }

        public int GemCostToRefreshDeals
        {
            get;
            set;
        }

        public int TierToUnlockFeature
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Plain counters and timestamps for one offer; nothing in the class keeps the counts and the
    /// dates in step with each other.
    /// </summary>
    public class OfferHistory
    {
        public OfferHistory()
        {
            
        }
        
        public string Offer { get; set; }
        public int Seen { get; set; }
        public int Bought { get; set; }
        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen { get; set; }
        public DateTime LastBought { get; set; }
        public int SeenSameDay { get; set; }
        public int BoughtSameDay { get; set; }
        public int BoughtSameRun { get; set; }
        public int SeenSameSession { get; set; }
        public int BoughtSameSession { get; set; }
    }

    /// <summary>
    /// Describes an offer placed on a track: what it is, how it is shown and bought, and its time
    /// window. End, KeepUntil and DropAfter are nullable, so an unset time is null rather than a
    /// date.
    /// </summary>
    public class CurrentOffer
    {
        public CurrentOffer()
        {
            
        }
        
        public string Offer { get; set; }
        public string Track { get; set; }
        public DateTime? End { get; set; }
        public string ImageURL { get; set; }
        public string ButtonText { get; set; }
        public PromoMode Promo { get; set; }
        public OfferTimerMode TimerMode { get; set; }
        /// <summary>
        /// A new object's Type is Free, the first enum member, while Clear sets NONE, so a cleared
        /// offer and a fresh one differ here.
        /// </summary>
        public OfferPurchaseType Type { get; set; }
        public string IAPSKU { get; set; } 
        public int quantity { get; set; }
        public DateTime StartRun { get; set; }
        public DateTime? KeepUntil { get; set; }
        public DateTime? DropAfter { get; set; }
        public string Debug { get; set; }
        
        /// <summary>
        /// Resets the offer to empty. Promo is not touched and keeps its last value, and StartRun
        /// becomes DateTime.MinValue rather than null because it is not nullable.
        /// </summary>
        public void Clear()
        {
            Offer = null;
            End = null;
            ImageURL = null;
            ButtonText = null;
            Track = null;
            Type = OfferPurchaseType.NONE;
            IAPSKU = null;
            quantity = 0;
            StartRun = DateTime.MinValue;
            KeepUntil = null;
            DropAfter = null;
            TimerMode = OfferTimerMode.Off;
            Debug = null;
        }

        public enum PromoMode
        {
            None,
            Tab,
            GoStore,
            PopUp,
        }
        
        public enum OfferTimerMode
        {
            Off,
            End,
            Maximum,
            Minimum,
        }

        public enum OfferPurchaseType
        {
            Free,
            IAP,
            Gem,
            Coin,
            NONE,
        }
    }

    public class OfferState
    {
        /// <summary>
        /// A public static field, shared by every instance and assignable from anywhere.
        /// </summary>
        public static int OfferTracks = 3;
        /// <summary>
        /// On a fresh object all three properties are null, so each check passes and all three
        /// collections start empty.
        /// </summary>
        public OfferState()
        {
            if (CurrentOffers == null)
            {
                CurrentOffers = new Dictionary<string, CurrentOffer>();
            }
            if (PreviousOffers == null)
            {
                PreviousOffers = new Dictionary<string, CurrentOffer>();
            }
            if (OfferHistory == null)
            {
                OfferHistory = new List<OfferHistory>();
            }
        }

        public Dictionary<string, CurrentOffer> CurrentOffers { get; set; }
        public Dictionary<string, CurrentOffer> PreviousOffers { get; set; }
        public List<OfferHistory> OfferHistory { get; set; }

        /// <summary>
        /// Returns the offer stored under track, or null when none is stored; the default track is
        /// shopa1. If CurrentOffers has been set to null, an empty dictionary is put back first so
        /// the lookup does not fail on it. A null track still makes ContainsKey throw.
        /// </summary>
        public CurrentOffer GetCurrentOffer(string track = "shopa1")
        {
            if (CurrentOffers == null)
            {
                CurrentOffers = new Dictionary<string, CurrentOffer>();
            }
            
            if (CurrentOffers.ContainsKey(track))
            {
                return CurrentOffers[track];
            }
            else
            {
                return null;
            }
        }
    }

    public class PlayerProgress
    {
        /// <summary>
        /// Creates four chest slots, all null, and two empty lists. Cards, Achievements and the
        /// other purchased lists stay null until assigned; GetAchievementProgress creates
        /// Achievements itself.
        /// </summary>
        public PlayerProgress()
        {
            CurrentChests = new ChestSlot[4];
            AwardedKingdoms = new List<KingdomId>();
            purchasedLimitedBundle = new List<CardId>();
        }

        public int Level
        {
            get;
            set;
        }

        public int Tier
        {
            get;
            set;
        }

        public int VictoryPoints
        {
            get;
            set;
        }

        public int HighestTier
        {
            get;
            set;
        }

        public int Experience
        {
            get;
            set;
        }

        public int Gold
        {
            get;
            set;
        }

        public int Gems
        {
            get;
            set;
        }

        public List<Achievement> Achievements
        {
            get;
            set;
        }

        public ChestSlot[] CurrentChests
        {
            get;
            set;
        }

        public int ChestRewardSequenceIndex
        {
            get;
            set;
        }

        public int PrestigeBattleChestIndex
        {
            get;
            set;
        }

        public List<KingdomId> AwardedKingdoms
        {
            get;
            set;
        }

        /// <summary>
        /// Must be non-null before HasCard, AddCard, HighestCardLevel or GetCardById run, because
        /// they iterate it without a check.
        /// </summary>
        public List<Card> Cards
        {
            get;
            set;
        }

        public int BestSeasonRank
        {
            get;
            set;
        }

        public int LastSeasonRank
        {
            get;
            set;
        }
        
        public int CurrentSeasonBestTier
        {
            get;
            set;
        }
        public int PrestigePoints { get; set; }

        public List<CardId> purchasedLimitedBundle
        {
            get;
            set;
        }

        public List<TierBundleID> purchasedTierBundle
        {
            get;
            set;
        }

        public List<int> purchasedTierBundleTiers
        {
            get;
            set;
        }
        
        public List<string> purchasedMegaOffers
        {
            get;
            set;
        }
        
        public bool JustReachedTier
        {
            get;
            set;
        }

        /// <summary>
        /// Linear search by id; the first matching Card decides the result.
        /// </summary>
        public bool HasCard(CardId cardId)
        {
            foreach(Card i in Cards)
            {
                if(i.CardId == cardId)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Adds a Card carrying only the id when the player lacks one, so calling it twice leaves a
        /// single entry.
        /// </summary>
        public void AddCard(CardId cardId)
        {
            if(HasCard(cardId))
            {
                return;
            }
            Card addCard = new Card();
            addCard.CardId = cardId;
            Cards.Add(addCard);
        }

        /// <summary>
        /// Starts at 0, so an empty list, or one where every level is 0 or below, returns 0.
        /// </summary>
        public int HighestCardLevel()
        {
            int level = 0;
            for (int i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].Level > level)
                {
                    level = Cards[i].Level;
                }
            }
            return level;
        }

        /// <summary>
        /// Returns the existing Card for the id. If there is none, createNewProgress true appends a
        /// new Card with that id and returns it, and false returns null and leaves the list
        /// unchanged.
        /// </summary>
        public Card GetCardById(CardId cardId, bool createNewProgress)
        {
            for(int i = 0; i < Cards.Count; i++)
            {
                if(Cards[i].CardId == cardId)
                {
                    return Cards[i];
                }
            }
            if(createNewProgress)
            {
                Card newCard = new Card();
                newCard.CardId = cardId;
                Cards.Add(newCard);
                return newCard;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True when the gem cost is at most the current gems, so an exact balance is enough.
        /// </summary>
        public bool CanAfforGold(GoldStoreItemRule rule)
        {
            return rule.GemCost <= Gems;
        }

        /// <summary>
        /// Prices the card through GetCardCost2, using the rarity from its MetaCardRule, and
        /// compares the result with Gold; an equal amount is affordable.
        /// </summary>
        public bool CanAfforCard(StoreContents contents, MetaRuleset rules, CardId cardId, int slot, int quantity)
        {
            MetaCardRule rule = rules.GetCardRule(cardId);
            return GetCardCost2(contents, rules, rule.Rarity, slot, quantity) <= Gold;
        }

        /// <summary>
        /// Raises the chest's base price by a tier factor, with the tier capped at 8. With
        /// BaseStoreCost 100 and a factor of 0.5, Tier 3 gives 100 + 150 = 250, and any Tier above
        /// 8 is priced like Tier 8: 100 + 400 = 500. The cast to int drops any fraction of the
        /// surcharge.
        /// </summary>
        public int GetChestCost(MetaRuleset rules, int chestId)
        {
            int baseCost = rules.GetChestById(chestId).BaseStoreCost;
            int costToReturn = baseCost + (int)(baseCost * rules.StoreRules.ChestTierCostFactor * Math.Min(8, Tier));
            return costToReturn;
        }

        /// <summary>
        /// Sums the price of count cards of one rarity. Each card costs the base plus a surcharge
        /// that grows with how many of that rarity were already bought. The scale is divided by
        /// 100, so it acts as a percentage per earlier purchase. With base 100, scale 10 and 2
        /// already bought, buying 3 costs 120 + 130 + 140 = 390. A count of 0 returns 0.
        /// </summary>
        public int GetCardCost2(StoreContents contents, MetaRuleset rules, Rarity cardRarity, int slot, int count)
        {
            int baseCost = 0;
            int cardTypesBought = contents.CardTypesBought[(int)cardRarity];
            baseCost = rules.StoreRules.BaseCardCosts[(int)cardRarity];
            int cardCostScale = rules.StoreRules.CardCostScaleFactorsScaled[(int)cardRarity];
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += (baseCost + (int)Math.Floor(baseCost * cardCostScale * cardTypesBought / 100f));
                // Only the local copy grows; contents.CardTypesBought is not changed here.
                cardTypesBought++;
            }

            return sum;
        }

        /// <summary>
        /// Finds the highest tier whose threshold VictoryPoints reaches, stopping at the first
        /// threshold not reached, which assumes TierRules rises from index 0. An empty list, or
        /// points below the first threshold, give tier 0.
        /// </summary>
        public int CalculateNewTier(MetaRuleset ruleset)
        {
            int newTier = 0;
            for (int i = 0; i < ruleset.TierRules.Count; i++)
            {
                if (VictoryPoints >= ruleset.TierRules[i])
                {
                    newTier = i;
                }
                else
                {
                    break;
                }
            }

            // Grace band against demotion: a player below Tier 9 who would drop keeps the current
            // tier while still within TierLossThreshold of that tier's threshold. With thresholds
            // 0, 100 and 300, a loss threshold of 20 and Tier 2, 290 points stays at 2 while 270
            // drops to 1. Promotion is never held back, since the check needs Tier above newTier.
            if (Tier < 9 && Tier > newTier && VictoryPoints >= (ruleset.TierRules[Tier] - ruleset.TierLossThreshold))
            {
                newTier = Tier;
            }
            
            return newTier;
        }

        /// <summary>
        /// Returns the achievement entry for id, creating the list and an empty entry when either
        /// is missing. Because of this, AchievementComplete and AchievementRewarded also add an
        /// entry for an id they have not seen.
        /// </summary>
        public Achievement GetAchievementProgress(AchievementId id)
        {
            if (Achievements == null)
            {
                Achievements = new List<Achievement>();
            }

            foreach (Achievement achievement in Achievements)
            {
                if (achievement.AchievementId == id)
                {
                    return achievement;
                }
            }

            Achievement newAchievement = new Achievement();
            newAchievement.AchievementId = id;
            Achievements.Add(newAchievement);
            return newAchievement;
        }

        public bool AchievementComplete(AchievementId id)
        {
            Achievement progress = GetAchievementProgress(id);
            return progress.Achieved;
        }

        public bool AchievementRewarded(AchievementId id)
        {
            Achievement progress = GetAchievementProgress(id);
            return progress.Rewarded;
        }

        /// <summary>
        /// Adds progress to one achievement of player.PlayerProgress and clamps it to the rule's
        /// NumberToComplete. On completion it pays gold and gems into that same progress and
        /// records each step in the returned payload.
        /// </summary>
        public AchievementReportPayload AddProgressToAchievement(Player player, MetaRuleset ruleset, AchievementId id, int progressAmount)
        {
            if (Achievements == null)
            {
                Achievements = new List<Achievement>();
            }

            AchievementReportPayload report = new AchievementReportPayload();
            report.AchievementId = id;

            Achievement achievement = player.PlayerProgress.GetAchievementProgress(id);
            // An already achieved entry returns a report with only AchievementId set here; nothing
            // is added or paid.
            if (achievement.Achieved)
            {
                return report;
            }

            report.NewProgress = true;
            report.Succeeded = true;
            AchievementRule rule = ruleset.GetAchievementRule(id);

            // Overshoot is cut, so Progress stops exactly at NumberToComplete and the report shows
            // only the part used. Progress 8, an amount of 5 and a target of 10 give Progress 10
            // and Increment 2.
            if (achievement.Progress + progressAmount > rule.NumberToComplete)
            {
                progressAmount = rule.NumberToComplete - achievement.Progress;
                achievement.Progress = rule.NumberToComplete;
            }
            else
            {
                achievement.Progress += progressAmount;
            }

            report.Increment = progressAmount;

            if (achievement.Progress >= rule.NumberToComplete)
            {
                report.JustCompleted = true;
                // Rewarded is set only when the rule pays gems or gold; a rule with both rewards
                // at 0 is marked Achieved but not Rewarded.
                if (rule.GemReward != 0 || rule.GoldReward != 0)
                {
                    player.PlayerProgress.Gems += rule.GemReward;
                    player.PlayerProgress.Gold += rule.GoldReward;
                    report.GemReward = rule.GemReward;
                    report.GoldReward = rule.GoldReward;
                    achievement.Rewarded = true;
                }

                achievement.Achieved = true;
            }

            return report;
        }
    }

    public class StoreContents
    {
        /// <summary>
        /// NextStoreRotation starts at DateTime.MinValue, earlier than any real time, and the lists
        /// stay null until assigned.
        /// </summary>
        public StoreContents()
        {
            NextStoreRotation = DateTime.MinValue;
        }

        /// <summary>
        /// Indexed by Rarity cast to int in GetCardCost2, so it needs an element for each rarity
        /// that is priced.
        /// </summary>
        public List<int> CardTypesBought
        {
            get;
            set;
        }

        public List<int> ChestTypesBought
        {
            get;
            set;
        }

        public List<CardId> slotCardIds
        {
            get;
            set;
        }

        public DateTime NextStoreRotation
        {
            get;
            set;
        }

        public int RotationCount
        {
            get;
            set;
        }

        public LimitedCardBundleRule limitedCardBundle
        {
            get;
            set;
        }

        public string tierBundleOfferV2
        {
            get;
            set;
        }

        public bool isNewOfferV2
        {
            get;
            set;
        }
        
        public int ChestDiscount { get; set; }

        public int GoldDiscount { get; set; }

        /// <summary>
        /// Serializes all public properties, including the nested limitedCardBundle, with
        /// Newtonsoft.Json.
        /// </summary>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
    
    /// <summary>
    /// Location, contact and attribution details with no logic; every property starts at its
    /// default.
    /// </summary>
    public class PlayerInformation
    {
        public PlayerInformation()
        {
        }

        public string CountryCode
        {
            get;
            set;
        }

        public string LanguageCode
        {
            get;
            set;
        }

        public string ContinentCode
        {
            get;
            set;
        }

        public string CityName
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a missing coordinate is null and not 0; the same holds for Longitude.
        /// </summary>
        public double? Latitude
        {
            get;
            set;
        }

        public double? Longitude
        {
            get;
            set;
        }

        public string TimeZone
        {
            get;
            set;
        }

        public string ISP
        {
            get;
            set;
        }

        public string Email
        {
            get;
            set;
        }

        public string Gender
        {
            get;
            set;
        }

        public string FirstName
        {
            get;
            set;
        }

        public string LastName
        {
            get;
            set;
        }

        public int AgeMin
        {
            get;
            set;
        }

        public AttributionData AttributionData
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Plain string fields for install attribution, each starting as null.
    /// </summary>
    public class AttributionData
    {
        public AttributionData()
        {
        }

        public string AdGroup
        {
            get;
            set;
        }

        public string Campaign
        {
            get;
            set;
        }

        public string ClickLabel
        {
            get;
            set;
        }

        public string Creative
        {
            get;
            set;
        }

        public string Network
        {
            get;
            set;
        }

        public string TrackerName
        {
            get;
            set;
        }

        public string TrackerToken
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One challenge's running wins, losses and completion flag, identified by id; nothing here
    /// sets Complete from the counts.
    /// </summary>
    public class ChallengeState
    {
        public ChallengeState()
        {
        }

        public string id
        {
            get;
            set;
        }

        public int Wins
        {
            get;
            set;
        }

        public int Losses
        {
            get;
            set;
        }

        public bool Complete
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Neither collection is created by the constructor, so both are null until assigned.
    /// </summary>
    public class ChallengeHistory
    {
        public ChallengeHistory()
        {
        }

        public List<string> ClaimedChallengeRewards
        {
            get;
            set;
        }

        public Dictionary<string, int> ChallengeEntryCount
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One inbox message. Which fields are filled depends on EntryType, as set by the PlayerInbox
    /// Add methods, and unset fields stay null or 0.
    /// </summary>
    public class PlayerInboxEntry
    {
        public PlayerInboxEntry()
        {
        }
        public InboxEntryType EntryType { get; set; }
        public DateTime Created { get; set; }
        public string id { get; set; }
        public string UserHeading { get; set; }
        public string UserText { get; set; }
        public string PlayerPublicProfileID { get; set; }
        public string PlayerName { get; set; }
        public string ClanID { get; set; }
        public string ClanName { get; set; }
        public int ExperienceAward { get; set; }
        public int GoldAward { get; set; }
        public int GemAward { get; set; }
        /// <summary>
        /// ChestAwardTier goes with ChestAward; AddCustomerServiceMessage sets it to -1 when no
        /// tier is passed.
        /// </summary>
        public int ChestAward { get; set; }
        public int ChestAwardTier { get; set; }
    }

    public class PlayerInbox
    {
        /// <summary>
        /// The count above which each Add method calls RemoveOldEntries; protected entry types can
        /// keep the list above it.
        /// </summary>
        private const int InboxEntryLimit = 10;
        /// <summary>
        /// The age limit used by RemoveOldEntries, measured back from DateTime.UtcNow.
        /// </summary>
        private const int DaysToKeepInboxMessages = 7;
        public PlayerInbox()
        {
            if (entries == null)
            {
                entries = new List<PlayerInboxEntry>();
            }
        }

        public List<PlayerInboxEntry> entries
        {
            get;
            set;
        }

        /// <summary>
        /// Adds a prestige chest award without removing any earlier one. The chest id comes from
        /// the rules by the name Prestige, and the tier is stored alongside it.
        /// </summary>
        public void AddPrestigeAwardMesage(MetaRuleset rules, DateTime messageTime, int prestigeTierLevel)
        {
            entries.Add(new PlayerInboxEntry()
            {
                EntryType = InboxEntryType.PrestigeAward,
                Created = messageTime,
                id = Guid.NewGuid().ToString(),
                ChestAward = rules.GetChestIDByName("Prestige"),
                ChestAwardTier = prestigeTierLevel
            });

            if (entries.Count > PlayerInbox.InboxEntryLimit)
            {
                RemoveOldEntries();
            }
        }

        /// <summary>
        /// Keeps one join request per requester: any earlier request from the same public profile
        /// id is removed before the new one is added.
        /// </summary>
        public void AddRequestJoinClan(DateTime messageTime, string playerName, string requesterPublicProfileID)
        {
            RemoveEntries((PlayerInboxEntry entry) => {
                return entry.EntryType == InboxEntryType.JoinClanRequest && entry.PlayerPublicProfileID == requesterPublicProfileID; 
            });

            entries.Add(new PlayerInboxEntry()
            {
                EntryType = InboxEntryType.JoinClanRequest,
                Created = messageTime,
                id = Guid.NewGuid().ToString(),
                PlayerName = playerName,
                PlayerPublicProfileID = requesterPublicProfileID
            });

            if (entries.Count > PlayerInbox.InboxEntryLimit)
            {
                RemoveOldEntries();
            }
        }

        /// <summary>
        /// Keeps one invite per clan, so a newer invite replaces the older one whoever sent it.
        /// </summary>
        public void AddClanInvite(DateTime messageTime, string clanName, string clanID, string playerName, string requesterPublicProfileID)
        {
            RemoveEntries((PlayerInboxEntry entry) => {
                return entry.EntryType == InboxEntryType.ClanInvite && entry.ClanID == clanID;
            });

            entries.Add(new PlayerInboxEntry()
            {
                EntryType = InboxEntryType.ClanInvite,
                Created = messageTime,
                id = Guid.NewGuid().ToString(),
                ClanName = clanName,
                ClanID = clanID,
                PlayerName = playerName,
                PlayerPublicProfileID = requesterPublicProfileID
            });

            if (entries.Count > PlayerInbox.InboxEntryLimit)
            {
                RemoveOldEntries();
            }
        }

        /// <summary>
        /// Keeps one clan message per clan, so the latest replaces any earlier one from that clan
        /// whoever wrote it.
        /// </summary>
        public void AddClanMessage(DateTime messageTime, string clanName, string clanID, string playerName, string playerId, string messageHeader, string messageBody)
        {
            RemoveEntries((PlayerInboxEntry entry) => {
                return entry.EntryType == InboxEntryType.ClanMessage && entry.ClanID == clanID;
            });

            entries.Add(new PlayerInboxEntry()
            {
                EntryType = InboxEntryType.ClanMessage,
                Created = messageTime,
                id = Guid.NewGuid().ToString(),
                ClanName = clanName,
                ClanID = clanID,
                PlayerName = playerName,
                PlayerPublicProfileID = playerId,
                UserHeading = messageHeader,
                UserText = messageBody
            });

            if (entries.Count > PlayerInbox.InboxEntryLimit)
            {
                RemoveOldEntries();
            }
        }

        /// <summary>
        /// Keeps the two most recent earlier direct messages from the same sender in the same clan,
        /// then adds the new one, so at most three remain. Older matches nearer the front of the
        /// list are removed.
        /// </summary>
        public void AddClanMessageDirect(DateTime messageTime, string clanName, string clanID, string playerName, string playerId, string messageHeader, string messageBody)
        {
            RemoveExcessEntries((PlayerInboxEntry entry) => {
                return entry.EntryType == InboxEntryType.ClanMessageDirect && entry.ClanID == clanID && entry.PlayerPublicProfileID == playerId;
            } , 2);

            entries.Add(new PlayerInboxEntry()
            {
                EntryType = InboxEntryType.ClanMessageDirect,
                Created = messageTime,
                id = Guid.NewGuid().ToString(),
                ClanName = clanName,
                ClanID = clanID,
                PlayerName = playerName,
                PlayerPublicProfileID = playerId,
                UserHeading = messageHeader,
                UserText = messageBody
            });

            if (entries.Count > PlayerInbox.InboxEntryLimit)
            {
                RemoveOldEntries();
            }
        }

        /// <summary>
        /// Clears join requests, clan messages and direct messages; clan invites and kick
        /// notifications are kept.
        /// </summary>
        public void ClearInboxWhenLeavingClan()
        {
            RemoveEntries((PlayerInboxEntry entry) => {
                return entry.EntryType == InboxEntryType.JoinClanRequest || entry.EntryType == InboxEntryType.ClanMessage || entry.EntryType == InboxEntryType.ClanMessageDirect;
            });
        }

        /// <summary>
        /// UserHeading is set to the fixed text KickNotification, and the kicker's name goes in
        /// PlayerName.
        /// </summary>
        public void AddKickedNotification(DateTime messageTime, string kickedByName, string clanName)
        {            
            entries.Add(new PlayerInboxEntry()
            {
                EntryType = InboxEntryType.KickNotification,
                Created = messageTime,
                id = Guid.NewGuid().ToString(),
                UserHeading = "KickNotification",
                PlayerName = kickedByName,
                ClanName = clanName
            });

            if (entries.Count > PlayerInbox.InboxEntryLimit)
            {
                RemoveOldEntries();
            }
        }

        /// <summary>
        /// Returns the new entry so the caller can read its generated id. If trimming runs, this
        /// entry's type protects it from removal in both passes.
        /// </summary>
        public PlayerInboxEntry AddCustomerServiceMessage(DateTime messageTime, string messageHeader, string messageBody, int experienceAward, int goldAward, int gemAward, int chestAward, int chestAwardTier = -1)
        {
            PlayerInboxEntry newEntry = new PlayerInboxEntry()
            {
                EntryType = InboxEntryType.CustomerServiceMessage,
                Created = messageTime,
                id = Guid.NewGuid().ToString(),
                UserHeading = messageHeader,
                UserText = messageBody,
                ExperienceAward = experienceAward,
                GoldAward = goldAward,
                GemAward = gemAward,
                ChestAward = chestAward,
                ChestAwardTier = chestAwardTier
            };

            entries.Add(newEntry);

            if (entries.Count > PlayerInbox.InboxEntryLimit)
            {
                RemoveOldEntries();
            }

            return newEntry;
        }

        /// <summary>
        /// Removes every entry with that id, not just the first.
        /// </summary>
        public void RemoveByID(string messageID)
        {
            RemoveEntries((PlayerInboxEntry entry) => {
                return entry.id == messageID;
            });
        }

        /// <summary>
        /// Returns the first entry with that id, or null when there is none.
        /// </summary>
        public PlayerInboxEntry GetEntry(string messageID)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].id == messageID)
                {
                    return entries[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Walks forward and steps the index back after each removal, so the element shifted into
        /// the gap is still checked.
        /// </summary>
        private void RemoveEntries(Predicate<PlayerInboxEntry> matchingFunction)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                PlayerInboxEntry entry = entries[i];
                if (matchingFunction(entry))
                {
                    entries.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Walks from the end counting matches. The first entriesToKeep matches met, those nearest
        /// the end and so added most recently, stay, and every earlier match is removed. Going
        /// backwards means a removal only shifts elements that were already visited.
        /// </summary>
        private void RemoveExcessEntries(Predicate<PlayerInboxEntry> matchingFunction, int entriesToKeep)
        {
            int matchedCount = 0;
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                PlayerInboxEntry entry = entries[i];
                if (matchingFunction(entry))
                {
                    matchedCount++;
                    if (matchedCount > entriesToKeep)
                    {
                        entries.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first drops entries older than seven days, except customer
        /// service and prestige messages. The second, while more than InboxEntryLimit remain, drops
        /// unprotected entries from the front of the list.
        /// </summary>
        public void RemoveOldEntries()
        {
            DateTime utcNow = DateTime.UtcNow;
            // Created values are compared with this UTC cutoff, so the messageTime passed to the
            // Add methods needs to be UTC for the age test to hold.
            DateTime weekOld = utcNow - TimeSpan.FromDays(DaysToKeepInboxMessages);

            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].EntryType != InboxEntryType.CustomerServiceMessage && 
                    entries[i].EntryType != InboxEntryType.PrestigeAward && 
                    entries[i].Created < weekOld)
                {
                    entries.RemoveAt(i);
                    i--;
                }
            }

            // Only join requests, clan invites and other unprotected types can be removed here; if
            // protected types alone exceed the limit, the list stays above it.
            for (int i = 0; i < entries.Count; i++)
            {
                //if there are still too many entries, delete up to the limit
                if (entries.Count > PlayerInbox.InboxEntryLimit &&
                    entries[i].EntryType != InboxEntryType.ClanMessage && 
                    entries[i].EntryType != InboxEntryType.ClanMessageDirect && 
                    entries[i].EntryType != InboxEntryType.CustomerServiceMessage &&
                    entries[i].EntryType != InboxEntryType.PrestigeAward &&
                    entries[i].EntryType != InboxEntryType.KickNotification)
                {
                    entries.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// True if any prestige entry was created at or after one day before date; entries dated
        /// after date also count.
        /// </summary>
        public bool HasPrestigeEntriesNearDate(DateTime date)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].EntryType == InboxEntryType.PrestigeAward && entries[i].Created >= date.AddDays(-1))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
