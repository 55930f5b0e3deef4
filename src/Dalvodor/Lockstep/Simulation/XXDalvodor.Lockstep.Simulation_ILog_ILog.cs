/*
 * Takes log text at three levels, plain, warning and error, each as one string.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.Simulation
{
	public interface ILog
	{
		void Log(string message);

		void LogError(string errorMessage);

		void LogWarning(string warningMessage);
	}
}
