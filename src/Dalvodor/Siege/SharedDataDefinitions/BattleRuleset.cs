/*
 * Defines the in-match and out-of-match rule data, plus the lookups and formulas that read it;
 * both top-level rulesets serialize themselves to JSON through ToString. BattleRuleset keeps
 * per-card and per-unit stat lists indexed by level, and FillOutRuleStats and CollapseRuleStats
 * convert between a single shared value and a full 20-entry list. MetaRuleset carries progression,
 * store and chest settings; several of its lookups scan lists linearly, and GetCardRule, like
 * BattleRuleset.GetKingdomRule, appends a new entry when nothing matches, so a lookup can grow the
 * list. ChestContentsRarityRule turns a tier into gold, gem and card amounts, and splits a chest's
 * cards among rarities using MetaRuleset.CardsOfRarityAvailableByTier. StoreRule converts gold
 * shortfalls into gem prices and resolves store items by id or store SKU.
 */
using System.Collections.Generic;
using Dalvodor.Siege.Game;
using System;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Cards, Units and Kingdoms are read and appended to directly by the lookup and Create
	/// methods, so they must be assigned before any of those methods is called.
	/// </summary>
	public class BattleRuleset
	{
		public string RulesetVersion { get; set; }
		public List<CardRule> Cards { get; set; }
		public List<UnitRule> Units { get; set; }
		public List<KingdomRule> Kingdoms { get; set; }
		public MatchRuleset MatchRuleset { get; set; }

		public BattleRuleset(){}

		/// <summary>
		/// Linear scan that returns the first rule with a matching CardId, or null; unlike
		/// GetKingdomRule it never creates an entry.
		/// </summary>
		public CardRule GetCardRule(CardId cardId)
		{
			for(int i=0; i<this.Cards.Count; i++) {
				if(this.Cards[i].CardId == cardId) {
					return this.Cards[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Appends without checking for an existing rule with this id, so a second call adds a
		/// duplicate that GetCardRule never returns, because the first match wins.
		/// </summary>
		public CardRule CreateCardRule(CardId cardId)
		{
			var newCard = new CardRule();
			newCard.CardId = cardId;
			newCard.Stats = new Dictionary<string, List<int>>();
			this.Cards.Add(newCard);
			return newCard;
		}


		/// <summary>
		/// Takes a raw int and compares it against each UnitId cast to int, so callers can look up
		/// units by numeric id.
		/// </summary>
		public UnitRule GetUnitRule(int unitId)
		{
			for(int i=0; i<this.Units.Count; i++) {
				if((int)this.Units[i].UnitId == unitId) {
					return this.Units[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Same pattern as CreateCardRule: the int is cast to UnitId, Stats starts empty, and no
		/// duplicate check is made.
		/// </summary>
		public UnitRule CreateUnitRule(int unitId)
		{
			var newUnit = new UnitRule();
			newUnit.UnitId = (UnitId)unitId;
			newUnit.Stats = new Dictionary<string, List<int>>();
			this.Units.Add(newUnit);

			return newUnit;
		}

		/// <summary>
		/// Returns null only for the MAX sentinel; any other id yields either the existing rule or
		/// a newly appended one with empty Stats, so a lookup can enlarge Kingdoms.
		/// </summary>
		public KingdomRule GetKingdomRule(KingdomId kingdomId)
		{
			if( kingdomId==KingdomId.MAX ) {
				return null;
			}
			for(int i=0; i<this.Kingdoms.Count; i++) {
				if(this.Kingdoms[i].KingdomId == kingdomId) {
					return this.Kingdoms[i];
				}
			}

			//If not created already then create on demand:
			var newKingdom = new KingdomRule();
			newKingdom.KingdomId = kingdomId;
			newKingdom.Stats = new Dictionary<string, int>();
			this.Kingdoms.Add(newKingdom);
			return newKingdom;
		}
		
		/// <summary>
		/// Expands every card and unit stat list that holds exactly one value into 20 copies of it,
		/// one per level index 0 through 19; for example [5] becomes twenty 5s. Lists that are
		/// empty or already have two or more entries are left as they are, so running it twice
		/// changes nothing more.
		/// </summary>
		public void FillOutRuleStats()
		{
			// Starting at 1 adds 19 copies to the one existing entry, for 20 in total.
			const int maxCardLevelSupported=20;

			foreach(var card in this.Cards) {
				foreach(var statList in card.Stats.Values) {
					if(statList.Count==1) {
						var defaultValue=statList[0];
						for(int i=1; i<maxCardLevelSupported; i++){
							statList.Add(defaultValue);
						}
					}
				}
			}
			foreach(var unit in this.Units) {
				foreach(var statList in unit.Stats.Values) {
					if(statList.Count==1) {
						var defaultValue=statList[0];
						for(int i=1; i<maxCardLevelSupported; i++){
							statList.Add(defaultValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reverses FillOutRuleStats: any list whose entries all equal the first is cut down to
		/// that one value, so twenty 5s become [5], while [5, 6, 6] stays unchanged. Each stat list
		/// must hold at least one entry, because statList[0] is read unconditionally.
		/// </summary>
		public void CollapseRuleStats()
		{
			foreach(var card in this.Cards) {
				foreach(var statList in card.Stats.Values) {
					bool isAllSameValue=true;
					var firstValue=statList[0];
					for(int i=1; i<statList.Count; i++){
						if(statList[i]!=firstValue){
							isAllSameValue=false;
						}
					}
					if(isAllSameValue){
						statList.RemoveRange(1, statList.Count-1);
					}
				}
			}
			foreach(var unit in this.Units) {
				foreach(var statList in unit.Stats.Values) {
					bool isAllSameValue=true;
					var firstValue=statList[0];
					for(int i=1; i<statList.Count; i++){
						if(statList[i]!=firstValue){
							isAllSameValue=false;
						}
					}
					if(isAllSameValue){
						statList.RemoveRange(1, statList.Count-1);
					}
				}
			}

		}

		/// <summary>
		/// Serializes the whole ruleset, including every rule list, with JsonConvert.
		/// </summary>
		public override string ToString() {
			return JsonConvert.SerializeObject(this);
		}
	}

	public class MetaRuleset
	{
		public string RulesetVersion { get; set; }
		public List<int> ProgressionRules {get; set; }
		public List<int> TierResetRules {get; set; }
		public List<KingdomId> KingdomAwards {get; set; }
		public List<int> TierRules {get; set; }
		public List<int> WonMatchGoldRewardByTier {get; set; }
		public int TierLossThreshold {get; set; }
		public bool ShowChestFullWarning {get; set; }
		public bool ShowSkipTutorialButton {get; set; }
		public List<MetaCardRule> Cards {get; set; }
		public GameConfiguration RulesetConfiguration {get; set; }
		public StoreRule StoreRules {get;set;}
		public ChestRewardRuleset ChestRewardRuleset {get;set;}
		public Dictionary<Rarity, List<int>> CardLevelCounts {get; set;}
		public List<CardLevelRule> CardLevelsRule {get; set;}
		public StartingDeckRules StartingHand {get; set;}
		public StartingDeckRules StartingTutorialHand {get; set;}
		public List<PlayerProfile> TrainerProfiles {get; set;}
		public List<PlayerProfile> TutorialProfiles {get; set;}
		public List<AchievementRule> AchievementRules {get; set;}
		public ClanRuleset clanRuleset {get; set;}
		public ReviewAskCriteriaRules askReviewRuleset {get;set;}
		public bool DoSwrveOffers { get; set; }
		public bool DoChinaSwrveOffers { get; set; }
		public MetaRuleset(){

		}
		/// <summary>
		/// CardId.MAX and 0 return null. Any other unknown id appends a MetaCardRule with only
		/// CardId set, so its Rarity, AvailableTier and other fields keep their default values.
		/// </summary>
		public MetaCardRule GetCardRule(CardId cardId){
			if( cardId == CardId.MAX || cardId == 0 ) {
				return null;
			}
			for(int i=0; i<this.Cards.Count; i++) {
				if(this.Cards[i].CardId == cardId) {
					return this.Cards[i];
				}
			}
			MetaCardRule newMetaCardRule = new MetaCardRule();
			newMetaCardRule.CardId=cardId;
			this.Cards.Add(newMetaCardRule);
			return newMetaCardRule;
		}
		/// <summary>
		/// Compares ShortId case-insensitively under the current culture and returns CardId.None
		/// when nothing matches.
		/// </summary>
		public CardId GetCardIDByShortId(string shortId){
			for(int i=0; i<this.Cards.Count; i++) {
				if(string.Equals(this.Cards[i].ShortId, shortId, StringComparison.CurrentCultureIgnoreCase)) {
					return this.Cards[i].CardId;
				}
			}
			return CardId.None;
		}
		/// <summary>
		/// Returns the first rule with a matching Id, or null.
		/// </summary>
		public AchievementRule GetAchievementRule(AchievementId id) {
			foreach( var rule in this.AchievementRules ) {
				if( rule.Id==id ) {
					return rule;
				}
			}
			return null;
		}
		/// <summary>
		/// CardLevelsRule is indexed by the level being upgraded to. Any level at or past the end
		/// of the list returns -1; for example, with 10 level rules, nextCardLevel 10 gives -1.
		/// </summary>
		public int GetNextCardUpgradeCost(CardId cardId, int nextCardLevel)
		{
			if (nextCardLevel < CardLevelsRule.Count)
			{
				return CardLevelsRule[nextCardLevel].UpgradeGoldCost;
			} else {
				return -1;
			}
		}

		/// <summary>
		/// Searches ChestRewardsV2 by ChestId and returns null when no chest matches, in the same
		/// way as ChestRewardRuleset.GetChestById.
		/// </summary>
		public ChestContentsRarityRule GetChestById(int id) {
			foreach(var chest in ChestRewardRuleset.ChestRewardsV2)
			{
				if (id == chest.ChestId)
				{
					return chest;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches ChestName case-insensitively with the invariant culture and returns 0 when no
		/// chest has that name; the card-count formulas below use this to find the chest named
		/// "Magic".
		/// </summary>
		public int GetChestIDByName(string name)
		{
			foreach(var chest in ChestRewardRuleset.ChestRewardsV2)
			{
				if (string.Equals(chest.ChestName, name, StringComparison.InvariantCultureIgnoreCase))
				{
					return chest.ChestId;
				}
			}
			return 0;
		}

		/// <summary>
		/// Note: this will return a card count that does not include locked card levels. You should always account for this by counting towards the player's unlocked cards.
		/// </summary>
		public int CardsOfRarityAvailableByTier(int tier, Rarity rarity, Player p, bool considerLockedCards, bool limitLockedCardCount = false) {
			// Counts cards of the given rarity with AvailableTier at or below tier and a valid
			// card type, skipping preview cards and skipping coming-soon cards the player does not
			// own. When considerLockedCards is false, only cards the player owns count. With
			// limitLockedCardCount set, the first unowned card counted switches
			// considerLockedCards off, so at most one unowned card is counted and later cards must
			// be owned.
			int cards = 0;
			// Prefers the game's client clock when a GameMaster instance exists and falls back to
			// system UTC; this time drives the coming-soon check.
			DateTime utcTime = Game.GameMaster.instance != null ? Game.GameMaster.instance.ClientTimeUTC() : DateTime.UtcNow;
			foreach (MetaCardRule card in Cards) {
				bool ownsCard = false;
				// With a null player, ownsCard stays false, so no ownership exception applies to
				// coming-soon cards.
				if (p != null) {
					ownsCard = p.PlayerProgress.HasCard(card.CardId);
				}
				if(card.Rarity == rarity && card.AvailableTier <= tier && SharedConstants.CardTypeValid(card.CardId)) {
					// When considerLockedCards is false this reads p.PlayerProgress, so a player
					// must be supplied in that case; callers passing null also pass true.
					if (considerLockedCards || p.PlayerProgress.HasCard(card.CardId)) {
						if (!card.CardInPreview) {
							if(!SharedConstants.CardComingSoon(card.CardId, card, utcTime) || ownsCard) {
								cards++;
								// The flag is cleared in the middle of the loop, so which unowned
								// card gets counted depends on the order of Cards.
								if( limitLockedCardCount && considerLockedCards && !ownsCard ) {
									considerLockedCards = false;
								}
							}
						}
					}
				}
			}

			return cards;
		}

		public override string ToString() {
			return JsonConvert.SerializeObject(this);
		}
	}
	
	public class UnitComponents
	{
		public string Life {get; set;}
		public string Death {get; set;}
		public string Target {get; set;}
		public string Move {get; set;}
		public string Attack {get; set;}
		public string Damage {get; set;}
		public string Face {get; set;}
		public string Spawn {get; set;}
		public string Special {get; set;}

		public UnitComponents() {
		}
	}
	public class UnitRule
	{
		public UnitId UnitId { get; set; }
		public int SpawnsUnit {get; set; }
		public UnitComponents Components {get; set; }
		/// <summary>
		/// Each stat name maps to a per-level list that holds either one shared value or a full
		/// list, depending on whether FillOutRuleStats or CollapseRuleStats ran last.
		/// </summary>
		public Dictionary<string, List<int>> Stats {get; set;}
		public UnitRule() {
		}
	}

	public class CardRule
	{
		public CardId CardId { get; set; }
		public Rarity Rarity { get; set; }
		public int ManaCost {get; set; }
		public int SpawnsUnit {get; set; }
		public CardType CardType {get; set; }
		public Dictionary<string, List<int>> Stats {get; set;}
		public CardRule() {
		}
	}
	public class MetaCardRule
	{
		public CardId CardId { get; set; }
		public Rarity Rarity { get; set; }
		public CardType CardType { get; set; }
		public int AvailableTier { get; set; }
		public DateTime ReleaseDate { get; set; }
		public bool CardInPreview { get; set; }
		public string ShortId { get; set; }
		public MetaCardRule() {
		}
	}
	public class KingdomRule
	{
		public KingdomId KingdomId { get; set; }
		/// <summary>
		/// Kingdom stats hold one int per name rather than a per-level list, so the fill and
		/// collapse passes do not touch them.
		/// </summary>
		public Dictionary<string, int> Stats { get; set; }

		public KingdomRule() {
		}
	}
	public class StartingDeckRules
	{
		public List<CardId> SpellCards {get; set; }
		public List<CardId> TroopCards {get; set; }
		public List<CardId> Cards {get; set; }
		public StartingDeckRules()
		{
		}
		/// <summary>
		/// Resets to eight spell slots and four troop slots, all CardId.None, and an empty Cards
		/// list, so fixed slot positions exist before any card is placed.
		/// </summary>
		public void SetStartingHand()
		{
			SpellCards = new List<CardId> { CardId.None, CardId.None, CardId.None, CardId.None, CardId.None, CardId.None, CardId.None, CardId.None };
			TroopCards = new List<CardId> { CardId.None, CardId.None, CardId.None, CardId.None };
			Cards = new List<CardId>();
		}
	}
	public class MatchRuleset
	{
		public int MilliManaPerSecond {get; set; }
		public int StartingMillimana {get; set; }
		public int ManaTowerMillimanaPerSecond {get; set; }
		public int ArmorDecayPerSecond {get; set; }
		public int MinArmorDecayPerSecond {get; set; }
		public int StartGameEndTime {get; set; }
		public int EndGameStartTime {get; set; }
		public int ClientRenderBehindTarget {get; set; }
		public int ClientRenderBehindSlack {get; set; }
		public int ClientCommandFutureTarget {get; set; }
		public int TimeLimit {get; set; }
		public int OvertimeTimeLimit {get; set; }

		public int GameSpeedMultiplier {get; set; }
		public int AttackAnimSpeedMultiplier {get; set; }
		public int MaxEndGameSpeed {get; set; }

		public int MaxCardLevel {get; set; }

		public int FieldSpawnMaximumX {get; set; }
		public int[] FieldSpawnMaximumZByTowerCount {get; set; }
		public int[] TowerDestroyedManaBoost {get; set; }

		public int TowerUnit {get; set; }
		public int CastleUnit {get; set; }

		/// <summary>
		/// Allocates the fixed-size arrays up front (3 and 2 entries) so they can be indexed before
		/// any values are assigned; each entry starts at zero.
		/// </summary>
		public MatchRuleset() {
			this.FieldSpawnMaximumZByTowerCount = new int[3];
			this.TowerDestroyedManaBoost = new int[2];
		}
	}
	public class ChestRewardRuleset
	{
		public List<int> ChestRotation {get; set;}
		public Dictionary<ChestRarity, ChestContentsRarityRule> ChestRewards {get;set;}
		public List<ChestContentsRarityRule> ChestRewardsV2 { get; set; }

		public int FreeChestMinutes {get; set; }
		public int ChestOpenSecondsPerGem {get; set; }

		public int ChampionChestMinutes { get; set; }

		public List<int> ChampionUpgradePointsRequired {get;set;}

		public float NewCardConsiderationChance {get;set;}
		public float AdditionalUniqueChance {get;set;}
		public float BalanceConstant{get;set;}

		/// <summary>
		/// Returns the first chest in ChestRewardsV2 with a matching ChestId, or null.
		/// </summary>
		public ChestContentsRarityRule GetChestById(int id) {
			foreach(var chest in ChestRewardsV2)
			{
				if (id == chest.ChestId)
				{
					return chest;
				}
			}
			return null;
		}

		/// <summary>
		/// The Potential*String methods dereference the GetChestById result, so chestId must exist.
		/// The tier is capped at 8: with CardCountBase 10, CardCountPerTier 2 and tier 12, the
		/// result is 10 + 2*8 = "26".
		/// </summary>
		public string PotentialCardStringForChest(int chestId, int tier)
		{
			var chestRules = GetChestById(chestId);
			return chestRules.CardCountForTier(tier).ToString();
		}

		/// <summary>
		/// Formats "min-max" from the capped tier formulas; with GoldMinBase 100, GoldMinPerTier
		/// 20, GoldMaxBase 150, GoldMaxPerTier 30 and tier 3, the result is "160-240".
		/// </summary>
		public string PotentialCoinStringForChest(int chestId, int tier)
		{
			var chestRules = GetChestById(chestId);
			int minRange = chestRules.GoldMinForTier(tier);
			int maxRange = chestRules.GoldMaxForTier(tier);

			return $"{minRange}-{maxRange}";
		}

		/// <summary>
		/// The lower bound is fixed at 0, and a zero maximum yields an empty string instead of
		/// "0-0".
		/// </summary>
		public string PotentialGemStringForChest(int chestId, int tier)
		{
			var chestRules = GetChestById(chestId);
			int minRange = 0;
			int maxRange = chestRules.GemsForTier(tier);

			if (maxRange == 0)
			{
				return string.Empty;
			} else {
				return $"{minRange}-{maxRange}";
			}
		}
	}

	public class ChestRewardOptionRule
	{
		public int RewardChance {get;set;}
		public ChestCardScalingContentsRule BaseContents {get;set;}
		public List<ChestCardScalingContentsRule> AdditionalContents {get;set;}
		/// <summary>
		/// First sums what every additional rule gives for totalCards regardless of rarity; the
		/// base rule then receives the remainder, and each additional rule of the requested rarity
		/// adds its own share. For example, with 10 total cards and one additional Rare rule at
		/// 0.25, Rare gets ceil(2.5 - 0.001) = 3 and a Common base gets 7. If the base and an
		/// additional rule share a rarity, both amounts are added.
		/// </summary>
		public int GetCardCount(Rarity rarity, int totalCards)
		{
			int cardsGivenFromAdditionalRules = 0;
			foreach(var thing in AdditionalContents)
			{
				// Non-base rules ignore cardsGiven and isBase, so 0 and false here affect nothing.
				cardsGivenFromAdditionalRules += thing.GetCardCount(totalCards, 0, false);
			}
			int countToReturn = 0;
			if (BaseContents.CardRarity == rarity) {
				countToReturn += BaseContents.GetCardCount(totalCards, cardsGivenFromAdditionalRules, true);
			}
			for(int i=0; i<AdditionalContents.Count; i++) {
				if (AdditionalContents[i].CardRarity == rarity) {
					countToReturn += AdditionalContents[i].GetCardCount(totalCards, cardsGivenFromAdditionalRules, false);
				}
			}
			return countToReturn;
		}
	}

	public class ChestCardScalingContentsRule
	{
		public Rarity CardRarity {get; set;}
		public float PercentOfTotalCards {get; set;}

		/// <summary>
		/// The base share is whatever the other rules leave, floored at 0. Other shares round up
		/// after subtracting NotZero, so any product less than 0.001 above a whole number rounds
		/// down to it: 3.0004 gives 3, while 3.2 gives 4.
		/// </summary>
		public int GetCardCount(int totalCards, int cardsGiven, bool isBase)
		{
			if (isBase)
			{
				return Math.Max(0, totalCards-cardsGiven);
			}
			float chanceFormula = (PercentOfTotalCards * totalCards);
			return (int)Math.Ceiling(chanceFormula-NotZero);
		}

		static readonly float NotZero=0.001f;
	}

	public class BonusCardAward
	{
		public CardId CardId {get; set; }
		public int IntChance {get;set;}
		public int CardQuantity {get;set;}
	}

	public class ChestContentsRarityRule
	{
		public string ChestName {get;set;}
		public int ChestId {get;set;}
		public int ChestPrefabIndex {get;set;}
		public int BaseStoreCost {get;set;}
		public int SecondsToOpen {get;set;}
		public int GoldMinBase {get;set;}
		public int GoldMinPerTier {get;set;}
		public int GoldMaxBase {get;set;}
		public int GoldMaxPerTier {get;set;}
		public int GemsBase {get;set;}
		public int GemsPerTier {get;set;}
		public float GemsChance {get;set;}
		public int CardCountBase {get;set;}
		public int CardCountPerTier {get;set;}
		public int MinUniqueCardCount {get;set;}
		public int Drafts {get;set;}
		public float[] RarityConstant {get;set;}
		public List<BonusCardAward> BonusCardAwards {get;set;}

		/// <summary>
		/// All four *ForTier formulas compute base + perTier * min(8, tier), so tiers above 8 give
		/// the same amount as tier 8; for example, GemsBase 5, GemsPerTier 2 and tier 11 give 5 +
		/// 2*8 = 21.
		/// </summary>
		public int GoldMinForTier(int tier)
		{
			tier = Math.Min(8, tier);
			return GoldMinBase + GoldMinPerTier * tier;
		}
		public int GoldMaxForTier(int tier)
		{
			tier = Math.Min(8, tier);
			return GoldMaxBase + GoldMaxPerTier * tier;
		}
		public int GemsForTier(int tier)
		{
			tier = Math.Min(8, tier);
			return GemsBase + GemsPerTier * tier;
		}
		public int CardCountForTier(int tier)
		{
			tier = Math.Min(8, tier);
			return CardCountBase + CardCountPerTier * tier;
		}

		/// <summary>
		/// Only use this method for RateChestDraftModal, as we need to know how 'would' the formula would
		/// give out cards as if the tier cap didn't exist.
		/// </summary>
		public int CardCountForTierUncapped(int tier)
		{
			// With base 10, per-tier 2 and tier 12 this returns 34, where CardCountForTier returns
			// 26.
			return CardCountBase + CardCountPerTier * tier;
		}

		/// <summary>
		/// Only use this method for RateChestDraftModal, as we need to know how 'would' the formula would
		/// give out cards as if the tier cap didn't exist.
		/// </summary>
		/// <param name="tierUnlockOverride">What tier the player has unlocked in MCLC (account for Most Chest Looked, in which case this should have a value.</param>
		public int MinimumCardCountForRarityUncapped(int chestId, Rarity rarity, int tierAmtValue, MetaRuleset rules, Player p = null, int tierUnlockOverride = -1)
		{
			// The tier used for counting available cards can be overridden, but the card total
			// always uses tierAmtValue, and neither is capped here.
			int tier = tierUnlockOverride == -1 ? tierAmtValue : tierUnlockOverride;
			// The chest whose id matches the one named "Magic" uses Uncommon as its floor rarity,
			// and every other chest uses Common. If no chest has that name, the lookup returns 0,
			// so a chest with id 0 would be treated the same way.
			var minRarity = chestId == rules.GetChestIDByName("Magic") ? RarityPriority.Uncommon : RarityPriority.Common;

			int cardCount = CardCountBase + CardCountPerTier * tierAmtValue;
			int[] cardCountsForRarities = new int[5];
			float[] fractionalCardCounts = new float[5];
			int totalMinimumsOthers = 0;
			// For each rarity priority above the floor, up to index 4, the share is cardCount *
			// available(rarity) / available(floor) / RarityConstant[i], and it stays 0 when the
			// constant is zero or no cards of that rarity are available. RarityConstant must
			// therefore have at least 5 entries. Example: 20 cards, 40 commons, 10 rares and a
			// constant of 2 give 20*10/40/2 = 2.5.
			for(int i= (int)minRarity+1; i<5; i++)
			{
				fractionalCardCounts[i] = 0;
				if (RarityConstant[i] != 0)
				{
					if (rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity((RarityPriority)i), p, true, false) != 0) {
						fractionalCardCounts[i] = ((1/RarityConstant[i]) * cardCount * rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity((RarityPriority)i), p, true, false) / rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity(minRarity), p, true, false));
					}
				}
				// The rarity keeps the truncated value (2 in the example), while the floor rarity
				// loses the rounded-up value (3). Both therefore get their smallest possible
				// count: common ends at 20 - 3 = 17 if no other rarity takes a share.
				cardCountsForRarities[i] = (int)fractionalCardCounts[i];
				totalMinimumsOthers += (int)Math.Ceiling(fractionalCardCounts[i]);
			}
			cardCountsForRarities[(int)minRarity] = cardCount - totalMinimumsOthers;
			// Rarities below the floor keep 0, so asking for Common in the Magic chest returns 0.
			return cardCountsForRarities[(int)SharedConstants.ToRarityPriority(rarity)];
		}
		/// <summary>
		/// Returns the rarity card deficit for a chest.
		/// </summary>
		/// <param name="tierUnlockOverride">What tier the player has unlocked in MCLC (account for Most Chest Looked, in which case this should have a value.</param>
		public int MinimumCardCountForRarity(int chestId, Rarity rarity, int tierAmtValue, MetaRuleset rules, Player p = null, int tierUnlockOverride = -1)
		{
			// Same as the uncapped version except that tierAmtValue is capped at 8 first, which
			// affects the card total and the default availability tier; an override tier is used
			// as given.
			tierAmtValue = Math.Min(8, tierAmtValue);
			int tier = tierUnlockOverride == -1 ? tierAmtValue : tierUnlockOverride;
			var minRarity = chestId == rules.GetChestIDByName("Magic") ? RarityPriority.Uncommon : RarityPriority.Common;

			int cardCount = CardCountBase + CardCountPerTier * tierAmtValue;
			int[] cardCountsForRarities = new int[5];
			float[] fractionalCardCounts = new float[5];
			int totalMinimumsOthers = 0;
			for(int i= (int)minRarity+1; i<5; i++)
			{
				fractionalCardCounts[i] = 0;
				if (RarityConstant[i] != 0)
				{
					if (rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity((RarityPriority)i), p, true, false) != 0) {
						fractionalCardCounts[i] = ((1/RarityConstant[i]) * cardCount * rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity((RarityPriority)i), p, true, false) / rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity(minRarity), p, true, false));
					}
				}
				cardCountsForRarities[i] = (int)fractionalCardCounts[i];
				totalMinimumsOthers += (int)Math.Ceiling(fractionalCardCounts[i]);
			}
			cardCountsForRarities[(int)minRarity] = cardCount - totalMinimumsOthers;
			return cardCountsForRarities[(int)SharedConstants.ToRarityPriority(rarity)];
		}
		/// <summary>
		/// Availability is counted with a null player and with locked cards included, so ownership
		/// has no effect. Each higher rarity takes the rounded-up share, while the floor rarity
		/// takes cardCount minus the truncated shares, giving every rarity its largest possible
		/// count.
		/// </summary>
		public int MaximumCardCountForRarity(int chestId, Rarity rarity, int tier, MetaRuleset rules)
		{
			tier = Math.Min(8, tier);
			var minRarity = chestId == rules.GetChestIDByName("Magic") ? RarityPriority.Uncommon : RarityPriority.Common;
			int cardCount = CardCountBase + CardCountPerTier * tier;
			int[] cardCountsForRarities = new int[5];
			float[] fractionalCardCounts = new float[5];
			int minimumsForRarities = 0;
			int totalMinimumsOthers = 0;
			//Number of cards for each rarity determined by ratio of total cards per rarity
			for(int i=(int)minRarity+1; i<5; i++)
			{
				fractionalCardCounts[i] = 0;
				if (RarityConstant[i] != 0)
				{
					if (rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity((RarityPriority)i), null, true, false) != 0) {
						fractionalCardCounts[i] = ((1/RarityConstant[i]) * cardCount * rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity((RarityPriority)i), null, true, false) / rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity(minRarity), null, true, false));
					}
				}
				cardCountsForRarities[i] = (int)Math.Ceiling(fractionalCardCounts[i]);
				minimumsForRarities += (int)fractionalCardCounts[i];
				totalMinimumsOthers += cardCountsForRarities[i];
			}
			cardCountsForRarities[(int)minRarity] = cardCount - minimumsForRarities;
			// The top rarity's count (index 4) is added to each rarity between the floor and index
			// 3, so a slot that could hold a top-rarity card also counts toward the lower ones;
			// rare 3 with top 1 gives a rare maximum of 4.
			for(int i=(int)minRarity+1; i<4; i++){
				cardCountsForRarities[i] += cardCountsForRarities[4];
			}
			return cardCountsForRarities[(int)SharedConstants.ToRarityPriority(rarity)];
		}
	}
	
	/// <summary>
	/// Stored in MetaRuleset.CardLevelsRule, where the list index is the level being upgraded to.
	/// </summary>
	public class CardLevelRule
	{
		public int UpgradeGoldCost { get; set; }
		public int XPForUpgrade { get; set; }
		public CardLevelRule() { }
	}

	public class AchievementRule
	{
		public AchievementId Id {get; set; }
		public string GooglePlayID {get; set; }
		public string GameCenterID {get; set; }
		public string GooglePlayID_CN {get; set; }
		public string GameCenterID_CN {get; set; }
		public int GemReward {get; set; }
		public int GoldReward {get; set; }
		public int NumberToComplete { get; set; }
		public bool SingleMatch {get; set; }
	}
	
	public class IapRule
	{
		public string IAPId {get; set;}
		public string IAPId_CN {get; set;}
		public int GemAwardAmount {get; set;}
		public GemId GemId {get;set;}
		public float ApproxUSD {get; set;}
	}
	
	public class TierBundleRuleV2
	{
		public string bundleID {get; set;}
		public string BundleStoreId {get; set; }
		public string BundleStoreId_CN {get; set; }
		public int Tier {get; set;}
		public int ValueAmount {get; set; }
		public int GemCount {get; set;}
		public int GoldCount {get; set;}
		public int Chest {get; set;}
		public GemId GemIcon {get; set;}
		public GoldStoreItemId GoldIcon {get;set;}
		public float MinSpenderAmount {get; set; }
		public float ApproxUSD {get; set; }
	}

	public class GoldStoreItemRule
	{
		public GoldStoreItemId GoldId {get; set;}
		public int GemCost {get; set;}
		public int GoldAmount {get; set;}
	}

	public class KindomStoreItemRule
	{
		public KingdomId KingdomId {get; set;}
		public int GemCost {get; set;}
	}

	public class LimitedCardBundleRule
	{
		public CardId CardId {get; set;}
		public DateTime UTCStartSale {get; set; }
		public DateTime UTCEndSale {get; set; }
		public bool isNewCard { get; set; }
	}

	public class GenericChestAward
	{
		public int ChestId {get; set; }
		public int ChestTier {get; set; }
		public bool UsePlayerTier {get; set; }
	}
	public class MegaOfferChest : GenericChestAward {
	}
	public class MegaOfferRule
	{
		public string OfferCode { get; set; }
		public OfferPurchaseType PurchaseType { get; set; }
		public int GoldCost {get; set;}
		public int GemCost {get; set;}
		public GemId GemIcon {get; set; }
		public GoldStoreItemId GoldIcon {get; set; }
		public string StoreId {get; set;}
		public string StoreId_CN {get; set;}
		public float ApproxUSD {get; set;}
		public int GoldAward {get; set;}
		public int GemAward {get; set;}
		public List<MegaOfferChest> ChestAwards {get; set;}
		public Dictionary<CardId, int> CardAward {get; set;}
	}
	public class StoreRule
	{
		public int GoldPerGem {get; set;}
		public float OfferCarouselTurnTime {get; set;}
		public List<GoldStoreItemRule> GoldItems {get; set;}
		public List<IapRule> GemItems {get; set;}
		public float OddsForTierBundle {get; set;}
		public List<TierBundleRuleV2> TierBundleItemsV2 {get; set;}
		public List<KindomStoreItemRule> KingdomItems {get; set;}
		public List<int> BaseCardCosts {get; set;}
		public List<int> MaxCardsPerDay {get; set;}
		public int MaxChestsPerDayCN {get; set;}
		public float ChestTierCostFactor {get; set;}
		public List<int> CardCostScaleFactorsScaled {get; set;} //x1000
		public List<int> CardBundleGemCostPerRarity {get; set;}
		public List<int> CardBundleQuantityPerRarity {get; set;}
		public List<LimitedCardBundleRule> LimitedCardBundleRules {get; set;}
		public List<MegaOfferRule> MegaOfferRules {get; set;}
		public int MinimumHeroicOfferTier {get; set;}

		//This used to be weights for titan and rare card tier deals but those tiers are legacy. We'll use these as weights
		//for grabbing titans slot 3 and rares for slot 3. Heroic is checked for as an exclusive option, so that it is higher chance if eligible.
		public int Slot3TitanCardWeight {get; set;}
		public int Slot3RareCardWeight {get; set;}
		public int Slot3HeroicCardWeight {get; set;}
		public List<string> CommonOfferSKUs {get;set;}
		public List<string> CommonOfferSKUsCN { get; set; }

		/// <summary>
		/// Only these four lists are created here; MegaOfferRules, TierBundleItemsV2 and the others
		/// stay null until assigned, and their lookups iterate them directly.
		/// </summary>
		public StoreRule() {
			GoldItems = new List<GoldStoreItemRule>();
			GemItems = new List<IapRule>();
			KingdomItems = new List<KindomStoreItemRule>();
			LimitedCardBundleRules = new List<LimitedCardBundleRule>();
		}
		
		/// <summary>
		/// Returns 0 when the player already has enough gold; otherwise the shortfall is priced in
		/// gems. Example: gold 300, cost 1000 and GoldPerGem 60 give ceil(700/60) = 12.
		/// </summary>
		public int GemsRequiredForGoldBalance(int cost, PlayerProgress progress){
			if(progress.Gold >= cost){
				return 0;
			}
			return GemCostForGold(cost-progress.Gold);
		}
		public GoldStoreItemRule GetGoldRule(GoldStoreItemId itemID){
			foreach( var rule in GoldItems ) {
				if( rule.GoldId==itemID ) {
					return rule;
				}
			}
			return null;
		}
		public IapRule GetIAPRule(GemId id){
			foreach( var rule in GemItems ) {
				if( rule.GemId==id ) {
					return rule;
				}
			}
			return null;
		}
		public MegaOfferRule GetMegaOfferRule(string ruleCode){
			foreach( var rule in MegaOfferRules ) {
				if( rule.OfferCode == ruleCode ) {
					return rule;
				}
			}
			return null;
		}
		/// <summary>
		/// A SKU matches either of the two store id fields; the first matching offer is returned.
		/// </summary>
		public MegaOfferRule GetMegaOfferRuleBySKU(string sku){
			foreach( var rule in MegaOfferRules ) {
				if( rule.StoreId == sku || rule.StoreId_CN == sku) {
					return rule;
				}
			}
			return null;
		}
		/// <summary>
		/// Rounds up, so any partial gem of gold costs a whole gem: 61 gold at 60 per gem costs 2.
		/// </summary>
		public int GemCostForGold(int gold) {
			return (int)Math.Ceiling((float)gold / (float)GoldPerGem);
		}
		/// <summary>
		/// Matches either id field. When nothing matches it returns GemId.Package6, so an unknown
		/// id looks the same as that package, unlike GemsForStoreIAPID, which returns -1.
		/// </summary>
		public GemId GemIDForStoreIAPID(string iapID) {
			foreach(var rule in GemItems) {
				if( rule.IAPId == iapID || rule.IAPId_CN == iapID ) {
					return rule.GemId;
				}
			}

			return GemId.Package6;
		}
		public int GemsForStoreIAPID(string iapID){
			foreach(var rule in GemItems) {
				if( rule.IAPId == iapID || rule.IAPId_CN == iapID ) {
					return rule.GemAwardAmount;
				}
			}
			return -1;
		}
		public TierBundleRuleV2 GetTierBundleRuleV2(string bundleId){
			for(int i=0; i<TierBundleItemsV2.Count; i++){ 
				if(TierBundleItemsV2[i].bundleID==bundleId) {
					return TierBundleItemsV2[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Matches either store id field and returns the first bundle found, or null.
		/// </summary>
		public TierBundleRuleV2 GetTierBundleRuleV2ByStoreId(string storeID) {
			for(int i=0; i<TierBundleItemsV2.Count; i++) { 
				if(TierBundleItemsV2[i].BundleStoreId==storeID || TierBundleItemsV2[i].BundleStoreId_CN==storeID) {
					return TierBundleItemsV2[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first bundle whose sale window strictly contains currentUTC (both endpoints
		/// excluded), that the player has not already bought, and whose card's AvailableTier is at
		/// or below the player's tier. Its MetaRuleset.GetCardRule call appends a default rule for
		/// an unknown card id, and that default has AvailableTier 0, so it passes the tier check.
		/// </summary>
		public LimitedCardBundleRule GetLimitedCardBundle(MetaRuleset rules, Player p, DateTime currentUTC) {
			for(int i=0; i<LimitedCardBundleRules.Count; i++) {
				LimitedCardBundleRule r = LimitedCardBundleRules[i];
				if( currentUTC > r.UTCStartSale && currentUTC < r.UTCEndSale) {
					if(p.PlayerProgress.purchasedLimitedBundle.Contains(r.CardId))
						continue;
					MetaCardRule m = rules.GetCardRule(r.CardId);
					if(m.AvailableTier > p.PlayerProgress.Tier)
						continue;
					return r;
				}
			}
			return null;
		}
	}
}
