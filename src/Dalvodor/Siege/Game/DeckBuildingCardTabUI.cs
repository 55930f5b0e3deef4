/*
 * Builds and runs one card-type tab of the deck builder. It creates a UI card for each card id
 * from 0 to 69 whose meta rule exists, passes the type check and matches tabCardType. It moves
 * those cards between the library, not-found and coming-soon lists, and each list has its own
 * parent container. Deck slot creation and the actual swap are left to subclasses through
 * CreateDeckCards and TrySwapCard. A library tap selects a card, and the use button enters a
 * placing mode; selectedCard and usePressed then decide whether a deck tap opens card info or
 * tries a swap, which on success flies one shared tween copy of the card into the slot. Update
 * rechecks coming-soon cards once a minute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    public class DeckBuildingCardTabUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Initialize; every method that reads the player's deck, progress or cards goes
        /// through it, so Initialize must run before them.
        /// </summary>
        protected PlayerModelCoordinator pmc;
        /// <summary>
        /// Deck slot cards, filled only by CreateDeckCards in a subclass; StartCardMoveTween
        /// indexes it by slot, and the glow and deck-animation methods iterate it.
        /// </summary>
        protected List<DeckBuildingCardUI> deckCards = new List<DeckBuildingCardUI>();
        /// <summary>
        /// Owned or found cards parented under LibraryContainer; cards already in the deck stay in
        /// this list but are deactivated.
        /// </summary>
        protected List<DeckBuildingCardUI> libraryCards = new List<DeckBuildingCardUI>();
        /// <summary>
        /// Scratch list rebuilt by AnimateCardSortChange with only the active library cards, in
        /// sibling order.
        /// </summary>
        protected List<DeckBuildingCardUI> visibleLibraryCards = new List<DeckBuildingCardUI>();
        /// <summary>
        /// Unowned cards that are not coming soon, parented under notFoundContainer.
        /// </summary>
        protected List<DeckBuildingCardUI> notFoundCards = new List<DeckBuildingCardUI>();
        /// <summary>
        /// Cards not yet owned whose release is still upcoming, parented under comingSoonContainer.
        /// </summary>
        protected List<DeckBuildingCardUI> comingSoonCards = new List<DeckBuildingCardUI>();

        public RectTransform deckContainer;
        public RectTransform LibraryContainer;
        public RectTransform notFoundContainer;
        public RectTransform comingSoonContainer;
        /// <summary>
        /// Each header is shown only while its list is non-empty; every Move method resets both.
        /// </summary>
        public GameObject notFoundLabel;
        public GameObject comingSoonLabel;

        public CardType tabCardType;
        public DeckBuildingCardUI cardPrefab;
        public TextMeshProUGUI cardCountText;

        public RectTransform cardSelectionUI;
        public RectTransform cardSelectionGlow;
        public RectTransform cardSelectionUIUpgrade;
        public RectTransform cardSelectionUIUpgradeGlow;
        public RectTransform cardSelectionUIInfo;
        public RectTransform cardSelectionUIUse;

        public RectTransform cardTweenVisualParent;
        /// <summary>
        /// A single shared copy of the card prefab, used only as the flying visual for a swap;
        /// CreateCardTweenVisual makes it once.
        /// </summary>
        protected DeckBuildingCardUI cardTweenVisual;

        public float selectAwakeTweenDuration = 0.3F;
        /// <summary>
        /// Kept so a new selection can kill the previous pop-in animation before starting another.
        /// </summary>
        protected Sequence selectButtonAwake;
        protected Ease selectAwakeTweenEase = Ease.InOutQuad;
        protected Ease selectionTweenEase = Ease.Linear;
        public AnimationCurve useCardDeckSnapEaseCurve;
        public float selectTweenDuration = 0.5F;
        public AnimationCurve selectCardSnapEaseCurve;

        public float deckIntroOffset;
        public float deckIntroMoveDuration;
        public AnimationCurve deckIntroMoveEase;
        public float deckStartX;
        public float deckStartY;
        /// <summary>
        /// False while AnimateDeckChange's sequence runs and true once it completes; other code can
        /// poll it to know whether the deck intro is finished.
        /// </summary>
        public bool deckIntroMoveSequence;
        protected Sequence changeDeckCardAnimation;
        protected Sequence changeCardSortAnimation;

        /// <summary>
        /// Shared by both whole-page scroll methods, so starting one stops the other.
        /// </summary>
        protected Tweener selectionPromptTween;
        /// <summary>
        /// Target y for the scroll container when use is pressed, set in the inspector.
        /// </summary>
        public float selectionPositionY;
        /// <summary>
        /// Separate from selectionPromptTween so the small scroll that reveals a selection panel
        /// has its own handle.
        /// </summary>
        protected Tweener selectionScrollTween;

        public DeckBuildingCardUI infoCard;

        public DeckBuildingUI deckBuilderUI;
        public Image[] rarityColorSwatches;
        public TextMeshProUGUI sortingButtonText;

        /// <summary>
        /// CardId.None means nothing is selected; DeselectLibraryCards and a second tap on the same
        /// card reset it to None.
        /// </summary>
        public CardId selectedCard { get; set; }
        /// <summary>
        /// True between a use-button press and the next deck tap or DeSelectEverything; with it
        /// set, a deck tap tries a swap even when selectedCard is None.
        /// </summary>
        public bool usePressed { get; set; }

        /// <summary>
        /// Must run before any other method, since it sets pmc and builds every card list. The loop
        /// colours at most five swatches; it skips missing or null swatch slots but reads
        /// cardRarityColor by the same index.
        /// </summary>
        public virtual void Initialize(PlayerModelCoordinator coordinator)
        {
            pmc = coordinator;
            selectedCard = CardId.None;
            CreateCards();
            for (int i = 0; i < 5; ++i)
            {
                if (i < rarityColorSwatches.Length && rarityColorSwatches[i] != null)
                {
                    rarityColorSwatches[i].color = SpriteManager.instance.cardRarityColor[i];
                }
            }
        }

        // Creates all card objects and their card tween visuals
        public virtual void CreateCards()
        {
            // cardTypeCount counts every card of this tab's type; cardFoundCount counts only the
            // owned ones. Both feed the "found / total" label at the end.
            int cardTypeCount = 0;
            int cardFoundCount = 0;
            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            BattleRuleset b_rules = GameMaster.instance.BattleRuleset;
            // The current deck decides which library cards start hidden.
            Deck deck = pmc.player.Decks[pmc.player.CurrentDeck];
            // Card ids are walked as the integers 0 to 69 cast to CardId; an id with no meta rule
            // or an invalid type is skipped.
            for (int i = 0; i < 70; ++i)
            {
                CardId cardId = (CardId)i;
                MetaCardRule rule = rules.GetCardRule(cardId);
                CardRule b_rule = b_rules.GetCardRule(cardId);
                if (rule != null && Siege.SharedDataDefinitions.SharedConstants.CardTypeValid(rule.CardId))
                {
                    if (rule.CardType == tabCardType)
                    {
                        cardTypeCount++;
                        DeckBuildingCardUI card = Instantiate(cardPrefab);
                        // Every card starts as a library card with slot index -1; the checks below
                        // may move it to another container right away.
                        card.Initialize(pmc, rule, b_rule, -1, DeckBuildingCardUI.DisplayLocation.Library);
                        card.transform.SetParent(LibraryContainer);
                        card.transform.localScale = Vector3.one;
                        // The object name must stay equal to the card id string, because both
                        // sorting methods find cards with Transform.Find on that name.
                        card.name = cardId.ToString();
                        libraryCards.Add(card);

                        // A card already in the deck stays in libraryCards but is hidden, so the
                        // library only shows cards that could be added.
                        if (deck.ContainsCard(cardId, rule.CardType))
                        {
                            card.gameObject.SetActive(false);
                        }
                        // An unowned card leaves the library: it goes to coming soon while its
                        // release is still upcoming at the current client UTC time, and to not
                        // found otherwise.
                        if (!pmc.player.PlayerProgress.HasCard(cardId))
                        {
                            if (SharedConstants.CardComingSoon(cardId, rule, GameMaster.instance.ClientTimeUTC()))
                            {
                                MoveToComingSoon(card);
                            }
                            else
                            {
                                MoveToUnfound(card);
                            }
                        }
                        else
                        {
                            cardFoundCount++;
                        }
                    }
                }
            }
            // Runs after the library pass so subclasses see fully built lists; the shared tween
            // visual is created afterwards. With 12 cards of this type and 9 owned, the label
            // reads "9 / 12".
            CreateDeckCards(deck, rules, b_rules);
            CreateCardTweenVisual();
            cardCountText.text = cardFoundCount + " / " + cardTypeCount;
        }

        // Create the deck cards in a type specific manner
        protected virtual void CreateDeckCards(Deck deck, MetaRuleset metaRules, BattleRuleset rules)
        {
        }

        /// <summary>
        /// Closes any open selection panel first, because reordering moves cards out from under it.
        /// Any value other than Rarity or Tier, Cost included, gets the mana label.
        /// </summary>
        public void SortCards(CardSorting sorting)
        {
            DeactivateCardSelectionUI();

            switch (sorting)
            {
                case CardSorting.Cost: sortingButtonText.text = ScriptLocalization.Get("SortByMana"); break;
                case CardSorting.Rarity: sortingButtonText.text = ScriptLocalization.Get("SortByRarity"); break;
                case CardSorting.Tier: sortingButtonText.text = ScriptLocalization.Get("SortByTier"); break;
                default: sortingButtonText.text = ScriptLocalization.Get("SortByMana"); break;
            }

            // Library and not-found cards use the chosen key. Coming-soon cards always keep
            // release order, whatever key is chosen.
            SortCardCollection(sorting, libraryCards);
            SortCardCollection(sorting, notFoundCards);
            SortComingSoonCardCollection(comingSoonCards);
        }

        /// <summary>
        /// Reorders the cards' transforms, not cardList itself. The parent is taken from the first
        /// card, so an empty list returns early, and every card in the list is assumed to share
        /// that parent.
        /// </summary>
        protected void SortCardCollection(CardSorting sorting, List<DeckBuildingCardUI> cardList)
        {
            if (cardList.Count == 0)
            {
                return;
            }

            Transform cardParent = cardList[0].transform.parent;
            List<CardRulePair> drPairList = new List<CardRulePair>();

            foreach (DeckBuildingCardUI dbc in cardList)
            {
                drPairList.Add(new CardRulePair
                {
                    metaRule = GameMaster.instance.MetaRuleset.GetCardRule(dbc.cardId),
                    rule = GameMaster.instance.BattleRuleset.GetCardRule(dbc.cardId),
                });
            }

            switch (sorting)
            {
                // Cost compares the battle rule's mana cost and Tier the meta rule's available
                // tier. List.Sort is not stable, so cards with equal keys may come out in any
                // order.
                case CardSorting.Cost: drPairList.Sort((a, b) => a.rule.ManaCost.CompareTo(b.rule.ManaCost)); break;
                case CardSorting.Tier: drPairList.Sort((a, b) => a.metaRule.AvailableTier.CompareTo(b.metaRule.AvailableTier)); break;
                default:
                    // Titan is ordered by hand: it goes after any rarity whose value is Heroic
                    // or lower and before any rarity whose value is MAX or higher. Every
                    // other pair is ordered by its enum value, and equal rarities return 0.
                    drPairList.Sort(delegate (CardRulePair a, CardRulePair b)
                    {
                        if (a.metaRule.Rarity == b.metaRule.Rarity)
                        {
                            return 0;
                        }
                        // When Titan meets a rarity valued above Heroic but below MAX, neither
                        // inner check returns, and the pair falls through to the plain numeric
                        // comparison below.
                        if (a.metaRule.Rarity == Rarity.Titan)
                        {
                            if ((int)b.metaRule.Rarity <= (int)Rarity.Heroic) { return 1; }
                            if ((int)b.metaRule.Rarity >= (int)Rarity.MAX) { return -1; }
                        }
                        if (b.metaRule.Rarity == Rarity.Titan)
                        {
                            if ((int)a.metaRule.Rarity <= (int)Rarity.Heroic) { return -1; }
                            if ((int)a.metaRule.Rarity >= (int)Rarity.MAX) { return 1; }
                        }
                        if ((int)a.metaRule.Rarity > (int)b.metaRule.Rarity) { return 1; }
                        if ((int)a.metaRule.Rarity < (int)b.metaRule.Rarity) { return -1; }
                        return 0;
                    });
                    break;
            }

            // Calling SetAsLastSibling on each card in sorted order leaves the children in sorted
            // order. With sorted ids A, B, C, A moves to the end, then B after it, then C last.
            for (int i = 0; i < drPairList.Count; i++)
            {
                // Find looks only at direct children of cardParent by name, which relies on the
                // names set in CreateCards.
                Transform card = cardParent.Find(drPairList[i].metaRule.CardId.ToString());
                card.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// cardList only supplies the parent transform; the order comes from the upcoming-card list
        /// for this tab type, walked front to back.
        /// </summary>
        protected void SortComingSoonCardCollection(List<DeckBuildingCardUI> cardList)
        {
            if (cardList.Count == 0)
            {
                return;
            }

            Transform cardParent = cardList[0].transform.parent;
            List<CardRulePair> drPairList = new List<CardRulePair>();
            foreach (CardId cardId in Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC(), tabCardType))
            {
                drPairList.Add(new CardRulePair
                {
                    metaRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId),
                    rule = GameMaster.instance.BattleRuleset.GetCardRule(cardId),
                });
            }

            for (int i = 0; i < drPairList.Count; i++)
            {
                Transform card = cardParent.Find(drPairList[i].metaRule.CardId.ToString());
                // An upcoming id can have no matching child here, for example when its card is not
                // in this container, so a missing result is skipped.
                if (card != null)
                {
                    card.transform.SetAsLastSibling();
                }
            }
        }

        /// <summary>
        /// Makes the shared flying copy only once. Removing the layout, button, click and animator
        /// components leaves an object that only draws the card. It stays hidden until
        /// PlayMoveTween runs.
        /// </summary>
        protected virtual void CreateCardTweenVisual()
        {
            if (cardTweenVisual != null)
            {
                return;
            }
            cardTweenVisual = Instantiate(cardPrefab);
            cardTweenVisual.transform.SetParent(cardTweenVisualParent);
            cardTweenVisual.transform.localScale = Vector3.one;
            Destroy(cardTweenVisual.GetComponent<LayoutElement>());
            Destroy(cardTweenVisual.GetComponent<ButtonLimiter>());
            Destroy(cardTweenVisual.GetComponent<Button>());
            Destroy(cardTweenVisual.GetComponent<CanvasGroup>());
            Destroy(cardTweenVisual.GetComponent<PlayOnClick>());
            Destroy(cardTweenVisual.GetComponent<Animator>());
            cardTweenVisual.HideIfNotMoving();
        }

        /// <summary>
        /// Callers pass cards taken from the not-found or coming-soon lists; the card is not
        /// checked against libraryCards, so passing a library card would add it twice.
        /// </summary>
        private void MoveToFound(DeckBuildingCardUI card)
        {
            if (notFoundCards.Contains(card))
            {
                notFoundCards.Remove(card);
            }

            if (comingSoonCards.Contains(card))
            {
                comingSoonCards.Remove(card);
            }

            card.displayLocation = DeckBuildingCardUI.DisplayLocation.Library;
            card.transform.SetParent(LibraryContainer);
            card.transform.localScale = Vector3.one;
            libraryCards.Add(card);
            card.MarkCardFound();

            // The headers are updated here because this move may have emptied one of the other
            // lists.
            notFoundLabel.SetActive(notFoundCards.Count > 0);
            comingSoonLabel.SetActive(comingSoonCards.Count > 0);
        }

        /// <summary>
        /// Used for cards that are not owned and not, or no longer, coming soon; it resets the
        /// card's display location, parent, list and marking together.
        /// </summary>
        private void MoveToUnfound(DeckBuildingCardUI card)
        {
            if (libraryCards.Contains(card))
            {
                libraryCards.Remove(card);
            }

            if (comingSoonCards.Contains(card))
            {
                comingSoonCards.Remove(card);
            }

            card.displayLocation = DeckBuildingCardUI.DisplayLocation.Unfound;
            card.transform.SetParent(notFoundContainer);
            card.transform.localScale = Vector3.one;
            notFoundCards.Add(card);
            card.MarkCardUnfound();

            notFoundLabel.SetActive(notFoundCards.Count > 0);
            comingSoonLabel.SetActive(comingSoonCards.Count > 0);
        }

        /// <summary>
        /// Only CreateCards calls this, with a card that is still in libraryCards.
        /// </summary>
        private void MoveToComingSoon(DeckBuildingCardUI card)
        {
            if (libraryCards.Contains(card))
            {
                libraryCards.Remove(card);
            }

            if (comingSoonCards.Contains(card))
            {
                comingSoonCards.Remove(card);
            }

            card.displayLocation = DeckBuildingCardUI.DisplayLocation.ComingSoon;
            card.transform.SetParent(comingSoonContainer);
            card.transform.localScale = Vector3.one;
            comingSoonCards.Add(card);
            card.MarkCardComingSoon();

            notFoundLabel.SetActive(notFoundCards.Count > 0);
            comingSoonLabel.SetActive(comingSoonCards.Count > 0);
        }

        /// <summary>
        /// Clears any selection or placing mode first. It also reactivates not-found cards that
        /// UseButtonPressCard may have hidden.
        /// </summary>
        public virtual void RefreshUI(bool refreshDeck)
        {
            cardTweenVisual.HideIfNotMoving();
            DeSelectEverything();

            // Moves are collected first and applied after the loops, because the Move methods
            // remove cards from the very lists these index loops walk.
            List<DeckBuildingCardUI> moveToMyLibraryCards = new List<DeckBuildingCardUI>();
            List<DeckBuildingCardUI> moveToUnknownCards = new List<DeckBuildingCardUI>();
            Deck deck = pmc.player.Decks[pmc.player.CurrentDeck];
            for (int i = 0; i < notFoundCards.Count; ++i)
            {
                DeckBuildingCardUI card = notFoundCards[i];
                card.gameObject.SetActive(true);

                if (pmc.player.PlayerProgress.HasCard(card.cardId))
                {
                    moveToMyLibraryCards.Add(card);
                }
            }
            // A coming-soon card stays put while still upcoming; once its time has passed it goes
            // to the library if owned, or to not found if not.
            for (int i = 0; i < comingSoonCards.Count; ++i)
            {
                DeckBuildingCardUI card = comingSoonCards[i];
                MetaCardRule rule = GameMaster.instance.MetaRuleset.GetCardRule(card.cardId);
                if (!SharedConstants.CardComingSoon(card.cardId, rule, GameMaster.instance.ClientTimeUTC()))
                {
                    if (pmc.player.PlayerProgress.HasCard(card.cardId))
                    {
                        moveToMyLibraryCards.Add(card);
                    }
                    else
                    {
                        moveToUnknownCards.Add(card);
                    }
                }
            }
            for (int i = 0; i < moveToMyLibraryCards.Count; ++i)
            {
                DeckBuildingCardUI card = moveToMyLibraryCards[i];
                MoveToFound(card);
            }
            for (int i = 0; i < moveToUnknownCards.Count; ++i)
            {
                DeckBuildingCardUI card = moveToUnknownCards[i];
                MoveToUnfound(card);
            }
            // After the moves, a library card is shown only if it is owned and not in the current
            // deck. This covers cards just added to or removed from the deck.
            for (int i = 0; i < libraryCards.Count; ++i)
            {
                DeckBuildingCardUI card = libraryCards[i];
                if (pmc.player.PlayerProgress.HasCard(card.cardId) && !deck.ContainsCard(card.cardId, tabCardType))
                {
                    card.gameObject.SetActive(true);
                    card.RefreshUI(card.cardId, false);
                    card.ShowCard();
                }
                else
                {
                    card.gameObject.SetActive(false);
                }
            }
            notFoundLabel.SetActive(notFoundCards.Count > 0);
            comingSoonLabel.SetActive(comingSoonCards.Count > 0);
        }

        /// <summary>
        /// Killing with false stops the old sequence without completing it, so its OnComplete never
        /// sets the flag back to true. Only the new sequence sets it, when it finishes.
        /// </summary>
        public void AnimateDeckChange()
        {
            deckIntroMoveSequence = false;
            if (changeDeckCardAnimation != null)
            {
                changeDeckCardAnimation.Kill(false);
                changeDeckCardAnimation = null;
            }

            changeDeckCardAnimation = DOTween.Sequence().OnComplete(delegate
            {
                deckIntroMoveSequence = true;
            });

            AnimateCardChange(deckCards, changeDeckCardAnimation);
        }

        /// <summary>
        /// Rebuilds the visible list in on-screen order and plays the staggered reveal on it. It is
        /// meant to follow SortCards, whose sibling changes it reads back.
        /// </summary>
        public void AnimateCardSortChange()
        {
            if (changeCardSortAnimation != null)
            {
                changeCardSortAnimation.Kill(false);
                changeCardSortAnimation = null;
            }

            changeCardSortAnimation = DOTween.Sequence();
            visibleLibraryCards.Clear();
            // After SortCardCollection, libraryCards is still in creation order; sorting it by
            // sibling index makes list index match visual order, so the stagger runs along the
            // grid.
            libraryCards.Sort(delegate (DeckBuildingCardUI a, DeckBuildingCardUI b)
            {
                return a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex());
            });
            for (int i = 0; i < libraryCards.Count; ++i)
            {
                // Hidden cards are skipped, so they take no time slot and the gaps between visible
                // cards stay even.
                if (libraryCards[i].gameObject.activeSelf)
                {
                    visibleLibraryCards.Add(libraryCards[i]);
                }
            }
            AnimateCardChange(visibleLibraryCards, changeCardSortAnimation);
        }

        /// <summary>
        /// Adds tweens to the given sequence; the caller owns it and started it empty. Each card
        /// needs a CanvasGroup and a contentRoot, and is reset to invisible, offset to (deckStartX,
        /// deckStartY) and scaled to 1.1 before tweening back.
        /// </summary>
        public void AnimateCardChange(List<DeckBuildingCardUI> cardList, Sequence animationSequence)
        {
            for (int i = 0; i < cardList.Count; ++i)
            {
                CanvasGroup cg = cardList[i].GetComponent<CanvasGroup>();

                cg.alpha = 0.0F;
                cardList[i].contentRoot.anchoredPosition = new Vector2(deckStartX, deckStartY);
                cardList[i].contentRoot.localScale = Vector3.one * 1.1F;

                Tweener fadeTween = cg.DOFade(1F, 0.1F);
                Tweener scaleTween = cardList[i].contentRoot.DOScale(Vector3.one, 0.2F);
                Tweener cardMoveTween = cardList[i].contentRoot.DOAnchorPos(Vector2.zero, deckIntroMoveDuration).SetEase(deckIntroMoveEase);

                // Cards are staggered in groups of four consecutive indices. Integer division i /
                // 4 adds 0.05 s per group, and i % 4 adds 2 * deckIntroOffset per position within
                // a group. With deckIntroOffset 0.05, card 0 starts at 0.15 s, card 3 at 0.45 s
                // and card 5 at 0.1 + 0.2 = 0.3 s.
                float pairTimeOffset = 0.15F + (i / 4) * 0.05F;
                float finalOffset = ((i % 4) * 2 * (deckIntroOffset)) + pairTimeOffset;

                animationSequence.Insert(finalOffset, fadeTween);
                animationSequence.Insert(finalOffset, cardMoveTween);
                animationSequence.Insert(finalOffset, scaleTween);
            }
        }

        /// <summary>
        /// Tapping the selected card again clears the selection. The previous id is saved first
        /// because DeselectLibraryCards resets selectedCard to None.
        /// </summary>
        public void SetSelectedCard(DeckBuildingCardUI card)
        {
            CardId previousSelectedCard = selectedCard;
            DeselectLibraryCards();
            DeactivateCardSelectionUI();

            RectTransform buttonRect = card.GetComponent<RectTransform>();
            // The panel is placed one card height below the card's anchored position.
            // ActivateSelectionUI lowers it 40 more, so a card at (100, -300) that is 200 tall
            // puts the panel at (100, -540).
            Vector2 pos = buttonRect.anchoredPosition - new Vector2(0, card.GetComponent<RectTransform>().rect.height);

            if (card.cardId != previousSelectedCard)
            {
                selectedCard = card.cardId;
                ActivateSelectionUI(pos, card);
                AdjustScrollToCard();
            }
            else
            {
                selectedCard = CardId.None;
            }
        }

        /// <summary>
        /// Hides every library card except cardToIgnore. With the default None, all of them are
        /// hidden.
        /// </summary>
        private void DisableLibraryCardButtons(CardId cardToIgnore = CardId.None)
        {
            for (int i = 0; i < libraryCards.Count; ++i)
            {
                DeckBuildingCardUI card = libraryCards[i];

                if (card.cardId != cardToIgnore)
                {
                    card.gameObject.SetActive(false);
                }
            }
        }

        private void DisableNotFoundCardButtons()
        {
            notFoundLabel.SetActive(false);

            for (int i = 0; i < notFoundCards.Count; ++i)
            {
                DeckBuildingCardUI card = notFoundCards[i];
                card.gameObject.SetActive(false);
            }
        }

        private void DisableComingSoonCardButtons()
        {
            comingSoonLabel.SetActive(false);

            for (int i = 0; i < comingSoonCards.Count; ++i)
            {
                DeckBuildingCardUI card = comingSoonCards[i];
                card.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// This overload selects cardId first; the one without arguments uses whatever selectedCard
        /// already holds.
        /// </summary>
        public void OnUseButtonPress(CardId cardId)
        {
            this.selectedCard = cardId;
            DeactivateCardSelectionUI();
            usePressed = true;
            UseButtonPressCard();
        }
        public void OnUseButtonPress()
        {
            DeactivateCardSelectionUI();
            usePressed = true;
            UseButtonPressCard();
        }
        /// <summary>
        /// Enters placing mode: every card but the selected one is hidden, the deck slots glow, and
        /// the page scrolls to selectionPositionY. The next deck tap goes to OnDeckPress, and
        /// RefreshUI or DeSelectEverything leaves the mode.
        /// </summary>
        public void UseButtonPressCard()
        {
            DisableLibraryCardButtons(this.selectedCard);
            DisableNotFoundCardButtons();
            DisableComingSoonCardButtons();
            GlowDeckSlots();
            AnimateScrollToSelectionPosition();
            DeactivateCardSelectionUI();
        }

        public void OnSelectionInfoButtonPress()
        {
            OpenCardInfoWithId(selectedCard);
        }

        /// <summary>
        /// Builds a display-only PublicCard with just the id and the player's level for that card,
        /// and passes it to the main menu info panel.
        /// </summary>
        public void OpenCardInfoWithId(CardId cardId)
        {
            Card card = pmc.player.GetCardById(cardId, false);
            PublicCard localDisplayCard = new PublicCard();
            localDisplayCard.CardId = cardId;
            localDisplayCard.Level = card.Level;

            pmc.mainMenu.infoPanel.InitializeCardUI(localDisplayCard, showProg: true);
        }

        /// <summary>
        /// Lowers the given position by 40 more. The card is shrunk to 0.8 and tweened back to 1
        /// while the panel scales and fades in from nothing. Owners who can upgrade see the upgrade
        /// button and its glow; everyone else sees the info button.
        /// </summary>
        public void ActivateSelectionUI(Vector2 position, DeckBuildingCardUI cardUI)
        {
            position -= new Vector2(0, 40);
            cardUI.GetComponent<RectTransform>().localScale = new Vector3(0.8F, 0.8F, 0.8F);
            bool canUpgrade = pmc.player.GetCardById(cardUI.cardId, false).CanUpgrade(GameMaster.instance.MetaRuleset);
            cardSelectionUIUpgrade.gameObject.SetActive(canUpgrade);
            cardSelectionUIUpgradeGlow.gameObject.SetActive(canUpgrade);
            cardSelectionUIInfo.gameObject.SetActive(!canUpgrade);

            infoCard.Initialize(pmc, cardUI.metaCardRule, cardUI.battleCardRule, cardUI.slotIndex, DeckBuildingCardUI.DisplayLocation.Library);
            CanvasGroup group = cardSelectionUI.GetComponent<CanvasGroup>();
            group.alpha = 0.0F;
            cardSelectionUI.anchoredPosition = position;
            cardSelectionUI.localScale = Vector3.zero;

            // A quick re-selection kills the running pop-in, so two sequences never fight over the
            // same panel scale and alpha.
            if (selectButtonAwake != null)
            {
                selectButtonAwake.Kill();
            }

            selectButtonAwake = DOTween.Sequence();
            Tweener scaleNew = cardSelectionUI.DOScale(1, selectAwakeTweenDuration).SetEase(selectAwakeTweenEase);
            Tweener scaleOld = cardUI.GetComponent<RectTransform>().DOScale(1, selectAwakeTweenDuration).SetEase(selectAwakeTweenEase);
            Tweener fade = group.DOFade(1, selectAwakeTweenDuration).SetEase(selectAwakeTweenEase);

            // Join puts all three tweens in the same time slot of the sequence, so they run in
            // parallel over selectAwakeTweenDuration.
            selectButtonAwake.Join(scaleNew);
            selectButtonAwake.Join(scaleOld);
            selectButtonAwake.Join(fade);
            selectButtonAwake.Play();

            cardSelectionUI.gameObject.SetActive(true);
            cardSelectionUI.SetAsLastSibling();
            // The grid's bottom padding grows from 65 to 250 to make room for the open panel;
            // DeactivateCardSelectionUI restores 65, so the two values must change together.
            cardSelectionUI.parent.GetComponent<GridLayoutGroup>().padding.bottom = 250;
        }

        public void DeselectLibraryCards()
        {
            foreach (DeckBuildingCardUI card in libraryCards)
            {
                card.HideSelectionGlow();
            }
            selectedCard = CardId.None;
        }

        public void GlowDeckSlots()
        {
            foreach (DeckBuildingCardUI card in deckCards)
            {
                card.DisplaySelectionGlow();
            }
        }

        public void UnglowDeckSlots()
        {
            foreach (DeckBuildingCardUI card in deckCards)
            {
                card.HideSelectionGlow();
            }
        }

        /// <summary>
        /// Also called when nothing is open, so it must tolerate an already hidden panel; it always
        /// resets the grid padding to 65.
        /// </summary>
        public virtual void DeactivateCardSelectionUI()
        {
            cardSelectionUI.gameObject.SetActive(false);
            cardSelectionUI.parent.GetComponent<GridLayoutGroup>().padding.bottom = 65;
        }

        //Scroll deck builder UI
        public void AnimateScrollToSelectionPosition()
        {
            // Tweens the scroll content's anchored y to selectionPositionY and keeps its x. A
            // running tween on the shared handle is killed first so two scrolls don't fight.
            RectTransform scroll = deckBuilderUI.verticalScroll;
            if (selectionPromptTween != null) { selectionPromptTween.Kill(); }
            selectionPromptTween = DOTween.To(() => scroll.anchoredPosition, x => scroll.anchoredPosition = x, new Vector2(scroll.anchoredPosition.x, selectionPositionY), selectTweenDuration).SetEase(useCardDeckSnapEaseCurve);
            selectionPromptTween.Play();
        }

        public void AnimateScrollToTop()
        {
            RectTransform scroll = deckBuilderUI.verticalScroll;
            if (selectionPromptTween != null) { selectionPromptTween.Kill(); }
            selectionPromptTween = DOTween.To(() => scroll.anchoredPosition, x => scroll.anchoredPosition = x, new Vector2(scroll.anchoredPosition.x, 0), selectTweenDuration).SetEase(useCardDeckSnapEaseCurve);
            selectionPromptTween.Play();
        }

        /// <summary>
        /// Measures the panel in the scroll's parent space: its y minus its height minus a 190
        /// margin. A negative result means the panel sits too low, and SetRelative scrolls by
        /// exactly that shortfall. For y 100 and height 250 the result is -340, so the content
        /// moves up 340.
        /// </summary>
        protected virtual void AdjustScrollToCard()
        {
            RectTransform scroll = deckBuilderUI.verticalScroll;
            if (selectionScrollTween != null) { selectionScrollTween.Kill(); }

            float selectionTop = scroll.parent.InverseTransformPoint(cardSelectionUI.transform.position).y - cardSelectionUI.rect.height - 190F;
            if (selectionTop < 0)
            {
                selectionScrollTween = DOTween.To(() => scroll.anchoredPosition, x => scroll.anchoredPosition = x, new Vector2(0, -selectionTop), selectTweenDuration).SetEase(useCardDeckSnapEaseCurve).SetRelative();
                selectionScrollTween.Play();
            }
        }

        /// <summary>
        /// Same measurement as AdjustScrollToCard, but it brings the coming-soon container into
        /// view.
        /// </summary>
        public virtual void AdjustScrollToComingSoon()
        {
            RectTransform scroll = deckBuilderUI.verticalScroll;
            if (selectionScrollTween != null) { selectionScrollTween.Kill(); }

            float selectionTop = scroll.parent.InverseTransformPoint(comingSoonContainer.transform.position).y - comingSoonContainer.rect.height - 190F;
            if (selectionTop < 0)
            {
                selectionScrollTween = DOTween.To(() => scroll.anchoredPosition, x => scroll.anchoredPosition = x, new Vector2(0, -selectionTop), selectTweenDuration).SetEase(useCardDeckSnapEaseCurve).SetRelative();
                selectionScrollTween.Play();
            }
        }

        /// <summary>
        /// Resets everything about selection: placing mode, the selected card, the panel and the
        /// slot glows.
        /// </summary>
        public void DeSelectEverything()
        {
            usePressed = false;
            DeselectLibraryCards();
            DeactivateCardSelectionUI();
            UnglowDeckSlots();
        }

        /// <summary>
        /// Ends placing mode and flies the shared visual to the slot's world position. slotIndex
        /// must be a valid index into deckCards.
        /// </summary>
        public void StartCardMoveTween(MetaCardRule rule, int slotIndex, DeckBuildingCardUI targetCard)
        {
            usePressed = false;

            cardTweenVisual.PlayMoveTween(rule, deckCards[slotIndex].transform.position, pmc, targetCard);
        }

        public void OnLibraryPress(DeckBuildingCardUI card)
        {
            SetSelectedCard(card);
        }

        /// <summary>
        /// With no selection and no placing mode, a deck tap only opens card info; otherwise it
        /// asks the subclass to swap. The base TrySwapCard always fails.
        /// </summary>
        public void OnDeckPress(DeckBuildingCardUI card, int slotIndex)
        {
            CardId cardId = card.cardId;

            UnglowDeckSlots();
            DeactivateCardSelectionUI();
            bool buttonPressResult = false;
            if (selectedCard == CardId.None && !usePressed)
            {
                OpenCardInfoWithId(cardId);
            }
            else
            {
                buttonPressResult = TrySwapCard(slotIndex);
            }
            // On success the slot shows the selected card, the library copy is hidden, and the
            // flying visual covers the change. On failure the library selection is cleared.
            if (buttonPressResult)
            {
                card.HideCard();
                card.RefreshUI(this.selectedCard, false);
                DeckBuildingCardUI libraryCard = GetLibraryCard(this.selectedCard);
                if (libraryCard != null)
                {
                    libraryCard.HideCard();
                }
                StartCardMoveTween(card.metaCardRule, slotIndex, card);
            }
            else
            {
                DeselectLibraryCards();
            }
        }

        //Return a Library Card with the given ID
        public DeckBuildingCardUI GetLibraryCard(CardId cardId)
        {
            foreach (DeckBuildingCardUI card in libraryCards)
            {
                if (card.cardId == cardId)
                {
                    return card;
                }
            }
            return null;
        }

        protected virtual bool TrySwapCard(int slotIndex) { return false; }

        //Return a Deck Card with the given ID
        public DeckBuildingCardUI GetDeckCard(CardId cardId)
        {
            foreach (DeckBuildingCardUI card in deckCards)
            {
                if (card.cardId == cardId)
                {
                    return card;
                }
            }
            return null;
        }

        //Return a Not Found Card with the given ID
        public DeckBuildingCardUI GetNotFoundCard(CardId cardId)
        {
            foreach (DeckBuildingCardUI card in notFoundCards)
            {
                if (card.cardId == cardId)
                {
                    return card;
                }
            }
            return null;
        }

        #region Coming Soon Update

        /// <summary>
        /// Starts at 0, so the first check runs on the first frame after the clock passes zero.
        /// </summary>
        private float nextComingSoonUpdate;

        private void Update()
        {
            if (Time.time > nextComingSoonUpdate)
            {
                // Checks run once a minute by default; a card's DoComingSoonUpdate can shorten the
                // next wait to one second.
                nextComingSoonUpdate = Time.time + 60.0F;

                List<DeckBuildingCardUI> moveToFound = new List<DeckBuildingCardUI>();
                List<DeckBuildingCardUI> moveToUnknownCards = new List<DeckBuildingCardUI>();
                // Fetched for all card types, so index i below is a card's position in the global
                // upcoming list, not within this tab.
                List<CardId> upcomingCardsForever = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC(), CardType.Any);

                foreach (DeckBuildingCardUI card in comingSoonCards)
                {
                    // An owned card goes to the library. An unowned card that has left the
                    // upcoming list goes to not found. Anything else stays.
                    if (GameMaster.instance.pmc.player.GetCardById(card.cardId, false) != null)
                    {
                        moveToFound.Add(card);
                    }
                    else if (!upcomingCardsForever.Contains(card.cardId))
                    {
                        moveToUnknownCards.Add(card);
                    }
                }
                for (int i = 0; i < moveToUnknownCards.Count; ++i)
                {
                    DeckBuildingCardUI card = moveToUnknownCards[i];
                    MoveToUnfound(card);
                }
                for (int i = 0; i < moveToFound.Count; ++i)
                {
                    DeckBuildingCardUI card = moveToFound[i];
                    MoveToFound(card);
                }

                // Each coming-soon card gets its index in the global list. If any call returns
                // true, the next check comes in one second, which lets a countdown tick every
                // second.
                for (int i = 0; i < upcomingCardsForever.Count; ++i)
                {
                    for (int j = 0; j < comingSoonCards.Count; ++j)
                    {
                        if (upcomingCardsForever[i] == comingSoonCards[j].cardId)
                        {
                            DeckBuildingCardUI card = comingSoonCards[j];
                            if (card.DoComingSoonUpdate(i))
                            {
                                nextComingSoonUpdate = Time.time + 1.0F;
                            }
                        }
                    }
                }

                // Runs on every check, whether or not any card moved.
                GameMaster.instance.pmc.CheckForNewCards();
            }
        }
        #endregion Coming Soon Update

        #region Support Structs
        /// <summary>
        /// Pairs the meta rule, which supplies the id, tier and rarity, with the battle rule, which
        /// supplies the mana cost, so one comparison can read either.
        /// </summary>
        private struct CardRulePair
        {
            public MetaCardRule metaRule;
            public CardRule rule;
        }
        #endregion Support Structs
    }
}
