/*
 * Declares the hooks a simulant receives: pre-update, update and post-update, each taking elapsed
 * long milliseconds, a removal notice, and reference cleanup against a list of other simulants.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.Simulation
{
	public interface ILockstepSimulant
	{
		void SimulationUpdate(long elapsedMilliseconds);

		void CleanupReferences(IList<ILockstepSimulant> others);

		void RemovedFromSimulation();

		void SimulationPostUpdate(long elapsedMilliseconds);

		void SimulationPreUpdate(long elapsedMilliseconds);
	}
}
