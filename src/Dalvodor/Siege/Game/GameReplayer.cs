/*
 * Replays a recorded battle offline by building a fresh simulation context in which this object
 * stands in as messenger, log, visualizer factories and hash contributor, mostly with empty
 * bodies. ReplayGame checks the ruleset version and queues one command per lockstep frame, using
 * empty commands for frames with no recorded actions. It starts the game and then pumps time in
 * fixed steps until the battle-complete callback fires or the game stops running. A detected bad
 * state or 30 seconds of wall time ends the simulation with BadState. Afterwards it stores the
 * last frame and completion info, and it can write the per-frame hashes to a text file.
 * ContributeToHash mixes the match bracket and GUID into the simulation hash.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class GameReplayer : INetworkMessenger, IUnitVisualizerFactory, ISpellVisualizerFactory, IProjectileVisualizerFactory, ILog, IHashContributor
    {
	    /// <summary>
	    /// The only log output that reaches the caller; Log and LogWarning discard their text.
	    /// </summary>
	    private Action<string> LogErrorAction;
	    private BattleLog log;
		bool battleComplete = false;

		/// <summary>
		/// Replay always runs from player 0's point of view.
		/// </summary>
		public int localPlayerIndex { get{ return 0; } }

		public GameSimulationContext gameSimulationContext;
		/// <summary>
		/// Stays -1 until ReplayGame gets past its ruleset check and the loop ends.
		/// </summary>
		public int lastSimulationFrame = -1;
		public NetworkMessage.CompletionInfo completionInfo = new NetworkMessage.CompletionInfo();

		/// <summary>
		/// The messaging calls do nothing; commands come from the battle log instead.
		/// </summary>
		public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command) {}
		public void NotifyPlayersOfConfirmation(int lockStepTurnID) {}
		public void SendGamePreparedMessage() { }
		public void SendEmoteMessage(int lockstepTurnID, int emoteID){}

		/// <summary>
		/// Every visualizer request returns a new UberVisualizer whose members are all empty, so
		/// the simulation runs with no visual output.
		/// </summary>
		public IUnitEffectVisualizer CreateEffectVisualizer (GameConstants.UnitEffectId effectIdentifier, Unit unit)
		{
			return new UberVisualizer();
		}

		public IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
		{
			return new UberVisualizer();
		}

		public void LoadUnitResources (int unitIdentifier)
		{
			return;
		}

		public ISpellVisualizer CreateVisualizer(CardId cardIdentifier, Spell spell)
		{
			return new UberVisualizer();
		}

		public IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile)
		{
			return new UberVisualizer();
		}


		public void Log(String message){}
		public void LogWarning(String warningMessage){}
		/// <summary>
		/// Checks for null because this can be called before ReplayGame has stored a callback.
		/// </summary>
		public void LogError(String errorMessage)
		{
			if(LogErrorAction != null)
				LogErrorAction(errorMessage);
		}

		/// <summary>
		/// Returns false only on a ruleset mismatch; a bad state or a timeout is reported through
		/// LogErrorAction and still returns true.
		/// </summary>
		public Boolean ReplayGame(BattleLog log, BattleRuleset ruleSet, Boolean writeHashLogFile, Action<String> LogErrorAction)
		{
			this.log = log;
			this.LogErrorAction = LogErrorAction;

			if (ruleSet.RulesetVersion != log.rulesetId)
			{
				LogErrorAction(String.Format("Log file asked for battle ruleset version {0}, but provided ruleset version is {1}",log.rulesetId,ruleSet.RulesetVersion));
				return false;
			}

            gameSimulationContext = new GameSimulationContext();
            gameSimulationContext.log = this;
			gameSimulationContext.unitVisualizerFactory = this;
			gameSimulationContext.projectileVisualizerFactory = this;
			gameSimulationContext.spellVisualizerFactory = this;
            gameSimulationContext.ruleset = ruleSet;
            gameSimulationContext.playerProfiles = log.header.players;
			// The simulation is set up for two players, with BattleCompleted and ShowPlayerEmote
			// as its callbacks.
			gameSimulationContext.InitializeSimulationContext(this, 2, localPlayerIndex, log.gameSeed, BattleCompleted, ShowPlayerEmote);
			// ContributeToHash reads log.header, which is assigned at the top of this method.
			gameSimulationContext.lockstepSimulation.ApplyHashContribution(this);
			gameSimulationContext.CreateCastlesAndTowers();


			SiegeSimulationManager netManager = gameSimulationContext.simulationManager as SiegeSimulationManager;

			//we have to create all the simulation frames between actions manually here

			List<ComboCommand> makeUpCommandsForEmptyFrames = new List<ComboCommand>();

			// logIndex counts the commands queued so far, which is the next frame number to fill.
			// Example: recorded frames 2 and 3 give two empty commands (frames 0 and 1), then
			// frame 2's actions (logIndex 3), then frame 3's actions with no filler (logIndex 4).
			// A frame number at or below logIndex gets no filler and is simply appended.
			int logIndex = 0;
			for(int lockstepFramesIndex = 0; lockstepFramesIndex < log.lockstepFrameActions.Count; lockstepFramesIndex++)
			{
				 
				while (logIndex < log.lockstepFrameActions[lockstepFramesIndex].lockstepFrameNumber)
				{
					ComboCommand makeUpCommand = new ComboCommand();
					makeUpCommandsForEmptyFrames.Add(makeUpCommand);
					logIndex++;
				}

				ComboCommand replayedCommand = new ComboCommand();
				replayedCommand.gameActions = log.lockstepFrameActions[lockstepFramesIndex].frameActions;
				makeUpCommandsForEmptyFrames.Add(replayedCommand);
				logIndex++;
			}

			foreach(ComboCommand comboCommand in makeUpCommandsForEmptyFrames)
			{
				// The whole recorded sequence is queued before StartGame, each command with the
				// same two zero arguments.
				gameSimulationContext.simulationManager.OtherPlayerSentCommand(comboCommand, 0, 0);
			}

			gameSimulationContext.StartGame();

			battleComplete = false;
			Stopwatch sw = new Stopwatch();
			sw.Start();
			while (gameSimulationContext.gameRunning)
			{
				// Advances the manager by a fixed amount per pass regardless of wall-clock time,
				// so replay speed is bounded only by the CPU.
				netManager.ProcessElapsedTime(50);
                // Any pause is cleared at once so the replay never waits.
                if (netManager.paused)
				   netManager.UnPauseGame();

				if(gameSimulationContext.simulationManager.badStateDetected)
				{
					LogError("Replay detected bad state");

					if (gameSimulationContext.gameRunning)
					{
						gameSimulationContext.EndGameSimulation(BattleCompletedReason.BadState);
					}
				}

				if(battleComplete)
					break;

				// After the recorded commands run out, an empty command is fed whenever the
				// manager blocks, so the simulation keeps going until it ends.
				if (netManager.blockedOnLockstep)
				{
					ComboCommand comboCommand = new ComboCommand();
					gameSimulationContext.simulationManager.OtherPlayerSentCommand(comboCommand, 0, 0);
				}

				// Stopwatch time, not simulated time. This does not break the loop itself; the
				// loop ends once gameRunning goes false or the completion callback fires.
				if (sw.ElapsedMilliseconds > 30000)
				{
					LogError("Replay ran for 30 seconds");
					gameSimulationContext.EndGameSimulation(BattleCompletedReason.BadState);
				}
			}

			lastSimulationFrame = (int)gameSimulationContext.lockstepSimulation.SimulationFrame;
			completionInfo = gameSimulationContext.GetCompletionInfo();

			if (writeHashLogFile)
			{
				StringBuilder hashLogBuilder = new StringBuilder();
				// One line per frame in the form "index: hash".
				for (Int32 index = 0; index < netManager.simulationFrameHashes.Count; index++)
				{
					hashLogBuilder.Append(index);
					hashLogBuilder.Append(": ");
					hashLogBuilder.Append(netManager.simulationFrameHashes[index]);
					hashLogBuilder.AppendLine();
				}

				String filePath = "ReplayHashLog_";
				try
				{
					// The Guid constructor throws on a malformed string; the catch then uses a
					// random GUID with a badGUID_ prefix so the file is still written. The path is
					// relative to the current directory.
					Guid gameGUID = new Guid(log.header.matchGUID);
					filePath += gameGUID+ ".txt";
				}
				catch
				{
					filePath += "badGUID_" + Guid.NewGuid() + ".txt";
				}

				File.WriteAllText(filePath, hashLogBuilder.ToString());
			}

			return true;
		}

		/// <summary>
		/// Feeds the UTF-8 bytes of the bracket and then of the GUID through the FNV incremental
		/// hash, one byte at a time; swapping the order changes the result.
		/// </summary>
		public ulong ContributeToHash(ulong hashValue)
		{
			byte[] matchBracketBytes = System.Text.Encoding.UTF8.GetBytes(log.header.matchBracket);
			foreach (byte bracketByte in matchBracketBytes)
			{
				hashValue = FNVIncrementalHash.CalculateIncrementalHash(bracketByte, hashValue);
			}
			byte[] matchGUIDBytes = System.Text.Encoding.UTF8.GetBytes(log.header.matchGUID);
			foreach (byte guidByte in matchGUIDBytes)
			{
				hashValue = FNVIncrementalHash.CalculateIncrementalHash(guidByte, hashValue);
			}
			return hashValue;
		}

		/// <summary>
		/// Sets the flag that the replay loop checks to break out.
		/// </summary>
		void BattleCompleted ()
	    {
		    battleComplete = true;
	    }

	    void ShowPlayerEmote (int player, int emote)
	    {
	    }

	    /// <summary>
	    /// One class implementing every visualizer interface the factories must return, with no-op
	    /// bodies; GetTargetReticleRadius returns 0.
	    /// </summary>
	    class UberVisualizer : IUnitEffectVisualizer, IUnitVisualizer, IUnitMovementVisualizer, IUnitAttackVisualizer, IHydraUnitVisualizer, ISpellVisualizer, IArrowStormSpellVisualizer,IBuildingSpellVisualizer, IChainLightningSpellVisualizer, IGrowSpellVisualizer, IProjectileVisualizer, IBuildingUnitEffectVisualizer
	    {
		    public UberVisualizer ()
		    {
		    }

			public void AnimateIdle() {}
			public void AnimateRun() {}
			public void ApplyVisualizerKnockback(Vector2Fixed direction, int knockbackDuration, int knockbackSpeed) {}
			public void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit) {}
			public void AttackInterrupted(int attackIndex) {}
			public void AttackStarted(int attackIndex, IUnitVisualizer otherUnit) {}
			public void AttackKilledEnemy(IUnitVisualizer otherUnit) {}
			public void HandleAttackSpeedChange(Int64 multiplier) {}
			public void HandleDamage() {}
			public void HandleDeath() {}
			public void HandleForcedMovement(long duration) {}
			public void HandleHealthChange() {}
			public void PlayCelebration (bool winner) {}
			public void Init(Unit unit){}
			public void UpdateHeadLivelyness(bool freezeHeadAlive, bool burnHeadAlive){}
			public float GetTargetReticleRadius() { return 0f; }
			public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin){}
			public void InitializeUnitEffect(Unit unit){}
			public void RemoveFieldEffectNow(){}
			public void RemoveUnitEffectNow(Unit unit){}
			public void ProjectileLaunched() {}
			public void ApplyHitEffect() {}
			public void DestroyVisualizer() {}
			public void RemoveEffect() {}
			public void UpdateEffect(Unit unit, long accumulatedMilliseconds) {}
			public void LaunchArrows(ArrowStormCardStat cardStats) {}
			public void CleanUpArrows(){}
			public void InitializeBuildingEffect(Unit building) {}
			public void RemoveBuildingEffect() {}
			public void InitializeForkEffect(LightningFork fork, List<Unit> targets){}
			public void RemoveForkEffect(LightningFork fork) {}
			public void StartEnlargeVisualizer(int growFactor, Unit target){}
			public void SetAnimationMode(int mode) {}
			public void ShrinkVisualizer (Unit unit) {}
			public void TickEffect() {}
	    }
    }
}
