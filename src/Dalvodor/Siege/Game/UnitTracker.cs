using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Keeps the units of each player in the order they were created, with how many there are
    /// and how many of them are titans. Units registered as death watchers are told of every
    /// other unit's death through their attack's UnitDied.
    /// </summary>
    public class UnitTracker
    {
        public List<Unit>[] activePlayerUnits;
        public int[] activePlayerUnitCount;
        public int[] activePlayerTitanCount;

        private List<Unit> deathWatchers = new List<Unit>();

        public UnitTracker()
        {
        }

        public void Initialize(GameSimulationContext context)
        {
            activePlayerUnits = new List<Unit>[GameConstants.playerCount];
            activePlayerUnitCount = new int[GameConstants.playerCount];
            activePlayerTitanCount = new int[GameConstants.playerCount];
            for (int i = 0; i < GameConstants.playerCount; i++)
            {
                activePlayerUnits[i] = new List<Unit>();
            }
        }

        public void UnitCreated(Unit unit)
        {
            activePlayerUnits[unit.playerIndex].Add(unit);
            activePlayerUnitCount[unit.playerIndex]++;
            if (unit.unitStatsModifier.unitStats.lifeStat.isTitan)
            {
                activePlayerTitanCount[unit.playerIndex]++;
            }
        }

        /// <summary>
        /// Removes the unit, then tells every remaining watcher. A unit destroyed twice is
        /// counted once.
        /// </summary>
        public void UnitDestroyed(Unit unit)
        {
            if (activePlayerUnits[unit.playerIndex].Remove(unit))
            {
                activePlayerUnitCount[unit.playerIndex]--;
                if (unit.unitStatsModifier.unitStats.lifeStat.isTitan)
                {
                    activePlayerTitanCount[unit.playerIndex]--;
                }
            }

            deathWatchers.Remove(unit);
            // Walks a copy, since a watcher may react by registering or dying.
            foreach (Unit watcher in deathWatchers.ToArray())
            {
                watcher.unitAttack.UnitDied(watcher, unit);
            }
        }

        public void AddDeathWatcher(Unit unit)
        {
            deathWatchers.Add(unit);
        }
    }
}
