/*
 * Runs a two-player battle that is relayed through a server, as a state machine driven by Update
 * and by callbacks from the relay connector and web requests. A relay token (held in a static
 * field so it can arrive before or after Start) leads to loading the ruleset named in the token,
 * connecting to the relay, and then widening the matchmaking range step by step while waiting.
 * Once the relay calls InitializeGame, the simulation context is built, kingdoms and visualizers
 * are preloaded, and readiness is reported. ReallyStartBattle then starts the fixed-step lockstep
 * loop in UpdateBattle. Disconnects lead to reconnects with a growing delay, and completion leads
 * to results, rewards and analytics events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Simulation;
using UnityEngine.SceneManagement;
using System;
using TiltingPoint;
using UnityEngine.Analytics;
using Newtonsoft.Json;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class BattleRelayGameCoordinator : GameCoordinator, IRelayConnectionEventHandler, IHashContributor
	{
		/// <summary>
		/// Each handler below checks that the current value is the one it expects; a call that
		/// arrives in any other state is logged and ends the battle through LeaveBattle.
		/// </summary>
		public enum CoordinatorState
		{
			StartingUp,
			GettingTokenFromWeb,
			ConnectingToRelay,
			GettingBattleRuleset,
			WaitingForOpponent,
			PreparingForBattle,
			ReadyForBattle,
			Battling,
			HandlingBattleResults,
			LeavingBattle,
			DisconnectedDuringPrepare,
			ReconnectingToRelay
		}

		public delegate void OnOpponentDisconnect();
		public event OnOpponentDisconnect onOpponentDisconnect;

		public delegate void OnOpponentReconnect();
		public event OnOpponentReconnect onOpponentReconnect;

		/// <summary>
		/// Reports relay events back through the IRelayConnectionEventHandler methods once Start
		/// registers this object; Update pumps it every frame through Process.
		/// </summary>
		public BattleRelayConnector battleRelayConnector = new BattleRelayConnector();
		public SiegeCameraControl[] sceneCameraControls;
		
		public float matchMakingIncreaseRangeTimeout = 15;
		public float matchCompleteOrFailTimeout = 30;
		public float battleResultsTimeout = 5;

		/// <summary>
		/// Matchmaking range sent with each increase request; it resets to 1 whenever a new token
		/// is adopted and becomes 1000 in ForceMaximumMatchMakingRange.
		/// </summary>
		int currentMatchMakingRange = 1;

		/// <summary>
		/// Lockstep turn that a rejoining client has to reach before the battle is shown; 0 means
		/// no catch-up is needed.
		/// </summary>
		private int catchUpToLockstepTurn = 0;

		/// <summary>
		/// False until the simulation manager exists, then true once the simulation's lockstep turn
		/// reaches the catch-up turn.
		/// </summary>
		public bool ReadyToDisplayBattle
		{
			get
			{
				if(simulationManager == null)
				{
					return false; 
				}
				return simulationManager.LockStepTurnID >= catchUpToLockstepTurn;
			}
		}

		/// <summary>
		/// Hidden preloaded visualizers created by PreLoadAllUnits and destroyed in
		/// OnBattleCompleted.
		/// </summary>
		private List<GameObject> dummyVisualizers = new List<GameObject>();

		public float lastNetworkMessageReceivedTime { get; private set; }
		/// <summary>
		/// Unscaled time at which WaitingForOpponent next sends a range increase, or leaves if the
		/// last request failed.
		/// </summary>
		private float nextBattleStartTimeout;
		private bool matchingRequestFailed = false;

		/// <summary>
		/// WaitAndReconnectToRelay leaves the battle once reconnectCount is above this, so a token
		/// gets at most 11 reconnect attempts.
		/// </summary>
		const int maximumReconnectCount = 10;

		public float gameDisconnectedThreshold = 10;

		/// <summary>
		/// Static so that RelayTokenReceived can store a token before any coordinator exists; Start
		/// picks it up and OnDestroy clears it.
		/// </summary>
		static BattleTokenPayload battleToken = null;
		string currentBattleToken = null;

		private BattleExperience battleExperience = new BattleExperience();
		/// <summary>
		/// Real times at which each accepted frame command arrived; ProcessBattleExperience turns
		/// them into frame-interval statistics.
		/// </summary>
		public List<float> frameCommandTimes = new List<float>();
		/// <summary>
		/// Times of relay connection failures; ProcessBattleExperience uses them to leave out
		/// intervals that cross a disconnect.
		/// </summary>
		public List<float> disconnectTimes = new List<float>();
		public bool insertTimingInterfaces = false;

		private float gotBattleResultsTimeLimit;

		private BattleRuleset currentBattleRuleset;

		public CoordinatorState state = CoordinatorState.StartingUp;
		int reconnectCount = 0;

		bool cancelling = false;

		public float gameLoadStartTime;
		public float gameLoadCompleteTime;
		public float gameStartTime;
		public float gameCompleteTime;

		private SiegeSimulationManager simulationManager;

		private RelayCommandForwarder commandForwarder;

		private float lastRelayCommandRealTime = 0;
		private float nextGameSimulationFrameTime = 0.0f;

		/// <summary>
		/// Bounds, in simulation frames, on how many frames may be completable before UpdateBattle
		/// slows down or speeds up the frame schedule; set in InitializeRoutine.
		/// </summary>
		int minimumTargetFramesCompletable;
		int maximumTargetFramesCompletable;

		/// <summary>
		/// Next lockstep turn whose command is accepted; it is also sent with
		/// NotifyReadyForBattleStart so a reconnect resumes at this turn.
		/// </summary>
		int lastFrameCommandNumber = 0;
		BattleLog currentBattleLog = null;

		bool openedGates = false;

		float secondsWaitingForOpponent = 0.0f;
		float secondsWaitingForToken = 0.0f;

		bool opponentDisconnected = false;

		private float blockedFrameStartTime;

		/// <summary>
		/// If a token is already held, the flow continues at once; otherwise it waits in
		/// GettingTokenFromWeb for RelayTokenReceived or the retry in Update.
		/// </summary>
		private void Start()
		{
			this.state = CoordinatorState.StartingUp;
			this.battleRelayConnector.RegisterEventHandler(this);
			opponentDisconnected = false;
			secondsWaitingForOpponent = 0.0f;

			this.state = CoordinatorState.GettingTokenFromWeb;
			if(battleToken != null)
			{
				Debug.Log( "Relay Game Coordinator starting up, has a battle token already" );
				ContinueWithRelayToken();
			}
			else
			{
				Debug.Log( "Relay Game Coordinator starting up, does not have battle token" );
			}
		}

		void OnDestroy()
		{
			BattleRelayGameCoordinator.battleToken = null;
			if( battleRelayConnector != null )
			{
				battleRelayConnector.Destroy();
			}
		}

		/// <summary>
		/// Called when the relay connection is made. It moves to WaitingForOpponent and schedules
		/// the first range increase one matchMakingIncreaseRangeTimeout from now.
		/// </summary>
		public void MarkWaitForBattleStartTime()
		{
			if( this.state != CoordinatorState.ConnectingToRelay && this.state != CoordinatorState.ReconnectingToRelay )
			{
				UnityEngine.Debug.LogError( "Game coordinator got MarkWaitForBattleStartTime in weird state " + this.state.ToString(), this );
				LeaveBattle();
			}
			else
			{
				this.state = CoordinatorState.WaitingForOpponent;
				this.nextBattleStartTimeout = (Time.unscaledTime + this.matchMakingIncreaseRangeTimeout);
			}
		}

		/// <summary>
		/// On the first call there is no simulation context yet, so the full load runs in
		/// InitializeRoutine. On a later call, such as after a reconnect, the context already
		/// exists, so the coordinator goes straight to ReadyForBattle, clears pending mana and
		/// tells the relay the next expected turn.
		/// </summary>
		public void InitializeGame( Dalvodor.Lockstep.Simulation.INetworkMessenger networkMessenger, uint randomSeed)
		{
			if( this.state != CoordinatorState.WaitingForOpponent )
			{
				UnityEngine.Debug.LogError( "Game coordinator got InitializeGame in weird state " + this.state.ToString(), this );
				LeaveBattle();
			}
			else
			{
				this.state = CoordinatorState.PreparingForBattle;

				if(this.gameSimulationContext == null)
				{
					gameLoadStartTime = Time.realtimeSinceStartup;

					// Local player 0 gets the team material order {1,0}; player 1 keeps whatever
					// teamMaterialIndex already holds.
					if(networkMessenger.localPlayerIndex == 0)
					{
						teamMaterialIndex = new int[]{1,0};
					}
					StartCoroutine( InitializeRoutine(networkMessenger, randomSeed) );
				}
				else
				{
					this.state = CoordinatorState.ReadyForBattle;
					gameSimulationContext.manaManager.ClearPendingSpentMana();
					this.battleRelayConnector.NotifyReadyForBattleStart(gameSimulationContext.ruleset.RulesetVersion, lastFrameCommandNumber);
				}
			}
		}

		private IEnumerator InitializeRoutine( Dalvodor.Lockstep.Simulation.INetworkMessenger networkMessenger, uint randomSeed )
		{
			currentBattleLog = new BattleLog();
			currentBattleLog.header = new BattleHeader();
			currentBattleLog.lockstepFrameActions = new List<BattleLog.LockstepFrameActions>();
			currentBattleLog.gameSeed = randomSeed;

			gameSimulationContext = new GameSimulationContext();
			gameSimulationContext.log = logObject.GetComponent<Lockstep.Simulation.ILog>();
			gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
			gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
			gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
			gameSimulationContext.ruleset = currentBattleRuleset;
			gameSimulationContext.debugGraph = new SiegeDebugGraph();

			BattleProfileWebRequest.FetchBattlePlayerProfiles();

			// Waits one frame at a time until both profile slots are filled; the simulation
			// context is not initialized before then.
			while(gameSimulationContext.playerProfiles[ 0 ] == null || gameSimulationContext.playerProfiles[ 1 ] == null)
			{
				yield return null;
			}

			currentBattleLog.header.players = gameSimulationContext.playerProfiles;

			LoadingUI.instance.DisplayOpponent( gameSimulationContext.playerProfiles, networkMessenger.localPlayerIndex );

			gameSimulationContext.InitializeSimulationContext( networkMessenger, 2, networkMessenger.localPlayerIndex, randomSeed, this.OnBattleCompleted, this.OnShowPlayerEmote );

			commandForwarder = new RelayCommandForwarder();
			commandForwarder.Initialize( gameSimulationContext, networkMessenger.localPlayerIndex );

			simulationManager = gameSimulationContext.simulationManager as SiegeSimulationManager;

			// Adds this object's ContributeToHash to the lockstep hash, so the simulation hash
			// also covers the match bracket and GUID.
			gameSimulationContext.lockstepSimulation.ApplyHashContribution( this );

			// Passes on a catch-up turn that may have been set by CatchUpToLockstepTurn before the
			// manager existed.
			simulationManager.CatchUpToLockstepTurn( this.catchUpToLockstepTurn );

			// Both bounds use the ruleset's render-behind values, which are in milliseconds,
			// divided by 50 per frame. For example, a target of 300 and a slack of 100 give a
			// minimum of (300-100)/50 = 4 frames.
			minimumTargetFramesCompletable = ( gameSimulationContext.ruleset.MatchRuleset.ClientRenderBehindTarget - gameSimulationContext.ruleset.MatchRuleset.ClientRenderBehindSlack) / 50;
			// With the same target of 300, the maximum is 8 + 300/50 = 14 frames.
			maximumTargetFramesCompletable = 8 + ( gameSimulationContext.ruleset.MatchRuleset.ClientRenderBehindTarget) / 50;
			
			for( int i = 0; i < sceneCameraControls.Length; i++ )
			{
				this.sceneCameraControls[ i ].AssignPlayerIndex( networkMessenger.localPlayerIndex );
				if(sceneCameraControls[ i ].gameObject.activeSelf)
				{
					GameplayUI gameUI = GameMaster.instance.pmc.gameplayUI;
					gameUI.InitializeGameUI(commandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
					sceneCameraControls[ i ].RegisterGameplayUI(gameUI);
					VictoryRewardUI victoryRewardUI = GameMaster.instance.pmc.mainMenu.victoryRewardUI;
					victoryRewardUI.Initialize(GameMaster.instance.pmc.player);
					gameUI.victoryRewardUI = victoryRewardUI;
				}
			}

			PlayerConnectNotificationUI connectionUI = PlayerConnectNotificationUI.instance;
			if(connectionUI != null)
			{
				connectionUI.BattleStart();
			}

			// The start metric is recorded only when no catch-up turn is set, so a rejoin into a
			// running match does not record a second start.
			if( catchUpToLockstepTurn == 0)
			{
				RecordMatchStartMetric();
			}
			// Loading continues in KingdomsLoaded and then PreLoadAllUnits, which report readiness
			// to the relay.
			LoadKingdoms();

			GameMaster.instance.hideHealthBars = false;
		}

		public override void StartBattle()
		{
			
		}

		/// <summary>
		/// Callback for the join web requests. It always stores the token, but only moves a live
		/// coordinator forward if that coordinator is waiting for one.
		/// </summary>
		public static void RelayTokenReceived( BattleTokenPayload battleTokenPayload)
		{
			battleToken = battleTokenPayload;
			BattleRelayGameCoordinator coordinator = GameCoordinator.instance as BattleRelayGameCoordinator;

			Debug.Log("Got token for relay server, " + (coordinator == null ? "but relay game coordinator is not created." : "and relay game coordinator is created in state: " + coordinator.state));
			if(coordinator != null && coordinator.state == CoordinatorState.GettingTokenFromWeb)
			{
				coordinator.ContinueWithRelayToken();
			}
		}

		void ContinueWithRelayToken()
		{
			if( this.state != CoordinatorState.GettingTokenFromWeb)
			{
				UnityEngine.Debug.LogError( "Game coordinator got ContinueWithRelayToken in weird state " + this.state.ToString(), this );
				LeaveBattle();
			}
			else
			{
				reconnectCount = 0;
				currentBattleToken = battleToken.battleToken;
				// The token sets the interval between range increases for this matchmaking round.
				matchMakingIncreaseRangeTimeout = battleToken.increaseRangeRequestInterval;
				currentMatchMakingRange = 1;
				matchingRequestFailed = false;

				state = CoordinatorState.GettingBattleRuleset;

				// If the ruleset version in the token equals the locally held one, no download is
				// needed. Both paths end in ContinueWithBattleRuleset, which the state check
				// guards against a late callback.
				string rulesetVersion = GetRulesetFromToken(currentBattleToken);

				if(rulesetVersion == GameMaster.instance.BattleRuleset.RulesetVersion)
				{
					ContinueWithBattleRuleset(GameMaster.instance.BattleRuleset);
				}
				else
				{
					LoadBattleRulesetWebRequest loadBattleRulesetWebRequest = new LoadBattleRulesetWebRequest();
					loadBattleRulesetWebRequest.Send(rulesetVersion, ContinueWithBattleRuleset);
				}
			}
		}

		/// <summary>
		/// Returns the sixth colon-separated field only when the token has exactly six fields, such
		/// as "a:b:c:d:e:f" giving "f"; any other count gives an empty string.
		/// </summary>
		private string GetRulesetFromToken(string battleToken)
		{
			string[] fields = battleToken.Split(':');
			if(fields.Length == 6)
			{
				return fields[5];
			}
			return String.Empty;
		}

		public bool InChallengeBattle()
		{
			if(string.IsNullOrEmpty(currentBattleToken))
			{
				return false;
			}

			string rulesetVersion = GetRulesetFromToken(currentBattleToken);
			return rulesetVersion.Contains("challenge");
		}

		void ContinueWithBattleRuleset( BattleRuleset ruleset )
		{
			if( this.state != CoordinatorState.GettingBattleRuleset) 
			{
				UnityEngine.Debug.LogError( "Game coordinator got ContinueWithBattleRuleset in weird state " + this.state.ToString(), this );
				LeaveBattle();
			}
			else
			{
				ruleset.FillOutRuleStats();
				currentBattleRuleset = ruleset;
				state = CoordinatorState.ConnectingToRelay;
				this.battleRelayConnector.StartConnectionProcess( this.currentBattleToken, GameMaster.instance.pmc.player.PublicProfileID, GetBattleSecret() );

				// The bracket is read right after the connection process starts and marks the
				// battle as friendly for the game and the reward UI.
				if (battleRelayConnector.matchBracket == "friendly")
				{
					GameMaster.instance.inFriendlyBattle = true;
				    GameMaster.instance.pmc.mainMenu.victoryRewardUI.inFriendlyBattle = true;
				}
			}
		}

		/// <summary>
		/// Returns true only when the battle was left at once while still connecting. While waiting
		/// for an opponent it sends a cancel request and returns false. Nothing in this class
		/// clears cancelling, so every later call returns false.
		/// </summary>
		public bool CancelMatchmaking()
		{
			if( this.cancelling )
			{
				//we're already trying to cancel and are waiting for the response
				return false;
			}

			cancelling = true;

			if( this.state == CoordinatorState.ConnectingToRelay)
			{
				LeaveBattle();
				return true;
			}
			else if( this.state == CoordinatorState.WaitingForOpponent)
			{
				CancelMatchmakingWebRequest cancelRequest = new CancelMatchmakingWebRequest();
				cancelRequest.Send(this.currentBattleToken);
			}

			return false;
		}

		public void SetPlayerIds(string[] playerIds)
		{
			this.playerIds = playerIds;
		}
	    
		/// <summary>
		/// Only ReadyForBattle starts the battle. A repeated call while already Battling is ignored
		/// without leaving.
		/// </summary>
		public void ReallyStartBattle()
		{
			if( this.state != CoordinatorState.ReadyForBattle)
			{
				if( this.state != CoordinatorState.Battling ) //Stop resetting lock step on old stuff
				{
					UnityEngine.Debug.LogError( "Game coordinator got ReallyStartBattle in weird state " + this.state.ToString(), this );
					LeaveBattle();
				}
			}
			else
			{
				state = CoordinatorState.Battling;

				Analytics.CustomEvent("Battle_Start");

				// Set only on the first start, so a restart after a reconnect keeps the original
				// start time for the battle duration.
				if(gameStartTime == 0)
				{
					gameStartTime = Time.realtimeSinceStartup;
				}

				if(ReadyToDisplayBattle)
				{
						openedGates = true;
						GameplayUI gameUI = GameMaster.instance.pmc.gameplayUI;
						openedGates = true;
						gameUI.RemoveGameGates();
				}

				this.lastRelayCommandRealTime = Time.realtimeSinceStartup;
				// The first simulation step is delayed by the render-behind target, which is
				// converted from milliseconds; a target of 300 waits 0.3 s.
				this.nextGameSimulationFrameTime = lastRelayCommandRealTime + (this.gameSimulationContext.ruleset.MatchRuleset.ClientRenderBehindTarget) / 1000.0f;
				base.StartBattle();
			}
		}

		public override void LeaveBattle()
		{
            GameMaster.instance.hideHealthBars = true;
            if (battleRelayConnector != null)
			{
				battleRelayConnector.Destroy();
			}

			base.LeaveBattle();
		}

		/// <summary>
		/// Asks the web service for a new token through the challenge or normal join request and
		/// goes back to GettingTokenFromWeb with the retry counter cleared.
		/// </summary>
		void RestartBattle()
		{
		    if (GameMaster.instance.latestBattleRequestIsChallenge)
		    {
		        JoinChallengeBattleWebRequest joinBattleWebRequest = new JoinChallengeBattleWebRequest();
		        joinBattleWebRequest.Send( RelayTokenReceived );
            }
		    else
		    {
		        JoinBattleWebRequest joinBattleWebRequest = new JoinBattleWebRequest();
		        joinBattleWebRequest.Send( RelayTokenReceived );
		    }
			secondsWaitingForToken = 0.0f;
			state = CoordinatorState.GettingTokenFromWeb;
		}

		protected override void Update()
		{
			this.battleRelayConnector.Process();

			switch( this.state ) 
			{
			case CoordinatorState.StartingUp:
				break;
			case CoordinatorState.GettingTokenFromWeb:
				// Token wait time also counts toward secondsWaitingForOpponent, which is reported
				// as matchmaking_time in the start metric.
				secondsWaitingForOpponent += Time.unscaledDeltaTime;
				secondsWaitingForToken += Time.unscaledDeltaTime;
				// Once the timeout passes, the token counter is reset and a join request is re-sent,
				// so requests repeat at most once per timeout until a token arrives.
				if (secondsWaitingForToken > this.matchCompleteOrFailTimeout)
				{
					secondsWaitingForToken = 0.0f;
				    if (GameMaster.instance.latestBattleRequestIsChallenge)
				    {
				        JoinChallengeBattleWebRequest joinBattleWebRequest = new JoinChallengeBattleWebRequest();
				        joinBattleWebRequest.Send( RelayTokenReceived );
				    }
				    else
				    {
				        JoinBattleWebRequest joinBattleWebRequest = new JoinBattleWebRequest();
				        joinBattleWebRequest.Send( RelayTokenReceived );
				    }
				}
				break;
			case CoordinatorState.GettingBattleRuleset:
				break;
			case CoordinatorState.ConnectingToRelay:
				secondsWaitingForOpponent += Time.unscaledDeltaTime;
				break;
			case CoordinatorState.WaitingForOpponent:
				secondsWaitingForOpponent += Time.unscaledDeltaTime;
				// When the wait runs out, the range widens by one and the fail timeout is given
				// for the response. If the previous response reported failure, the battle is left
				// instead.
				if( Time.unscaledTime > this.nextBattleStartTimeout )
				{
					if( !matchingRequestFailed )
					{
						currentMatchMakingRange++;
						this.nextBattleStartTimeout = Time.unscaledTime + this.matchCompleteOrFailTimeout;
						new IncreaseMatchmakingWebRequest().Send( this, this.currentBattleToken, this.currentMatchMakingRange );
					}
					else
					{
						LeaveBattle();
					}
				}
				break;
			case CoordinatorState.PreparingForBattle:
				break;
			case CoordinatorState.ReadyForBattle:
				break;
			case CoordinatorState.Battling:
				UpdateBattle();
				break;
			case CoordinatorState.HandlingBattleResults:
				// Once the results deadline set in OnBattleCompleted passes, the network issue
				// display is shown on every frame until the state changes.
				if(Time.unscaledTime > this.gotBattleResultsTimeLimit)
				{
					NetworkIssueDisplay.instance.ShowIssueDisplay();
				}
				break;
			case CoordinatorState.LeavingBattle:
				break;
			case CoordinatorState.DisconnectedDuringPrepare:
				break;
			case CoordinatorState.ReconnectingToRelay:
				break;
			}
		}

		public void ForceMaximumMatchMakingRange()
		{
			if( this.state == CoordinatorState.WaitingForOpponent )
			{
				currentMatchMakingRange = 1000;
				this.nextBattleStartTimeout = Time.unscaledTime + this.matchCompleteOrFailTimeout;
				new IncreaseMatchmakingWebRequest().Send( this, this.currentBattleToken, this.currentMatchMakingRange );
			}
		}

		/// <summary>
		/// Applies only while still waiting. A response with the same token moves the next
		/// deadline, and a new token reconnects to a different relay match from range 1. A failed
		/// or empty response marks matchingRequestFailed, so Update leaves at the next deadline.
		/// </summary>
		public void HandleIncreaseMatchMakingResponse(bool success, BattleTokenPayload battleTokenPayload)
		{
			if( this.state == CoordinatorState.WaitingForOpponent )
			{
				if( success && !string.IsNullOrEmpty( battleTokenPayload.battleToken ) )
				{
					matchMakingIncreaseRangeTimeout = battleTokenPayload.increaseRangeRequestInterval;
					if( battleTokenPayload.battleToken == this.currentBattleToken )
					{
						// The deadline was set to send time plus the fail timeout, so this turns
						// it into send time plus the new interval; for example, a send at 100 s
						// with a fail timeout of 30 s and an interval of 15 s gives 115 s.
						this.nextBattleStartTimeout = this.nextBattleStartTimeout - this.matchCompleteOrFailTimeout + matchMakingIncreaseRangeTimeout;
					}
					else
					{
						this.battleRelayConnector.DisconnectFromBattleRelay();
						this.currentBattleToken = battleTokenPayload.battleToken;
						currentMatchMakingRange = 1;
						this.matchingRequestFailed = false;
						state = CoordinatorState.ConnectingToRelay;
						this.battleRelayConnector.StartConnectionProcess( this.currentBattleToken, GameMaster.instance.pmc.player.PublicProfileID, GetBattleSecret() );

						if (battleRelayConnector.matchBracket == "friendly")
						{
						    GameMaster.instance.inFriendlyBattle = true;
						    GameMaster.instance.pmc.mainMenu.victoryRewardUI.inFriendlyBattle = true;
						}
					}
				}
				else
				{
					this.matchingRequestFailed = true;
				}
			}
		}

		/// <summary>
		/// Runs once per frame while Battling. It computes the render interpolation, advances the
		/// simulation on a fixed 50 ms schedule tuned by the buffer bounds, opens the gates once
		/// the catch-up turn is reached, tracks lockstep blocking, and ends the game on a bad
		/// state.
		/// </summary>
		void UpdateBattle()
		{
			if(gameSimulationContext == null)
			{
				return;
			}
			if( gameSimulationContext.gameComplete )
			{
				return; 
			}
			if(gameSimulationContext.simulationManager == null)
			{
				return;
			}

			// Interpolation is the time since the last frame advance divided by the gap between
			// the last two advances, clamped to 0..1. Advances at 1.00 s and 1.05 s with the clock
			// at 1.02 s give 0.4.
			if( lastFrameAdvanceTime != 0.0f && beforeLastFrameAdvanceTime != 0.0f)
			{

				float frameAdvanceDuration = lastFrameAdvanceTime - beforeLastFrameAdvanceTime;
				float timeSinceLastFrameAdvance = Time.realtimeSinceStartup - lastFrameAdvanceTime;
				
				currentFrameInterpolationT = Mathf.Clamp( timeSinceLastFrameAdvance / frameAdvanceDuration, 0.0f, 1.0f );
			}
			
			if( Time.realtimeSinceStartup < nextGameSimulationFrameTime )
			{
				return;
			}
			
			// Runs one 50 ms step for each elapsed 0.05 s of schedule, so a late frame catches up
			// with several steps.
			while(Time.realtimeSinceStartup > this.nextGameSimulationFrameTime)
			{
				gameSimulationContext.simulationManager.ProcessElapsedTime(50L);
				nextGameSimulationFrameTime += 50 / 1000.0f;

				
				// Too few frames buffered pushes the schedule 5 ms later to slow down. Too many
				// pulls it 5 ms earlier, or 25 ms once eight or more frames over the maximum.
				if( simulationManager.simulationFramesCompletable < this.minimumTargetFramesCompletable )
				{
					battleExperience.slowerFrames++;
					nextGameSimulationFrameTime += 0.005f;
				}
				if( simulationManager.simulationFramesCompletable > this.maximumTargetFramesCompletable )
				{
					battleExperience.fasterFrames++;
					int framesTooMany = simulationManager.simulationFramesCompletable - this.maximumTargetFramesCompletable;
					if( framesTooMany < 8)
					{
						nextGameSimulationFrameTime -= 0.005f;
					}
					else
					{
						nextGameSimulationFrameTime -= 0.025f;
					}
				}
			}

			// Records when the simulation frame number changes, which gives the two timestamps
			// used for interpolation.
			if(gameSimulationContext.lockstepSimulation.SimulationFrame != lastFrameNumber)
			{
				lastFrameNumber = gameSimulationContext.lockstepSimulation.SimulationFrame;
				beforeLastFrameAdvanceTime = lastFrameAdvanceTime;
				lastFrameAdvanceTime = Time.realtimeSinceStartup;
				currentFrameInterpolationT = 0.0f;
			}

			if(!openedGates && simulationManager.LockStepTurnID >= catchUpToLockstepTurn)
			{
				openedGates = true;
				GameplayUI gameUI = this.gameUI as GameplayUI;
				gameUI.RemoveGameGates();
			}

			// The issue display opens when lockstep blocks and is not paused, and each new opening
			// counts as an instance. When blocking ends, the time since the opening is added to
			// blockedDuration.
			if( simulationManager.blockedOnLockstep && !simulationManager.paused)
			{
				battleExperience.networkIssueFrames++;
				if(!NetworkIssueDisplay.instance.IssueDisplayVisible())
				{
					NetworkIssueDisplay.instance.ShowIssueDisplay();
					battleExperience.networkIssueInstances++;
					blockedFrameStartTime = Time.realtimeSinceStartup;
				}
			}
			else
			{
				if(NetworkIssueDisplay.instance.IssueDisplayVisible())
				{
					float blockedDuration = Time.realtimeSinceStartup - blockedFrameStartTime;
					battleExperience.blockedDuration += blockedDuration;
					NetworkIssueDisplay.instance.HideIssueDisplay();
				}
			}
			
			if( simulationManager.blockedOnLockstep)
			{
				battleExperience.blockedFrames++;
			}

			
			if( gameSimulationContext.simulationManager.badStateDetected && gameSimulationContext.gameRunning)
			{
				gameSimulationContext.EndGameSimulation( BattleCompletedReason.BadState );
			}
		}

		public void OnApplicationPause(bool isPaused)
		{
			if(isPaused && battleExperience != null)
			{
				battleExperience.focusLostCount++;
			}
		}

		public void OnApplicationFocus(bool hasFocus)
		{
			if(!hasFocus && battleExperience != null)
			{
				battleExperience.focusLostCount++;
			}
		}

		/// <summary>
		/// Each failure is counted and timed, and the connection is dropped before the state
		/// decides what follows. While connecting, or while waiting with no context yet, a new
		/// token is requested. Mid-battle states reconnect with backoff. A failure during loading
		/// is deferred until PreLoadAllUnits finishes. After results, rewards are requested anyway.
		/// </summary>
		public void RelayConnectionFailed()
		{
			battleExperience.disconnectCount++;
			disconnectTimes.Add(Time.realtimeSinceStartup);
			this.battleRelayConnector.DisconnectFromBattleRelay();

			switch( this.state ) 
			{
			case CoordinatorState.StartingUp:
				UnityEngine.Debug.LogError( "RelayConnectionFailed in weird state " + this.state);
				LeaveBattle();
				break;
			case CoordinatorState.GettingTokenFromWeb:
				UnityEngine.Debug.LogError( "RelayConnectionFailed in weird state " + this.state);
				LeaveBattle();
				break;
			case CoordinatorState.GettingBattleRuleset:
				UnityEngine.Debug.LogError( "RelayConnectionFailed in weird state " + this.state);
				LeaveBattle();
				break;
			case CoordinatorState.ConnectingToRelay:
				WebTraceMessage webRequest = new WebTraceMessage();
				webRequest.Send("Relay Server Unresponsive", "Failed connection to relay server.");
				
				RestartBattle();
				break;
			case CoordinatorState.WaitingForOpponent:
				if(gameSimulationContext == null)
				{
					RestartBattle();
				}
				else
				{
					StartCoroutine( WaitAndReconnectToRelay() );
				}
				break;
			case CoordinatorState.PreparingForBattle:
				state = CoordinatorState.DisconnectedDuringPrepare;
				break;
			case CoordinatorState.ReadyForBattle:
				StartCoroutine( WaitAndReconnectToRelay() );
				break;
			case CoordinatorState.Battling:
				StartCoroutine( WaitAndReconnectToRelay() );
				break;
			case CoordinatorState.HandlingBattleResults:
 				NetworkIssueDisplay.instance.HideIssueDisplay();

				if( this.battleRelayConnector != null )
				{
					new MatchRewardWebRequest().Send( battleRelayConnector.matchBracket, battleRelayConnector.matchGUID, gameSimulationContext.playerProfiles );
					state = CoordinatorState.LeavingBattle;
				}
				else
				{
				    LeaveBattle();
				}
				break;
			case CoordinatorState.LeavingBattle:
				break;
			case CoordinatorState.DisconnectedDuringPrepare:
				UnityEngine.Debug.LogError( "RelayConnectionFailed in weird state " + this.state);
				LeaveBattle();
				break;
			case CoordinatorState.ReconnectingToRelay:
				StartCoroutine( WaitAndReconnectToRelay() );
				break;
			}
		}

		/// <summary>
		/// Accepted only while Battling. Battle experience statistics are built and sent before the
		/// state changes, then a deadline for server results is set and the relay is told the final
		/// frame. The battle log header is filled in last.
		/// </summary>
		public override void OnBattleCompleted()
		{
			if( this.state != CoordinatorState.Battling) 
			{
				UnityEngine.Debug.LogError( "Game coordinator got OnBattleCompleted in weird state " + this.state.ToString(), this );
				LeaveBattle();
			}
			else
			{
				gameCompleteTime = Time.realtimeSinceStartup;
				battleExperience.battleDuration = gameCompleteTime - gameStartTime;
				
				ProcessBattleExperience();

				this.state = CoordinatorState.HandlingBattleResults;
				gotBattleResultsTimeLimit = Time.unscaledTime + battleResultsTimeout;
				NetworkIssueDisplay.instance.HideIssueDisplay();

				AudioManager.instance.MuteNonCardAudio( 3600f ); //mute non card audio

				this.battleRelayConnector.NotifyBattleCompleted( gameSimulationContext.GetCompletionInfo(), (int) gameSimulationContext.lockstepSimulation.SimulationFrame );

				Analytics.CustomEvent("Battle_Completed", new Dictionary<string, object>() { 
					{"Reason", gameSimulationContext.gameCompletedReason.ToString()},
					{"Duration", gameSimulationContext.GameTimeSpan.TotalSeconds}});

				Analytics.CustomEvent("Battle_Ping", new Dictionary<string, object>() { 
					{"Address", battleRelayConnector.localPlayerAddress},
					{"AveragePing", battleRelayConnector.averagePing},
					{"MinPing", battleRelayConnector.minimumPing},
					{"MaxPing", battleRelayConnector.maximumPing},
					{"OverThresholdFraction", battleRelayConnector.overThresholdFraction}});

				base.OnBattleCompleted();

				//detroy dummy visualizers;
				foreach(GameObject viz in dummyVisualizers )
				{
					Destroy(viz);
				}
				dummyVisualizers.Clear();

				if(currentBattleLog != null)
				{
					currentBattleLog.lastSimulationFrame = gameSimulationContext.lockstepSimulation.SimulationFrame;
					currentBattleLog.rulesetId = gameSimulationContext.ruleset.RulesetVersion;
					currentBattleLog.header.completionReason = gameSimulationContext.gameCompletedReason;
					currentBattleLog.header.matchBracket = battleRelayConnector.matchBracket;
					currentBattleLog.header.matchGUID = battleRelayConnector.matchGUID;
					currentBattleLog.header.winningPlayer = gameSimulationContext.winner;
					currentBattleLog.header.player0DestructionPoints = gameSimulationContext.playerDestructionPoints[0];
					currentBattleLog.header.player1DestructionPoints = gameSimulationContext.playerDestructionPoints[1];
				}
			}
		}

		/// <summary>
		/// Requests match rewards and moves to LeavingBattle; without a connector, only the issue
		/// display is hidden.
		/// </summary>
		public void AwardsAvailable()
		{
			NetworkIssueDisplay.instance.HideIssueDisplay();

			if(this.battleRelayConnector != null)
			{
				new MatchRewardWebRequest().Send( battleRelayConnector.matchBracket, battleRelayConnector.matchGUID, gameSimulationContext.playerProfiles ); 
				state = CoordinatorState.LeavingBattle;
			}

		}

		public void InvalidMatch()
		{
			UnityEngine.Debug.LogError("Relay server told us our match token was invalid!");
			LeaveBattle();
		}

		/// <summary>
		/// Backoff grows by 0.25 s per attempt, so the third attempt waits 0.75 s. The count resets
		/// only when a new token is accepted in ContinueWithRelayToken.
		/// </summary>
		IEnumerator WaitAndReconnectToRelay()
		{
			if( reconnectCount > BattleRelayGameCoordinator.maximumReconnectCount)
			{
				LeaveBattle();
				yield break;
			}

			reconnectCount++;

			yield return new WaitForSecondsRealtime( reconnectCount * 0.25f );

			this.state = CoordinatorState.ReconnectingToRelay;
			this.battleRelayConnector.StartConnectionProcess( this.currentBattleToken, GameMaster.instance.pmc.player.PublicProfileID, GetBattleSecret() );

			if (battleRelayConnector.matchBracket == "friendly")
			{
			    GameMaster.instance.inFriendlyBattle = true;
			    GameMaster.instance.pmc.mainMenu.victoryRewardUI.inFriendlyBattle = true;
			}
		}

		public void BattleResultsFromServer( PlayerBattleRewardPayload rewardPayload)
		{
			Debug.Log( "**Got Battle Results From Server: " + Time.time );

			RecordMatchEndMetric( rewardPayload );

			if (ClientWonBattle())
			{
				SocialManager.instance.GamesWonThisSession++;
			}

			// Battle time passed to EndGame is the final simulation frame divided by frames per
			// second.
			sceneCameraControls[ this.gameSimulationContext.networkMessenger.localPlayerIndex ].gameplayUI.EndGame( this.gameSimulationContext, rewardPayload.PlayerWon, ( float ) this.gameSimulationContext.lockstepSimulation.SimulationFrame / (float)this.gameSimulationContext.lockstepSimulation.SimulationFramesPerSecond, rewardPayload );

			Debug.Log( "**Calling End Game: " + Time.time );
		}

		/// <summary>
		/// True only when the winner matches the local player index; a draw gives false.
		/// </summary>
		public bool ClientWonBattle()
		{
			return (this.gameSimulationContext.networkMessenger.localPlayerIndex == 0 && this.gameSimulationContext.winner == WinningPlayer.Player0) || (this.gameSimulationContext.networkMessenger.localPlayerIndex == 1 && this.gameSimulationContext.winner == WinningPlayer.Player1);
		}
		
		/// <summary>
		/// Every command is counted by transport, but only the command for the next expected turn
		/// is applied. Repeats of the same turn arriving over both UDP and TCP, and commands for
		/// any other turn, are dropped here.
		/// </summary>
		public void CommandReceived( ComboCommand command, int playerIndex, int lockStepTurnID, bool udp )
		{
			if( udp )
			{	
				battleExperience.udpCommandCount++;
			}
			else
			{
				battleExperience.tcpCommandCount++;
			}

			if( lockStepTurnID == lastFrameCommandNumber )
			{
				float now = Time.realtimeSinceStartup;
				
				lastRelayCommandRealTime = now;
				
				frameCommandTimes.Add( lastRelayCommandRealTime );
				
				battleExperience.frameCommandCount++;
				

				if( udp )
				{
					battleExperience.udpCommandsUsed ++;
				}
				else
				{
					battleExperience.tcpCommandsUsed ++;
				}


				this.gameSimulationContext.simulationManager.OtherPlayerSentCommand( command, playerIndex, lockStepTurnID);

				if(currentBattleLog != null && command.gameActions.Count > 0)
				{
					BattleLog.LockstepFrameActions frameActions = new BattleLog.LockstepFrameActions();
					frameActions.lockstepFrameNumber = lockStepTurnID;
					frameActions.frameActions = new List<GameAction>(command.gameActions);
					currentBattleLog.lockstepFrameActions.Add(frameActions);
				}

				// Advancing the expected turn only after a command is applied keeps the commands
				// in strict turn order and lets each turn be applied just once.
				lastFrameCommandNumber ++;

				this.battleRelayConnector.NotifyPlayersOfConfirmation( lockStepTurnID );
			}
		}

		public void NotifyConfirmCommand(int playerIndex, int lockStepTurnID )
		{
			this.gameSimulationContext.simulationManager.OtherPlayerConfirmedCommand( playerIndex, lockStepTurnID );
		}

		public void EmoteReceived( int playerIndex, int lockStepTurnID, int emoteIndex )
		{
			this.gameSimulationContext.ShowPlayerEmote( playerIndex, emoteIndex );
		}

		/// <summary>
		/// Can run before or after the simulation manager exists; InitializeRoutine passes on the
		/// stored turn if the manager was not there yet.
		/// </summary>
		public void CatchUpToLockstepTurn( int lockStepTurnID )
		{
			catchUpToLockstepTurn = lockStepTurnID;
			simulationManager = gameSimulationContext.simulationManager as SiegeSimulationManager;

			if (simulationManager != null)
			{
				simulationManager.CatchUpToLockstepTurn(catchUpToLockstepTurn);
			}
		}

		public void MarkMessageReceivedTime()
		{
			this.lastNetworkMessageReceivedTime = Time.realtimeSinceStartup;
		}

		public void NotifyOpponentLeftGame()
		{
			opponentDisconnected = true;
		    Debug.Log("Opponent has disconnected");
            if (this.onOpponentDisconnect != null)
		    {
		        this.onOpponentDisconnect();
		    }
        }

		public void NotifyOpponentJoinedGame()
		{
            Debug.Log("Opponent has rejoined game");
            if (this.onOpponentReconnect != null)
		    {
		        this.onOpponentReconnect();
		    }
        }

		public void UdpException()
		{
			battleExperience.udpExceptions++;
		}

		public override void KingdomsLoaded()
		{
			base.KingdomsLoaded();
			StartCoroutine(PreLoadAllUnits());
		}

		/// <summary>
		/// Creates a hidden dummy visualizer for each unit spawned by the troop and spell cards in
		/// both decks, and for each spell, yielding one frame after each one so the load is spread
		/// across frames. Readiness is sent to the relay after the state check in every branch.
		/// </summary>
		private IEnumerator PreLoadAllUnits()
		{
			UnitVisualizerFactory unitFactory = (gameSimulationContext.unitVisualizerFactory as UnitVisualizerFactory);
			SpellVisualizerFactory spellFactory = (gameSimulationContext.spellVisualizerFactory as SpellVisualizerFactory);
			if(unitFactory != null && spellFactory != null)
			{
				foreach(PlayerProfile profile in gameSimulationContext.playerProfiles)
				{
					foreach(PublicCard troop in profile.ActiveDeck.TroopCards)
					{
						CardRule cardrule = gameSimulationContext.ruleset.GetCardRule(troop.CardId);
						int troopId = cardrule.SpawnsUnit;
						GameObject viz = unitFactory.CreateDummyVisualizer(troopId);
						if(viz != null)
						{
							viz.SetActive(false);
							dummyVisualizers.Add(viz);
							yield return null;
						}
					}

					foreach(PublicCard card in profile.ActiveDeck.SpellCards)
					{
						CardRule cardrule = gameSimulationContext.ruleset.GetCardRule(card.CardId);
						if(cardrule.SpawnsUnit != 0)
						{
							int troopId = cardrule.SpawnsUnit;
							GameObject viz = unitFactory.CreateDummyVisualizer(troopId);
							if(viz != null)
							{
								viz.SetActive(false);
								dummyVisualizers.Add(viz);
								yield return null;
							}
						}

						GameObject vizSpell = spellFactory.CreateDummyVisualizer(cardrule.CardId);
						if(vizSpell != null)
						{
							vizSpell.SetActive(false);
							dummyVisualizers.Add(vizSpell);
							yield return null;
						}
					}
				}
			}
			yield return null;
			gameLoadCompleteTime = Time.realtimeSinceStartup;
			battleExperience.battleLoadDuration = gameLoadCompleteTime - gameLoadStartTime;

			if( this.state != CoordinatorState.PreparingForBattle)
			{
				if( this.state != CoordinatorState.DisconnectedDuringPrepare)
				{
					UnityEngine.Debug.LogError( "Game coordinator got KingdomsLoaded in weird state " + this.state.ToString(), this );
					LeaveBattle();
				}
				else
				{
					// A disconnect during loading was deferred in RelayConnectionFailed and is
					// handled here by reconnecting.
					StartCoroutine( WaitAndReconnectToRelay() );
				}
			}
			else
			{
				this.state = CoordinatorState.ReadyForBattle;

				if(insertTimingInterfaces)
				{
					new GameTrackingTimer( gameSimulationContext);
				}
			}

			this.battleRelayConnector.NotifyReadyForBattleStart( gameSimulationContext.ruleset.RulesetVersion, lastFrameCommandNumber );
		}

		/// <summary>
		/// When the catch-up turn has not been reached, openedGates stays false so that
		/// UpdateBattle opens the gates once it is.
		/// </summary>
		public void StartOpeningGates()
		{
			GameplayUI gameUI = this.gameUI as GameplayUI;
			if(gameUI != null)
			{
				if(ReadyToDisplayBattle)
				{
					
					openedGates = true;
					gameUI.StartGameGates();
					gameUI.UpdateManaUI();
				}
				else
				{
					openedGates = false;
				}
			}
		}

		/// <summary>
		/// Folds the UTF-8 bytes of the match bracket and then the match GUID into the incremental
		/// FNV hash. The order matters, since swapping them changes the result.
		/// </summary>
		public ulong ContributeToHash(ulong hashValue)
		{
			byte[] matchBracketBytes = System.Text.Encoding.UTF8.GetBytes(this.battleRelayConnector.matchBracket);
			foreach( byte b in matchBracketBytes)
			{
				hashValue = FNVIncrementalHash.CalculateIncrementalHash( b, hashValue );
			}
			byte[] matchGUIDBytes = System.Text.Encoding.UTF8.GetBytes(this.battleRelayConnector.matchGUID);
			foreach( byte b in matchGUIDBytes)
			{
				hashValue = FNVIncrementalHash.CalculateIncrementalHash( b, hashValue );
			}

			return hashValue;
		}

		public override void AddAllCards()
		{
			GameMaster.instance.pmc.AddAllCards();
		}

		public void RecordMatchStartMetric()
		{
			PlayerProfile ourProfile = gameSimulationContext.playerProfiles[gameSimulationContext.simulationManager.localPlayerIndex];
			// The opponent index is 1 minus the local index, which holds only for the two players
			// set up in InitializeRoutine.
			PlayerProfile opponentProfile = gameSimulationContext.playerProfiles[1-gameSimulationContext.simulationManager.localPlayerIndex];
			Dictionary<string, string> fields = new Dictionary<string, string> ()
			{
				{ "match_id", this.battleRelayConnector.matchGUID },
				{ "empty_slot_count", GameMaster.instance.pmc.player.EmptyChestSlots().ToString() },
				{ "matchmaking_time", Mathf.RoundToInt( this.secondsWaitingForOpponent ).ToString() },
				{ "player_vp", ourProfile.VictoryPoints.ToString() },
				{ "opponent_vp", opponentProfile.VictoryPoints.ToString() },
				{ "player_kingdom", ((KingdomId)ourProfile.CurrentKingdom).ToString() },
				{ "opponent_kingdom", ((KingdomId)opponentProfile.CurrentKingdom).ToString() },
				{ "player_level", ourProfile.DisplayLevel().ToString() },
				{ "opponent_level", opponentProfile.DisplayLevel().ToString() },
				{ "player_mana_cost", string.Format("{0:N1}", ourProfile.ActiveDeck.AverageMana(currentBattleRuleset)  ) },
				{ "opponent_mana_cost", string.Format("{0:N1}", opponentProfile.ActiveDeck.AverageMana(currentBattleRuleset)  ) },
				{ "player_tier", ourProfile.Tier.ToString() },
				{ "opponent_tier", opponentProfile.Tier.ToString() },
			};

			TiltingPointSDK.Instance.TrackCustomEvent ("start_match", fields, true);
		}

		public void RecordMatchEndMetric( PlayerBattleRewardPayload payload )
		{
			int ourNumber = gameSimulationContext.simulationManager.localPlayerIndex;
			bool weWon=(gameSimulationContext.winner == WinningPlayer.Player0 && ourNumber == 0 ) || (gameSimulationContext.winner == WinningPlayer.Player1 && ourNumber == 1 );
			Dictionary<string, string> fields = new Dictionary<string, string>()
			{
				{ "match_id", battleRelayConnector.matchGUID },
				{ "action", gameSimulationContext.winner == WinningPlayer.Draw ? "draw" : weWon ? "win" : "lose" },
				{ "type", "normal" },
				{ "match_length", Mathf.RoundToInt((float)gameSimulationContext.GameTimeSpan.TotalSeconds).ToString() },

				{ "vp_gained", payload.VictoryPoints.ToString() },
				{ "chest_tier", payload.Chest != null ? (payload.Chest.Tier+1).ToString() : "-1" },
				{ "chest_type", payload.Chest != null ? payload.Chest.Rarity.ToString() : "none" },
				{ "sc_gained", payload.GoldAward.ToString() },
				{ "win_reason", opponentDisconnected ? "disconnected" : "normal"},
				{ "player_stars", gameSimulationContext.playerDestructionPoints[ourNumber].ToString() },
				{ "opponent_stars", gameSimulationContext.playerDestructionPoints[1-ourNumber].ToString() },
			};

			TiltingPointSDK.Instance.TrackCustomEvent ("end_match", fields, true);
		}

		/// <summary>
		/// The same token always gets the same secret across reconnects and restarts, because the
		/// secret is stored in PlayerPrefs next to the token. A different token gets a new GUID,
		/// which replaces the stored pair.
		/// </summary>
		string GetBattleSecret()
		{
			string battleSecret = Guid.NewGuid().ToString();

			if(PlayerPrefs.GetString( "CurrentBattle", string.Empty ) == currentBattleToken)
			{
				battleSecret = PlayerPrefs.GetString( "CurrentBattleSecret", string.Empty );
			}

			PlayerPrefs.SetString( "CurrentBattle", currentBattleToken);
			PlayerPrefs.SetString( "CurrentBattleSecret", battleSecret);

			return battleSecret;
		}

		/// <summary>
		/// Needs at least one recorded command time, since it starts from index 0. It takes the
		/// gaps between arrivals, leaves out any gap ending after the next disconnect time, and
		/// then reports their mean and population standard deviation.
		/// </summary>
		private void ProcessBattleExperience()
		{
			float prevTime = frameCommandTimes[0];
			float maxFrameDuration = 0;
			List<float> frameDurations = new List<float>();

			int disconnectIndex = 0;
			float nextDisconnectTime = disconnectTimes.Count > disconnectIndex ? disconnectTimes[disconnectIndex] : float.MaxValue;
			disconnectIndex++;
			float timeDisconnected = 0.0f;

			for( int i = 1; i < frameCommandTimes.Count; i++ )
			{
				if( frameCommandTimes[i] > nextDisconnectTime )
				{
					timeDisconnected += nextDisconnectTime - frameCommandTimes[ i ] ;
					disconnectIndex++;
					nextDisconnectTime = disconnectTimes.Count > disconnectIndex ? disconnectTimes[disconnectIndex] : float.MaxValue;
				}
				else
				{
					float duration = frameCommandTimes[ i ] - prevTime;
					maxFrameDuration = Mathf.Max( duration, maxFrameDuration );
					frameDurations.Add(duration);
				}
				prevTime = frameCommandTimes[ i ];
			}
			float meanFrameDuration = 0.0f;
			float frameSD = 0.0f;
			if( frameDurations.Count > 0)
			{
				float sum = 0.0f;
				for( int i = 0; i < frameDurations.Count; i++)
				{
					sum += frameDurations[ i ];
				}
				meanFrameDuration =  sum / frameDurations.Count;

				float variance = 0.0f;

				for( int i = 0; i < frameDurations.Count; i++)
				{
					variance += ( ( frameDurations[i] - meanFrameDuration ) * ( frameDurations[ i ] - meanFrameDuration ) );
				}
				// The sum of squared deviations divided by the count is the variance, and its
				// square root is the deviation. Gaps of 0.04 s and 0.06 s give a mean of 0.05 s
				// and a deviation of 0.01 s.
				float stddev = variance / frameDurations.Count;
				frameSD = Mathf.Sqrt( stddev );
			}
			battleExperience.frameDurationMean = meanFrameDuration;
			battleExperience.frameDurationDeviation = frameSD;

			string exStr = JsonConvert.SerializeObject(battleExperience);

			battleRelayConnector.SendBattleExperience( exStr );
			
		}

		/// <summary>
		/// Only an emote from the other player is shown on the local camera's gameplay UI.
		/// </summary>
		public override void OnShowPlayerEmote( int playerIndex, int emoteIndex )
		{
			base.OnShowPlayerEmote(playerIndex, emoteIndex);
			
			if( playerIndex != this.gameSimulationContext.networkMessenger.localPlayerIndex )
			{
				this.sceneCameraControls[ this.gameSimulationContext.networkMessenger.localPlayerIndex ].gameplayUI.ShowEmote( false, emoteIndex );
			}
		}

		/// <summary>
		/// A rejoin into a running battle can never be cancelled; otherwise the held token has to
		/// exist and allow cancelling.
		/// </summary>
		public static bool BattleJoinIsCancelable()
		{
			if (GameMaster.instance.pmc.isReJoiningBattle) { return false; }
			if (GameMaster.instance.pmc.isReJoiningBattle) { return false; }
			return battleToken != null && battleToken.isCancelable;
		}
	}
}
