/*
 * Tracks each of two players' mana in thousandths (millimana). It regenerates mana every 50 ms
 * frame up to a cap of 10000 and folds the amounts into the lockstep hash. Spending and gains are
 * exact integer operations on that store. A separate pending ledger, keyed by action id, holds the
 * costs of actions recorded but not yet executed, read back through playerSpentMana and
 * GetPlayerSpentManaFloat. Initialize needs the context's ruleset and lockstepSimulation to exist,
 * since it reads rates from the first and registers with the second.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ManaManager : ILockstepFrameHandler, IHashContributor
    {
        /// <summary>
        /// Rates and starting amount in millimana, copied from the ruleset in Initialize.
        /// </summary>
        public long milliManaPerSecond;
        public long startingMilliMana;
        public long manaTowerMillimanaPerSecond;

        /// <summary>
        /// Current mana per player in millimana; the cap of 10000 equals 10 whole mana.
        /// </summary>
        private long[] currentPlayerMilliMana;
        private int[] currentPlayerActiveManaTowers;

        GameSimulationContext gameSimulationContext;

        /// <summary>
        /// Read-only view over a millimana array that returns whole units, truncated toward zero,
        /// so 7450 reads as 7. It holds the array itself, so it follows later changes.
        /// </summary>
        public class MicroConverter
        {
            private long[] milliValues;

            public MicroConverter(long[] values)
            {
                milliValues = values;
            }

            public long this[int index]
            {
                get { return milliValues[index] / 1000; }
            }
        }

        public SimulationContext simulationContext
        {
            get { return gameSimulationContext; }
        }

        public MicroConverter playerMana;
        public MicroConverter playerSpentMana;
        private long[] playerPendingSpentMana;
        /// <summary>
        /// For each player, maps action id to mana cost for actions recorded but not yet executed.
        /// </summary>
        private Dictionary<int,int>[] playerPendingActions = new Dictionary<int, int>[2];

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            this.gameSimulationContext = gameSimulationContext;

            this.milliManaPerSecond = gameSimulationContext.ruleset.MatchRuleset.MilliManaPerSecond;
            this.startingMilliMana = gameSimulationContext.ruleset.MatchRuleset.StartingMillimana;
            this.manaTowerMillimanaPerSecond = gameSimulationContext.ruleset.MatchRuleset.ManaTowerMillimanaPerSecond;

            playerPendingSpentMana = new long[2];
            currentPlayerMilliMana = new long[2];
            for(int i=0;i<2;i++) {
                currentPlayerMilliMana[i] = startingMilliMana;
                playerPendingActions[i] = new Dictionary<int, int>();
            }

            currentPlayerActiveManaTowers = new int[2];

            // Both views wrap the live arrays, so they never need refreshing after mana changes.
            playerMana = new MicroConverter(this.currentPlayerMilliMana);
            playerSpentMana = new MicroConverter(this.playerPendingSpentMana);

            this.AddToSimulation(gameSimulationContext);
        }

        public void FrameBegin()
        {
            for (int playerIndex = 0; playerIndex < 2; playerIndex++)
            {
                // Adds one 50 ms frame's share of the per-second rate; for example, 500 per second
                // gives 25 per frame. Integer division drops any remainder, and the result is
                // capped at 10000.
                currentPlayerMilliMana[playerIndex] = System.Math.Min(10000, currentPlayerMilliMana[playerIndex]+ (milliManaPerSecond * 50/1000));
                // Any positive tower count adds the tower rate once, however many towers are
                // active.
                if(currentPlayerActiveManaTowers[playerIndex] > 0)  {
                    currentPlayerMilliMana[playerIndex] = System.Math.Min(10000, currentPlayerMilliMana[playerIndex] + (manaTowerMillimanaPerSecond * 50/1000));
                }
            }
        }

        public void FrameEnd()
        {
        }

        /// <summary>
        /// Only current mana enters the hash; pending amounts are left out.
        /// </summary>
        public ulong ContributeToHash(ulong hashValue)
        {
            for (int i = 0; i < currentPlayerMilliMana.Length; i++)
            {
                hashValue = FNVIncrementalHash.CalculateIncrementalHash(currentPlayerMilliMana[i], hashValue);
            }
            return hashValue;
        }

        public void AddToSimulation(SimulationContext simulationContext)
        {
            gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
            gameSimulationContext.lockstepSimulation.AddHashContributor(this);
        }

        public void RemoveFromSimulation()
        {
            gameSimulationContext.lockstepSimulation.RemoveFrameHandler(this);
            gameSimulationContext.lockstepSimulation.RemoveHashContributor(this);
        }

        public void RecordPendingSpentMana(int playerIndex, int manaAmount, int actionId)
        {
            if (playerIndex >= 2 || playerIndex < 0)
            {
                return;
            }
            // The pending cost is stored in millimana. Dictionary.Add throws if the same actionId
            // is already pending for that player.
            playerPendingSpentMana[playerIndex] += manaAmount * 1000;
            playerPendingActions[playerIndex].Add(actionId,manaAmount);
        }

        /// <summary>
        /// Drops every pending record for both players at once.
        /// </summary>
        public void ClearPendingSpentMana()
        {
            playerPendingSpentMana[0] = 0;
            playerPendingActions[0].Clear();
            playerPendingSpentMana[1] = 0;
            playerPendingActions[1].Clear();
        }

        /// <summary>
        /// All or nothing: when the player holds less than the full cost, it returns false and
        /// changes nothing.
        /// </summary>
        public bool SpendMana(int playerIndex, int manaAmount)
        {
            if (playerIndex >= 2 || playerIndex < 0)
            {
                return false;
            }
            if (manaAmount*1000 <= currentPlayerMilliMana[playerIndex])
            {
                currentPlayerMilliMana[playerIndex] -= manaAmount * 1000;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds whole mana, capped at 10000 millimana; it returns false only for a player index
        /// outside 0 and 1.
        /// </summary>
        public bool AddMana(int playerIndex, int manaAmount)
        {
            if (playerIndex >= 2 || playerIndex < 0)
            {
                return false;
            }
            currentPlayerMilliMana[playerIndex] = System.Math.Min(10000,currentPlayerMilliMana[playerIndex] + manaAmount*1000);
            return true;
        }

        /// <summary>
        /// Removes an action's cost from the pending total once the action runs. An id that was
        /// never recorded, or was already removed, is ignored.
        /// </summary>
        public void ActionExecuted(int playerIndex, int actionId)
        {
            if (playerPendingActions[playerIndex].ContainsKey(actionId))
            {
                int manaAmount = playerPendingActions[playerIndex][actionId];
                playerPendingSpentMana[playerIndex] -= manaAmount * 1000;
                playerPendingActions[playerIndex].Remove(actionId);
            }
        }

        /// <summary>
        /// Exact fractional value, unlike the truncating playerMana view.
        /// </summary>
        public float GetPlayerManaFloat(int playerIndex)
        {
            return currentPlayerMilliMana[playerIndex] / 1000f;
        }

        public float GetPlayerSpentManaFloat(int playerIndex)
        {
            return playerPendingSpentMana[playerIndex] / 1000f;
        }

        /// <summary>
        /// Counts active mana towers per player; FrameBegin only checks whether the count is above
        /// zero.
        /// </summary>
        public void ManaTowerAdded(int playerIndex) {
            currentPlayerActiveManaTowers[playerIndex]++;
        }

        public void ManaTowerRemoved(int playerIndex) {
            currentPlayerActiveManaTowers[playerIndex]--;
        }
    }
}
