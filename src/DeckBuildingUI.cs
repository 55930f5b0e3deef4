/*
 * Top-level deck builder screen that coordinates a spell tab and a troop tab sharing one vertical
 * scroll. Initialize must run first: it stores the coordinator, initialises both tabs, shows the
 * spell page and sorts by cost. Card presses go to a tab by card type, and deck-slot presses with
 * no meta rule go to the spell tab. Refreshes go to both tabs and recompute the current deck's
 * average mana. Choosing a deck switches it through the coordinator and animates the highlight and
 * flash to that deck's button, for deck indices 0, 1 and 2.
 */
using UnityEngine;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class DeckBuildingUI : MonoBehaviour
{
	private PlayerModelCoordinator pmc;

	public Canvas canvas;
	public DeckBuildingSpellTabUI spellTabUI;
	public DeckBuildingWarriorTabUI warriorTabUI;
	
	// screen position controls
	public RectTransform verticalScroll;
	public ScrollRect      scrollRect;
	public RectTransform   cardTabButton;
	public RectTransform   unitTabButton;
	public RectTransform   cardShadow;
	public RectTransform   unitShadow;
	public RectTransform   spellPage;
	public RectTransform   unitPage;
	public Material grayscaleMaterial;
	public RectTransform[] deckSelectionButton;
	public RectTransform deckSelectionHighlight;
	public float deckHighlightAnimDiration;
	public AnimationCurve deckHighlightAnimEase;
	public Image deckSelectionFlash;
	public RectTransform deskSelectionFlashContainer;

	public TextMeshProUGUI averageMana;

	/// <summary>
	/// Starts at Cost in Initialize and then cycles through ToggleSort.
	/// </summary>
	public CardSorting currentSort { get; private set; }

	public void Initialize(PlayerModelCoordinator coordinator)
	{
		pmc = coordinator;
		spellTabUI.Initialize(pmc);
		warriorTabUI.Initialize(pmc);
		ShowCardScreen();

		// Average mana is shown to one decimal place, so 3.46 appears as "3.5".
		averageMana.text = string.Format("{0:N1}", pmc.player.Decks[pmc.player.CurrentDeck].AverageMana(GameMaster.instance.BattleRuleset));
		currentSort = CardSorting.Cost;
		SortCards();
	}
	

	public void ShowCardScreen()
	{
		// Only decks 0, 1 and 2 move the highlight; any other index leaves it where it was.
		if(pmc.player.CurrentDeck == 0)
        {
			deckSelectionHighlight.anchoredPosition = deckSelectionButton[0].anchoredPosition;
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[0].anchoredPosition;
		}

		if(pmc.player.CurrentDeck == 1)
        {
			deckSelectionHighlight.anchoredPosition = deckSelectionButton[1].anchoredPosition;
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[1].anchoredPosition;
		}

		if(pmc.player.CurrentDeck == 2)
        {
			deckSelectionHighlight.anchoredPosition = deckSelectionButton[2].anchoredPosition;
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[2].anchoredPosition;
		}

		// Each SetAsFirstSibling pushes the earlier ones back. When these share a parent, the
		// order ends as unitShadow, unitTabButton, cardShadow, cardTabButton, so the card tab
		// draws above the unit tab.
		cardTabButton.SetAsFirstSibling();
		cardShadow.SetAsFirstSibling();
		unitTabButton.SetAsFirstSibling();
		unitShadow.SetAsFirstSibling();

		spellPage.gameObject.SetActive(true);
		// Switching tabs resets the shared scroll to its start.
		verticalScroll.anchoredPosition = Vector2.zero;
		unitPage.gameObject.SetActive(false);

		// Both tabs lose their selection whichever page is shown.
		warriorTabUI.DeSelectEverything();
		spellTabUI.DeSelectEverything();
	}

	public void ShowUnitScreen()
	{
		unitTabButton.SetAsFirstSibling();
		unitShadow.SetAsFirstSibling();
		cardTabButton.SetAsFirstSibling();
		cardShadow.SetAsFirstSibling();

		spellPage.gameObject.SetActive(false);
		unitPage.gameObject.SetActive(true);

		verticalScroll.anchoredPosition = Vector2.zero;
		spellTabUI.DeSelectEverything();
		warriorTabUI.DeSelectEverything();
	}

	public void OnLibraryPress(DeckBuildingCardUI card)
	{
		if (card.metaCardRule.CardType == CardType.Spell)
		{
			spellTabUI.OnLibraryPress(card);
		}
		else
		{
			warriorTabUI.OnLibraryPress(card);
		}
	}

	public void OnDeckPress(DeckBuildingCardUI card, int slotIndex)
	{
		// A card with no meta rule goes to the spell tab.
		if (card.metaCardRule == null)
		{
			spellTabUI.OnDeckPress(card, slotIndex);
		}
		else
		{
			if (card.metaCardRule.CardType == CardType.Spell)
			{
				spellTabUI.OnDeckPress(card, slotIndex);
			}
			else
			{
				warriorTabUI.OnDeckPress(card, slotIndex);
			}
		}
	}

	public void RefreshUI(bool refreshDeck)
	{
		spellTabUI.RefreshUI(refreshDeck);
		warriorTabUI.RefreshUI(refreshDeck);

		averageMana.text = string.Format("{0:N1}", pmc.player.Decks[pmc.player.CurrentDeck].AverageMana(GameMaster.instance.BattleRuleset));
	}

	public void ResetUI()
	{
		RefreshUI(true);
		ShowCardScreen();
	}

	public void FightTrainer() =>
		pmc.PlayAppropriateTrainer();
	
	public void AnimateChangeDeckIcon(int deckIndex)
    {
		Color c = deckSelectionFlash.color;
		// The flash is made opaque just before its fade plays, so it fades from full to clear over
		// 0.35 s. For an index outside 0–2 it stays transparent.
		c.a = 0;
		Color c2 = deckSelectionFlash.color;
		c2.a = 1;
		deckSelectionFlash.color = c;

		Tween tween = deckSelectionFlash.DOFade(0, 0.35f);

		if (deckIndex == 0)
        {
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[0].anchoredPosition;
			deskSelectionFlashContainer.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);

			deckSelectionFlash.color = c2;
			tween.Play();
			deckSelectionHighlight.DOAnchorPos(deckSelectionButton[0].anchoredPosition, deckHighlightAnimDiration).SetEase(deckHighlightAnimEase);
			deckSelectionHighlight.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.35f);

			// Children 1 and 2 of the chosen button get the same punch as the flash container.
			deckSelectionButton[0].GetChild(1).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);
			deckSelectionButton[0].GetChild(2).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);
		}
		if (deckIndex == 1)
		{
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[1].anchoredPosition;
			deskSelectionFlashContainer.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);

			deckSelectionFlash.color = c2;
			tween.Play();
			deckSelectionHighlight.DOAnchorPos(deckSelectionButton[1].anchoredPosition, deckHighlightAnimDiration).SetEase(deckHighlightAnimEase);
			deckSelectionHighlight.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.35f);

			deckSelectionButton[1].GetChild(1).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);
			deckSelectionButton[1].GetChild(2).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);
		}
		if (deckIndex == 2)
		{
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[2].anchoredPosition;
			deskSelectionFlashContainer.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);

			deckSelectionFlash.color = c2;
			tween.Play();
			deckSelectionHighlight.DOAnchorPos(deckSelectionButton[2].anchoredPosition, deckHighlightAnimDiration).SetEase(deckHighlightAnimEase);
			deckSelectionHighlight.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.35f);

			deckSelectionButton[2].GetChild(1).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);
			deckSelectionButton[2].GetChild(2).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f);
		}
	}


	public void SelectDeck(int deckIndex)
    {
		// The deck is switched before the icon animation runs.
		pmc.SwitchDeck(deckIndex);
		AnimateChangeDeckIcon(deckIndex);
	}

	public void AnimateDeckChange()
	{
		spellTabUI.AnimateDeckChange();
		warriorTabUI.AnimateDeckChange();
	}

	public void ToggleSort()
    {
		// Steps to the next CardSorting value, and reaching the Max marker wraps back to Cost.
		currentSort += 1;
		if(currentSort == CardSorting.Max)
        {
			currentSort = CardSorting.Cost;
		}
		
		SortCards();
	}

	private void SortCards()
    {
		// Both tabs are sorted by the same key and each animates its new order.
		spellTabUI.SortCards(currentSort);
		spellTabUI.AnimateCardSortChange();

		warriorTabUI.SortCards(currentSort);
		warriorTabUI.AnimateCardSortChange();
	}


	
}
