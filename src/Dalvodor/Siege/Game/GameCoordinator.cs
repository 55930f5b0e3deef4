/*
 * Drives a lockstep battle from Unity's frame loop. Each Update scales the frame's real time by a
 * local multiplier and the match ruleset's speed, then passes the whole part to the simulation
 * manager and carries the truncated remainder into the next frame. It records when the simulation
 * frame number changes, so units and projectiles can be drawn blended between their previous and
 * current simulated states. LeaveBattle pauses the simulation, drops the context, unloads kingdoms
 * in a coroutine, and then returns to the menu scene.
 */
using System.Collections;
using UnityEngine;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class GameCoordinator : MonoBehaviour
    {
		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and
		/// after it is destroyed.
		/// </summary>
		public static GameCoordinator instance ;
		public string sceneName;
		public string[] playerIds;

		public GameObject logObject;

		public IGameUI gameUI { get; set; }
		public GameObject unitVisualizerFactory;
		public GameObject projectileVisualizerFactory;
		public GameObject spellVisualizerFactory;

		public KingdomLoader kingdomLoader;
		public KingdomAssetTracker[] kingdomAssetTrackers = new KingdomAssetTracker[2];
		public GameSimulationContext gameSimulationContext;

		public bool doPositionSmoothing = true;
		
		public int[] teamMaterialIndex = { 0, 1 };
		
		/// <summary>
		/// Both stamps use Time.realtimeSinceStartup and stay zero until frame advances set them;
		/// Update skips recomputing the blend while either is zero.
		/// </summary>
		public float lastFrameAdvanceTime { get; protected set; }
		public float beforeLastFrameAdvanceTime { get; protected set; }

		/// <summary>
		/// Blend factor kept within 0..1; starting at 1 makes smoothing show the current simulated
		/// state until a frame advance resets it to 0.
		/// </summary>
		protected float currentFrameInterpolationT = 1f;

		/// <summary>
		/// The part lost when the previous frame's scaled time was truncated, divided by 1000, and
		/// added to the next frame's delta.
		/// </summary>
		protected float lastFrameFractionalMillisecond = 0;

		protected float gameTimeMultiplier = 1f;

		protected long lastFrameNumber;

		public ILog log { get; private set; }

		void Awake() {
			instance = this;

			// Requires logObject to be assigned; log stays null if that object has no ILog
			// component.
			log = logObject.GetComponent<ILog>();
			gameTimeMultiplier = 1f;
		}

		void OnDestroy() {
			instance = null;
		}

		public virtual void StartBattle () {
			// Once the game is running, further calls do nothing.
			if (gameSimulationContext != null && !gameSimulationContext.gameRunning) {
				gameSimulationContext.StartGame ();

				if (TutorialUI.instance != null)
				{
					TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.None);
				}
				
				if (TutorialUI.instance != null)
				{
					TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.None);
				}
			}
		}

		public virtual void  OnBattleCompleted(){

			if (!GameMaster.instance.offlineMode) {
				GameMaster.instance.pmc.gameplayUI.OnContextRemoved ();
			}


			// Stays -1 for any other winner value, so units with player index 0 or 1 all get
			// PlayCelebration(false).
			int winningPlayerIndex = -1;

			if(gameSimulationContext.winner == WinningPlayer.Player0){
				winningPlayerIndex = 0;
			}else if(gameSimulationContext.winner == WinningPlayer.Player1){
				winningPlayerIndex = 1;
			}

			gameSimulationContext.lockstepSimulation.Process ((ILockstepSimulant sim) => {
				var unit = sim as Unit;
				if(unit != null && unit.unitVisualizer != null && unit.Alive){
					unit.unitVisualizer.PlayCelebration(unit.playerIndex == winningPlayerIndex);
				}
			});
		}

		public virtual void OnShowPlayerEmote (int playerIndex, int emoteIndex)
		{

		}

		public virtual void AddAllCards ()
		{

		}

		public virtual void LeaveBattle () {
			// Pausing before dropping the reference stops the simulation from advancing; Update
			// returns early once the context is null.
			if (gameSimulationContext != null) {
				if (gameSimulationContext.simulationManager != null) {
					gameSimulationContext.simulationManager.PauseGame ();
				}
				gameSimulationContext = null;
			}

			// Unlike OnBattleCompleted, this is called even in offline mode.
			GameMaster.instance.pmc.gameplayUI.OnContextRemoved ();

			if(GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.RefreshShareButtons();
			}

			StartCoroutine (UnloadCoroutine ());
		}

		IEnumerator UnloadCoroutine () {
			if (kingdomLoader != null) {
				// The menu scene is requested only after the nested unload coroutine finishes.
				yield return StartCoroutine (kingdomLoader.UnloadKingdoms ());
			}
			if (GameMaster.instance != null) {
				GameMaster.instance.GoBackToMenuScene ();
                Debug.Log("**Loading Main Menu: " + Time.time);
            }
        }

		protected virtual void  Update() {
			if (gameSimulationContext == null) {
				return;
			}

			if (gameSimulationContext.gameComplete) {
				return;
			}

			if (gameSimulationContext.simulationManager == null) {
				return;
			}

			//we imagine our PositionValues starting at time T1, animating to T2, then stopping and sitting there til our next sim frame comes in at T3
			//in reality, when we get this next frame our time t is exactly T2
			//find the ratio of where we are in t1 -> t2 versus what we want, which is a t1 -> t3 ratio, clamped to 0 -> 1

			if (lastFrameAdvanceTime != 0 && beforeLastFrameAdvanceTime != 0) {
				// For example, if the last two advances were 0.1s apart and 0.05s have passed
				// since the latest, t is 0.5; after 0.1s it clamps at 1 and visuals rest on the
				// current position.
				float timeSinceLastFrameAdvance = Time.realtimeSinceStartup - lastFrameAdvanceTime;
				float timeIntervalOfLastFrame = lastFrameAdvanceTime - beforeLastFrameAdvanceTime;
				currentFrameInterpolationT = Mathf.Clamp (timeSinceLastFrameAdvance / timeIntervalOfLastFrame, 0, 1);
			}

			// Worked trace: if the scaled product is 16.7, then 16 is passed on and 0.0007 is
			// carried into the next frame.
			float elapsedMillliseconds = (Time.deltaTime + lastFrameFractionalMillisecond) * gameTimeMultiplier * gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000f;
			int elapsedMillisecondsToPass = (int) (elapsedMillliseconds * 1000);
			lastFrameFractionalMillisecond = elapsedMillliseconds - (elapsedMillisecondsToPass / 1000f);

			DebugGraph.Log ("Elapsed ms", elapsedMillisecondsToPass);
			gameSimulationContext.simulationManager.ProcessElapsedTime (elapsedMillisecondsToPass);

			// A new frame resets t to 0, so blending starts again from the last simulated state
			// toward the new one.
			if (gameSimulationContext.lockstepSimulation.SimulationFrame != lastFrameNumber) {
				lastFrameNumber = gameSimulationContext.lockstepSimulation.SimulationFrame;
				beforeLastFrameAdvanceTime = lastFrameAdvanceTime;
				lastFrameAdvanceTime = Time.realtimeSinceStartup;
				currentFrameInterpolationT = 0;
			}

			// The gameRunning check ends the game for a bad state only while it is still running.
			if (gameSimulationContext.simulationManager.badStateDetected && gameSimulationContext.gameRunning) {
				gameSimulationContext.EndGameSimulation (BattleCompletedReason.BadState);
			}

		}

		public Vector3 GetInterpolatedUnitPosition(Unit unit) {
			if (doPositionSmoothing) {
				return Vector3.Lerp (unit.lastSimulationPosition.ToVector3 (), unit.Position.ToVector3 (), currentFrameInterpolationT);
			}
			return unit.Position.ToVector3 ();
		}

		public float GetInterpolatedUnitRotation(Unit unit) {
			if (doPositionSmoothing) {
				// Rotations are divided by 1000 before blending; LerpAngle takes the short way
				// across the 360-degree wrap.
				return Mathf.LerpAngle (unit.lastSimulationRotation / 1000f, unit.Rotation / 1000f, currentFrameInterpolationT);
			}
			return unit.Rotation / 1000f;
		}

		public Vector3 GetInterpolatedProjectilePosition(Projectile projectile) {
			if (doPositionSmoothing) {
				return Vector3.Lerp (projectile.lastSimulationPosition.ToVector3 (), projectile.Position.ToVector3 (), currentFrameInterpolationT);
			}
			return projectile.Position.ToVector3 ();
		}

		public void LoadKingdoms() {
			if (null != kingdomLoader) {
				// Without a loader, kingdoms count as loaded at once and castles and towers are
				// created directly.
				kingdomLoader.LoadKingdoms (gameSimulationContext);
			} else {
				KingdomsLoaded ();
			}
		}

		public virtual void KingdomsLoaded() {
			// Needs gameSimulationContext to be set first.
			gameSimulationContext.CreateCastlesAndTowers ();
		}
    }
}
