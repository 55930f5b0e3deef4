/*
 * Bundles frame-rate and turn-length settings into a value type, so each assignment copies all six
 * fields.
 */
namespace Dalvodor.Lockstep.Simulation
{
	public struct SimulationManagerParameters
	{
		public bool adjustFrameRate;

		public int GameFramesPerLockstepTurn;

		public int GameFramesPerSecond;

		public int GameFrameTurnLength;

		public int LockstepsPerSecond;

		public int LockstepTurnLength;
	}
}
