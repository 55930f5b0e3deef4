/*
 * Supplies player models from Unity's PlayerPrefs, keyed by player id, and seeds a demo player
 * with mock decks and cards the first time an id is requested. GetPlayerModel writes the seed with
 * the same key and string form that SavePlayer uses, then always reads the stored value back
 * through JsonConvert. So ToString on Player has to produce JSON that deserializes into Player.
 * Several fields are overwritten on every load rather than taken from storage.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class DemoPlayerModelProvider : MonoBehaviour, IPlayerModelProvider
    {
        public Player GetPlayerModel(int playerId)
        {
            // For id 7 the key is "player_model_7"; SavePlayer builds the identical key, so the
            // two must stay in step.
            string key = "player_model_" + playerId;
            if(!PlayerPrefs.HasKey(key))
            {
                Player player = new Player
                {
                    Decks = MockupDecks(1),
                    PlayerProgress = new PlayerProgress
                    {
                        Cards = MockupCards(),
                        Level = 0
                    }
                };

                // The seed is written to prefs rather than returned directly, so the first call
                // follows the same deserialize path as every later one.
                PlayerPrefs.SetString(key, player.ToString());
            }

            Player prefsPlayer = JsonConvert.DeserializeObject<Player>(PlayerPrefs.GetString(key));
            // The kingdom list, both store discounts (fixed at 100) and the challenge history are
            // reset after each load, so any values for them saved through SavePlayer are replaced
            // on the next GetPlayerModel call.
            prefsPlayer.PlayerProgress.AwardedKingdoms = new List<KingdomId>
            {
                KingdomId.AncientRuins,
                KingdomId.Desert,
                KingdomId.Necropolis,
                KingdomId.Woodlands,
                KingdomId.Volcano
            };
            prefsPlayer.StoreContents.ChestDiscount = 100;
            prefsPlayer.StoreContents.GoldDiscount = 100;

            prefsPlayer.ChallengeHistory = new ChallengeHistory();
            prefsPlayer.ChallengeHistory.ChallengeEntryCount = new Dictionary<string, int>();
            prefsPlayer.ChallengeHistory.ClaimedChallengeRewards = new List<string>();

            return prefsPlayer;
        }

        public void SavePlayer(int playerId, Player player)
        {
            string key = "player_model_" + playerId;
            PlayerPrefs.SetString(key, player.ToString());
        }

        private List<Card> MockupCards()
        {
            List<Card> cards = new List<Card>();
            // Yields 70 cards whose ids are the casts of 0 through 69; casting an int to an enum
            // does not check that the value is defined.
            for (int i = 0; i < 70; i++)
            {
                Card card = new Card
                {
                    CardId = (CardId)i
                };
                cards.Add(card);
            }
            return cards;
        }

        private List<Deck> MockupDecks(int player)
        {
            List<Deck> decks = new List<Deck>();
            // All three decks get identical contents; the player argument picks one of two fixed
            // card sets, with 1 selecting the first.
            for (int i = 0; i < 3; i++)
            {
                Deck deck = new Deck();
                if (player == 1)
                {
                    deck.SpellCards = new CardId[]
                    {
                        CardId.OrcThrasher,
                        CardId.Hydra,
                        CardId.Coldsnap,
                        CardId.Fireball,
                        CardId.HealingRay,
                        CardId.ChainLightning,
                        CardId.TidalWave,
                        CardId.Haste
                    };
                    deck.TroopCards = new CardId[]
                    {
                        CardId.Swordsman,
                        CardId.Archer,
                        CardId.Bombard,
                        CardId.Dragonling
                    };
                }
                else
                {
                    deck.SpellCards = new CardId[]
                    {
                        CardId.OrcThrasher,
                        CardId.Hydra,
                        CardId.Coldsnap,
                        CardId.Fireball,
                        CardId.HealingRay,
                        CardId.ChainLightning,
                        CardId.AttackTower,
                        CardId.ArcaneAegis
                    };
                    deck.TroopCards = new CardId[]
                    {
                        CardId.ShieldKnight,
                        CardId.Archer,
                        CardId.Bombard,
                        CardId.Minotaur
                    };
                }
                decks.Add(deck);
            }
            return decks;
        }
    }
}
