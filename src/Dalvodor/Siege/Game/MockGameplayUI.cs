/*
 * Shows the local player's unit and hand slots with their sprites and mana costs, turns clicks and
 * hotkeys into commands sent through the command forwarder, and shows mana plus an error or
 * game-over panel. InitializeGameUI must run first: it stores the forwarder, camera and simulation
 * context, fills every slot, registers with the game coordinator and subscribes to deck dealer
 * events. Playing a card takes two steps: CardClicked selects and highlights a hand slot, then
 * PlayfieldClicked projects the mouse onto the ground and sends the card with that position.
 * Update does nothing until a context has been set.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class MockGameplayUI : MonoBehaviour, IGameUI
	{
		public Button[] cardButtons;
		public Image[] cardImages;
		public Image[] unitImages;

		public Text manaText;
		public Slider manaSlider;

		public GameObject errorPanel;
		public Text errorText;

		// Stores the current card we have selected on our UI
		int currentSelectedCard = -1;

		/// <summary>
		/// Local player id, copied from the forwarder at initialization and used for slot lookups
		/// and for the win or loss text.
		/// </summary>
		int pIndex = 0;

		Camera gameCamera;
		/// <summary>
		/// Horizontal plane through the origin; playfield clicks are projected onto it.
		/// </summary>
		Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
		GameSimulationContext gameSimulationContext;
		ICommandForwarder commandForwarder;

		public Color cardColor;
		public Sprite[] cardSprites;

		public void InitializeMenuUI(PlayerModelCoordinator coordinator, Camera cam)
		{
			
		}

		public void InitializeGameUI(ICommandForwarder commandForwarder, Camera cam, GameSimulationContext context)
		{
			this.commandForwarder = commandForwarder;
			gameCamera = cam;
			gameSimulationContext = context;

			// Must be set before the loops below, which read this player's slots from the deck
			// dealer.
			pIndex = commandForwarder.commandPlayerId;
			for (int i = 0; i < unitImages.Length; i++)
			{
				CardId cardId = gameSimulationContext.deckDealer.GetUnitInSlot(pIndex, i);
				// The sprite array is indexed by the card id's integer value, so its order must
				// follow the CardId values.
				unitImages[i].sprite = cardSprites[(int)cardId];
				Text text = unitImages[i].GetComponentInChildren<Text>();
				text.text = gameSimulationContext.ruleset.GetCardRule(cardId).ManaCost.ToString();
			}
			for (int i = 0; i < cardImages.Length; i++)
			{
				CardId cardId = gameSimulationContext.deckDealer.GetCardInSlot(pIndex, i);
				cardImages[i].sprite = cardSprites[(int)cardId];
				Text text = cardImages[i].GetComponentInChildren<Text>();
				text.text = gameSimulationContext.ruleset.GetCardRule(cardId).ManaCost.ToString();
			}

			GameCoordinator.instance.gameUI = this;

			// All three events are handled, but only CardEnteredHand changes the display.
			gameSimulationContext.deckDealer.CardEnteredHand += CardEnteredHand;
			gameSimulationContext.deckDealer.CardPlayed += CardPlayed;
			gameSimulationContext.deckDealer.UnitPlayed += UnitPlayed;
		}

		public void UnitClicked(int unitIndex)
		{
			// Any card selection is cleared first, so spawning a unit never leaves a card
			// highlighted.
			UnSelectCurrentCard();
			commandForwarder.PlayerActionSpawnUnit(unitIndex);
		}

		public void CardClicked(int cardIndex)
		{
			// Acts as a toggle: with card 0 selected, clicking 1 moves the highlight to 1, while
			// clicking 0 again clears the selection.
			if (currentSelectedCard != cardIndex)
			{
				UnSelectCurrentCard();
				SelectCard(cardIndex);
			}
			else
			{
				UnSelectCurrentCard();
			}
		}

		public void PlayfieldClicked()
		{
			// Without a valid selected card, a playfield click is ignored.
			if (currentSelectedCard < 0 || currentSelectedCard >= cardButtons.Length)
			{
				return;
			}

			Ray r = gameCamera.ScreenPointToRay(Input.mousePosition);
			float dist = 0.0f;
			// If the ray never meets the plane, the click is ignored and the card stays selected.
			if (groundPlane.Raycast(r, out dist))
			{
				Vector3 pos = r.GetPoint(dist);
				Vector2Fixed fixedPos = pos.ToVector2Fixed();

				// A position outside the unit bounds sends nothing and keeps the selection, so the
				// player can click again.
				if (gameSimulationContext.unitBounds.PositionInBounds(fixedPos))
				{
					commandForwarder.PlayerActionPlayCard(currentSelectedCard, fixedPos);
					UnSelectCurrentCard();
				}
			}
		}

		private void UnSelectCurrentCard()
		{
			// The -1 "nothing selected" value skips the color reset.
			if (currentSelectedCard >= 0 && currentSelectedCard < cardButtons.Length)
			{
				cardButtons[currentSelectedCard].targetGraphic.color = cardColor;
			}
			currentSelectedCard = -1;
		}

		private void SelectCard(int cardIndex)
		{
			// Callers clear the selection first, so an out-of-range index leaves nothing selected.
			if (cardIndex >= 0 && cardIndex < cardButtons.Length)
			{
				currentSelectedCard = cardIndex;
				cardButtons[currentSelectedCard].targetGraphic.color = Color.green;
			}
		}

		public void CardPlayed(int playerIndex, CardId cardId, int index)
		{

		}
		public void UnitPlayed(int playerIndex, CardId cardId, int index)
		{

		}
		public void CardEnteredHand(int playerIndex, CardId cardId, int index)
		{
			// Events for the other player are ignored; index is the hand slot that received the
			// new card.
			if (playerIndex != commandForwarder.commandPlayerId)
			{
				return;
			}

			cardImages[index].sprite = cardSprites[(int)cardId];
			Text text = cardImages[index].GetComponentInChildren<Text>();
			text.text = gameSimulationContext.ruleset.GetCardRule(cardId).ManaCost.ToString();
		}

		public void RestartGameClick()
		{
			GameCoordinator.instance.LeaveBattle();
			errorPanel.SetActive(false);
		}

		void Update()
		{
			if (gameSimulationContext == null)
			{
				return;
			}

			// The bad-state check comes before game completion, and the activeSelf test means the
			// message is written only on the frame the panel opens.
			if (gameSimulationContext.simulationManager.badStateDetected && !errorPanel.activeSelf)
			{
				errorPanel.SetActive(true);
				errorText.text = gameSimulationContext.simulationManager.badStateMessage;
				return;
			}

			if (gameSimulationContext.gameComplete && !errorPanel.activeSelf)
			{
				// Show you won or lost
				errorPanel.SetActive(true);
				errorText.text = "Game Over!!\nYou ";
				// Example: winner Player1 with pIndex 0 gives "Game Over!!\nYou Lost!".
				switch (gameSimulationContext.winner)
				{
				case WinningPlayer.Draw:
					errorText.text += "Drew!";
					break;
				case WinningPlayer.Player0:
					errorText.text += (pIndex == 0 ? "Won!" : "Lost!");
					break;
				case WinningPlayer.Player1:
					errorText.text += (pIndex == 1 ? "Won!" : "Lost!");
					break;
				}

				// Can exit the match from here
				return;
			}

			// Available mana is mana minus spent mana, held at zero or above; with 3 mana and 5
			// spent the label shows 0, while the slider below uses the float values without that
			// limit.
			manaText.text = Mathf.Max(gameSimulationContext.manaManager.playerMana[commandForwarder.commandPlayerId] - gameSimulationContext.manaManager.playerSpentMana[commandForwarder.commandPlayerId], 0).ToString();
			manaSlider.value = gameSimulationContext.manaManager.GetPlayerManaFloat((int)commandForwarder.commandPlayerId) - gameSimulationContext.manaManager.GetPlayerSpentManaFloat((int)commandForwarder.commandPlayerId);

			// Temorary test command to allow us to play our test card
			if (Input.GetKeyUp(KeyCode.D))
			{
				int pIndex = commandForwarder.commandPlayerId;
				// Plays whatever card is in hand slot 0 straight through the deck dealer, not
				// through the forwarder.
				gameSimulationContext.deckDealer.CardWasPlayed(pIndex, gameSimulationContext.deckDealer.GetCardInSlot(pIndex, 0));
			}

			// Q, W, E and R map to unit slots 0 to 3; keys 1 to 3 map to hand slots 0 to 2.
			if (Input.GetKeyUp(KeyCode.Q))
			{
				UnitClicked(0);
			}
			if (Input.GetKeyUp(KeyCode.W))
			{
				UnitClicked(1);
			}
			if (Input.GetKeyUp(KeyCode.E))
			{
				UnitClicked(2);
			}
			if (Input.GetKeyUp(KeyCode.R))
			{
				UnitClicked(3);
			}

			if (Input.GetKeyUp(KeyCode.Alpha1))
			{
				CardClicked(0);
			}
			if (Input.GetKeyUp(KeyCode.Alpha2))
			{
				CardClicked(1);
			}
			if (Input.GetKeyUp(KeyCode.Alpha3))
			{
				CardClicked(2);
			}
		}
	}
}
