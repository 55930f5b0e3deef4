/*
 * Builds and updates the troop section of the deck builder. It creates one card view for each
 * troop slot in the current deck and refreshes those views in slot order. It also scrolls the
 * vertical list so that a selected card sits clear of a fixed margin, and it passes swaps to the
 * coordinator. The shared state it uses (pmc, deckContainer, deckCards, selectedCard,
 * selectionScrollTween) is inherited from the base tab class.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class DeckBuildingWarriorTabUI : DeckBuildingCardTabUI
	{
		protected override void CreateDeckCards(Deck deck, MetaRuleset metaRules, BattleRuleset battleRules)
		{
			for (int i = 0; i < deck.TroopCards.Length; ++i)
			{
				// The loop index i is the slot position, and Initialize receives it, so each view
				// knows which deck slot it stands for.
				var cardId = deck.TroopCards[i];
				var cardRule = metaRules.GetCardRule(cardId);
				var battleCard = battleRules.GetCardRule(cardId);

				var card = GameObject.Instantiate(cardPrefab);
				card.Initialize(pmc, cardRule, battleCard, i, DeckBuildingCardUI.DisplayLocation.Deck);

				card.transform.SetParent(deckContainer);
				card.transform.localScale = Vector3.one;

				deckCards.Add(card);
			}
		}

		public override void RefreshUI(bool refreshDeck)
		{
			var deck = pmc.player.Decks[pmc.player.CurrentDeck];
			if (refreshDeck)
			{
				for (int i = 0; i < deck.TroopCards.Length; ++i)
				{
					var cardId = deck.TroopCards[i];
					// This assumes child i of deckContainer is the view for slot i, which holds
					// because CreateDeckCards adds the views in slot order; fewer children than
					// slots makes GetChild throw.
					var card = deckContainer.GetChild(i).GetComponent<DeckBuildingCardUI>();
					card.RefreshUI(cardId, false);
				}
			}

			base.RefreshUI(refreshDeck);
		}

		protected override void AdjustScrollToCard()
		{
			RectTransform scroll = deckBuilderUI.verticalScroll;
			// The old scroll tween is killed first because the new one is relative, so two running
			// tweens would add their offsets together.
			if(selectionScrollTween != null)
				selectionScrollTween.Kill();

			// Based on the location of the entire screen and knowing where the list of cards is located from that
			Vector2 entryPosInScrollContents = scroll.parent.InverseTransformPoint(cardSelectionUI.transform.position);
			// A negative overlap means the entry reaches below the 190 margin; for example y 100
			// and height 150 give 100 - 150 - 190 = -240, and the tween then moves the scroll up
			// by 240.
			float entryOverlap = entryPosInScrollContents.y - cardSelectionUI.rect.height - 190f;

			if(entryOverlap < 0.0f)
            {
				selectionScrollTween = DOTween.To(() => scroll.anchoredPosition, x => scroll.anchoredPosition = x, 
					new Vector2(scroll.anchoredPosition.x, -entryOverlap), selectTweenDuration)
					.SetEase(selectCardSnapEaseCurve)
					.SetRelative(true);
				
				selectionScrollTween.Play();
			}
		}

		protected override bool TrySwapCard(int slotIndex)
		{
			pmc.SwapTroop(selectedCard, slotIndex);
			// The swap is always reported as taken.
			return true;
		}
	}
}
