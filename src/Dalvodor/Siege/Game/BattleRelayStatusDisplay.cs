using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// This class watches the GameCoordinator's connection state, and updates a Unity UI text control with an
    /// outline of the current connection status.
    /// </summary>
    public class BattleRelayStatusDisplay : MonoBehaviour
    {
        public GameObject disablerObject; // Deactivate when waiting, etc.
        public Text connectionStatusValueText;
        public GameObject battleABotButton; // Deactivate while matches are inflight

        /// <summary>
        /// Starts one below the first state so the first Update always sees a change and fills in
        /// the text, even when the connector is already in StartingUp.
        /// </summary>
        BattleRelayConnector.ConnectionState lastConnectionState = BattleRelayConnector.ConnectionState.StartingUp-1;

        void Awake()
        {
            // Hide the UI here.
            if (battleABotButton != null)
            {
                battleABotButton.SetActive(false);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // On game transition etc, need to update the display.
            BattleRelayGameCoordinator coordinator = GameCoordinator.instance as BattleRelayGameCoordinator;
            if (coordinator == null)
            {
                return;
            }

            // Only reacts to transitions, so the UI is touched once per state change rather than
            // every frame.
            if (lastConnectionState != coordinator.battleRelayConnector.state)
            {
                // Hidden on every change so the button can only appear through the delayed check
                // in WaitingForOpponent.
                battleABotButton.SetActive(false); // Aways hide it when status changes
                switch (coordinator.battleRelayConnector.state)
                {
                    case BattleRelayConnector.ConnectionState.StartingUp:
                        disablerObject.SetActive(true);
                        connectionStatusValueText.text = "Starting Up";
                        break;
                    case BattleRelayConnector.ConnectionState.Connecting:
                        disablerObject.SetActive(true);
                        connectionStatusValueText.text = "Connecting";
                        break;
                    case BattleRelayConnector.ConnectionState.WaitingForOpponent:
                        disablerObject.SetActive(true);
                        connectionStatusValueText.text = "Waiting for Opponent";
                        // A coroutine from an earlier WaitingForOpponent may still be pending; its
                        // own state check keeps it from showing the button after the state has
                        // moved on.
                        StartCoroutine(DelayedShowBattleBotButton());
                        break;
                    case BattleRelayConnector.ConnectionState.Setup:
                        disablerObject.SetActive(true);
                        connectionStatusValueText.text = "Setting Up";
                        break;
                    case BattleRelayConnector.ConnectionState.ReadyForBattle:
                        disablerObject.SetActive(true);
                        connectionStatusValueText.text = "Opponent is getting ready";
                        break;
                    case BattleRelayConnector.ConnectionState.Battling:
                        disablerObject.SetActive(false);
                        connectionStatusValueText.text = "Battling";
                        break;
                    case BattleRelayConnector.ConnectionState.BattleComplete:
                        disablerObject.SetActive(false);
                        connectionStatusValueText.text = "Battle Complete";
                        break;
                    case BattleRelayConnector.ConnectionState.Disconnected:
                        disablerObject.SetActive(true);
                        connectionStatusValueText.text = "Disconnected";
                        break;
                }

                lastConnectionState = coordinator.battleRelayConnector.state;
            }
        }

        /// <summary>
        /// Waits briefly, then shows the button only if the connector is still waiting for an
        /// opponent and the button exists.
        /// </summary>
        IEnumerator DelayedShowBattleBotButton()
        {
            // NewState gets refreshed again if a battle request is granted. Wait a split moment to see if we even have a state
            yield return new WaitForSeconds(0.001f);

            // Fetched again because the coordinator or its state may have changed during the wait.
            BattleRelayGameCoordinator coordinator = GameCoordinator.instance as BattleRelayGameCoordinator;

            // It's possible the battle has already been plugged. Check these are the same
            if (
                coordinator != null
                && coordinator.battleRelayConnector.state == BattleRelayConnector.ConnectionState.WaitingForOpponent
                && this.battleABotButton != null
                )
            {
                this.battleABotButton.SetActive(true);
            }
        }

        /// <summary>
        /// This is bound to the "Battle A Bot" UI button
        /// </summary>
        public void BattleABotButtonClick()
        {
        }

    }
}
