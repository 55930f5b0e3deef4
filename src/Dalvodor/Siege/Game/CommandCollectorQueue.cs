/*
 * Collects the local player's card plays and unit spawns into one ComboCommand per lockstep frame.
 * Initialize must run before any player action, since it sets the shared context, the player id
 * and the first empty command. Each player action builds a GameAction aimed at the current
 * simulation frame plus the context's action frame offset. It appends that action to the current
 * command and records the card's mana cost as pending spend for that target frame.
 * GetCommandForFrame hands over the accumulated command and starts a fresh one, so an action goes
 * out in only one frame's command.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class CommandCollectorQueue : ICommandQueue
    {
        GameSimulationContext gameSimulationContext;
        ComboCommand currentCommand;

        public CommandCollectorQueue()
        {
            
        }

        public int commandPlayerId { get; private set; }

        public void Initialize(GameSimulationContext gameSimulationContext, int commandPlayerId)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.commandPlayerId = commandPlayerId;

            this.currentCommand = new ComboCommand();
        }

        public LockstepCommand GetCommandForFrame(ILockstepSimulation simulation)
        {
            // The command is swapped rather than cleared, so the returned command keeps its list
            // while later actions go into the new instance; a frame with no input still returns an
            // empty command.
            ComboCommand returnCommand = this.currentCommand;
            this.currentCommand = new ComboCommand();

            return returnCommand;
        }

        public void PlayerActionSpawnUnit(int unitIndex)
        {
            // Input arriving while the game is not running is dropped before any card lookup or
            // mana record.
            if (!this.gameSimulationContext.gameRunning)
            {
                return;
            }

            // The target frame is the current frame plus the offset: at frame 120 with offset 3
            // the action is scheduled for frame 123, and the sum is truncated to int. A spawn
            // action sets no position.
            GameAction gameAction = new GameAction()
            {
                playerId = this.commandPlayerId,
                cardId = this.gameSimulationContext.deckDealer.GetUnitInSlot(this.commandPlayerId, unitIndex),
                targetSimulationFrame = (int)(this.gameSimulationContext.lockstepSimulation.SimulationFrame + this.gameSimulationContext.gameActionFrameOffset)
            };

            this.currentCommand.gameActions.Add(gameAction);

            // Here pending mana is keyed by the target frame. The forwarders in this namespace key
            // it by action id instead.
            this.gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, this.gameSimulationContext.cardFactory.GetCardManaCost(gameAction.cardId, commandPlayerId), gameAction.targetSimulationFrame);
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
                targetSimulationFrame = (int)(this.gameSimulationContext.lockstepSimulation.SimulationFrame + this.gameSimulationContext.gameActionFrameOffset)
            };

            this.currentCommand.gameActions.Add(gameAction);
            
            this.gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, this.gameSimulationContext.cardFactory.GetCardManaCost(gameAction.cardId, commandPlayerId), gameAction.targetSimulationFrame);
        }
    }
}
