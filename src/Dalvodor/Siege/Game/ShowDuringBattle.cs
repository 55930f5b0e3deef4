/*
 * Hides a list of objects until the current game coordinator shows that a battle is under way,
 * then shows them. Awake hides them at start. Update then checks every frame, getting the relay,
 * local, trainer and replay coordinators by casting the shared coordinator instance. The relay
 * coordinator wins when present and is acted on only when its connector's state changes. The other
 * three show the objects once their simulation context exists. In offline mode both methods return
 * at once, so the objects keep their scene state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A utility class to control a set of objects which should only be enabled during battle.
    /// Primarily used to generalize the death and win states in game modes.
    /// </summary>
    public class ShowDuringBattle : MonoBehaviour
    {
        public List<GameObject> disablerObjects;

        private BattleRelayGameCoordinator battleRelayGameCoordinator;
        private LocalGameCoordinator localcoordinator;
        private TrainerGameCoordinator trainerCoordinator;
        private ReplayGameCoordinator replayCoordinator;

        /// <summary>
        /// Starts as the enum value -1 so that, unless the connector reports that same value, the
        /// first relay check in Update runs the switch.
        /// </summary>
        private BattleRelayConnector.ConnectionState lastConnectionState =
            (BattleRelayConnector.ConnectionState)(-1);

        private bool activeState;

        private void Awake()
        {
            if (GameMaster.instance.offlineMode)
            {
                return;
            }

            // Setting the flag to true first lets the next call get past the no-change guard in
            // SetObjectsActiveState, so every listed object really gets switched off.
            this.activeState = true;
            this.SetObjectsActiveState(false);
        }

        /// <summary>
        ///     This function needs to run in update because the connection object is in a different Scene
        /// </summary>
        void Update()
        {
            if (GameMaster.instance.offlineMode)
            {
                return;
            }

            // We don't have a game mode chosen yet so get the references we need
            if (this.battleRelayGameCoordinator == null)
            {
                // Each cast gives null unless the coordinator instance is that type, so these
                // fields are retried every frame until a matching coordinator appears.
                this.battleRelayGameCoordinator = GameCoordinator.instance as BattleRelayGameCoordinator;
            }

            if (this.localcoordinator == null)
            {
                this.localcoordinator = GameCoordinator.instance as LocalGameCoordinator;
            }

            if (this.trainerCoordinator == null)
            {
                this.trainerCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
            }

            if (this.replayCoordinator == null)
            {
                this.replayCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
            }

            // Show only during battle, regardless of map type
            if (this.battleRelayGameCoordinator != null)
            {
                // Acting only on a state change keeps the objects from being re-toggled every
                // frame while the connector stays in one state.
                if (this.lastConnectionState != this.battleRelayGameCoordinator.battleRelayConnector.state)
                {
                    switch (this.battleRelayGameCoordinator.battleRelayConnector.state)
                    {
                        // Setup through BattleComplete count as in battle; any other state hides
                        // the objects.
                        case BattleRelayConnector.ConnectionState.Setup:
                        case BattleRelayConnector.ConnectionState.ReadyForBattle:
                        case BattleRelayConnector.ConnectionState.Battling:
                        case BattleRelayConnector.ConnectionState.BattleComplete:
                            this.SetObjectsActiveState(true);
                            break;
                        default:
                            this.SetObjectsActiveState(false);
                            break;
                    }

                    this.lastConnectionState = this.battleRelayGameCoordinator.battleRelayConnector.state;
                }
            }
            else if (this.localcoordinator != null && this.localcoordinator.gameSimulationContext != null)
            {
                // These branches only ever show the objects; nothing here hides them again for
                // local, trainer or replay games.
                this.SetObjectsActiveState(true);
            }
            else if (this.trainerCoordinator != null && this.trainerCoordinator.gameSimulationContext != null)
            {
                this.SetObjectsActiveState(true);
            }
            else if (this.replayCoordinator != null && this.replayCoordinator.gameSimulationContext != null)
            {
                this.SetObjectsActiveState(true);
            }
        }

        void SetObjectsActiveState(bool isActive)
        {
            // Returning when nothing changes keeps the repeated calls from Update cheap and leaves
            // the objects alone once set.
            if (this.activeState == isActive)
            {
                return;
            }

            this.activeState = isActive;

            foreach (var item in this.disablerObjects)
            {
                item.SetActive(isActive);
            }
        }
    }
}
