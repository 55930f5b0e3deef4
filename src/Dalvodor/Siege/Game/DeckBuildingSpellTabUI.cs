/*
 * Builds the spell-card half of the deck builder from the current deck's SpellCards. It creates
 * one Deck-located card UI per slot, refreshes the slots by child index, scrolls the view so the
 * selection panel is visible, and passes swaps to the coordinator. Fields such as pmc,
 * deckContainer, cardSelectionUI and selectedCard come from DeckBuildingCardTabUI.
 */
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class DeckBuildingSpellTabUI : DeckBuildingCardTabUI
    {
        //------------------------------+
        // Protected Functions          |
        //------------------------------+
        protected override void CreateDeckCards(Deck deck, MetaRuleset metaRules, BattleRuleset battleRules)
        {
            for (int i = 0; i < deck.SpellCards.Length; i++)
            {
                CardId cardId               = deck.SpellCards[i];
                MetaCardRule metaRuleForId  = metaRules.GetCardRule(cardId);
                CardRule battleRuleForId    = battleRules.GetCardRule(cardId);

                var uiFab                   = Instantiate(cardPrefab);
                // The slot index i is what a later OnDeckPress passes back.
                uiFab.Initialize(pmc, metaRuleForId, battleRuleForId, i, DeckBuildingCardUI.DisplayLocation.Deck);

                uiFab.transform.SetParent(deckContainer);
                // Scale is reset after parenting so the card keeps its prefab size inside the
                // container.
                uiFab.transform.localScale  = Vector3.one;

                deckCards.Add(uiFab);
            }
        }

        public override void RefreshUI(bool refreshDeck)
        {
            Deck player                 = pmc.player.Decks[pmc.player.CurrentDeck];

            if(refreshDeck)
            {
                // only refresh ui for deck size shifts and going after new cards
                for (int i = 0; i < player.SpellCards.Length; i++)
                {
                    CardId cardId = player.SpellCards[i];
                    // Child i of the container is assumed to be the UI for SpellCards[i].
                    var deckParent = deckContainer.GetChild(i);
                    DeckBuildingCardUI ui = deckParent.GetComponent<DeckBuildingCardUI>();
                    // Each card compares the id with its own, so unchanged slots skip the rule
                    // reload and the pop-in.
                    ui.RefreshUI(cardId);
                }
            }
            
            base.RefreshUI(refreshDeck);
        }

        protected override void AdjustScrollToCard()
        {
            var scrollAmountAvailable               = deckBuilderUI.verticalScroll;
            
            if (selectionScrollTween != null)
            {
                selectionScrollTween.Kill(false);
            }
            
            var curPos                  = scrollAmountAvailable.parent.InverseTransformPoint(cardSelectionUI.transform.position);
            // Example: a position of 100 and a height of 250 give 100 - 250 - 190 = -340, so the
            // view scrolls up by 340 relative to its position.
            var boundsBot               = curPos.y - cardSelectionUI.rect.height - 190;

            if(boundsBot < 0.0f)
            {
                selectionScrollTween = DOTween.To(()=> scrollAmountAvailable.anchoredPosition, x=> scrollAmountAvailable.anchoredPosition = x, new Vector2(0f, -boundsBot), selectTweenDuration)
                    .SetRelative()
                    .SetEase(selectCardSnapEaseCurve);
                selectionScrollTween.Play();
            }
        }

        /// <summary>
        /// Always reports success once the coordinator has been told to swap.
        /// </summary>
        protected override bool TrySwapCard(int slotIndex)
        {
            pmc.SwapCardForCard(selectedCard, slotIndex);
            return true;
        }

        public override void DeactivateCardSelectionUI()
        {
            cardSelectionUI.gameObject.SetActive(false);

            // need to reset up padding for the grid
            GridLayoutGroup contentParent = cardSelectionUI.parent.GetComponent<GridLayoutGroup>();
            // Restores the grid's bottom padding to 25 after the selection panel closes.
            contentParent.padding.bottom = 25;
        }
    }
}
