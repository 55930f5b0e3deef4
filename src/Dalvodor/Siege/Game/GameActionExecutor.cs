/*
 * Queues game actions and runs each one at the end of a lockstep frame once its target frame has
 * been reached. Initialize stores the context and registers this object as a frame handler, so it
 * must run before any frame ends; FrameEnd reads the context. AddGameAction only appends. FrameEnd
 * scans the whole queue in order. Each due action goes to ExecuteAction, which either shows an
 * emote or plays a card and then reports the action to the mana manager. The action is then
 * removed from the queue.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class GameActionExecutor : ILockstepFrameHandler
    {
		/// <summary>
		/// Set by Initialize; FrameEnd reads it without a null check.
		/// </summary>
		GameSimulationContext gameSimulationContext;

		/// <summary>
		/// Pending actions in insertion order; executed actions are removed, later ones stay
		/// queued.
		/// </summary>
		List<GameAction> gameActionList = new List<GameAction>();

		public GameActionExecutor()
		{
		}

		public void Initialize(GameSimulationContext gameSimulationContext)
		{
			this.gameSimulationContext = gameSimulationContext;
			gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
		}

		public void AddGameAction (GameAction action)
		{
			gameActionList.Add (action);
		}

		//Called at the beginning of the frame
		public void FrameBegin()
		{
		}

		//Called at the end of the frame
		public void FrameEnd()
		{
			for(int index = 0; index < gameActionList.Count; ++index)
			{
				GameAction gameAction = gameActionList[index];
				
				// Actions whose target frame is already past still run, but late, after the
				// warning below.
				if(gameAction.targetSimulationFrame <= gameSimulationContext.lockstepSimulation.SimulationFrame)
				{
					if (gameAction.targetSimulationFrame != gameSimulationContext.lockstepSimulation.SimulationFrame)
					{
						gameSimulationContext.log.LogWarning(String.Format("Game Action scheduled for simulation frame {0}, but executed on simulation frame {1}", gameAction.targetSimulationFrame, gameSimulationContext.lockstepSimulation.SimulationFrame));
					}
					ExecuteAction(gameAction);
					// Removing shifts the next action into this slot; the decrement makes the loop
					// recheck it. Example: with [A, B] and A due, A is removed, index becomes -1
					// then 0, and B is checked.
					gameActionList.RemoveAt(index);
					index--;
				}
			}
		}

		private void ExecuteAction(GameAction action)
		{
			// An emote returns here, so it neither plays a card nor reaches the mana manager.
			if (action.cardId == CardId.None) //emote action
			{
				gameSimulationContext.ShowPlayerEmote (action.playerId, action.emoteIndex);
				return;
			}
			gameSimulationContext.cardFactory.PlayCard(action.cardId, action.playerId, new Vector2Fixed (action.actionPositionX, action.actionPositionY));
			gameSimulationContext.manaManager.ActionExecuted (action.playerId, action.actionId);
		}
	}
}
