using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Spreads target searches over frames. Searches are queued in the order they are asked for
    /// and run at the end of a frame, when the spatial partition holds that frame's units: at most
    /// targetSearchesPerFrame scheduled searches and optionalTargetSearchesPerFrame optional ones
    /// per frame, the rest waiting for later frames in the same order. Each result goes to the
    /// unit's attack as TargetFound or OptionalTargetFound.
    /// </summary>
    public class TargetSearchLimiter : ILockstepFrameHandler
    {
        private struct TargetSearch
        {
            public Unit unit;
            public int targetIndex;
        }

        private GameSimulationContext context;
        private Queue<TargetSearch> targetSearches = new Queue<TargetSearch>();
        private Queue<TargetSearch> optionalTargetSearches = new Queue<TargetSearch>();

        public TargetSearchLimiter()
        {
        }

        public void Initialize(GameSimulationContext context)
        {
            this.context = context;
            context.lockstepSimulation.AddFrameHandler(this);
        }

        public void ScheduleTargetSearch(Unit unit, int targetIndex = 0)
        {
            targetSearches.Enqueue(new TargetSearch { unit = unit, targetIndex = targetIndex });
        }

        public void ScheduleOptionalTargetSearch(Unit unit, int targetIndex = 0)
        {
            optionalTargetSearches.Enqueue(new TargetSearch { unit = unit, targetIndex = targetIndex });
        }

        public void FrameBegin()
        {
        }

        public void FrameEnd()
        {
            // The counts are taken first, so a search scheduled from a result waits for the next
            // frame.
            int searchCount = System.Math.Min(targetSearches.Count, GameConstants.targetSearchesPerFrame);
            for (int i = 0; i < searchCount; i++)
            {
                TargetSearch search = targetSearches.Dequeue();
                // A unit that died while it waited is dropped.
                if (search.unit.Alive)
                {
                    Unit target = search.unit.unitTarget.Find(search.unit, search.targetIndex);
                    search.unit.unitAttack.TargetFound(search.unit, search.targetIndex, target);
                }
            }

            int optionalSearchCount = System.Math.Min(optionalTargetSearches.Count, GameConstants.optionalTargetSearchesPerFrame);
            for (int i = 0; i < optionalSearchCount; i++)
            {
                TargetSearch search = optionalTargetSearches.Dequeue();
                if (search.unit.Alive)
                {
                    Unit target = search.unit.unitTarget.Find(search.unit, search.targetIndex);
                    search.unit.unitAttack.OptionalTargetFound(search.unit, search.targetIndex, target);
                }
            }
        }
    }
}
