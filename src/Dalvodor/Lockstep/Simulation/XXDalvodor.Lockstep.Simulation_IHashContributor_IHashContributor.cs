/*
 * Threads a running 64-bit hash through a contributor, which takes the current value and returns
 * the next.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.Simulation
{
	public interface IHashContributor
	{
		ulong ContributeToHash(ulong hashValue);
	}
}
