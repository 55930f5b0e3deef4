/*
 * Keeps one locally stored player model, identified by playerId, in step with the main menu. Start
 * waits until the meta ruleset exists, loads or creates the model, and builds the menu. Each
 * override afterwards edits the model, saves it under playerId and refreshes the menu, so these
 * overrides depend on Start having finished.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game {
    
    public class LocalPlayerModelCoordinator : PlayerModelCoordinator {
        
        public int playerId;
        
        IEnumerator Start() {
            // wait for the GameMaster to have MetaRuleset. It usually does, but in rare cases it does not
            while (GameMaster.instance.MetaRuleset == null) {
                // Polls once per frame until the ruleset is available.
                yield return null;
            }
            
            // Get the player model (creates a fresh model if it does not exist yet)
            player = playerModelProvider.GetPlayerModel (playerId);

            // A model without stats gets a fresh PlayerStats before the menu is built.
            if (player.Stats == null) {
                player.Stats = new PlayerStats ();
            }

            mainMenu = uiFactory.FactoryMainMenuUI (this);

        }
        
        public override void SetPlayerName(string newName) {

            player.DisplayName = newName;
            playerModelProvider.SavePlayer(playerId, player);

            PlayerNameUpdated(player, newName);
            
            LoginUI.instance.PlayerNameAccepted();
            
        }

        public override void SwapCardForCard(CardId newCardId, int cardIndex) {
            
            // Edits only the deck at CurrentDeck; the other decks are left unchanged.
            player.Decks[player.CurrentDeck].SwapCardForCard(newCardId, cardIndex);
            playerModelProvider.SavePlayer(playerId, player);
            // The save happens at once, while the menu refresh runs 0.26 seconds later in scaled
            // time.
            StartCoroutine (WAitAndRefreshUIs ());
            
        }

        public override void SwapTroop(CardId troopCardId, int troopIndex) {
            
            player.Decks[player.CurrentDeck].SwapTroop(troopCardId, troopIndex);
            playerModelProvider.SavePlayer(playerId, player);
            StartCoroutine (WAitAndRefreshUIs ());
        }
        
        IEnumerator WAitAndRefreshUIs() {
            
            yield return new WaitForSeconds (0.26f);
            mainMenu.RefreshUIs(true);
        }

        public override void AddAllCards() {
            
            player.AddAllMissingCards();
            playerModelProvider.SavePlayer(playerId, player);
            mainMenu.RefreshUIs(true);

        }

        public override void LevelUpCard(CardId cardId, bool useGems) {
            
            player.LevelUpCard(GameMaster.instance.MetaRuleset, cardId, useGems);
            playerModelProvider.SavePlayer(playerId, player);
            mainMenu.RefreshUIs(true);
            
        }

        public override void SetPlayerKingdom(KingdomId kingdomId) {
            
            // Adds the kingdom to the awarded list only if it is missing, so selecting it again
            // creates no duplicate.
            if (!player.PlayerProgress.AwardedKingdoms.Contains(kingdomId)) {
                player.PlayerProgress.AwardedKingdoms.Add(kingdomId);
            }

            player.CurrentKingdom = kingdomId;
            playerModelProvider.SavePlayer(playerId, player);
            mainMenu.RefreshUIs(true);
        }
    }
}
