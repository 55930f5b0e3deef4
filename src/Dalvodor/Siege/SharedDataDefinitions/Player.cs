/*
 * Holds one player's saved account state (identity, clan, decks, chest timers, tutorial position,
 * store and challenge data) together with the rules that check and change it against a
 * MetaRuleset. Most game numbers live in PlayerProgress, which these methods read and update,
 * while the chest logic compares stored DateTime fields with DateTime.UtcNow. The methods call one
 * another: CopyDeck runs CanCopyDeck, which asks HasCard; LevelUpCard charges currency and then
 * calls AddExperience; StartUnlockChest and AwardTutorialGems move the tutorial on through
 * UpdateTutorial. The timer fields treat DateTime.MinValue as not yet started, and ToString writes
 * the object as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class Player
    {
        /// <summary>
        /// Fills in the six sub-objects tested below, so a new Player has usable store, inbox,
        /// deal, offer and challenge state; ChallengeHistory also gets an empty entry-count
        /// dictionary and claimed-rewards list. PlayerProgress, Stats and Decks are not created
        /// here, and methods such as DisplayLevel, SwitchDeck and AddVictoryPoints use them
        /// directly, so they must be assigned first. Info is created on demand by
        /// SetPlayerInformation.
        /// </summary>
        public Player()
        {
            if (StoreContents == null) { StoreContents = new StoreContents(); }
            if (Inbox == null) { Inbox = new PlayerInbox(); }
            if (StoreDealState == null) { StoreDealState = new PlayerStoreDealState(); }
            if (OfferState == null) { OfferState = new OfferState(); }
            if(ChallengeState == null) { ChallengeState = new ChallengeState(); }
            if(ChallengeHistory == null) { ChallengeHistory = new ChallengeHistory { ChallengeEntryCount = new Dictionary<string, int>(), ClaimedChallengeRewards = new List<string>() }; }
        }
        
        public string id { get; set; }
        public string PublicProfileID { get; set; }
        public string ClanID { get; set; }
        public string ClanName { get; set; }
        public List<string> AssociatedDeviceIDs {get; set;}
        public Dictionary<string, DeviceAssociation> AssociatedDevices { get; set; }
        public string DisplayName { get; set; }
        public PlayerProgress PlayerProgress { get; set; }
        public PlayerStats Stats { get; set; }
        public PlayerInformation Info { get; set; }
        public PlayerStoreDealState StoreDealState { get; set; }
        public OfferState OfferState { get; set; }
        public PlayerIdentities Identities { get; set; }

        public KingdomId CurrentKingdom { get; set; }

        /// <summary>
        /// Index into Decks of the deck in use. SwitchDeck keeps it within 0 to Decks.Count - 1,
        /// and UpdateTutorial and TutorialStateIsValid read Decks[CurrentDeck].
        /// </summary>
        public int CurrentDeck { get; set; }
        public List<Deck> Decks { get; set; }

        public StoreContents StoreContents { get; set; }

        /// <summary>
        /// Free-chest timer, where DateTime.MinValue means the timer was never started.
        /// FreeChestCount is the number of free chests waiting, and ProcessFreeChests raises it to
        /// at most 2.
        /// </summary>
        public DateTime NextFreeChest { get; set; }
        public int FreeChestCount { get; set; }
        /// <summary>
        /// Champion chests use the same timer scheme. ChampionChestRarityBump counts rarity
        /// upgrades. It serves as an index into ChampionUpgradePointsRequired and as an offset from
        /// the Champion1 chest id. ChampionChestPoints holds progress toward the next upgrade.
        /// </summary>
        public DateTime NextChampionChest { get; set; }
        public int ChampionChestCount { get; set; }
        public int ChampionChestRarityBump { get; set; }
        public int ChampionChestPoints { get; set; }

        /// <summary>
        /// The active tutorial and how many of its steps are done. UpdateTutorial only lets these
        /// move forward, and Tutorial.None marks the tutorials as finished.
        /// </summary>
        public Tutorial currentActiveTutorial { get; set; }
        public int completedTutorialActions { get; set; }

        public List<string> iosDevicePushTokens { get; set; }

        public DateTime banStartDate { get; set; }
        public int banDays { get; set; }

        public string PlayerIDHash { get; set; }
        public string dwtfi { get; set; }
        public PlayerInbox Inbox { get; set; }
        public DateTime NextDonationRequestTime { get; set; }
        public DateTime LastActionQueueCheckTime { get; set; }
        public ChallengeState ChallengeState { get; set; }
        public ChallengeHistory ChallengeHistory { get; set; }
        public List<ChestReward> PendingDraftRewards { get; set; }
        public string iOSPushToken { get; set; }
        public string GcmRegistrationID { get; set; }

        /// <summary>
        /// Trims surrounding whitespace before validating and stores the trimmed form, so "  Ann  "
        /// is saved as "Ann", while " ab " fails because it trims to two characters. Every
        /// rejection reports the same error key, including the reserved names, and errorText is
        /// empty on success. newName must be non-null because Trim is called on it directly.
        /// </summary>
        public bool SetPlayerName(string newName, out string errorText)
        {
            errorText = string.Empty;
            string trimmedName = newName.Trim();
            if(!IsNameValid(trimmedName))
            {
                errorText = "NameLengthIssue";
                return false;
            }
            DisplayName = trimmedName;
            return true;
        }

        /// <summary>
        /// Accepts 3 to 16 characters inclusive and rejects the two reserved words by exact,
        /// case-sensitive match, so "you" passes while "You" fails. "NewPlayer" is the placeholder
        /// that GetDisplayName swaps for a localized label, so rejecting it here means a chosen
        /// name never triggers that swap.
        /// </summary>
        public static bool IsNameValid(string name)
        {
            if(string.IsNullOrEmpty(name)
                || name.Length < 3
                || name.Length > 16
                || name == "NewPlayer"
                || name == "You")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the index is in range and differs from the current one, so true
        /// always means the deck changed. With an empty Decks list, Count - 1 is -1 and every index
        /// is rejected.
        /// </summary>
        public bool SwitchDeck(int newDeckIndex)
        {
            if (newDeckIndex < 0 || newDeckIndex > Decks.Count - 1)
            {
                return false;
            }
            if (newDeckIndex == CurrentDeck)
            {
                return false;
            }
            CurrentDeck = newDeckIndex;
            return true;
        }

        /// <summary>
        /// A copyable deck has exactly 4 troops and 8 spells, each a valid card type the player
        /// owns, with no repeats within a list. Sorting copies of the lists puts equal ids side by
        /// side, so a single comparison with the previous entry finds duplicates: troops [3, 1, 3,
        /// 2] sort to [1, 2, 3, 3] and fail at index 3. The caller's lists are left in their order.
        /// </summary>
        public bool CanCopyDeck(List<CardId> troopChoices, List<CardId> spellChoices)
        {
            if (troopChoices.Count != 4 || spellChoices.Count != 8)
            {
                return false;
            }
            List<CardId> sortedTroopChoices = troopChoices.OrderBy(x => x).ToList();
            List<CardId> sortedSpellChoices = spellChoices.OrderBy(x => x).ToList();
            for (int i = 0; i < sortedTroopChoices.Count; i++)
            {
                if (!SharedConstants.CardTypeValid(sortedTroopChoices[i]))
                {
                    return false;
                }
                if (!HasCard(sortedTroopChoices[i]))
                {
                    return false;
                }
                if (i > 0 && sortedTroopChoices[i - 1] == sortedTroopChoices[i])
                {
                    return false;
                }
            }
            for (int i = 0; i < sortedSpellChoices.Count; i++)
            {
                if (!SharedConstants.CardTypeValid(sortedSpellChoices[i]))
                {
                    return false;
                }
                if (!HasCard(sortedSpellChoices[i]))
                {
                    return false;
                }
                if (i > 0 && sortedSpellChoices[i - 1] == sortedSpellChoices[i])
                {
                    return false;
                }
            }
            return true;
        }

        // Have to run the check to see if the player can actually copy the deck
        public bool CopyDeck(int copyDeckIndex, List<CardId> troopChoices, List<CardId> spellChoices)
        {
            // The target slot is checked before the cards are, and only an existing slot can be
            // overwritten, so this never adds a deck to Decks.
            if (copyDeckIndex < 0 || copyDeckIndex > Decks.Count - 1)
            {
                return false;
            }
            if (!CanCopyDeck(troopChoices, spellChoices))
            {
                return false;
            }
            // The arrays come from the caller's lists in their given order, not from the sorted
            // copies used for validation, and ToArray gives the deck arrays of its own.
            Decks[copyDeckIndex].SpellCards = spellChoices.ToArray();
            Decks[copyDeckIndex].TroopCards = troopChoices.ToArray();
            return true;
        }

        /// <summary>
        /// Creates Info on first use and overwrites every location field on each call, passing
        /// nulls straight through. When the build region is CN and the ISP equals the one fixed
        /// name tested here, a different country is replaced with CN before it is stored.
        /// buildRegion itself is not kept.
        /// </summary>
        public void SetPlayerInformation(string continent, string country, string city, double? latitude, double? longitude, string timeZone, string isp, string buildRegion)
        {
            if(Info == null)
            {
                Info = new PlayerInformation();
            }
            if (buildRegion == "CN" && isp == "Zenlayer" && country != "CN")
            {
                country = "CN";
            }
            Info.ContinentCode = continent;
            Info.CountryCode = country;
            Info.CityName = city;
            Info.Longitude = longitude;
            Info.Latitude = latitude;
            Info.TimeZone = timeZone;
            Info.ISP = isp;
        }

        /// <summary>
        /// Builds three identical decks from the ruleset's starting hand. Each deck gets its own
        /// arrays from ToArray, so editing one deck leaves the other decks and the ruleset's hand
        /// unchanged.
        /// </summary>
        static List<Deck> StartingDeck(MetaRuleset rules)
        {
            List<Deck> newList = new List<Deck>();
            for(int i = 0; i < 3; ++i)
            {
                Deck newDeck = new Deck 
                { 
                    SpellCards = rules.StartingHand.SpellCards.ToArray(),
                    TroopCards = rules.StartingHand.TroopCards.ToArray()
                };
                newList.Add(newDeck);
            }
            return newList;
        }

        /// <summary>
        /// Same three-deck layout as StartingDeck, filled from the tutorial starting hand instead.
        /// </summary>
        static List<Deck> StartingTutorialDeck(MetaRuleset rules)
        {
            List<Deck> newList = new List<Deck>();
            for (int i = 0; i < 3; ++i)
            {
                Deck newDeck = new Deck
                {
                    SpellCards = rules.StartingTutorialHand.SpellCards.ToArray(),
                    TroopCards = rules.StartingTutorialHand.TroopCards.ToArray()
                };
                newList.Add(newDeck);
            }
            return newList;
        }
        
        /// <summary>
        /// Makes one Card per id in the starting hand, each at stored level 0 with quantity 0. An
        /// id repeated in the hand produces repeated entries.
        /// </summary>
        static List<Card> StartingCards(MetaRuleset rules)
        {
            List<Card> newCards = new List<Card>();
            for (int i = 0; i < rules.StartingHand.Cards.Count; ++i)
            {
                Card newCard = new Card 
                { 
                    CardId = rules.StartingHand.Cards[i],
                    Level = 0,
                    Quantity = 0
                };
                newCards.Add(newCard);
            }
            return newCards;
        }

        /// <summary>
        /// Tutorial counterpart of StartingCards, reading StartingTutorialHand.Cards.
        /// </summary>
        static List<Card> StartingTutorialCards(MetaRuleset rules)
        {
            List<Card> newCards = new List<Card>();
            for (int i = 0; i < rules.StartingTutorialHand.Cards.Count; ++i)
            {
                Card newCard = new Card
                {
                    CardId = rules.StartingTutorialHand.Cards[i],
                    Level = 0,
                    Quantity = 0
                };
                newCards.Add(newCard);
            }
            return newCards;
        }

        /// <summary>
        /// Stored levels start at zero, so Level 0 shows as 1 and Level 19 as 20, which is the cap
        /// that AddExperience and LevelUpCard check.
        /// </summary>
        public int DisplayLevel()
        {
            return this.PlayerProgress.Level + 1;
        }

        /// <summary>
        /// Clamps the tier to 8 before adding one, so any stored tier of 8 or more shows as 9: Tier
        /// 3 shows as 4 and Tier 12 as 9.
        /// </summary>
        public int CappedDisplayTier()
        {
            return System.Math.Min(this.PlayerProgress.Tier, 8) + 1;
        }

        /// <summary>
        /// Uncapped form of CappedDisplayTier, so Tier 12 shows as 13.
        /// </summary>
        public int DisplayTier()
        {
            return this.PlayerProgress.Tier + 1;
        }

        public void SetKingdom(KingdomId kingdomID)
        {
            this.CurrentKingdom = kingdomID;
        }

        /// <summary>
        /// Read-only availability test. A count of 2 means no more can be held, an unstarted timer
        /// counts as ready, and otherwise the current UTC time must be past NextFreeChest.
        /// </summary>
        public bool CheckFreeChests(MetaRuleset ruleset)
        {
            if (this.FreeChestCount == 2)
            {
                return false;
            }
            if (this.NextFreeChest == DateTime.MinValue)
            {
                return true;
            }
            if (DateTime.UtcNow > this.NextFreeChest)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the free-chest timer on and returns true when it changed anything. The first call
        /// only starts the timer and adds no chest. After that, each call made once the deadline
        /// has passed adds one chest.
        /// </summary>
        public bool ProcessFreeChests(MetaRuleset ruleset)
        {
            if (this.NextFreeChest == DateTime.MinValue)
            {
                this.NextFreeChest = DateTime.UtcNow + TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes);
                return true;
            }
            if (this.FreeChestCount == 2)
            {
                return false;
            }
            if (DateTime.UtcNow > this.NextFreeChest)
            {
                this.FreeChestCount++;
                // Only the step from zero to one chest reschedules. Reaching two leaves
                // NextFreeChest in the past, and CheckFreeChests then reports false because of the
                // count.
                if (this.FreeChestCount == 1)
                {                
                    // The overshoot is how long ago the deadline passed. If FreeChestMinutes is
                    // 240 and the deadline passed 30 minutes ago, the next deadline becomes now
                    // plus 210 minutes, which keeps the schedule tied to the old deadline. An
                    // overshoot longer than a full interval means a second chest was earned too,
                    // so the count goes to 2 and the timer is not moved.
                    TimeSpan timeOver = DateTime.UtcNow - this.NextFreeChest; 
                    if (timeOver > TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes))
                    {
                        this.FreeChestCount++;
                    }
                    else
                    {
                        this.NextFreeChest = DateTime.UtcNow + (TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes) - timeOver);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Champion version of CheckFreeChests, with the same order of tests on ChampionChestCount
        /// and NextChampionChest.
        /// </summary>
        public bool CheckChampionChests(MetaRuleset ruleset)
        {
            if (this.ChampionChestCount == 2)
            {
                return false;
            }
            if (this.NextChampionChest == DateTime.MinValue)
            {
                return true;
            }
            if (DateTime.UtcNow > this.NextChampionChest)
            {
                return true;
            }
            return false;
        }

        public bool ProcessChampionChests(MetaRuleset ruleset)
        {
            // Unlike the free chest, the first call here both grants a champion chest and starts
            // the timer.
            if (this.NextChampionChest == DateTime.MinValue)
            {
                this.ChampionChestCount++;
                this.NextChampionChest = DateTime.UtcNow + TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.ChampionChestMinutes);
                return true;
            }
            if (this.ChampionChestCount == 2)
            {
                return false;
            }
            // From here the logic matches ProcessFreeChests: one chest per expiry, with the
            // overshoot either carried into the next deadline or, when longer than
            // ChampionChestMinutes, granting a second chest.
            if (DateTime.UtcNow > this.NextChampionChest)
            {
                this.ChampionChestCount++;
                if (this.ChampionChestCount == 1)
                {   
                    TimeSpan timeOver = DateTime.UtcNow - this.NextChampionChest; 
                    if (timeOver > TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.ChampionChestMinutes))
                    {
                        this.ChampionChestCount++;
                    }
                    else
                    {
                        this.NextChampionChest = DateTime.UtcNow + (TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.ChampionChestMinutes) - timeOver);                    
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Points count only while at least one champion chest is waiting. Reaching the threshold
        /// at index ChampionChestRarityBump subtracts that threshold, moves to the next one and
        /// keeps the rest. With thresholds [10, 20], bump 0 and 8 points, adding 5 gives 13, so
        /// points become 3 and the bump becomes 1. At most one upgrade happens per call, even when
        /// the total covers several thresholds.
        /// </summary>
        public void AddChampionChestPoints(MetaRuleset rules, int points)
        {
            if(this.ChampionChestCount > 0)
            {
                ChampionChestPoints += points;
                if(rules.ChestRewardRuleset.ChampionUpgradePointsRequired.Count > ChampionChestRarityBump)
                {
                    if(ChampionChestPoints >= rules.ChestRewardRuleset.ChampionUpgradePointsRequired[ChampionChestRarityBump])
                    {
                        ChampionChestPoints -= rules.ChestRewardRuleset.ChampionUpgradePointsRequired[ChampionChestRarityBump];
                        ChampionChestRarityBump++;
                    }
                }
                else
                {
                    // Once every threshold is used, the bump stays at its last value and points
                    // are held at zero.
                    ChampionChestPoints = 0;
                }
            }
        }

        /// <summary>
        /// Treats the bump as an offset from the chest id named Champion1, so a bump of 2 gives
        /// that id plus 2. The value returned is a chest id.
        /// </summary>
        public int CurrentChampionChestRarity(MetaRuleset rules)
        {
            int currentChestID = rules.GetChestIDByName("Champion1") + ChampionChestRarityBump;
            return currentChestID;
        }

        /// <summary>
        /// Starts the timer on a filled slot unless another slot is still mid-unlock, so only one
        /// chest counts down at a time. A slot whose IsUnlocking flag is set but whose chest is
        /// already unlocked at the current time does not block. Opening a tutorial chest also asks
        /// UpdateTutorial to move the matching metagame tutorial to step 5. That request takes
        /// effect only if the player is on that tutorial at step 5 or below, or on the tutorial
        /// just before it.
        /// </summary>
        public bool StartUnlockChest(int chestSlot, MetaRuleset rules)
        {
            if (this.PlayerProgress.CurrentChests[chestSlot] == null)
            {
                return false;
            }
            for (int i = 0; i < PlayerProgress.CurrentChests.Length; ++i)
            {
                if (i == chestSlot)
                {
                    continue;
                }
                ChestSlot existingSlot = PlayerProgress.CurrentChests[i];
                if (existingSlot != null && existingSlot.IsUnlocking && !existingSlot.IsUnlocked(rules, this, DateTime.UtcNow))
                {
                    return false;
                }
            }
            ChestSlot newSlot = PlayerProgress.CurrentChests[chestSlot];
            newSlot.IsUnlocking = true;
            // newSlot and this array entry refer to the same ChestSlot, so the flag and the start
            // time are set on one object.
            this.PlayerProgress.CurrentChests[chestSlot].StartOpentime = DateTime.UtcNow;
            if(newSlot.Rarity == (int)ChestRarity.TutorialOne)
            {
                UpdateTutorial(Tutorial.TutorialFirstMetagame, 5);
            }
            else if(newSlot.Rarity == (int)ChestRarity.TutorialTwo)
            {
                UpdateTutorial(Tutorial.TutorialSecondMetagame, 5);
            }
            return true;
        }

        /// <summary>
        /// Serializes the public properties through JsonConvert, so the result is the full player
        /// record and not a short label.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Both lookups pass straight to PlayerProgress, with createNewProgress handed on
        /// unchanged.
        /// </summary>
        public Card GetCardById(CardId cardId, bool createNewProgress = false)
        {
            return this.PlayerProgress.GetCardById(cardId, createNewProgress);
        }

        public bool HasCard(CardId cardId)
        {
            return this.PlayerProgress.HasCard(cardId);
        }

        /// <summary>
        /// Builds a new PlayerProfile from this player on each call.
        /// </summary>
        public PlayerProfile GetPlayerProfile()
        {
            PlayerProfile newProfile = new PlayerProfile(this);
            return newProfile;
        }

        // Debugging function
        public void AddAllMissingCards()
        {
            // Walks card ids 0 through 69. Any valid id the player lacks is added, then 9999 is
            // added to both Quantity and TotalReceived, so repeated calls keep raising those
            // counts.
            for(int i = 0; i < 70; ++i)
            {
                if(SharedConstants.CardTypeValid((CardId)i))
                {
                    if(!this.PlayerProgress.HasCard((CardId)i))
                    {
                        this.PlayerProgress.AddCard((CardId)i);
                    }
                    Card aCard = this.PlayerProgress.GetCardById((CardId)i, false);
                    aCard.Quantity += 9999;
                    aCard.TotalReceived += 9999;
                }
            }
            // Remove any cards whose ids are no longer valid
            for(int i = this.PlayerProgress.Cards.Count - 1; i >= 0; --i)
            {
                // Walking from the end means RemoveAt only shifts entries already checked, so no
                // card is skipped.
                if(!SharedConstants.CardTypeValid(this.PlayerProgress.Cards[i].CardId))
                {
                    this.PlayerProgress.Cards.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Upgrades one owned card by one level if the player has enough copies and can pay. The
        /// response starts as failed and carries this player, so every early return still hands
        /// back the state. Cards at display level 20 stop here. The copies needed come from
        /// CardLevelCounts by rarity and next display level, and the gold price from
        /// GetNextCardUpgradeCost: for a card at display level 5, both are looked up for level 6.
        /// </summary>
        public UpgradeCardPayload LevelUpCard(MetaRuleset ruleset, CardId cardId, bool useGems)
        {
            UpgradeCardPayload response = new UpgradeCardPayload {Player = this, Succeeded = false, achievementPayloads = new List<AchievementReportPayload>()};
            if (!this.PlayerProgress.HasCard(cardId))
            {
                return response;
            }
            Card card = this.GetCardById(cardId, false);
            int currentLevel = card.DisplayLevel();
            if (currentLevel == 20)
            {
                return response;
            }
            int nextLevel = currentLevel + 1;
            MetaCardRule rule = ruleset.GetCardRule(cardId);
            CardLevelRule nextLevelRule = ruleset.CardLevelsRule[nextLevel];
            int cardsNeeded = ruleset.CardLevelCounts[rule.Rarity][nextLevel];
            int goldNeeded = ruleset.GetNextCardUpgradeCost(cardId, nextLevel);
            if (card.Quantity >= cardsNeeded)
            {
                if (this.PlayerProgress.Gold >= goldNeeded)
                {
                    this.PlayerProgress.Gold -= goldNeeded;
                    response.goldSpent = goldNeeded;
                    response.Succeeded = true;
                }
                else if (useGems && this.PlayerProgress.Gems >= ruleset.StoreRules.GemsRequiredForGoldBalance(goldNeeded, PlayerProgress))
                {
                    int gemsNeeded = ruleset.StoreRules.GemsRequiredForGoldBalance(goldNeeded, PlayerProgress);
                    response.gemsSpent = gemsNeeded;
                    response.goldSpent = PlayerProgress.Gold;
                    this.PlayerProgress.Gems -= ruleset.StoreRules.GemsRequiredForGoldBalance(goldNeeded, PlayerProgress);
                    this.PlayerProgress.Gold = 0; 
                    response.Succeeded = true;
                }
                // Copies are used up and the level raised only after payment succeeds. With too
                // few copies, nothing is charged and Succeeded stays false.
                if (response.Succeeded)
                {
                    card.Quantity = card.Quantity - cardsNeeded;
                    card.Level++;
                    // The XP reward comes from the rule for the new level, and a level-up caused
                    // by that reward can unlock a level achievement below.
                    response.PlayerLeveledUp = AddExperience(ruleset, nextLevelRule.XPForUpgrade);
                    if (response.PlayerLeveledUp)
                    {
                        // Level achievements fire only on the upgrade that lifts the player to
                        // display level 4, 7 or 10. The three upgrade achievements each get one
                        // point on every successful upgrade.
                        switch (response.Player.DisplayLevel())
                        {
                            case 4:
                                response.achievementPayloads.Add(this.PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelA, 1));
                                break;
                            case 7:
                                response.achievementPayloads.Add(this.PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelB, 1));
                                break;
                            case 10:
                                response.achievementPayloads.Add(this.PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelC, 1));
                                break;
                        }
                    }
                    response.achievementPayloads.Add(this.PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeA, 1));
                    response.achievementPayloads.Add(this.PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeB, 1));
                    response.achievementPayloads.Add(this.PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeC, 1));
                }
            }
            return response;
        }

        /// <summary>
        /// Moves the tutorial pointer forward only. A tutorial can be entered from the one before
        /// it in the chain FirstMatch, FirstMetagame, SecondMatch, SecondMetagame, or updated
        /// within itself when the new step count is not lower. At FirstMetagame step 7, a call for
        /// FirstMetagame step 5 is ignored and a call for SecondMatch step 0 is applied.
        /// Tutorial.None is always applied, and other values change nothing.
        /// </summary>
        public TutorialUpdatePayload UpdateTutorial(Tutorial tutorial, int completedActions)
        {
            TutorialUpdatePayload response = new TutorialUpdatePayload { 
                Player = this, 
                NewTutorialAvailable = false
            };
            // NewTutorialAvailable only records that a different tutorial was named. It is set
            // even when the switch below rejects the change.
            if(this.currentActiveTutorial != tutorial) {
                response.NewTutorialAvailable = true;
            }
            switch (tutorial)
            {
                case Tutorial.TutorialFirstMatch:
                    // The first tutorial has no predecessor in this chain, so it can only be
                    // updated while it is already active.
                    if (this.currentActiveTutorial == Tutorial.TutorialFirstMatch && (completedActions >=  this.completedTutorialActions))
                    {
                        this.currentActiveTutorial = tutorial;
                        this.completedTutorialActions = completedActions;
                    }
                    break;
                case Tutorial.TutorialFirstMetagame:
                    if ((this.currentActiveTutorial == Tutorial.TutorialFirstMetagame && (completedActions >= this.completedTutorialActions)) ||
                        (this.currentActiveTutorial == Tutorial.TutorialFirstMatch))
                    {
                        this.currentActiveTutorial = tutorial;
                        this.completedTutorialActions = completedActions;
                    }
                    break;
                case Tutorial.TutorialSecondMatch:
                    if ((this.currentActiveTutorial == Tutorial.TutorialSecondMatch && (completedActions >= this.completedTutorialActions)) ||
                        (this.currentActiveTutorial == Tutorial.TutorialFirstMetagame))
                    {
                        this.currentActiveTutorial = tutorial;
                        this.completedTutorialActions = completedActions;
                    }
                    break;
                case Tutorial.TutorialSecondMetagame:
                    if ((this.currentActiveTutorial == Tutorial.TutorialSecondMetagame && (completedActions >= this.completedTutorialActions)) ||
                        (this.currentActiveTutorial == Tutorial.TutorialSecondMatch))
                    {
                        this.currentActiveTutorial = tutorial;
                        this.completedTutorialActions = completedActions;
                    }
                    break;                
                // Ending the tutorials copies the current deck's cards into every other slot; each
                // slot keeps its own Deck object and arrays.
                case Tutorial.None:
                    this.currentActiveTutorial = tutorial;
                    this.completedTutorialActions = completedActions;
                    for (int i = 0; i < this.Decks.Count; ++i)
                    {
                        if (i == this.CurrentDeck)
                        {
                            continue;
                        }
                        this.Decks[i] = new Deck
                        {
                            SpellCards = this.Decks[this.CurrentDeck].SpellCards.ToArray(),
                            TroopCards = this.Decks[this.CurrentDeck].TroopCards.ToArray()
                        };
                    }
                    break;
                default:
                    break;
            }
            return response;
        }

        /// <summary>
        /// Adds XP and raises the level at most once per call, keeping the remainder. If
        /// ProgressionRules[Level] is 100 and the player has 90, adding 30 raises one level and
        /// leaves 20. No XP is added once the display level reaches 20, and a true result means the
        /// level went up.
        /// </summary>
        public bool AddExperience(MetaRuleset ruleset, int experience)
        {
            if (this.DisplayLevel() >= 20)
            {
                return false;
            }
            this.PlayerProgress.Experience = this.PlayerProgress.Experience + experience;
            int neededForNextLevel = ruleset.ProgressionRules[this.PlayerProgress.Level];
            if (this.PlayerProgress.Experience >= neededForNextLevel)
            {
                this.PlayerProgress.Level++;
                this.PlayerProgress.Experience = this.PlayerProgress.Experience - neededForNextLevel;
                // KingdomAwards is indexed by the new level. A kingdom other than None is added to
                // AwardedKingdoms only if it is not already there, so it never appears twice.
                if (ruleset.KingdomAwards[this.PlayerProgress.Level] != KingdomId.None
                    && !this.PlayerProgress.AwardedKingdoms.Contains(ruleset.KingdomAwards[this.PlayerProgress.Level]))
                {
                    this.PlayerProgress.AwardedKingdoms.Add(ruleset.KingdomAwards[this.PlayerProgress.Level]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists quantity changes from this player to newPlayer, one entry per card whose quantity
        /// differs, holding new minus old: 5 copies before and 12 after gives +7, and a drop gives
        /// a negative value. Only cards in this player's list are compared, so cards found only in
        /// newPlayer are not reported, and newPlayer is expected to hold every card this player
        /// has.
        /// </summary>
        public List<Card> GetCardDiff(Player newPlayer)
        {
            List<Card> diff = new List<Card>();
            foreach(Card existingCard in this.PlayerProgress.Cards)
            {
                Card diffCard = new Card();
                Card newCard = newPlayer.GetCardById(existingCard.CardId, false);
                if (newCard.Quantity != existingCard.Quantity)
                {
                    diffCard.CardId = existingCard.CardId;
                    diffCard.Quantity = newCard.Quantity - existingCard.Quantity;
                    diff.Add(diffCard);
                }
            }
            return diff;
        }

        /// <summary>
        /// Applies a gain or loss with the total clamped at zero, then recomputes the tier from the
        /// ruleset. HighestTier and JustReachedTier change only on a new record tier. The best-ever
        /// points and the season's best tier rise but never fall. The return value says whether the
        /// tier moved in either direction.
        /// </summary>
        public bool AddVictoryPoints(MetaRuleset ruleset, ServerRuleset sRules, int points)
        {
            this.PlayerProgress.VictoryPoints += points;
            if(this.PlayerProgress.VictoryPoints < 0)
            {
                this.PlayerProgress.VictoryPoints = 0;
            }
            int oldTier = this.PlayerProgress.Tier;
            this.PlayerProgress.Tier = this.PlayerProgress.CalculateNewTier(ruleset);
            
            if(this.PlayerProgress.Tier > PlayerProgress.HighestTier)
            {
                PlayerProgress.HighestTier = PlayerProgress.Tier;
                PlayerProgress.JustReachedTier = true;
            }
            if(this.Stats.HighestVictoryPoints < this.PlayerProgress.VictoryPoints)
            {
                this.Stats.HighestVictoryPoints = this.PlayerProgress.VictoryPoints;
            }
            bool tierChanged = !(oldTier == this.PlayerProgress.Tier);
            if (this.PlayerProgress.CurrentSeasonBestTier < this.PlayerProgress.Tier)
            {
                this.PlayerProgress.CurrentSeasonBestTier = this.PlayerProgress.Tier;
            }

            return tierChanged;
        }

        /// <summary>
        /// With a chest waiting, this raises the rarity at once and resets points, unless every
        /// upgrade is used. With none waiting, it grants a chest using the same overshoot rule as
        /// ProcessChampionChests. While the timer is still running the overshoot is negative: with
        /// 60-minute chests and 20 minutes left, the next deadline moves to now plus 80 minutes. An
        /// unstarted timer gives an overshoot far larger than an interval, so the count goes
        /// straight to 2.
        /// </summary>
        public void UpgradeChampionChest(MetaRuleset rules)
        {
            if(this.ChampionChestCount > 0)
            {
                if (rules.ChestRewardRuleset.ChampionUpgradePointsRequired.Count > ChampionChestRarityBump)
                {
                    ChampionChestPoints = 0;
                    ChampionChestRarityBump++;
                }
            }
            else
            {
                this.ChampionChestCount++;
                TimeSpan timeOver = DateTime.UtcNow - this.NextChampionChest; 
                if (timeOver > TimeSpan.FromMinutes(rules.ChestRewardRuleset.ChampionChestMinutes))
                {
                    this.ChampionChestCount++;
                }
                else
                {
                    this.NextChampionChest = DateTime.UtcNow + (TimeSpan.FromMinutes(rules.ChestRewardRuleset.ChampionChestMinutes) - timeOver);              
                }
            }
        }

        /// <summary>
        /// Reshapes the collection to fit the player's tier. Cards whose AvailableTier is above it
        /// are removed. Every other card in the ruleset is created if missing, set to the player's
        /// stored level capped at 19, and left with no spare copies. The loop walks rules.Cards, so
        /// removing from the player's list does not disturb it.
        /// </summary>
        private void AdjustCardsForLevel(MetaRuleset rules)
        {

            foreach(MetaCardRule card in rules.Cards)
            {
                if(card.AvailableTier > this.PlayerProgress.Tier)
                {
                    var aCard = this.PlayerProgress.GetCardById(card.CardId, false);
                    if(aCard == null)
                    {
                        continue;
                    }
                    this.PlayerProgress.Cards.Remove(aCard);
                }
                else
                {
                    Card aCard = this.PlayerProgress.GetCardById(card.CardId, true);
                    aCard.Level = Math.Min(this.PlayerProgress.Level, 19);
                    aCard.Quantity = 0;
                }
            }
        }

        /// <summary>
        /// Returns the threshold for the given stored level minus 20, so a threshold of 100 gives
        /// 80.
        /// </summary>
        private int GetExpForLevel(MetaRuleset rules, int level)
        {
            return rules.ProgressionRules[level] - 20;
        }

        /// <summary>
        /// Maps a tier to a stored level. Tier 9, and any tier outside 1 to 8, gives 19, the stored
        /// level at which AddExperience stops adding XP.
        /// </summary>
        private int GetDebugLevelForTier(int tier)
        {
            switch(tier)
            {
                case 1:
                    return 0;
                case 2:
                    return 2;
                case 3:
                    return 3;
                case 4:
                    return 4;
                case 5:
                    return 6;
                case 6:
                    return 7;
                case 7:
                    return 8;
                case 8:
                    return 9;
                case 9:
                    return 19;
                default:
                    return 19;
            }
        }

        /// <summary>
        /// Maps tiers 1 to 18 to a victory-point total; any other tier gives 1.
        /// </summary>
        private int GetDebugVPsForTier(int tier)
        {
            switch(tier)
            {
                case 1:
                    return 0;
                case 2:
                    return 199;
                case 3:
                    return 299;
                case 4:
                    return 399;
                case 5:
                    return 499;
                case 6:
                    return 599;
                case 7:
                    return 699;
                case 8:
                    return 799;
                case 9:
                    return 999;
                case 10:
                    return 1099;
                case 11:
                    return 1199;
                case 12:
                    return 1499;
                case 13:
                    return 1999;
                case 14:
                    return 2499;
                case 15:
                    return 2999;
                case 16:
                    return 3999;
                case 17:
                    return 4999;
                case 18:
                    return 5000;
                default:
                    return 1;
            }
        }

        public TutorialGemsPayload AwardTutorialGems(MetaRuleset rules)
        {
            TutorialGemsPayload response = new TutorialGemsPayload()
            {
                Player = this,
                Succeeded = false,
                GemsAmount = 0
            };
            // Pays out only at step 5 of the second metagame tutorial. It moves the step to 8 so
            // the payout cannot repeat; with no Package1 rule, it adds 0 gems and does not
            // advance.
            if (this.currentActiveTutorial == Tutorial.TutorialSecondMetagame && this.completedTutorialActions == 5)
            {
                int gemsToReward = 0;
                // The first GemItems entry with GemId Package1 sets the amount, and break stops
                // the search there. UpdateTutorial accepts the move to step 8 because the tutorial
                // stays the same and 8 is above 5.
                foreach (IapRule iapRule in rules.StoreRules.GemItems)
                {
                    if (iapRule.GemId == GemId.Package1)
                    {
                        gemsToReward = iapRule.GemAwardAmount;
                        response.Succeeded = true;
                        response.GemsAmount = gemsToReward;
                        UpdateTutorial(Tutorial.TutorialSecondMetagame, 8);
                        break;
                    }
                }
                this.PlayerProgress.Gems += gemsToReward;
            }
            return response;
        }

        /// <summary>
        /// Counts slots holding null, which is how an empty chest slot is represented throughout
        /// this class.
        /// </summary>
        public int EmptyChestSlots()
        {
            int count = 0;

            foreach(ChestSlot slot in this.PlayerProgress.CurrentChests)
            {
                if(slot == null)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Picks the gold reward for donating a card of this rarity, then checks that adding it
        /// stays within today's limit for the player's tier; landing exactly on the limit is
        /// allowed. With a limit of 100 and 90 already earned, a reward of 10 passes and 11 fails.
        /// Rarities other than the four listed cannot be donated.
        /// </summary>
        public bool CanDonateCard(MetaRuleset rules, Rarity cardRarity)
        {
            int donationAmt = 0;
            switch(cardRarity)
            {
                case Rarity.Common:
                    donationAmt = rules.clanRuleset.commonCardDonationGoldReward;
                    break;
                case Rarity.Uncommon:
                    donationAmt = rules.clanRuleset.uncommonCardDonationGoldReward;
                    break;
                case Rarity.Titan:
                    donationAmt = rules.clanRuleset.titanCardDonationGoldReward;
                    break;
                case Rarity.Rare:
                    donationAmt = rules.clanRuleset.rareCardDonationGoldReward;
                    break;
                default:
                    return false;
            }
            return this.Stats.DonationGoldEarnedToday + donationAmt <= rules.clanRuleset.donationLimitByTier[this.PlayerProgress.Tier];
        }

        /// <summary>
        /// Confirms that the player's saved state fits the given tutorial step, returning false at
        /// the first mismatch. Only the steps tested below have requirements, so any other step,
        /// and any tutorial other than the four handled, passes. The given time is used for every
        /// unlock test in place of the clock.
        /// </summary>
        public bool TutorialStateIsValid(MetaRuleset rules, Tutorial currentTutorial, int currentStep, DateTime currentTime)
        {
            if (currentTutorial == Tutorial.TutorialFirstMatch)
            {
                // The first match requires Fireball among the current deck's spells at every step.
                if (!Decks[CurrentDeck].ContainsCard(CardId.Fireball, CardType.Spell))
                {
                    return false;
                }
            }
            else if (currentTutorial == Tutorial.TutorialFirstMetagame)
            {
                // Step 0 expects exactly four chest slots, all empty.
                if (currentStep == 0)
                {
                    if (this.PlayerProgress.CurrentChests == null)
                    {
                        return false;
                    }
                    if (this.PlayerProgress.CurrentChests.Length != 4 ||
                        this.PlayerProgress.CurrentChests[0] != null ||
                        this.PlayerProgress.CurrentChests[1] != null ||
                        this.PlayerProgress.CurrentChests[2] != null ||
                        this.PlayerProgress.CurrentChests[3] != null)
                    {
                        return false;
                    }
                }
                // Steps 1 to 3 need slot 0 to hold the first tutorial chest, not yet started. Step
                // 4 needs it started but not finished, and steps 5 and 6 need it unlocked.
                if(currentStep >= 1 && currentStep <= 3)
                {
                    if (this.PlayerProgress.CurrentChests == null ||
                        this.PlayerProgress.CurrentChests.Length != 4 ||
                        this.PlayerProgress.CurrentChests[0] == null ||
                        this.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.TutorialOne ||
                        this.PlayerProgress.CurrentChests[0].IsUnlocking ||
                        this.PlayerProgress.CurrentChests[0].IsUnlocked(rules, this, currentTime))
                    {
                        return false;
                    }
                }
                if (currentStep == 4)
                {
                    if (this.PlayerProgress.CurrentChests == null ||
                        this.PlayerProgress.CurrentChests.Length != 4 ||
                        this.PlayerProgress.CurrentChests[0] == null ||
                        this.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.TutorialOne ||
                        !this.PlayerProgress.CurrentChests[0].IsUnlocking ||
                        this.PlayerProgress.CurrentChests[0].IsUnlocked(rules, this, currentTime))
                    {
                        return false;
                    }
                }
                if(currentStep >= 5 && currentStep <= 6)
                {
                    if (this.PlayerProgress.CurrentChests == null ||
                        this.PlayerProgress.CurrentChests.Length != 4 ||
                        this.PlayerProgress.CurrentChests[0] == null ||
                        this.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.TutorialOne ||
                        !this.PlayerProgress.CurrentChests[0].IsUnlocked(rules, this, currentTime))
                    {
                        return false;
                    }
                }
                if (currentStep >= 9 && currentStep <= 12)
                {
                    // Steps 9 to 12 need OrcThrasher owned, an empty spell slot (CardId.None)
                    // still in the current deck, and OrcThrasher not yet among its spells. Step 24
                    // requires it to be there.
                    if (!this.PlayerProgress.HasCard(CardId.OrcThrasher) ||
                        !Decks[CurrentDeck].ContainsCard(CardId.None, CardType.Spell) ||
                        Decks[CurrentDeck].ContainsCard(CardId.OrcThrasher, CardType.Spell))
                    {
                        return false;
                    }
                }
                if(currentStep == 24)
                {
                    if (!Decks[CurrentDeck].ContainsCard(CardId.OrcThrasher, CardType.Spell))
                    {
                        return false;
                    }
                }
                if (currentStep == 15)
                {
                    Card fireballCard = this.PlayerProgress.GetCardById(CardId.Fireball, false);
                    // Both step 15 blocks run, so Fireball and Swordsman must each be in the deck,
                    // upgradeable, below max level and affordable with current gold. GetCardById
                    // runs before HasCard, but the || chain stops at the first true test, so the
                    // card is only used once HasCard has passed.
                    if (!this.PlayerProgress.HasCard(CardId.Fireball) ||
                        !Decks[CurrentDeck].ContainsCard(CardId.Fireball, CardType.Spell) ||
                        !fireballCard.CanUpgrade(rules) ||
                        fireballCard.IsMaxLevel() ||
                        rules.GetNextCardUpgradeCost(CardId.Fireball, fireballCard.DisplayLevel() + 1) > this.PlayerProgress.Gold)
                    {
                        return false;
                    }
                }
                if (currentStep == 15)
                {
                    Card swordsmanCard = this.PlayerProgress.GetCardById(CardId.Swordsman, false);
                    if (!this.PlayerProgress.HasCard(CardId.Swordsman) ||
                        !Decks[CurrentDeck].ContainsCard(CardId.Swordsman, CardType.Troop) ||
                        !swordsmanCard.CanUpgrade(rules) ||
                        swordsmanCard.IsMaxLevel() ||
                        rules.GetNextCardUpgradeCost(CardId.Swordsman, swordsmanCard.DisplayLevel() + 1) > this.PlayerProgress.Gold)
                    {
                        return false;
                    }
                }
            }
            else if (currentTutorial == Tutorial.TutorialSecondMatch)
            {
                if (currentStep == 0)
                {
                    // The second match starts with OrcThrasher among the current deck's spells.
                    if (!Decks[CurrentDeck].ContainsCard(CardId.OrcThrasher, CardType.Spell))
                    {
                        return false;
                    }
                }
            }
            else if (currentTutorial == Tutorial.TutorialSecondMetagame)
            {
                // Steps 0 to 4 repeat the first metagame tutorial's chest checks, using the second
                // tutorial chest.
                if (currentStep == 0)
                {
                    if (this.PlayerProgress.CurrentChests == null)
                    {
                        return false;
                    }
                    if (this.PlayerProgress.CurrentChests.Length != 4 ||
                        this.PlayerProgress.CurrentChests[0] != null ||
                        this.PlayerProgress.CurrentChests[1] != null ||
                        this.PlayerProgress.CurrentChests[2] != null ||
                        this.PlayerProgress.CurrentChests[3] != null)
                    {
                        return false;
                    }
                }
                if (currentStep >= 1 && currentStep <= 3)
                {
                    if (this.PlayerProgress.CurrentChests == null ||
                        this.PlayerProgress.CurrentChests.Length != 4 ||
                        this.PlayerProgress.CurrentChests[0] == null ||
                        this.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.TutorialTwo ||
                        this.PlayerProgress.CurrentChests[0].IsUnlocking ||
                        this.PlayerProgress.CurrentChests[0].IsUnlocked(rules, this, currentTime))
                    {
                        return false;
                    }
                }
                if (currentStep == 4)
                {
                    if (this.PlayerProgress.CurrentChests == null ||
                        this.PlayerProgress.CurrentChests.Length != 4 ||
                        this.PlayerProgress.CurrentChests[0] == null ||
                        this.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.TutorialTwo ||
                        !this.PlayerProgress.CurrentChests[0].IsUnlocking ||
                        this.PlayerProgress.CurrentChests[0].IsUnlocked(rules, this, currentTime))
                    {
                        return false;
                    }
                }
                if (currentStep >= 9 && currentStep <= 10)
                {
                    // Steps 9 and 10 also need enough gems to finish the running unlock at the
                    // given time.
                    if (this.PlayerProgress.CurrentChests == null ||
                        this.PlayerProgress.CurrentChests.Length != 4 ||
                        this.PlayerProgress.CurrentChests[0] == null ||
                        this.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.TutorialTwo ||
                        !this.PlayerProgress.CurrentChests[0].IsUnlocking ||
                        this.PlayerProgress.CurrentChests[0].IsUnlocked(rules, this, currentTime) ||
                        this.PlayerProgress.CurrentChests[0].GemsToOpen(rules, this, currentTime) > this.PlayerProgress.Gems)
                    {
                        return false;
                    }
                }
                if (currentStep == 15)
                {
                    // Step 15 needs the store's third slot to offer Phantom at a gold price the
                    // player can pay. The Count test stops the index from going past the list.
                    MetaCardRule phantomTroopCard = rules.GetCardRule(CardId.Phantom);
                    if(this.StoreContents == null ||
                        this.StoreContents.slotCardIds == null ||
                        this.StoreContents.slotCardIds.Count < 3 ||
                        this.StoreContents.slotCardIds[2] != CardId.Phantom ||
                        this.PlayerProgress.GetCardCost2(this.StoreContents, rules, phantomTroopCard.Rarity, 2, 1) > this.PlayerProgress.Gold)
                    {
                        return false;
                    }
                }
                if (currentStep == 20)
                {
                    // Step 20 needs Phantom owned, an empty spell slot left, and Phantom not yet
                    // placed as a spell.
                    if (!this.PlayerProgress.HasCard(CardId.Phantom) ||
                        !Decks[CurrentDeck].ContainsCard(CardId.None, CardType.Spell) ||
                        Decks[CurrentDeck].ContainsCard(CardId.Phantom, CardType.Spell))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public string GetDisplayName()
        {
            // Swaps the placeholder name for the localized string under the key YOU. IsNameValid
            // rejects the placeholder, so a chosen name never reaches this branch.
            if(DisplayName == "NewPlayer")
            {
                return I2.Loc.ScriptLocalization.Get("YOU");
            }
            return DisplayName;
        }

        public bool CanInviteToClan(string inviteeID, Clan clan, MetaRuleset rules)
        {
            if(clan == null)
            {
                return false;
            }
            // The sender is identified by PublicProfileID. Checking membership here first means
            // the Members lookup for the rank below always finds an entry.
            if(!clan.Members.ContainsKey(PublicProfileID))
            {
                return false;
            }
            // Invites are refused when MemberCount has reached the clan limit, when the invitee is
            // already a member or already invited, or when the sender's rank is not Leader,
            // Moderator or Veteran.
            if(clan.MemberCount >= rules.clanRuleset.maxMembers)
            {
                return false;
            }
            if(clan.Members.ContainsKey(inviteeID))
            {
                return false;
            }
            if(clan.InvitedPlayers.Contains(inviteeID))
            {
                return false;
            }
            ClanRank senderRank = clan.Members[PublicProfileID];
            if(senderRank != ClanRank.Leader && senderRank != ClanRank.Moderator && senderRank != ClanRank.Veteran)
            {
                return false;
            }
            return true;
        }
    }
}
