/*
 * Checks SiegeMessage.IsPersistentMessage per message type: chat and donation requests persist,
 * while a connection acceptance does not.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests
{
    public class ClanChatRulesTests
    {
        [Theory]
        [InlineData(SiegeMessageType.Chat, true)]
        [InlineData(SiegeMessageType.DonationRequest, true)]
        [InlineData(SiegeMessageType.ConnectionAccepted, false)]
        public void OnlyChatLikeMessagesArePersistent(SiegeMessageType type, bool persistent)
        {
            // Only messageType is set, so the result depends on the type alone.
            Assert.Equal(persistent, SiegeMessage.IsPersistentMessage(new SiegeMessage { messageType = type }));
        }
    }
}
