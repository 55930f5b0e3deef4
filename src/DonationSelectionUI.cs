/*
 * Runs the clan card request screen. Show lists the player's owned non-Heroic troops, then spells,
 * fills in the per-rarity request limits for the player's tier, starts a once-per-second countdown
 * and plays the open animation. Show also stores the PlayerModelCoordinator that every other
 * method reads, so it must run first. Pressing a card toggles a selection panel placed under it
 * and scrolls to fit it. OnDonationPress sends the request with its rarity limit, and Disable then
 * destroys the tiles, hides the panel, stops the countdown and deactivates the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DonationSelectionUI : MonoBehaviour {
    public float selectAwakeTweenDuration = 0.3f;
    public float selectTweenDuration = 0.5f;

    public DeckBuildingCardUI spellCardUIPrefab;
    public DeckBuildingCardUI warriorCardUIPrefab;
    public RectTransform cardUIContainer;
    public TextMeshProUGUI commonCountText;
    public TextMeshProUGUI uncommonCountText;
    public TextMeshProUGUI rareCountText;
    public TextMeshProUGUI titanCountText;
    public RectTransform cardSelectionUI;
    public RectTransform cardSelectionGlow;
    public RectTransform cardSelectionUIInfo;
    public RectTransform cardSelectionUIUse;
    protected Ease selectAwakeTweenEase = Ease.InOutBack;
    protected Ease selectionTweenEase = Ease.Linear;
    public TextMeshProUGUI timeTilNextDonationText;

    public RectTransform scroll;
    public DeckBuildingCardUI infoCard;
    public GameObject requestButton;
    public float selectionPositionY;
    public AnimationCurve useCardDeckSnapEaseCurve;

    public RectTransform mainContentContainer;
    public Image backgroundFade;

    protected Sequence selectButtonAwake;

    protected Tweener selectionPromptTween;
    protected Tweener selectionScrollTween;

    /// <summary>
    /// Tiles created by AddCardUI; Show appends without clearing, so Disable must destroy and reset
    /// them before the next Show.
    /// </summary>
    List<DeckBuildingCardUI> cards = new List<DeckBuildingCardUI>();
    public CardId selectedCard { get; set; }

    private Sequence openSequence;
    private PlayerModelCoordinator pmc;

    /// <summary>
    /// Loops until any object it reads is missing; it waits in real time, so it keeps ticking when
    /// Time.timeScale is zero.
    /// </summary>
    public IEnumerator TimeToDonationCounter() {
        while (true) {
            if (GameMaster.instance == null || pmc == null || pmc.player == null || timeTilNextDonationText == null || requestButton == null) {
                break;
            }

            TimeSpan timeToOpenSeconds = pmc.player.NextDonationRequestTime - GameMaster.instance.ClientTimeUTC();

            // The text is refreshed every tick even while hidden, so it is already current when
            // the countdown is shown again.
            timeTilNextDonationText.text = string.Format(ScriptLocalization.Get("NextRequestAvailable"), UIStringUtils.TimeStringForSeconds(timeToOpenSeconds, true, true));

            // Toggles only on a change of state: a zero or negative remaining time swaps the
            // countdown for the request button, and a positive one does the reverse.
            if (timeToOpenSeconds.TotalSeconds <= 0 && !requestButton.activeInHierarchy) {
                requestButton.SetActive(true);
                timeTilNextDonationText.gameObject.SetActive(false);
            } else if (timeToOpenSeconds.TotalSeconds > 0 && requestButton.activeInHierarchy) {
                requestButton.SetActive(false);
                timeTilNextDonationText.gameObject.SetActive(true);
            }

            yield return new WaitForSecondsRealtime(1);
        }
    }

    public void Show(PlayerModelCoordinator pmc) {
        this.pmc = pmc;
        MetaRuleset metaRules = GameMaster.instance.MetaRuleset;

        RectTransform layerOneTransform = GetComponent<RectTransform>();
        layerOneTransform.sizeDelta = Vector2.zero;
        layerOneTransform.anchoredPosition = new Vector2(0, 0);

        scroll.anchoredPosition = new Vector2(scroll.anchoredPosition.x, 0);

        // Each limit array is indexed by the player's tier, so it needs an entry for every tier a
        // player can reach.
        commonCountText.text = metaRules.clanRuleset.commonCardRequestLimitByTier[pmc.player.PlayerProgress.Tier].ToString("N0");
        uncommonCountText.text = metaRules.clanRuleset.uncommonCardRequestLimitByTier[pmc.player.PlayerProgress.Tier].ToString("N0");
        rareCountText.text = metaRules.clanRuleset.rareCardRequestLimitByTier[pmc.player.PlayerProgress.Tier].ToString("N0");
        titanCountText.text = metaRules.clanRuleset.titanCardRequestLimitByTier[pmc.player.PlayerProgress.Tier].ToString("N0");

        // Card ids 0 to 69 are scanned twice, troops first and spells second, so troop tiles come
        // before spell tiles in the container; nulls, invalid types, Heroic cards and cards the
        // player lacks are skipped.
        for (int i = 0; i < 70; i++) {
            CardId cardid = (CardId)i;
            CardRule card = GameMaster.instance.BattleRuleset.GetCardRule(cardid);

            if (card == null || !SharedConstants.CardTypeValid(card.CardId) || card.Rarity == Rarity.Heroic) {
                continue;
            }

            if (card.CardType != CardType.Troop) {
                continue;
            }

            if (!pmc.player.PlayerProgress.HasCard(card.CardId)) {
                continue;
            }

            AddCardUI(card);
        }

        for (int i = 0; i < 70; i++) {
            CardId cardid = (CardId)i;
            CardRule card = GameMaster.instance.BattleRuleset.GetCardRule(cardid);

            if (card == null || !SharedConstants.CardTypeValid(card.CardId) || card.Rarity == Rarity.Heroic) {
                continue;
            }

            if (card.CardType != CardType.Spell) {
                continue;
            }
            if (!pmc.player.PlayerProgress.HasCard(card.CardId)) {
                continue;
            }

            AddCardUI(card);
        }

        gameObject.SetActive(true);

        StartCoroutine(TimeToDonationCounter());

        // Killing an unfinished open sequence stops it from fighting the new one over the same
        // properties.
        if (openSequence != null) {
            openSequence.Kill();
            openSequence = null;
        }

        openSequence = DOTween.Sequence();

        // The fade starts from alpha 0 and reaches 0.63 over 0.5 seconds, while the joined scale
        // runs from 0.85 to 1 in the first 0.25 seconds, so the whole open takes half a second.
        Color color = backgroundFade.color;
        color.a = 0f;
        backgroundFade.color = color;

        Tweener backgroundFadeTween = backgroundFade.DOFade(0.63f, 0.5f).SetEase(Ease.OutQuint);

        openSequence.Append(backgroundFadeTween);

        mainContentContainer.localScale = Vector3.one * 0.85f;
        Tweener darkBackgroundScaleTween = mainContentContainer.DOScale(1, 0.25f).SetEase(Ease.OutBack);

        openSequence.Join(darkBackgroundScaleTween);

        openSequence.Play();
    }

    public void AddCardUI(CardRule cardRule) {
        // Spell cards use the spell prefab, and every other card type uses the warrior prefab.
        DeckBuildingCardUI prefab = cardRule.CardType == CardType.Spell ? spellCardUIPrefab : warriorCardUIPrefab;

        DeckBuildingCardUI cardUI = Instantiate(prefab, cardUIContainer);
        cardUI.Awake();
        cardUI.transform.localScale = Vector3.one;

        MetaCardRule metaCardRule = GameMaster.instance.MetaRuleset.GetCardRule(cardRule.CardId);

        cardUI.Initialize(pmc, metaCardRule, cardRule, 0, DeckBuildingCardUI.DisplayLocation.DonationUI);

        // Show passes only owned cards, so this marking applies only when another caller adds an
        // unowned card.
        if (!pmc.player.PlayerProgress.HasCard(cardRule.CardId)) {
            cardUI.MarkCardUnfound();
        }

        cards.Add(cardUI);
    }

    public void Disable() {
        for (int i = 0; i < cards.Count; i++) {
            Destroy(cards[i].gameObject);
        }

        // A fresh list replaces the old one; selectedCard is left as it was.
        cards = new List<DeckBuildingCardUI>();

        DeactivateCardSelectionUI();

        StopAllCoroutines();

        this.gameObject.SetActive(false);
    }

    public void OnCardPress(DeckBuildingCardUI cardUI) {
        if (!pmc.player.PlayerProgress.HasCard(cardUI.cardId)) {
            return;
        }

        SetSelectedCard(cardUI);
    }

    public void OnDonationPress() {
        // Nothing is sent unless the selected card is owned, but the screen closes either way.
        if (pmc.player.PlayerProgress.HasCard(selectedCard)) {
            MetaRuleset metaRules = GameMaster.instance.MetaRuleset;
            MetaCardRule card = metaRules.GetCardRule(selectedCard);

            int difference = 0;

            // TotalAllowed is the tier limit for the card's rarity; a rarity with no case here,
            // such as Heroic, sends 0.
            switch (card.Rarity) {
                case Rarity.Common:
                    difference = metaRules.clanRuleset.commonCardRequestLimitByTier[pmc.player.PlayerProgress.Tier];
                    break;
                case Rarity.Uncommon:
                    difference = metaRules.clanRuleset.uncommonCardRequestLimitByTier[pmc.player.PlayerProgress.Tier];
                    break;
                case Rarity.Rare:
                    difference = metaRules.clanRuleset.rareCardRequestLimitByTier[pmc.player.PlayerProgress.Tier];
                    break;
                case Rarity.Titan:
                    difference = metaRules.clanRuleset.titanCardRequestLimitByTier[pmc.player.PlayerProgress.Tier];
                    break;
                default:
                    break;
            }

            pmc.SendClanMessage(new SiegeMessage {
                messageType = SiegeMessageType.DonationRequest,
                CardRequest = selectedCard,
                TotalAllowed = difference
            });
        }

        Disable();
    }

    protected virtual void AdjustScrollToCard() {
        RectTransform verticalScroll = scroll;

        if (selectionScrollTween != null) {
            // Kill(false) stops the previous scroll where it is instead of jumping it to its end
            // value.
            selectionScrollTween.Kill(false);
        }

        // Takes the selection panel's y in the scroll's parent space, subtracts its height and
        // adds a fixed 780 margin; only a negative result scrolls. With the panel at -900 and a
        // height of 200, distance is -320, and the list moves up by 320 from where it is.
        float distance = verticalScroll.parent.InverseTransformPoint(cardSelectionUI.transform.position).y - cardSelectionUI.rect.height + 780;

        if (distance < 0) {
            selectionScrollTween = DOTween.To(() => { return verticalScroll.anchoredPosition; }, x => verticalScroll.anchoredPosition = x, new Vector2(0, -distance), selectTweenDuration).SetEase(useCardDeckSnapEaseCurve).SetRelative();
            selectionScrollTween.Play();
        }
    }

    public void AnimateScrollToSelectionPosition() {
        RectTransform verticalScroll = scroll;

        if (selectionPromptTween != null) {
            selectionPromptTween.Kill(false);
        }

        // Unlike AdjustScrollToCard, this tween is absolute: it moves the list to
        // selectionPositionY and keeps its x.
        selectionPromptTween = DOTween.To(() => { return verticalScroll.anchoredPosition; }, x => verticalScroll.anchoredPosition = x, new Vector2(verticalScroll.anchoredPosition.x, selectionPositionY), selectTweenDuration).SetEase(useCardDeckSnapEaseCurve);
        selectionPromptTween.Play();

    }

    public virtual void DeactivateCardSelectionUI() {
        cardSelectionUI.gameObject.SetActive(false);

        GridLayoutGroup grid = cardSelectionUI.transform.parent.GetComponent<GridLayoutGroup>();
        // 65 is the grid's bottom padding while no panel is shown; ActivateSelectionUI raises it
        // to 250 while the panel is open.
        grid.padding.bottom = 65;
    }

    public void SetSelectedCard(DeckBuildingCardUI card) {
        CardId previousSelectedCard = selectedCard;
        DeselectLibraryCards();

        DeactivateCardSelectionUI();

        RectTransform t = card.GetComponent<RectTransform>();
        // The panel goes one card height below the tile's anchored position, and
        // ActivateSelectionUI lowers it 40 more; a card 300 tall at y -100 puts the panel at y
        // -440.
        Vector2 position = t.anchoredPosition - new Vector2(0, card.GetComponent<RectTransform>().rect.height);

        // Compared with the selection from before DeselectLibraryCards cleared it.
        if (card.cardId != previousSelectedCard) {
            selectedCard = card.cardId;
            ActivateSelectionUI(position, card);
            AdjustScrollToCard();
        } else {
            // Pressing the already selected card closes the panel and leaves nothing selected.
            selectedCard = CardId.None;
        }
    }

    public void ActivateSelectionUI(Vector2 position, DeckBuildingCardUI cardUI) {
        position -= new Vector2(0, 40);

        // The tile is shrunk to 0.8 so that the joined tween grows it back to 1 along with the
        // panel's scale from 0 and its fade from 0.
        cardUI.GetComponent<RectTransform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);

        cardSelectionUIInfo.gameObject.SetActive(true);

        infoCard.Initialize(pmc, cardUI.metaCardRule, cardUI.battleCardRule, cardUI.slotIndex, DeckBuildingCardUI.DisplayLocation.DonationUI);

        CanvasGroup canvasGroup = cardSelectionUI.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        cardSelectionUI.anchoredPosition = position;
        cardSelectionUI.localScale = Vector3.zero;

        // Killing the previous awake sequence stops a half-finished one from overriding the new
        // scales and alpha.
        if (selectButtonAwake != null) {
            selectButtonAwake.Kill();
        }

        selectButtonAwake = DOTween.Sequence();

        Tweener selectButtonAwakeTween = cardSelectionUI.DOScale(1, selectAwakeTweenDuration).SetEase(selectAwakeTweenEase);
        Tweener cardAwake = cardUI.GetComponent<RectTransform>().DOScale(1, selectAwakeTweenDuration).SetEase(selectAwakeTweenEase);
        Tweener canvasGroupFadeTween = canvasGroup.DOFade(1, selectAwakeTweenDuration).SetEase(selectAwakeTweenEase);

        selectButtonAwake.Join(selectButtonAwakeTween);
        selectButtonAwake.Join(cardAwake);
        selectButtonAwake.Join(canvasGroupFadeTween);

        selectButtonAwake.Play();

        cardSelectionUI.gameObject.SetActive(true);
        // Moved to the last sibling so it comes after every card tile under the same parent.
        cardSelectionUI.SetAsLastSibling();

        GridLayoutGroup grid = cardSelectionUI.transform.parent.GetComponent<GridLayoutGroup>();
        grid.padding.bottom = 250;
    }

    public void DeselectLibraryCards() {
        foreach (DeckBuildingCardUI card in cards) {
            // Only the glows are hidden and the selection cleared; the panel itself is closed by
            // DeactivateCardSelectionUI.
            card.HideSelectionGlow();
        }

        selectedCard = CardId.None;
    }

    public void OnInfoButtonPress() {
        OpenCardInfoWithId(selectedCard);
    }

    public void OpenCardInfoWithId(CardId cardId) {
        // Uses the level of the player's own copy, so the info panel shows that level.
        Card card = pmc.player.GetCardById(cardId, false);

        PublicCard publicCard = new PublicCard {
            CardId = cardId,
            Level = card.Level
        };

        pmc.mainMenu.infoPanel.InitializeCardUI(publicCard, false);
    }
}
