using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// Runs the simulants frame by frame in a fixed order, so every client that feeds the same
    /// commands ends each frame in the same state. A frame is: FrameBegin on every handler, then
    /// SimulationPreUpdate on every simulant, SimulationUpdate on every simulant,
    /// SimulationPostUpdate on every simulant, then FrameEnd on every handler, all in the order
    /// they were added. Removals asked for during the frame take effect after that, then the
    /// frame hash is updated and SimulationFrame, which starts at 0, moves on.
    /// </summary>
    public class LockstepSimulation : ILockstepSimulation
    {
        public long SimulationFrame { get; private set; }

        public int LockStepTurnID { get; set; }

        public int NumberOfPlayers { get; set; }

        /// <summary>
        /// Each frame lasts 1000 / SimulationFramesPerSecond milliseconds; 20 frames (50 ms) until
        /// a simulation manager sets it.
        /// </summary>
        public int SimulationFramesPerSecond { get; set; }

        /// <summary>
        /// One running FNV hash for the whole game: every ApplyHashContribution and, at the end of
        /// each frame, every registered contributor is folded into it, so it reflects all state
        /// hashed so far.
        /// </summary>
        public ulong frameHashValue { get; private set; }

        private readonly List<ILockstepSimulant> simulants = new List<ILockstepSimulant>();
        private readonly List<ILockstepSimulant> pendingRemovals = new List<ILockstepSimulant>();
        private readonly List<ILockstepFrameHandler> frameHandlers = new List<ILockstepFrameHandler>();
        private readonly List<IHashContributor> hashContributors = new List<IHashContributor>();

        public LockstepSimulation()
        {
            SimulationFramesPerSecond = 20;
            frameHashValue = FNVIncrementalHash.OffsetBasis;
        }

        public void AddFrameHandler(ILockstepFrameHandler frameHandler)
        {
            frameHandlers.Add(frameHandler);
        }

        public void RemoveFrameHandler(ILockstepFrameHandler frameHandler)
        {
            frameHandlers.Remove(frameHandler);
        }

        public void AddHashContributor(IHashContributor hashContributor)
        {
            hashContributors.Add(hashContributor);
        }

        public void RemoveHashContributor(IHashContributor hashContributor)
        {
            hashContributors.Remove(hashContributor);
        }

        /// <summary>
        /// The simulant is visible to Process at once; it is first updated in the next frame.
        /// </summary>
        public void AddSimulant(ILockstepSimulant sim)
        {
            simulants.Add(sim);
        }

        /// <summary>
        /// Deferred to the end of the frame, so a simulant may remove itself, or another, from
        /// inside an update. Asking twice removes it once.
        /// </summary>
        public void RemoveSimulant(ILockstepSimulant sim)
        {
            if (simulants.Contains(sim) && !pendingRemovals.Contains(sim))
            {
                pendingRemovals.Add(sim);
            }
        }

        /// <summary>
        /// Folds the contributor into the running hash once, now.
        /// </summary>
        public void ApplyHashContribution(IHashContributor hashContributor)
        {
            frameHashValue = hashContributor.ContributeToHash(frameHashValue);
        }

        public void Process(Action<ILockstepSimulant> a)
        {
            for (int i = 0; i < simulants.Count; i++)
            {
                a(simulants[i]);
            }
        }

        public void SimulateOneFrame()
        {
            long elapsedMilliseconds = 1000 / SimulationFramesPerSecond;

            // Handlers may add or remove handlers while being called, so each pass walks a copy.
            foreach (ILockstepFrameHandler frameHandler in frameHandlers.ToArray())
            {
                frameHandler.FrameBegin();
            }

            // Simulants added during the three passes wait for the next frame, so none of them
            // gets an update without the pre-update before it.
            int simulantCount = simulants.Count;
            for (int i = 0; i < simulantCount; i++)
            {
                simulants[i].SimulationPreUpdate(elapsedMilliseconds);
            }
            for (int i = 0; i < simulantCount; i++)
            {
                simulants[i].SimulationUpdate(elapsedMilliseconds);
            }
            for (int i = 0; i < simulantCount; i++)
            {
                simulants[i].SimulationPostUpdate(elapsedMilliseconds);
            }

            foreach (ILockstepFrameHandler frameHandler in frameHandlers.ToArray())
            {
                frameHandler.FrameEnd();
            }

            // The remaining simulants drop their references to the removed ones before those are
            // told they are gone. Removals asked for meanwhile are handled in another round.
            while (pendingRemovals.Count > 0)
            {
                List<ILockstepSimulant> removed = new List<ILockstepSimulant>(pendingRemovals);
                pendingRemovals.Clear();
                for (int i = 0; i < removed.Count; i++)
                {
                    simulants.Remove(removed[i]);
                }
                for (int i = 0; i < simulants.Count; i++)
                {
                    simulants[i].CleanupReferences(removed);
                }
                for (int i = 0; i < removed.Count; i++)
                {
                    removed[i].RemovedFromSimulation();
                }
            }

            for (int i = 0; i < hashContributors.Count; i++)
            {
                frameHashValue = hashContributors[i].ContributeToHash(frameHashValue);
            }

            SimulationFrame++;
        }
    }
}
