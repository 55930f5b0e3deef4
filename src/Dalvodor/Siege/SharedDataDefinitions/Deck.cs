/*
 * Models a deck as two fixed-size arrays of spell cards and troop cards. It offers membership
 * checks, in-place slot replacement guarded by a duplicate check, and the average mana cost of the
 * cards. Each Swap method calls its Can check first and writes to the array only when that check
 * passes. The Names class holds two separate display-name tables, one for cards and one for units.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class Deck
    {
        public Deck()
        {
        }

        /// <summary>
        /// Array lengths are the slot counts; swaps replace entries and never resize.
        /// </summary>
        public CardId[] SpellCards { get; set; }
        public CardId[] TroopCards { get; set; }

        /// <summary>
        /// Searches only the array matching the given type; any other CardType returns false.
        /// </summary>
        public bool ContainsCard(CardId card, CardType type)
        {
            if(type == CardType.Spell)
            {
                for(int i=0; i<SpellCards.Length; i++)
                {
                    if(SpellCards[i] == card)
                    {
                        return true;
                    }
                }
            }
            if(type == CardType.Troop)
            {
                for (int i = 0; i < TroopCards.Length; i++)
                {
                    if (TroopCards[i] == card)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects a card already anywhere in SpellCards, including at cardIndex itself, so a swap
        /// never puts the same spell in twice. Otherwise it only checks that cardIndex is below the
        /// array length.
        /// </summary>
        public bool CanSwapCardForCard(CardId newCard, int cardIndex)
        {
            for (int i = 0; i < SpellCards.Length; i++)
            {
                if (SpellCards[i] == newCard)
                {
                    return false;
                }
            }
            return cardIndex < SpellCards.Length;
        }

        public bool SwapCardForCard(CardId newCard, int cardIndex)
        {
            if (!CanSwapCardForCard(newCard, cardIndex))
            {
                return false;
            }
            SpellCards[cardIndex] = newCard;
            return true;
        }

        /// <summary>
        /// Same rule for TroopCards: a troop already in the deck cannot be swapped in, even to its
        /// own slot.
        /// </summary>
        public bool CanSwapTroop(CardId troopCard, int troopIndex)
        {
            for (int i = 0; i < TroopCards.Length; i++)
            {
                if (TroopCards[i] == troopCard)
                {
                    return false;
                }
            }
            return troopIndex < TroopCards.Length;
        }

        public bool SwapTroop(CardId troopCard, int troopIndex)
        {
            if (!CanSwapTroop(troopCard, troopIndex))
            {
                return false;
            }
            TroopCards[troopIndex] = troopCard;
            return true;
        }

        /// <summary>
        /// Averages ManaCost over cards that pass SharedConstants.CardTypeValid and have a rule in
        /// the given BattleRuleset. Skipped cards count toward neither the sum nor the divisor:
        /// troop costs 3 and 5 plus one spell at 2 give 10 / 3 ≈ 3.33. With no counted cards the
        /// float division is 0 / 0 and returns NaN.
        /// </summary>
        public float AverageMana(BattleRuleset rules)
        {
            var totalMana = 0f;
            var cardCount = 0;
            foreach (var cardId in TroopCards)
            {
                if(SharedConstants.CardTypeValid(cardId))
                {
                    var cardRule = rules.GetCardRule(cardId);
                    if (cardRule == null)
                    {
                        continue;
                    }
                    totalMana += (float)cardRule.ManaCost;
                    cardCount++;
                }
            }
            foreach (var cardId in SpellCards)
            {
                if(SharedConstants.CardTypeValid(cardId))
                {
                    var cardRule = rules.GetCardRule(cardId);
                    if (cardRule == null)
                    {
                        continue;
                    }
                    totalMana += cardRule.ManaCost;
                    cardCount++;
                }
            }

            return totalMana / cardCount;
        }
    }

    /// <summary>
    /// Two independent name tables, each with "None" at position 0. Their orders differ (SiegeGolem
    /// sits at 16 in CardNames but at 1 in UnitNames), so an index into one cannot be used for the
    /// other.
    /// </summary>
    public static class Names
    {

        public static readonly string[] CardNames = new string[]{
            "None",
            "Swordsman",
            "Dragonling",
            "Boar",
            "Ninja",
            "Werewolf",
            "Sorcerer",
            "Archer",
            "Huntress",
            "Ballista",
            "Bombard",
            "Minotaur",
            "Gorgon",
            "ShieldKnight",
            "Fireball",
            "ArcaneAegis",
            "SiegeGolem",
            "TidalWave",
            "Haste",
            "Grow",
            "HoldTheLine",
            "Hydra",
            "ManaTower",
            "Reinforce",
            "Retreat",
            "SwordsmanTower",
            "Sludge",
            "ShieldBreak",
            "WindElemental",
            "HealingRay",
            "OrcThrasher",
            "Enrage",
            "Contagion",
            "Coldsnap",
            "ChainLightning",
            "AttackTower",
            "Martyr",
            "FireElemental",
            "ArrowStorm",
            "GravityWell",
            "Gyrocopter",
            "Phantom",
            "ManaTroll",
            "Wisp",
            "Ninjutsu",
            "Banshee",
            "Armadillo",
            "Corrupted",
            "OrcBerserker",
            "Wall",
            "FireStorm",
            "BramblePatch",
            "Sniper",
            "Healer",
            "Trebuchet",
            "TitanKiller",
            "CorruptedPool",
            "MonkeyKing",
            "Tentacle",
            "WitchDoctor",
            "BoarTower",
            "Sapper",
            "Mortar",
            "Valkyrie",
            "Portal",
            "Blizzard",
            "Protection",
            "Landmines",
            "HealingCircle",
            "Boulder"
        };

        /// <summary>
        /// UnitNames also lists entries that have no card of their own, such as KingdomTower,
        /// KingdomCastle, PhantomGrave and WallSegment.
        /// </summary>
        public static readonly string[] UnitNames = new string[]{
            "None",
            "SiegeGolem",
            "OrcThrasher",
            "Hydra",
            "WindElemental",
            "Swordsman",
            "Dragonling",
            "Boar",
            "Ninja",
            "Werewolf",
            "Sorcerer",
            "Archer",
            "Huntress",
            "Ballista",
            "Bombard",
            "Minotaur",
            "Gorgon",
            "ShieldKnight",
            "AttackTower",
            "ManaTower",
            "KingdomTower",
            "KingdomCastle",
            "Martyr",
            "FireElemental",
            "Gyrocopter",
            "Phantom",
            "PhantomGrave",
            "ManaTroll",
            "SwordsmanTower",
            "Banshee",
            "Armadillo",
            "Corrupted",
            "CorruptedZombie",
            "OrcBerserker",
            "WallSegment",
            "Bramble",
            "Sniper",
            "Healer",
            "Trebuchet",
            "TitanKiller",
            "CorruptedPool",
            "MonkeyKing",
            "Tentacle",
            "WitchDoctor",
            "BoarTower",
            "Sapper",
            "Mortar",
            "Valkyrie",
            "Landmine"
        };
    }
}
