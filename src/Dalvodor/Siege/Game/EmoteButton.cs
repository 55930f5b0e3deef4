/*
 * Drives one emote button: Initialize stores the emote index, simulation context and GameplayUI
 * and sets the icon, and OnPress uses them to send and show that emote.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
    public class EmoteButton : MonoBehaviour {
        public Image sprite;

        private int emoteIndex;
        private GameSimulationContext context;

        private GameplayUI gameplayUI;

        public void Initialize(int emoteIndex, ICommandForwarder commandForwarder, GameSimulationContext context, int playerId, GameplayUI gameplayUI) {
            this.emoteIndex = emoteIndex;
            this.context = context;
            this.gameplayUI = gameplayUI;

            sprite.sprite = SpriteManager.instance.currentEmotes[emoteIndex];
        }

        public void OnPress() {
            BattleRelayGameCoordinator battleRelayGC = GameCoordinator.instance as BattleRelayGameCoordinator;
            TrainerGameCoordinator trainerGC = GameCoordinator.instance as TrainerGameCoordinator;

            // The emote goes over the network, tagged with the current lockstep turn, only under a
            // battle relay or trainer coordinator; it is shown locally as the player's own emote
            // in every case.
            if (battleRelayGC != null || trainerGC != null) {
                context.networkMessenger.SendEmoteMessage(context.lockstepSimulation.LockStepTurnID, emoteIndex);
            }

            gameplayUI.ShowEmote(true, emoteIndex);

            // The unit buttons are then raised, card staging is cleared with -1 and the emote UI
            // is closed.
            gameplayUI.RaiseUnitButtonContainer();
            gameplayUI.SetCardUnstaging(-1);
            gameplayUI.UnstageEmoteUI();
        }
    }
}
