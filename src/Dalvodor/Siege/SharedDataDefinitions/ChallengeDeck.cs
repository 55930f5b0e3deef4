/*
 * Pairs an integer Kingdom value with a Deck through plain settable properties.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ChallengeDeck
    {
        public ChallengeDeck() { }

        public int Kingdom { get; set; }
        public Deck Deck { get; set; }
    }
}
