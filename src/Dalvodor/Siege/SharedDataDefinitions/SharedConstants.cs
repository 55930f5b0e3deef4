/*
 * Collects game-wide constants and small helpers. It maps unit ids to the card that creates them
 * and filters out card ids that are not valid card types. It converts between Rarity and
 * RarityPriority in both directions and tells whether a card's release date is still ahead. The
 * conversions are extension methods, so they can be called directly on an enum value.
 */
using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public static  class SharedConstants
    {
        public const string BuildString = "PRODUCTION";

        public const int MaxClanSize = 50;

        public const int MinClanPlayerLevel = 2;

        public const int ClanNameCharacterLimit = 20;

        public const int ClanDescriptionCharacterLimit = 100;

        public const int CurrentClanVersion = 1;

        public const int MaxCardLevel = 20;

        public const int MaxPlayerLevel = 20;

        /// <summary>
        /// MaxGameTier matches the 18-slot arrays in ClanRuleset.
        /// </summary>
        public const int MaxGameTier = 18;

        public const int MaxEffectiveGameTier = 9;

        public const string JsonContentType = "application/json";

        public const int TroopHandSize = 4;

        public const int SpellDeckSize = 8;

        /// <summary>
        /// 41 ascending values, in steps of 500 from 0 to 20000.
        /// </summary>
        public static readonly int[] clanScoreSearchThresholds = new int[] { 0, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000, 5500, 6000, 6500, 7000, 7500, 8000, 8500, 9000, 9500, 10000, 10500, 11000, 11500, 12000, 12500, 13000, 13500, 14000, 14500, 15000, 15500, 16000, 16500, 17000, 17500, 18000, 18500, 19000, 19500, 20000 };

        public const float pingTime = 30.0f;

        public const int minimumLoadTime = 5;

        public const int TutorialOneChest = 9;

        public const int TutorialTwoChest = 10;

        public const int ChallengeDraftPrefabIndex = 30;

		/// <summary>
		/// CardTypeValid rejects any card id with an integer value of 70 or more.
		/// </summary>
		public const int MaxCardNumber = 70;

        public const int MaxUnitNumber = 49;

        public const string FacebookPlatform = "FB";

        public const string GameCenterPlatform = "GC";

        public const string GooglePlayPlatform = "GP";

        public const string privacyURL = "https://help.example/a/siege-titan-wars/?p=web&s=legal&f=privacy-policy&l=en";

        public const string termsAndConditionsURL = "https://help.example/a/siege-titan-wars/?p=web&s=legal&f=terms-of-service&l=en";

        /// <summary>
        /// Casts the int to UnitId and maps it to its card. Several units share one card:
        /// PhantomGrave maps to Phantom, CorruptedWarrior and CorruptedZombie map to Corrupted.
        /// Unlisted or out-of-range values return CardId.None instead of throwing.
        /// </summary>
        public static CardId  GetCardIdFromUnitId(int  unitId)
        {
            switch ((UnitId)unitId)
            {
                case UnitId.None: return CardId.None; 
                case UnitId.SiegeGolem: return CardId.SiegeGolem; 
                case UnitId.OrcThrasher: return CardId.OrcThrasher; 
                case UnitId.Hydra: return CardId.Hydra; 
                case UnitId.WindElemental: return CardId.WindElemental; 
                case UnitId.Swordsman: return CardId.Swordsman; 
                case UnitId.Dragonling: return CardId.Dragonling; 
                case UnitId.Boar: return CardId.Boar; 
                case UnitId.Ninja: return CardId.Ninja; 
                case UnitId.Werewolf: return CardId.Werewolf; 
                case UnitId.Sorcerer: return CardId.Sorcerer; 
                case UnitId.Archer: return CardId.Archer; 
                case UnitId.Huntress: return CardId.Huntress; 
                case UnitId.Ballista: return CardId.Ballista; 
                case UnitId.Bombard: return CardId.Bombard; 
                case UnitId.Minotaur: return CardId.Minotaur; 
                case UnitId.Gorgon: return CardId.Gorgon; 
                case UnitId.ShieldKnight: return CardId.ShieldKnight;
                case UnitId.AttackTower: return CardId.AttackTower;
                case UnitId.ManaTower: return CardId.ManaTower; 
                case UnitId.Martyr: return CardId.Martyr; 
                case UnitId.FireElemental: return CardId.FireElemental; 
                case UnitId.Gyrocopter: return CardId.Gyrocopter; 
                case UnitId.Phantom: return CardId.Phantom;
				case UnitId.PhantomGrave: return CardId.Phantom; 
                case UnitId.ManaTroll: return CardId.ManaTroll; 
                case UnitId.SwordsmanTower: return CardId.SwordsmanTower; 
                case UnitId.Banshee: return CardId.Banshee; 
                case UnitId.CorruptedWarrior: return CardId.Corrupted; 
                case UnitId.CorruptedZombie: return CardId.Corrupted;
                case UnitId.WallSegment: return CardId.Wall;
                case UnitId.Bramble: return CardId.BramblePatch;
                case UnitId.Sniper: return CardId.Sniper;
                case UnitId.Healer: return CardId.Healer;
				case UnitId.Trebuchet: return CardId.Trebuchet;
				case UnitId.TitanKiller: return CardId.TitanKiller;
				case UnitId.CorruptedPool: return CardId.CorruptedPool;
				case UnitId.MonkeyKing: return CardId.MonkeyKing;
				case UnitId.Tentacle: return CardId.Tentacle;
				case UnitId.WitchDoctor: return CardId.WitchDoctor;
				case UnitId.BoarTower: return CardId.BoarTower;
				case UnitId.Sapper: return CardId.Sapper;
				case UnitId.Mortar: return CardId.Mortar;
				case UnitId.Valkyrie: return CardId.Valkyrie;
				case UnitId.Landmine: return CardId.Landmines;

                default: return CardId.None;
            }
        }

        /// <summary>
        /// Rejects ids of 70 or more, plus Reinforce, Armadillo, Wall and None. Example: an id of
        /// 69 passes unless it is one of those four. Negative values pass the range check.
        /// </summary>
        public static Boolean CardTypeValid(CardId cardId)
        {
            if ((int)cardId >= MaxCardNumber)
            {
                return false;
            }

            if (cardId == CardId.Reinforce)
            {
                return false;
            }

            if (cardId == CardId.Armadillo)
            {
                return false;
            }

            if (cardId == CardId.Wall)
            {
                return false;
            }

            if (cardId == CardId.None)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts each of the five listed values to its Rarity counterpart; ToRarityPriority
        /// reverses it. Any other value throws NotImplementedException.
        /// </summary>
        public static Rarity ToRarity(this RarityPriority rarityPriority)
        {
            switch (rarityPriority)
            {
                case RarityPriority.Common: return Rarity.Common;
                case RarityPriority.Uncommon: return Rarity.Uncommon;
                case RarityPriority.Titan: return Rarity.Titan;
                case RarityPriority.Rare: return Rarity.Rare;
                case RarityPriority.Heroic: return Rarity.Heroic;

                default:
                    throw new NotImplementedException();
            }
        }

        public static RarityPriority ToRarityPriority(this Rarity rarityPriority)
        {
            switch (rarityPriority)
            {
                case Rarity.Common: return RarityPriority.Common;
                case Rarity.Uncommon: return RarityPriority.Uncommon;
                case Rarity.Titan: return RarityPriority.Titan;
                case Rarity.Rare: return RarityPriority.Rare;
                case Rarity.Heroic: return RarityPriority.Heroic;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Depends only on the date; cardId is not read. DateTime comparison uses ticks and ignores
        /// Kind, so the caller must pass a time in the same zone as ReleaseDate.
        /// </summary>
        public static Boolean CardComingSoon(CardId cardId, MetaCardRule rule, DateTime currentUtcDateTime)
        {
            return currentUtcDateTime < rule.ReleaseDate;
        }
	}
}
