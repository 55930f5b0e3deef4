/*
 * Holds per-battle statistics as public fields with no behaviour: float load, battle and blocked
 * timings, the mean and deviation of frame duration, and integer counts of frames, disconnects,
 * UDP and TCP commands, exceptions and focus losses.
 */
namespace Dalvodor.Siege.Game
{
	public class BattleExperience
	{
		public float battleLoadDuration;
		public float battleDuration;
		public float frameDurationMean;
		public float frameDurationDeviation;
		public float blockedDuration;
		public int frameCommandCount;
		public int disconnectCount;
		public int slowerFrames;
		public int fasterFrames;
		public int blockedFrames;
		public int networkIssueFrames;
		public int networkIssueInstances;
		public int udpCommandCount;
		public int tcpCommandCount;
		public int udpCommandsUsed;
		public int tcpCommandsUsed;
		public int udpExceptions;
		public int focusLostCount;
	}
}
