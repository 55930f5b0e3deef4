/*
 * Gives a handler two hooks with no arguments or results, one at frame begin and one at frame end.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.Simulation
{
	public interface ILockstepFrameHandler
	{
		void FrameBegin();

		void FrameEnd();
	}
}
