/*
 * Declares the lockstep manager as seen from outside: read-only status for bad state, pause, turn
 * and players, plus calls to initialize, pause, resume, record peer commands and confirmations,
 * and advance time.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.Simulation
{
	public interface ISimulationManager
	{
		bool badStateDetected { get; }

		string badStateMessage { get; }

		int numberOfPlayers { get; }

		bool paused { get; }

		int LockStepTurnID { get; }

		int localPlayerIndex { get; }

		void BadState(string errorMessage);

		void InitializeSimulationManager(SimulationManagerParameters parameters, SimulationContext simulationContext, int numberOfPlayers, int localPlayerIndex);

		void OtherPlayerConfirmedCommand(int otherPlayerIndex, int lockStepTurn);

		void OtherPlayerSentCommand(LockstepCommand command, int otherPlayerIndex, int lockStepTurn);

		void PauseGame();

		void PlayersAreReady();

		/// <summary>
		/// Elapsed time arrives as long milliseconds, the same unit the ILockstepSimulant update
		/// hooks take.
		/// </summary>
		void ProcessElapsedTime(long elapsedMilliseconds);

		void UnPauseGame();
	}
}
