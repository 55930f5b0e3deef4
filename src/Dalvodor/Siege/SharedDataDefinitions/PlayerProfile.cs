/*
 * Builds the public view of a player as a flat set of properties. It fills them either by copying
 * another profile or by reading a Player, its PlayerProgress, its Stats and its current deck. The
 * Player constructor turns the current deck into a PublicDeck of card ids and levels and counts
 * the valid cards the player owns. The copy constructor gives the copy a fresh id and hash.
 * GetDisplayName and the Display methods turn stored values into what is shown, and ToString
 * writes the whole profile as JSON.
 */
using Newtonsoft.Json;
using I2.Loc;
using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PlayerProfile
    {
        public PlayerProfile()
        {
        }

        /// <summary>
        /// Copies the display and ranking fields but issues a new PlayerProfileID and a
        /// PlayerIDHash derived from it. The clan fields, Wins, Losses, CardsFound,
        /// HighestVictoryPoints, LastClientVersion and ProfileCreationTimestamp keep their
        /// defaults.
        /// </summary>
        public PlayerProfile(PlayerProfile otherProfile)
        {
            PlayerProfileID = Guid.NewGuid().ToString();
            // The hash is '#' plus the first eight hex digits of the new GUID, with dashes removed
            // and upper-cased: a GUID starting 1a2b3c4d-... gives #1A2B3C4D.
            PlayerIDHash = "#" + PlayerProfileID.Replace("-", string.Empty).ToUpper().Substring(0, 8);
            DisplayName = otherProfile.DisplayName;
            CurrentKingdom = otherProfile.CurrentKingdom;
            CurrentDeck = otherProfile.CurrentDeck;
            Level = otherProfile.Level;
            Tier = otherProfile.Tier;
            VictoryPoints = otherProfile.VictoryPoints;
            // PublicDeck is a class, so the copy shares the same ActiveDeck object, and changing
            // its cards changes both profiles.
            ActiveDeck = otherProfile.ActiveDeck;

            Donations = otherProfile.Donations;

            BestSeasonRank = otherProfile.BestSeasonRank;
            LastSeasonRank = otherProfile.LastSeasonRank;
            PrestigePoints = otherProfile.PrestigePoints;
        }

        /// <summary>
        /// Reads everything from the player; the current deck is looked up with player.CurrentDeck,
        /// so that index must be valid in player.Decks.
        /// </summary>
        public PlayerProfile(Player player)
        {
            DisplayName = player.DisplayName;
            CurrentKingdom = (int) player.CurrentKingdom;
            CurrentDeck = player.CurrentDeck;
            Level = player.PlayerProgress.Level;
            Tier = player.PlayerProgress.Tier;
            VictoryPoints = player.PlayerProgress.VictoryPoints;
            PlayerProfileID = player.PublicProfileID;
            PlayerIDHash = player.PlayerIDHash;
            ClanID = player.ClanID;
            ClanName = player.ClanName;
            Donations = player.Stats.TotalDonated;
            BestSeasonRank = player.PlayerProgress.BestSeasonRank;
            LastSeasonRank = player.PlayerProgress.LastSeasonRank;
            PrestigePoints = player.PlayerProgress.PrestigePoints;

            ActiveDeck = new PublicDeck();
            ActiveDeck.TroopCards = new PublicCard[4];

            // Spells for which GetCardById returns null are dropped, so SpellCards can be shorter
            // than the deck's spell list but has no gaps.
            var spells = new System.Collections.Generic.List<PublicCard>();
            for (int i = 0; i < player.Decks[player.CurrentDeck].SpellCards.Length; i++)
            {
                CardId cardId = player.Decks[player.CurrentDeck].SpellCards[i];
                Card card = player.GetCardById(cardId, false);
                if (card == null)
                {
                    continue;
                }

                spells.Add(new PublicCard()
                {
                    CardId = cardId,
                    Level = card.Level
                });
            }

            ActiveDeck.SpellCards = spells.ToArray();

            // Unlike spells, troops keep their deck position: deck slot i fills slot i of the
            // four-slot TroopCards array.
            for (int i = 0; i < player.Decks[player.CurrentDeck].TroopCards.Length; i++)
            {
                CardId cardId = player.Decks[player.CurrentDeck].TroopCards[i];
                Card card = player.GetCardById(cardId, false);
                if (card == null)
                {
                    // Troops the player no longer owns leave their slot null.
                    continue;
                }

                ActiveDeck.TroopCards[i] = new PublicCard()
                {
                    CardId = cardId,
                    Level = card.Level
                };
            }
            Wins = player.Stats.Wins;
            Losses = player.Stats.Losses;

            // Counts the ids 0 to 69 that pass CardTypeValid and that the player's progress owns.
            // CardsFound is 0 on a new object, so the result is a fresh count.
            for (int i = 0; i < 70; i++)
            {
                CardId cardId = (CardId)i;
                if (SharedConstants.CardTypeValid(cardId) == false)
                {
                    continue;
                }

                if (player.PlayerProgress.HasCard(cardId) == true)
                {
                    CardsFound++;
                }
            }
            HighestVictoryPoints = player.Stats.HighestVictoryPoints;
            LastClientVersion = player.Stats.LastClientVersion;
        }

        public string PlayerProfileID
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public int CurrentKingdom
        {
            get;
            set;
        }

        public int CurrentDeck
        {
            get;
            
            set;
        }

        public int Level
        {
            get;
            set;
        }

        public int Tier
        {
            get;
            set;
        }

        public int VictoryPoints
        {
            get;
            set;
        }

        public PublicDeck ActiveDeck
        {
            get;
            set;
        }

        public int Wins
        {
            get;
            set;
        }

        public int Losses
        {
            get;
            set;
        }

        public int CardsFound
        {
            get;
            set;
        }

        public int HighestVictoryPoints
        {
            get;
            set;
        }

        public string PlayerIDHash
        {
            get;
            set;
        }

        public string ClanID
        {
            get;
            set;
        }

        public string ClanName
        {
            get;
            set;
        }

        public int ClanIcon
        {
            get;
            set;
        }

        public int ClanBackground
        {
            get;
            set;
        }

        public int ClanBorder
        {
            get;
            set;
        }

        public int Donations
        {
            get;
            set;
        }

        public int BestSeasonRank
        {
            get;
            set;
        }

        public int LastSeasonRank
        {
            get;
            set;
        }

        public int PrestigePoints
        {
            get;
            set;
        }

        public string LastClientVersion
        {
            get;
            set;
        }

        public DateTime ProfileCreationTimestamp
        {
            get;
            set;
        }


        public string GetDisplayName()
        {
            // Only the exact string NewPlayer is replaced, by the localized term YOU from I2
            // Localization; any other name is returned as stored.
            if (DisplayName == "NewPlayer")
            {
                return ScriptLocalization.Get("YOU");
            }
            else
            {
                return DisplayName;
            }
        }
        
        /// <summary>
        /// Adds one for display, so a stored Level of 0 is shown as 1; DisplayTier does the same
        /// for Tier.
        /// </summary>
        public int DisplayLevel()
        {
            return Level + 1;
        }
        
        public int DisplayTier()
        {
            return Tier + 1;
        }

        /// <summary>
        /// Serializes every public property with Newtonsoft.Json, including the nested ActiveDeck.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
