/*
 * Wraps another lockstep simulation and forwards every member to it unchanged, except that
 * SimulateOneFrame also gives a bot a turn to think after each simulated frame. Other code holds
 * this wrapper in place of the inner simulation, so simulants, frame handlers and hash
 * contributors still end up registered on the wrapped instance.
 */
using System;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class BotLockstepSimulation : ILockstepSimulation
    {
        ILockstepSimulation wrappedSimulation;
        IBot bot;

        public BotLockstepSimulation(ILockstepSimulation lockstepSimulation, IBot bot)
        {
            this.bot = bot;
            wrappedSimulation = lockstepSimulation;
        }

        /// <summary>
        /// Setters write straight through, so the wrapper stores no settings of its own.
        /// </summary>
        public int SimulationFramesPerSecond
        {
            get { return wrappedSimulation.SimulationFramesPerSecond; }
            set { wrappedSimulation.SimulationFramesPerSecond = value; }
        }

        public int NumberOfPlayers
        {
            get { return wrappedSimulation.NumberOfPlayers; }
            set { wrappedSimulation.NumberOfPlayers = value; }
        }

        public int LockStepTurnID
        {
            get { return wrappedSimulation.LockStepTurnID; }
            set { wrappedSimulation.LockStepTurnID = value; }
        }

        /// <summary>
        /// Read-only here; the frame count advances only when the wrapped simulation simulates a
        /// frame.
        /// </summary>
        public long SimulationFrame { get { return wrappedSimulation.SimulationFrame; } }

        public ulong frameHashValue
        {
            get { return wrappedSimulation.frameHashValue; }
        }
        /// <summary>
        /// The bot runs after the wrapped frame completes, so it sees that frame's final state;
        /// when the bot is a BotBase, Think compares SimulationFrame with its last seen frame and
        /// calls ThinkFrame at most once per frame.
        /// </summary>
        public void SimulateOneFrame()
        {
            wrappedSimulation.SimulateOneFrame();
            bot.Think();
        }

        public void AddSimulant(ILockstepSimulant sim)
        {
            wrappedSimulation.AddSimulant(sim);
        }

        public void RemoveSimulant(ILockstepSimulant sim)
        {
            wrappedSimulation.RemoveSimulant(sim);
        }

        public void AddFrameHandler(ILockstepFrameHandler frameHandler)
        {
            wrappedSimulation.AddFrameHandler(frameHandler);
        }

        public void RemoveFrameHandler(ILockstepFrameHandler frameHandler)
        {
            wrappedSimulation.RemoveFrameHandler(frameHandler);
        }

        public void Process(Action<ILockstepSimulant> a)
        {
            wrappedSimulation.Process(a);
        }

        public void ApplyHashContribution(IHashContributor hashContributor)
        {
            wrappedSimulation.ApplyHashContribution(hashContributor);
        }

        public void AddHashContributor(IHashContributor hashContributor)
        {
            wrappedSimulation.AddHashContributor(hashContributor);
        }

        public void RemoveHashContributor(IHashContributor hashContributor)
        {
            wrappedSimulation.RemoveHashContributor(hashContributor);
        }
    }
}
