/*
 * Sends the local player's card plays and unit spawns to the network instead of applying them
 * locally. Initialize must run first to set the context, the player id and the action id seed.
 * Each action is built as in the other forwarders, from the current frame plus the action frame
 * offset and a fresh action id. It is wrapped in a PlayerActionCommand and passed to the network
 * messenger with the current lockstep turn id as a request for the players to confirm it. Its mana
 * cost is then recorded as pending spend keyed by the action id.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class RelayCommandForwarder : ICommandForwarder
    {
        public int commandPlayerId { get; private set; }

        GameSimulationContext gameSimulationContext;

        int actionId;

        public RelayCommandForwarder()
        {
            
        }

        public int GetNextActionId()
        {
            // If this runs before Initialize, the counter starts from 0 and yields 2, 4, 6
            // whatever the player.
            this.actionId += 2;
            return actionId;
        }

        public void Initialize(GameSimulationContext gameSimulationContext, int commandPlayerId)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.commandPlayerId = commandPlayerId;
            // Seeding with the player id keeps ids apart by parity: player 0 gets 2, 4, 6 and
            // player 1 gets 3, 5, 7.
            this.actionId = commandPlayerId;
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

            // The request carries the lockstep turn id, while the action itself targets a
            // simulation frame; these are two separate counters read from the simulation.
            gameSimulationContext.networkMessenger.AskPlayersToConfirmCommand(this.gameSimulationContext.lockstepSimulation.LockStepTurnID, new PlayerActionCommand()
                {
                gameAction = gameAction
                });

            // Mana is recorded right after the request is sent, whatever the later answer, and is
            // keyed by action id.
            this.gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, this.gameSimulationContext.cardFactory.GetCardManaCost(gameAction.cardId, commandPlayerId), gameAction.actionId);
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

            gameSimulationContext.networkMessenger.AskPlayersToConfirmCommand(this.gameSimulationContext.lockstepSimulation.LockStepTurnID, new PlayerActionCommand()
                {
                gameAction = gameAction
                });

            // Same order as the spawn path: the confirmation request first, then the pending mana
            // record.
            this.gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, this.gameSimulationContext.cardFactory.GetCardManaCost(gameAction.cardId, commandPlayerId), gameAction.actionId);
        }
    }
}
