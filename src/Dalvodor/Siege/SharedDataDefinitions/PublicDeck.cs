/*
 * Describes a deck as other players see it. Each PublicCard pairs a card id with a level, and
 * PublicDeck holds spell and troop arrays of them. AverageMana looks up each card's mana cost in a
 * BattleRuleset.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PublicCard
    {
        public PublicCard()
        {
        }

        public CardId CardId
        {
            get;
            set;
        }

        public int Level
        {
            get;
            set;
        }
    }

    public class PublicDeck
    {
        public PublicDeck()
        {
        }

        public PublicCard[] SpellCards
        {
            get;
            set;
        }

        public PublicCard[] TroopCards
        {
            get;
            set;
        }

        /// <summary>
        /// Averages over the troops and spells whose id passes CardTypeValid and has a rule; any
        /// other card adds to neither the sum nor the count. Mana costs 3, 4 and 5 give 12 / 3 = 4,
        /// and with nothing counted the float division 0 / 0 gives NaN.
        /// </summary>
        public float AverageMana(BattleRuleset rules)
        {
            float size = 0f;
            int rangeSize = 0;
            foreach (PublicCard card in TroopCards)
            {
                if (SharedConstants.CardTypeValid(card.CardId))
                {
                    CardRule cardRule = rules.GetCardRule(card.CardId);
                    if (cardRule == null)
                    {
                        continue;
                    }
                    size += cardRule.ManaCost;
                    rangeSize++;
                }
            }

            foreach (PublicCard spell in SpellCards)
            {
                if (SharedConstants.CardTypeValid(spell.CardId))
                {
                    CardRule cardRule = rules.GetCardRule(spell.CardId);
                    if (cardRule == null)
                    {
                        continue;
                    }
                    size += cardRule.ManaCost;
                    rangeSize++;
                }
            }
            return size / rangeSize;
        }
    }
    
}
