/*
 * Checks the relay's wire format and the tutorial stage rules by calling the serializer and a
 * Player directly, with no host or loop. It checks a keep-alive frame and a UDP starter against
 * fixed bytes, writes a two-action turn and reads it back, and then corrupts the action count in
 * that frame. A Player's tutorial is then pushed forward, repeated and backward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests
{
    /// <summary>
    /// The rules the battle jobs rest on that their runs do not pin down: the relay's wire format
    /// (both ends of a test battle use the same serializer, so a change in it would go unseen
    /// there) and the tutorial's stage order the server keeps.
    /// </summary>
    public class BattleJobRulesTests
    {
        [Fact]
        public void RelayFramesAreLittleEndianLengthPrefixedAndTheUdpStarterCarriesTheMatchAndSecret()
        {
            // A keep-alive frame must equal these exact bytes, so any change to how a frame is
            // prefixed or laid out fails here, even though both test battle ends would still
            // agree.
            Assert.Equal(new byte[] { 4, 0, 0, 0, 0, 0, 0, 0 }, BattleRelayBinarySerializer.SerializeWithLengthPrefix(new NetworkMessage { messageType = NetworkMessage.MessageType.KeepAlive }));

            MemoryStream starter = new MemoryStream();
            BattleRelayBinarySerializer.WriteUDPStarter(starter, "guid", "secret");
            Assert.Equal("0400000073697477040000006775696406000000736563726574", BitConverter.ToString(starter.ToArray()).Replace("-", string.Empty).ToLowerInvariant());

            // Writing the starter left the stream at its end, so it is rewound first; a secret
            // other than the one written must fail verification.
            starter.Position = 0;
            Assert.False(BattleRelayBinarySerializer.VerifyUDPStarter(starter, "guid", "other secret"));
        }

        [Fact]
        public void ATurnsActionsComeBackAsSentAndACountBeyondTheFrameIsRefused()
        {
            GameAction fireball = new GameAction { playerId = 1, cardId = CardId.Fireball, actionPositionX = -2500, actionPositionY = 40000, targetSimulationFrame = 104, actionId = 3 };
            GameAction swordsman = new GameAction { playerId = 0, cardId = CardId.Swordsman, targetSimulationFrame = 96, actionId = 2 };
            NetworkMessage turn = new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.RequestConfirmCommand,
                lockStepTurnID = 12,
                command = new ComboCommand { simulationHashValue = 0x0102030405060708UL, gameActions = new List<GameAction> { fireball, swordsman } }
            };
            byte[] frame = BattleRelayBinarySerializer.SerializeWithLengthPrefix(turn);
            // type, player, turn, hash, count, then 36 bytes an action
            Assert.Equal(4 + 4 + 4 + 4 + 8 + 4 + 2 * 36, frame.Length);

            NetworkMessage read = new BattleRelayBinarySerializer().DeserializeWithLengthPrefix(new MemoryStream(frame));
            Assert.Equal(12, read.lockStepTurnID);
            Assert.Equal(turn.command.simulationHashValue, read.command.simulationHashValue);
            // ConvertAll keeps list order, so these checks also prove the actions come back in the
            // order they were sent.
            Assert.Equal(new[] { fireball.actionPositionX, swordsman.actionPositionX }, read.command.gameActions.ConvertAll(a => a.actionPositionX));
            Assert.Equal(new[] { CardId.Fireball, CardId.Swordsman }, read.command.gameActions.ConvertAll(a => a.cardId));
            Assert.Equal(new[] { 104, 96 }, read.command.gameActions.ConvertAll(a => a.targetSimulationFrame));

            // A count of three actions with two in the frame
            frame[4 + 4 + 4 + 4 + 8] = 3;
            Assert.Throws<ArgumentOutOfRangeException>(() => new BattleRelayBinarySerializer().DeserializeWithLengthPrefix(new MemoryStream(frame)));
        }

        [Fact]
        public void TheTutorialMovesOnOnlyToTheNextStageAndNeverBackWithinOne()
        {
            Player p = new Player { currentActiveTutorial = Tutorial.TutorialFirstMatch };

            // The second match is not the stage after the first, so this jump is refused and the
            // stage stays put.
            p.UpdateTutorial(Tutorial.TutorialSecondMatch, 0);
            Assert.Equal(Tutorial.TutorialFirstMatch, p.currentActiveTutorial);

            p.UpdateTutorial(Tutorial.TutorialFirstMetagame, 14);
            // A repeat of the current stage with a lower count leaves 14 in place: the count never
            // goes back within a stage.
            p.UpdateTutorial(Tutorial.TutorialFirstMetagame, 1);
            Assert.Equal(Tutorial.TutorialFirstMetagame, p.currentActiveTutorial);
            Assert.Equal(14, p.completedTutorialActions);

            // A move to the next stage takes that call's count of 0, and the later step back to
            // the first match changes neither the stage nor the count.
            p.UpdateTutorial(Tutorial.TutorialSecondMatch, 0);
            p.UpdateTutorial(Tutorial.TutorialFirstMatch, 5);
            Assert.Equal(Tutorial.TutorialSecondMatch, p.currentActiveTutorial);
            Assert.Equal(0, p.completedTutorialActions);
        }
    }
}
