/*
 * One card grant in a chest reward: the card, its rarity, copies given and a new-card flag.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class CardRewardObject
    {
        public CardId CardId { get; set; }
        public Rarity Rarity { get; set; }
        public int Quantity { get; set; }
        public bool NewCard { get; set; }
    }
}
