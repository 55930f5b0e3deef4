/*
 * Returns one LockstepCommand on each call, chosen for the simulation passed in.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.Simulation
{
	public interface ICommandQueue
	{
		LockstepCommand GetCommandForFrame(ILockstepSimulation simulation);
	}
}
