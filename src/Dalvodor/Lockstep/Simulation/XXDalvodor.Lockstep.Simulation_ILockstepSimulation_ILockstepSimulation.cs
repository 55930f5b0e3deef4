/*
 * Declares a frame-stepping simulation with add and remove pairs for frame handlers, hash
 * contributors and simulants. It exposes a read-only frame counter and ulong frame hash, settable
 * turn, player-count and frame-rate values, and a step call.
 */
using System;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.Simulation
{
	public interface ILockstepSimulation
	{
		long SimulationFrame { get; }

		int LockStepTurnID { get; set; }

		int NumberOfPlayers { get; set; }

		int SimulationFramesPerSecond { get; set; }

		ulong frameHashValue { get; }

		void AddFrameHandler(ILockstepFrameHandler frameHandler);

		void RemoveFrameHandler(ILockstepFrameHandler frameHandler);

		void AddHashContributor(IHashContributor hashContributor);

		void RemoveHashContributor(IHashContributor hashContributor);

		void AddSimulant(ILockstepSimulant sim);

		void RemoveSimulant(ILockstepSimulant sim);

		void ApplyHashContribution(IHashContributor hashContributor);

		void Process(Action<ILockstepSimulant> a);

		void SimulateOneFrame();
	}
}
