/*
 * Turns the local player's card plays and unit spawns into GameActions and pushes each one
 * straight into a MergedCommandQueue, with no network step. Each action is aimed at the current
 * simulation frame plus the action frame offset and tagged with a fresh action id. Its mana cost
 * is then recorded as pending spend keyed by that id. Input is ignored while the game is not
 * running.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class LocalCommandForwarder : ICommandForwarder
    {
        public int commandPlayerId { get; private set; }

        GameSimulationContext gameSimulationContext;
        MergedCommandQueue mergedQueue;

        int actionId;

        public LocalCommandForwarder(GameSimulationContext gameSimulationContext, int playerIndex, MergedCommandQueue mergedQueue)
        {
            commandPlayerId = playerIndex;
            this.gameSimulationContext = gameSimulationContext;
            this.mergedQueue = mergedQueue;

            // The counter is seeded with the player index and steps by 2, so player 0 gets 2, 4, 6
            // and player 1 gets 3, 5, 7; for indices 0 and 1 the parities differ and the ids do
            // not overlap.
            this.actionId = playerIndex;
        }

        /// <summary>
        /// The counter advances before it returns, so the seed value itself is never handed out.
        /// </summary>
        public int GetNextActionId()
        {
            this.actionId += 2;
            return actionId;
        }

        public void PlayerActionPlayCard(int cardIndex, Vector2Fixed gameSpace) 
        {
            if (!this.gameSimulationContext.gameRunning)
            {
                return;
            }
            
            GameAction gameAction = new GameAction()
            {
                playerId = this.commandPlayerId,
                cardId = this.gameSimulationContext.deckDealer.GetCardInSlot(this.commandPlayerId, cardIndex),
                actionPositionX = gameSpace.X,
                actionPositionY = gameSpace.Y,
                targetSimulationFrame = (int)(this.gameSimulationContext.lockstepSimulation.SimulationFrame + this.gameSimulationContext.gameActionFrameOffset),
                actionId = this.GetNextActionId()
            };

            // The action enters the merged queue before mana is recorded. The mana entry uses this
            // action's id as its key, not the target frame.
            this.mergedQueue.AddPlayerCommand(gameAction);

            this.gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, this.gameSimulationContext.cardFactory.GetCardManaCost(gameAction.cardId, commandPlayerId), gameAction.actionId);
        }

        public void PlayerActionSpawnUnit(int unitIndex)
        {
            if (!this.gameSimulationContext.gameRunning)
            {
                return;
            }
            
            GameAction gameAction = new GameAction()
            {
                playerId = this.commandPlayerId,
                cardId = this.gameSimulationContext.deckDealer.GetUnitInSlot(this.commandPlayerId, unitIndex),
                targetSimulationFrame = (int)(this.gameSimulationContext.lockstepSimulation.SimulationFrame + this.gameSimulationContext.gameActionFrameOffset),
                actionId = this.GetNextActionId()
            };

            // The spawn path differs from the card path only in using the unit slot and setting no
            // position.
            this.mergedQueue.AddPlayerCommand(gameAction);

            this.gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, this.gameSimulationContext.cardFactory.GetCardManaCost(gameAction.cardId, commandPlayerId), gameAction.actionId);
        }
    }
}
