/*
 * Base for a player's start-of-match kingdom bonus. Initialize stores the context and player,
 * registers the handler with the lockstep simulation, and loads the kingdom's rule, which
 * subclasses read after calling base.Initialize. While simulated time (SimulationFrame ×
 * GameFrameTurnLength) is at or below StartGameEndTime, FrameBegin runs the subclass frame step
 * and TryAddBonusToUnit applies the spawn effect. The first FrameEnd past that time calls
 * OnKingdomBonusEnd and unregisters the handler. Example: with StartGameEndTime 60000, frames 0 to
 * 1200 are active and frame 1201 ends the bonus.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public abstract class KingdomBonusFrameHandler : ILockstepFrameHandler
    {
        protected GameSimulationContext context;

        public int elapsedKingdomBonusTime { get; private set; }

        protected KingdomRule kingdomRule;
        protected int playerIndex = 0;
        protected bool tutorialNoBonus = false;

        public virtual void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            this.context = context;
            this.playerIndex = playerIndex;

            AddToSimulation(context);

            kingdomRule = context.ruleset.GetKingdomRule(kingdomId);
        }

        /// <summary>
        /// Registers through the stored context field, so context must already be set; Initialize
        /// sets it before calling this.
        /// </summary>
        public void AddToSimulation(SimulationContext simulationContext)
        {
            context.lockstepSimulation.AddFrameHandler(this);
        }

        /// <summary>
        /// Blocks all three time-window checks, so this handler never applies a bonus, never runs
        /// the end step and never removes itself.
        /// </summary>
        public void CancelKingdomBonusForTutorial()
        {
            tutorialNoBonus = true;
        }

        public void FrameBegin()
        {
            if(context.lockstepSimulation.SimulationFrame * GameConstants.GameFrameTurnLength <= context.ruleset.MatchRuleset.StartGameEndTime && !tutorialNoBonus)
            {
                OnFrameBegin();
                elapsedKingdomBonusTime += GameConstants.GameFrameTurnLength;
            }
        }

        public abstract void OnFrameBegin();

        public void FrameEnd()
        {
            if(context.lockstepSimulation.SimulationFrame * GameConstants.GameFrameTurnLength > context.ruleset.MatchRuleset.StartGameEndTime && !tutorialNoBonus)
            {
                OnKingdomBonusEnd();
                context.lockstepSimulation.RemoveFrameHandler(this);
            }
        }

        public void TryAddBonusToUnit(Unit unit)
        {
            if (context.lockstepSimulation.SimulationFrame * GameConstants.GameFrameTurnLength <= context.ruleset.MatchRuleset.StartGameEndTime && !tutorialNoBonus)
            {
                OnUnitSpawn(unit);
            }
        }

        public abstract void OnKingdomBonusEnd();

        public abstract void OnUnitSpawn(Unit unit);
    }
}
