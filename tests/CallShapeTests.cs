using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests
{
    public class CallShapeTests
    {
        // The meta tutorial's step 15 (Player.UpdateTutorial) waits for a troop card in the deck.
        [Fact]
        public void DeckFindsATroopCardOnlyAmongItsTroops()
        {
            var deck = new Deck { TroopCards = new[] { CardId.Archer, CardId.Swordsman }, SpellCards = new[] { CardId.Fireball } };

            Assert.True(deck.ContainsCard(CardId.Swordsman, CardType.Troop));
            Assert.False(deck.ContainsCard(CardId.Fireball, CardType.Troop));
        }
    }
}
