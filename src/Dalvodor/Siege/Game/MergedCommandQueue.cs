/*
 * Collects player actions into one ComboCommand and hands it out whole on the next frame request,
 * then starts a fresh one. As a result, each action lands in exactly one frame's command.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MergedCommandQueue : ICommandQueue
    {
        private ComboCommand currentCommand = new ComboCommand();

        public void AddPlayerCommand(GameAction action)
        {
            currentCommand.gameActions.Add(action);
        }

        public LockstepCommand GetCommandForFrame(ILockstepSimulation simulation)
        {
            ComboCommand result = currentCommand;
            currentCommand = new ComboCommand();
            return result;
        }
    }
}
