using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using System;


namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Base bot class. 
    /// Thing of at as inspired by Master Shifu.
    /// </summary>
    public class BotBase : IBot
    {
        public GameSimulationContext context;
        public ICommandForwarder commandForwarder;
        public int pindex;
        public int eindex;
        /// <summary>
        /// System.Random is not part of the lockstep state, so bot decisions are not reproducible
        /// across peers.
        /// </summary>
        public Random rng = new Random();

        public BotBase(GameSimulationContext c, ICommandForwarder commandForwarder)
        {
            context = c;
            this.commandForwarder = commandForwarder;
            pindex = commandForwarder.commandPlayerId;
            // Assumes exactly two players with indices 0 and 1.
            eindex = 1 - pindex;
        }

        // this is the frame of the simulation we last thought about
        private long lastSimFrame = -1;

        // access to amount of mana available
        public long Mana
        {
            // Spendable mana is the running total minus what has been spent.
            get { return (context.manaManager.playerMana[pindex] - context.manaManager.playerSpentMana[pindex]); }
        }

        // access to how many towers of mine are alive
        public int MyTowerCount { get { return (commandForwarder.commandPlayerId == 0 ? context.redTowerCount : context.blueTowerCount); } }

        // access to how many towers enemy has
        public int EnemyTowerCount { get { return (commandForwarder.commandPlayerId == 1 ? context.redTowerCount : context.blueTowerCount); } }

        // our castle
        public Unit MyCastle { get { return (commandForwarder.commandPlayerId == 0 ? context.redCastleUnit : context.blueCastleUnit); } }

        // their castle
        public Unit EnemyCastle { get { return (commandForwarder.commandPlayerId == 1 ? context.redCastleUnit : context.blueCastleUnit); } }

        public Vector2Fixed ExtrapolateUnitPosition(Unit unit)
        {
            // Projects the unit forward by the action frame offset, treating each frame as 50 ms
            // to match the per-millisecond velocity, e.g. an offset of 3 gives 150 ms ahead.
            var offset = context.gameActionFrameOffset * 50L;
            return unit.Position + (unit.Velocity * offset);
        }

        // get the unit's card ID that is within a given slot (for mana spending reasons). returns -1 if none there
        public CardId UnitInSlot(int slot)
        {
            return context.deckDealer.GetUnitInSlot(pindex, slot);
        }

        // get the card ID that is in a given slot
        public CardId CardInSlot(int slot)
        {
            return context.deckDealer.GetCardInSlot(pindex, slot);
        }

        public int ManaNeededForCard(CardId c)
        {
            return context.ruleset.GetCardRule(c).ManaCost;
        }

        // returns the 1-based tier value you get by winning at your current tier level. This accounts for 0-based tier vs just tier.
        public int DisplayTier { get { return context.playerProfiles[commandForwarder.commandPlayerId].Tier + 1; } }

        /// <summary>
        /// "The AI will get the enemies player profile so that it can do some low-level adaptation."
        /// </summary>
        public PlayerProfile HumanPlayerProfile { get { return context.playerProfiles[1 - commandForwarder.commandPlayerId]; } }

        /// <summary>
        /// Lowest level location for thinking. A bot will go through this once per simulation frame.
        /// </summary>
        public void Think()
        {
            // Guards against thinking twice when Think is called again within the same simulation
            // frame.
            if (lastSimFrame != context.lockstepSimulation.SimulationFrame)
            {
                ThinkFrame();
                // Recorded after ThinkFrame so a frame is marked only once the bot has run for it.
                lastSimFrame = context.lockstepSimulation.SimulationFrame;
            }
        }

        // This functions similarly to Think, but has slightly more functionality such as not being called during simulation replays.
        public virtual void ThinkFrame()
        {
        }
        public virtual void EmoteReceived(int playerIndex, int emoteIndex)
        {
        }
    }
}
