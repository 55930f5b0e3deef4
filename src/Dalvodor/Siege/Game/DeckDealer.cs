/*
 * Tracks each player's cards for a match: four fixed unit slots, three spell slots in hand, and a
 * queue of the remaining spells, ordered by the simulation's seeded random system. Initialize
 * fills this state and raises DeckInitialized, and SetHandForTutorial can then replace it.
 * CardWasPlayed moves a played spell to the back of the queue, pulls the queue's front card into
 * the emptied slot, and raises an event for each change. Unit slots never change after setup.
 * ContributeToHash folds every slot and the whole queue order into the lockstep state hash, so
 * peers that draw differently get different hashes.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class DeckDealer : IHashContributor
    {
        /// <summary>
        /// Per-player slots: unit identifiers are set once, while spell slots are overwritten each
        /// time a card is played.
        /// </summary>
        private class PlayerHand {
            public CardId[] unitIdentifiers = new CardId[GameConstants.unitsInDeck];
            public CardId[] currentCardIdentifiers = new CardId[GameConstants.cardsInHand];
        }

        // This hand exists to show the state of all cards at the start of the round but without any knowledge if whether a card is used
        private PlayerHand[] playerHands = new PlayerHand[GameConstants.playerCount];

        // The decks keep the order of the cards used in case of player picks up the round early. This keeps the draw order more static.
        // A player's first card would be whatever was in the player's 4th slot.
        private List<CardId>[] playerDecks = new List<CardId>[GameConstants.playerCount];

        public Action DeckInitialized;
        /// <summary>
        /// These three events pass the player index, the card identifier and the index of the slot
        /// that changed.
        /// </summary>
        public Action<int, CardId, int> CardPlayed;
        public Action<int, CardId, int> UnitPlayed;
        public Action<int, CardId, int> CardEnteredHand;

        public DeckDealer()
        {
        }

        /// <summary>
        /// Builds the players in index order, and that order matters: every shuffle draws from the
        /// same random system, so player 1's shuffle depends on how many values player 0 used.
        /// Troop cards must fit in unitsInDeck slots, and a deck needs at least cardsInHand spells.
        /// With eight spells, the hand takes the first three after the shuffle and five stay
        /// queued.
        /// </summary>
        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            for (int index = 0; index < GameConstants.playerCount; ++index)
            {
                playerHands[index] = new PlayerHand();
                playerDecks[index] = new List<CardId>();

                PublicDeck currentPlayerDeck = gameSimulationContext.playerProfiles[index].ActiveDeck;

                int unitUsed = 0;
                for (int unitCardIndex = 0; unitCardIndex < currentPlayerDeck.TroopCards.Length; ++unitCardIndex)
                {
                    CardId unitIdentifier = currentPlayerDeck.TroopCards[unitCardIndex].CardId;

                    playerHands[index].unitIdentifiers[unitUsed] = unitIdentifier;
                    ++unitUsed;
                }

                for (int cardIndex = 0; cardIndex < currentPlayerDeck.SpellCards.Length; ++cardIndex)
                {
                    CardId cardIdentifier = currentPlayerDeck.SpellCards[cardIndex].CardId;

                    playerDecks[index].Add(cardIdentifier);
                }

                // The shuffle must come before dealing, so the hand is the first three cards of
                // the shuffled order.
                ShuffleSpells(index, gameSimulationContext);

                for (int handIndex = 0; handIndex < GameConstants.cardsInHand; ++handIndex)
                {
                    playerHands[index].currentCardIdentifiers[handIndex] = playerDecks[index][0];
                    playerDecks[index].RemoveAt(0);
                }
            }

            if (DeckInitialized != null)
            {
                DeckInitialized.Invoke();
            }
        }

        public CardId GetUnitInSlot(int playerIndex, int unitIndex)
        {
            return playerHands[playerIndex].unitIdentifiers[unitIndex];
        }

        public CardId GetCardInSlot(int playerIndex, int cardIndex)
        {
            return playerHands[playerIndex].currentCardIdentifiers[cardIndex];
        }

        /// <summary>
        /// Checks the spell slots first, then the unit slots, so a unit identifier counts as in
        /// hand for the whole match.
        /// </summary>
        public bool CardInHand(int playerIndex, CardId cardIdentifier)
        {
            for (int cardIndex = 0; cardIndex < playerHands[playerIndex].currentCardIdentifiers.Length; ++cardIndex)
            {
                if (playerHands[playerIndex].currentCardIdentifiers[cardIndex] == cardIdentifier)
                    return true;
            }

            for(int unitIndex = 0; unitIndex < playerHands[playerIndex].unitIdentifiers.Length; ++unitIndex)
            {
                if (playerHands[playerIndex].unitIdentifiers[unitIndex] == cardIdentifier)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each spell slot that holds the identifier is refilled from the front of the queue, and
        /// the played card goes to the back, so the queue keeps its length and cards cycle.
        /// Example: hand A,B,C with queue D,E,F,G,H; playing B gives hand A,D,C and queue
        /// E,F,G,H,B. The queue must not be empty here. Unit slots are left as they are: UnitPlayed
        /// fires once for each matching unit slot, and an identifier found in both arrays fires
        /// both kinds of event.
        /// </summary>
        public void CardWasPlayed(int playerIndex, CardId cardIdentifier)
        {
            for (int cardIndex = 0; cardIndex < playerHands[playerIndex].currentCardIdentifiers.Length; ++cardIndex)
            {
                if (playerHands[playerIndex].currentCardIdentifiers[cardIndex] == cardIdentifier)
                {
                    if(CardPlayed != null)
                        CardPlayed(playerIndex, cardIdentifier, cardIndex);

                    playerHands[playerIndex].currentCardIdentifiers[cardIndex] = playerDecks[playerIndex][0];

                    // The event reads the new card from the front of the queue, so RemoveAt has to
                    // come after it.
                    if (CardEnteredHand != null)
                        CardEnteredHand(playerIndex, playerDecks[playerIndex][0], cardIndex);

                    playerDecks[playerIndex].RemoveAt(0);
                    playerDecks[playerIndex].Add(cardIdentifier);
                }
            }

            for (int unitIndex = 0; unitIndex < playerHands[playerIndex].unitIdentifiers.Length; ++unitIndex)
            {
                if (playerHands[playerIndex].unitIdentifiers[unitIndex] == cardIdentifier)
                {
                    if (UnitPlayed != null)
                        UnitPlayed(playerIndex, cardIdentifier, unitIndex);
                }
            }
        }

        /// <summary>
        /// Fisher–Yates shuffle from the last position down: each step swaps the current position
        /// with one drawn using the bound index + 1, so eight cards take seven draws. Every peer
        /// must make the same number of draws in the same order to get the same deck.
        /// </summary>
        private void ShuffleSpells(int playerIndex, GameSimulationContext gameSimulationContext)
        {
            int index = playerDecks[playerIndex].Count;

            while (index > 1)
            {
                --index;

                int randomIndexToSwap = gameSimulationContext.randomSystem.genrand_intToN(index + 1);
                CardId tempCardToSwap = playerDecks[playerIndex][randomIndexToSwap];

                playerDecks[playerIndex][randomIndexToSwap] = playerDecks[playerIndex][index];
                playerDecks[playerIndex][index] = tempCardToSwap;
            }
        }

        /// <summary>
        /// Replaces one player's setup with fixed cards and no shuffle. It must run after
        /// Initialize, which creates the hand and queue objects. units needs at least unitsInDeck
        /// entries. The first cardsInHand spells fill the hand and the rest are queued in the order
        /// given; if fewer than three spells are given, the unfilled hand slots keep their earlier
        /// cards.
        /// </summary>
        public void SetHandForTutorial(int playerIndex, CardId[] units, CardId[] handAndDeckSpells)
        {
            for (int i = 0; i < GameConstants.unitsInDeck; ++i)
            {
                playerHands[playerIndex].unitIdentifiers[i] = units[i];
            }

            // Clear players deck
            // Store first 3 spells into hand
            // Store remaining spells into deck in order
            playerDecks[playerIndex].Clear();
            for(int cardIndex = 0; cardIndex < handAndDeckSpells.Length; ++cardIndex)
            {
                if(cardIndex < GameConstants.cardsInHand)
                {
                    playerHands[playerIndex].currentCardIdentifiers[cardIndex] = handAndDeckSpells[cardIndex];
                }
                else
                {
                    playerDecks[playerIndex].Add(handAndDeckSpells[cardIndex]);
                }
            }

            // Throw deck set event
            if(DeckInitialized != null)
            {
                DeckInitialized.Invoke();
            }
        }

        /// <summary>
        /// For each player, hashes the unit slots, then the hand slots, then the queue from front
        /// to back, so both which cards are held and the draw order change the result. Every peer
        /// must run these loops in the same order.
        /// </summary>
        public ulong ContributeToHash(ulong hashValue)
        {
            for (int playerIndex = 0; playerIndex < GameConstants.playerCount; ++playerIndex)
            {
                PlayerHand testHand = playerHands[playerIndex];

                for (int unitIndex = 0; unitIndex < testHand.unitIdentifiers.Length; ++unitIndex)
                {
                    hashValue = Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash((int)testHand.unitIdentifiers[unitIndex], hashValue);
                }

                for (int handIndex = 0; handIndex < testHand.currentCardIdentifiers.Length; ++handIndex)
                {
                    hashValue = Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash((int)testHand.currentCardIdentifiers[handIndex], hashValue);
                }

                List<CardId> testDeck = playerDecks[playerIndex];
                
                for(int spellIndex = 0; spellIndex < testDeck.Count; ++spellIndex)
                {
                    hashValue = Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash((int)testDeck[spellIndex], hashValue);
                }
            }

            return hashValue;
        }
    }
}
