/*
 * A lockstep command that bundles several game actions for one frame; processing it hands each
 * action, in list order, to the simulation context's game action executor.
 */
using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    [Serializable]
    public class ComboCommand : LockstepCommand
    {
        public List<GameAction> gameActions = new List<GameAction>();

        public ComboCommand() : base() {}

        public override void Process(SimulationContext simulationContext)
        {
            // Needs a GameSimulationContext, because with any other context the cast gives null;
            // an empty action list adds nothing.
            GameSimulationContext gameSimulationContext = simulationContext as GameSimulationContext;

            for (int i = 0; i < this.gameActions.Count; i++)
            {
                gameSimulationContext.gameActionExecutor.AddGameAction(this.gameActions[i]);
            }
        }
    }
}
