/*
 * Contract a relay connection calls into during a match. It hands over player ids, a messenger and
 * a game seed, then delivers per-player commands and emotes tagged with lockstep turn ids, along
 * with battle-start, failure and opponent join or leave notices.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
	public interface IRelayConnectionEventHandler
	{
		ILog log { get; }

		void SetPlayerIds( string[] playerIds );
		void RelayConnectionFailed();

		void InitializeGame( INetworkMessenger networkMessenger, uint gameSeed );
		void StartOpeningGates();
		void ReallyStartBattle();
		void NotifyConfirmCommand( int playerIndex, int lockStepTurnID );
		void CatchUpToLockstepTurn( int lockStepTurnID );
		void MarkWaitForBattleStartTime();
		void MarkMessageReceivedTime();
		void NotifyOpponentLeftGame();
		void NotifyOpponentJoinedGame();
		/// <summary>
		/// The udp flag records how the command arrived, apart from its player index and lockstep
		/// turn id.
		/// </summary>
		void CommandReceived( ComboCommand command, int playerIndex, int lockStepTurnID, bool udp );
		void EmoteReceived( int playerIndex, int lockStepTurnID, int emoteIndex );
		void UdpException();
		void AwardsAvailable();
		void InvalidMatch();
	}
}
