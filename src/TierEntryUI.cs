/*
 * Builds and animates one tier row of a tier progression screen. Initialize sets the tier icon and
 * required victory points, spawns card UIs for every valid card whose available tier matches this
 * tier, and for prestige tiers (9 and up) fills in the prestige chest, the battle chest and the
 * bonus card slots. It grays the row when the tier is above the player's tier and, unless a
 * tier-change animation is running, plays an intro DOTween sequence and slides the cards up.
 * Update later rechecks coming-soon cards on a timer and turns cards whose date has passed into
 * normal tier cards, using the lists Initialize assigns.
 */
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;
using Dalvodor.Siege;
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;

public class TierEntryUI : MonoBehaviour
{
    public Image tierIcon;
    public Image iconGlow;
    public Image iconBrighten;
    public Image iconBrightenMask;
    public RectTransform iconShine;
    public TextMeshProUGUI requiredVictoryPoints;
    public TextMeshProUGUI prestigeBannerLabel;
    public CanvasGroup victoryPointsLabel;
    public CanvasGroup victoryPointsAlpha;
    public Color glowColor;
    public Color greyscaleGlowColor;
    public RectTransform cardUIContainer;
    public DeckBuildingCardUI spellCardUIPrefab;
    public DeckBuildingCardUI warriorCardUIPrefab;
    public List<Image> imagesToGreyscale;
    public ChestUI prestigeChestReward;
    public ChestUI prestigeBattleReward;
    public Slider dropRateSlider;
    public ChestPopupCard[] bonusCards;
    public GameObject prestigeChestRewardBackground;
    public ParticleSystem prestigeChestFanfare;
    public Image seasonRewardBG;
    public float tierIconIntroDuration;
    public float tierIconIntroDelay;
    public List<DeckBuildingCardUI> cards { get; set; }
    public List<DeckBuildingCardUI> comingSoonCards { get; set; }

    private int tier;
    /// <summary>
    /// Set only by the intro sequence's OnComplete; Disable checks it before killing the sequence.
    /// </summary>
    private bool tierUISequenceComplete;

    public Sequence tierCardAnimation;
    private RectTransform tierIconRect;
    /// <summary>
    /// Resting Y of the tier icon, captured before any tween moves it, used as the target of the
    /// bounce and settle tweens.
    /// </summary>
    private float tierIconPosY;
    /// <summary>
    /// Holds the reference passed to Initialize, so removals in Update also change the caller's
    /// list.
    /// </summary>
    private List<CardId> upcomingCards;
    /// <summary>
    /// Starts at zero, so the first Update runs the coming-soon check at once.
    /// </summary>
    private float nextComingSoonUpdate;

    public void Initialize(int tier, PlayerModelCoordinator pmc, int playerTier, bool doingTierChangeAnim, List<CardId> upcoming)
    {
        this.tier = tier;

        cards = new List<DeckBuildingCardUI>();
        comingSoonCards = new List<DeckBuildingCardUI>();
        upcomingCards = upcoming;

        MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
        tierIcon.sprite = SpriteManager.instance.tierIcons[Mathf.Min(tier, SpriteManager.instance.tierIcons.Count - 1)]; //Clamps the value to the range of avaliable tier icons.
        iconBrighten.sprite = tierIcon.sprite;
        iconBrightenMask.sprite = tierIcon.sprite;
        tierIconRect = tierIcon.GetComponent<RectTransform>();
        // Read here, before the intro moves the icon 250 units down, so the true resting position
        // is kept.
        tierIconPosY = tierIconRect.anchoredPosition.y;
        iconBrighten.color = Color.black;
        iconBrighten.gameObject.SetActive(false);
        iconShine.gameObject.SetActive(false);

        // TierRules is indexed by the raw tier, without the clamp used for the icon.
        requiredVictoryPoints.text = metaRuleset.TierRules[tier].ToString();

        // Prestige tiers are numbered from 9; elsewhere tier - 9 gives the prestige offset, e.g.
        // tier 11 gives offset 2.
        bool tierIsPrestige = tier >= 9;

        //New Card Spawning
        foreach (MetaCardRule cardRule in metaRuleset.Cards)
        {
            if (!SharedConstants.CardTypeValid(cardRule.CardId))
                continue;

            // An upcoming card the player does not own is left to the coming-soon loop below; one
            // the player already owns falls through and may spawn as a normal card.
            if (upcomingCards.Contains(cardRule.CardId) && !pmc.player.HasCard(cardRule.CardId))
            {
                continue;
            }

            if (cardRule.AvailableTier == tier)
            {
                DeckBuildingCardUI prefab = cardRule.CardType == CardType.Spell ? spellCardUIPrefab : warriorCardUIPrefab;
                DeckBuildingCardUI newCard = GameObject.Instantiate(prefab, cardUIContainer);
                newCard.Awake();
                newCard.transform.localScale = Vector3.one;
                // Spawned as a regular TierUI card with 0 for the numeric argument.
                newCard.Initialize(pmc, cardRule, GameMaster.instance.BattleRuleset.GetCardRule(cardRule.CardId), 0, DeckBuildingCardUI.DisplayLocation.TierUI);

                // Shown as unfound when the player's progress lacks the card, even though the tier
                // itself may be reached.
                if (!pmc.player.PlayerProgress.HasCard(cardRule.CardId))
                    newCard.MarkCardUnfound();

                cards.Add(newCard);
            }
        }

        //New Coming Soon Card Spawning
        for (int i = 0; i < upcomingCards.Count; i++)
        {
            // The index i is passed to DoComingSoonUpdate so each card knows its position in the
            // upcoming list.
            CardId cardId = upcomingCards[i];
            MetaCardRule upcomingCardRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);

            // Player has this card unlocked already so no reason to spawn it
            if (pmc.player.HasCard(upcomingCardRule.CardId))
                continue;

            if (upcomingCardRule.AvailableTier == tier)
            {
                DeckBuildingCardUI prefab = upcomingCardRule.CardType == CardType.Spell ? spellCardUIPrefab : warriorCardUIPrefab;
                DeckBuildingCardUI newCard = GameObject.Instantiate(prefab, cardUIContainer);
                newCard.Awake();
                newCard.transform.localScale = Vector3.one;
                newCard.Initialize(pmc, upcomingCardRule, GameMaster.instance.BattleRuleset.GetCardRule(upcomingCardRule.CardId), 0, DeckBuildingCardUI.DisplayLocation.TierUI);

                // Added to both lists: cards drives the slide-up animation and grayscale,
                // comingSoonCards drives the timed checks in Update.
                cards.Add(newCard);
                comingSoonCards.Add(newCard);
                newCard.MarkCardComingSoon();
                newCard.DoComingSoonUpdate(i);
                newCard.displayLocation = DeckBuildingCardUI.DisplayLocation.ComingSoon;
            }
        }

        // With no cards at all, the container is hidden so the row shows no empty card area.
        if (cards.Count == 0)
            cardUIContainer.gameObject.SetActive(false);

        // Glow starts fully transparent; the intro fades it in, or the tier-change branch sets it
        // directly.
        Color c = iconGlow.color;
        c.a = 0;
        iconGlow.color = c;

        prestigeChestRewardBackground.SetActive(tierIsPrestige);
        prestigeBannerLabel.transform.parent.gameObject.SetActive(tierIsPrestige);

        if (tierIsPrestige)
        {
            int prestigeOffset = tier - 9;
            prestigeBannerLabel.text = ScriptLocalization.Get("PrestigeTier_" + prestigeOffset);

            int chestId = GameMaster.instance.MetaRuleset.GetChestIDByName("Prestige");
            prestigeChestReward = SpriteManager.instance.ReplaceChestUI(chestId, prestigeOffset, prestigeChestReward);

            // Taken together, the chest is gray unless this tier is the season best and no
            // tier-change animation is running.
            if (tier != pmc.player.PlayerProgress.CurrentSeasonBestTier ||
                (tier == pmc.player.PlayerProgress.CurrentSeasonBestTier && doingTierChangeAnim))
            {
                prestigeChestReward.SetGrayscale(true);
            }

            // The replacement chest UI from ReplaceChestUI is resized to 90 by 90 to fit the row.
            prestigeChestReward.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 90);
            prestigeChestReward.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 90);

            // The battle chest ID is the offset added to the GuardianBattle3 ID, e.g. tier 10 uses
            // that ID plus 1.
            int prestigeBattleChestID = GameMaster.instance.MetaRuleset.GetChestIDByName("GuardianBattle3") + prestigeOffset;
            // This local list shadows the bonusCards field; below, this.bonusCards means the UI
            // slots and bonusCards means the chest's awards.
            List<BonusCardAward> bonusCards = metaRuleset.GetChestById(prestigeBattleChestID).BonusCardAwards;
            prestigeBattleReward = SpriteManager.instance.ReplaceChestUI(prestigeBattleChestID, prestigeOffset, prestigeBattleReward);

            prestigeBattleReward.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 90);
            prestigeBattleReward.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 90);

            // The battle chest is gray when the tier is above the player's progress tier, or equal
            // to it while the tier-change animation runs.
            if (tier > pmc.player.PlayerProgress.Tier ||
                (tier == pmc.player.PlayerProgress.Tier && doingTierChangeAnim))
            {
                prestigeBattleReward.SetGrayscale(true);
            }

            // Every slot is emptied first so slots beyond the award count show nothing.
            foreach (ChestPopupCard card in this.bonusCards)
            {
                card.SetEmpty();
            }

            for (int i = 0; i < bonusCards.Count; i++)
            {
                BonusCardAward card = bonusCards[i];
                // Award i fills slot i with its card, quantity and chance.
                this.bonusCards[i].Initialize(card.CardId, card.CardQuantity, card.IntChance);
            }

            // Slider steps follow the prestige level, e.g. tier 9 gives 1 and tier 12 gives 4.
            dropRateSlider.value = (prestigeOffset + 1);
        }

        // Compared against the playerTier argument, not PlayerProgress.Tier used for the battle
        // chest.
        if (tier > playerTier)
        {
            SetGrayscale(pmc, true);
        }
        else
        {
            SetGrayscale(pmc, false);
        }

        if (tier == pmc.player.PlayerProgress.CurrentSeasonBestTier)
        {
            // Clearing the material shows the season reward background with the default UI
            // material on the season best tier.
            seasonRewardBG.material = null;
        }

        //Entry and Player Updates
        if (doingTierChangeAnim)
        {
            //Player updates
            if (tier == playerTier)
            {
                iconGlow.color = glowColor;
            }

            return;
        }
        else
        {
            // The icon starts 250 below its resting Y so the first tween can launch it upward.
            tierIconRect.anchoredPosition = new Vector2(0, tierIconPosY - 250);

            // The whole intro waits tierIconIntroDelay before starting; OnComplete marks it done
            // for Disable.
            tierCardAnimation = DOTween
                .Sequence()
                .SetDelay(tierIconIntroDelay)
                .OnComplete(() => tierUISequenceComplete = true);

            // The duration splits 70/30 between rising 60 above rest and falling back, e.g. a 1 s
            // duration gives 0.7 s up and 0.3 s down.
            Tweener iconBoingTween = tierIconRect
                .DOAnchorPosY(tierIconPosY + 60, tierIconIntroDuration * 0.7f)
                .SetEase(Ease.OutCubic);

            tierCardAnimation.Append(iconBoingTween);

            Tweener iconSettleTween = tierIconRect
                .DOAnchorPosY(tierIconPosY, tierIconIntroDuration * 0.3f)
                .SetEase(Ease.InCubic);

            tierCardAnimation.Append(iconSettleTween);

            victoryPointsLabel.alpha = 0;
            victoryPointsAlpha.alpha = 0;
            // The label fade is appended after the settle, and the amount fade is joined to it so
            // both fade in together.
            Tweener pointsFadeIn = victoryPointsLabel.DOFade(1, 0.2f);
            tierCardAnimation.Append(pointsFadeIn);
            Tweener pointsAmountFadeIn = victoryPointsAlpha.DOFade(1, 0.2f);
            tierCardAnimation.Join(pointsAmountFadeIn);

            if (tier == playerTier)
            {
                // Only the player's current tier glows; the glow fades in alongside the labels,
                // then the shine sweeps from -256 to 256 in 0.5 s.
                Tweener glowFadeIn = iconGlow.DOFade(1, 0.2f).SetEase(Ease.OutCubic);
                tierCardAnimation.Join(glowFadeIn);

                iconShine.gameObject.SetActive(true);
                iconShine.anchoredPosition = new Vector2(-256, 0);
                Tweener iconShineMove = iconShine.DOAnchorPosX(256, 0.5f);
                tierCardAnimation.Append(iconShineMove);
            }

            tierCardAnimation.Play();
        }

        AnimateCardsUp();
    }

    public void AnimateCardsUp()
    {
        // Trigger sequential effects on cards
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].contentRoot.anchoredPosition = new Vector2(0, -250);
            // Delays repeat every four cards: index 5 waits 0.05 s plus the intro delay, the same
            // as index 1.
            float delay = ((i % 4) * 0.05f) + tierIconIntroDelay;
            // These tweens are separate from tierCardAnimation, so Disable does not stop them.
            cards[i].contentRoot.DOAnchorPosY(0, 0.6f).SetDelay(delay).SetEase(Ease.OutBack);
        }
    }

    public void SetGrayscale(PlayerModelCoordinator pmc, bool isGray, bool skipCards = false)
    {
        // Cards in the upcoming list are skipped in both branches so their coming-soon state is
        // not overwritten as found or unfound.
        List<CardId> features = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC(), CardType.Any);

        if (isGray)
        {
            if (!skipCards)
            {
                foreach (DeckBuildingCardUI card in cards)
                {
                    if (features.Contains(card.cardId))
                        continue;

                    card.MarkCardUnfound();
                }
            }

            iconGlow.color = greyscaleGlowColor;
            // The grayscale material comes from the deck builder on the main menu reached through
            // pmc.
            tierIcon.material = pmc.mainMenu.deckBuilder.grayscaleMaterial;

            foreach (Image image in imagesToGreyscale)
            {
                image.material = pmc.mainMenu.deckBuilder.grayscaleMaterial;
            }
        }
        else
        {
            if (!skipCards)
            {
                foreach (DeckBuildingCardUI card in cards)
                {
                    if (features.Contains(card.cardId))
                        continue;

                    card.MarkCardFound();
                }
            }

            iconGlow.color = glowColor;
            // A null material puts the icon back on the default UI material.
            tierIcon.material = null;

            foreach (Image image in imagesToGreyscale)
            {
                image.material = null;
            }
        }
    }

    public void OnChestPress()
    {
        // With no game master, pmc or main menu there is no popup to open, so the press does
        // nothing.
        if (GameMaster.instance == null ||
            GameMaster.instance.pmc == null ||
            GameMaster.instance.pmc.mainMenu == null)
        {
            return;
        }

        PlayerModelCoordinator pmc = GameMaster.instance.pmc;

        //Show unlock chest popup
        pmc.mainMenu.unlockChestPopup.Show(pmc, ScriptLocalization.Get("Prestige_Name"), GameMaster.instance.MetaRuleset.GetChestIDByName("Prestige"), tier - 9, int.MaxValue, false, false);
    }

    public void OnBattleChestInfoPress()
    {
        if (GameMaster.instance == null ||
            GameMaster.instance.pmc == null ||
            GameMaster.instance.pmc.mainMenu == null)
        {
            return;
        }

        // The prestige battle chest info is shown by the shared tier UI, not by this entry.
        GameMaster.instance.pmc.mainMenu.tierUI.ShowPrestigeBattleChestInfo();
    }

    public void OnBattleChestPress()
    {
        if (GameMaster.instance == null ||
            GameMaster.instance.pmc == null ||
            GameMaster.instance.pmc.mainMenu == null)
        {
            return;
        }

        PlayerModelCoordinator pmc = GameMaster.instance.pmc;

        //Show unlock chest popup

        int prestigeOffset = tier - 9;
        // Uses the same ID derivation as Initialize, so the popup matches the chest shown in the
        // row.
        int prestigeBattleChestID = GameMaster.instance.MetaRuleset.GetChestIDByName("GuardianBattle3") + prestigeOffset;
        // The popup title key is the chest's name followed by _Name.
        pmc.mainMenu.unlockChestPopup.Show(pmc, ScriptLocalization.Get(GameMaster.instance.MetaRuleset.GetChestById(prestigeBattleChestID).ChestName + "_Name"), prestigeBattleChestID, tier - 9, int.MaxValue, false, false);
    }

    public void Disable()
    {
        //If the tierUI wasn't scrolled into view, don't kill the sequence because this will happen as soon as the bar scroll starts.
        if (!tierUISequenceComplete)
            return;

        // Killing the sequence and nulling the field makes a later Disable call do nothing.
        if (tierCardAnimation != null)
        {
            tierCardAnimation.Kill();
            tierCardAnimation = null;
        }
    }

    private void Update()
    {
        if (Time.time > nextComingSoonUpdate)
        {
            // The next check is 60 s away by default; it drops to 1 s whenever a card's
            // DoComingSoonUpdate returns true.
            nextComingSoonUpdate = Time.time + 60.0f;
            List<DeckBuildingCardUI> cardUsed = new List<DeckBuildingCardUI>();
            for (int i = 0; i < upcomingCards.Count; i++)
            {
                for (int j = 0; j < comingSoonCards.Count; j++)
                {
                    DeckBuildingCardUI card = comingSoonCards[j];

                    // The card's current position in upcomingCards is looked up by ID, since the
                    // list shrinks as cards go live.
                    int upcomingCardIndex = upcomingCards.IndexOf(card.cardId);

                    // CardComingSoon is checked against client UTC time using the card's meta
                    // rule.
                    if (SharedConstants.CardComingSoon(card.cardId, GameMaster.instance.MetaRuleset.GetCardRule(card.cardId), GameMaster.instance.ClientTimeUTC()))
                    {
                        if (card.DoComingSoonUpdate(upcomingCardIndex))
                        {
                            nextComingSoonUpdate = Time.time + 1.0f;
                        }
                    }
                    else
                    {
                        // this upcoming card's real date has elapsed and the card becomes a normal card
                        cardUsed.Add(card);
                    }
                }
            }

            for (int i = 0; i < cardUsed.Count; i++)
            {
                DeckBuildingCardUI card = cardUsed[i];
                // A card that went live is reinitialized as a regular TierUI card, using the game
                // master's pmc.
                card.Initialize(GameMaster.instance.pmc, GameMaster.instance.MetaRuleset.GetCardRule(card.cardId), GameMaster.instance.BattleRuleset.GetCardRule(card.cardId), 0, DeckBuildingCardUI.DisplayLocation.TierUI);

                // It is shown as unfound when the player's progress lacks the card.
                if (!GameMaster.instance.pmc.player.PlayerProgress.HasCard(card.cardId))
                    card.MarkCardUnfound();

                // Removing the card from upcomingCards keeps it from being handled as upcoming
                // later and lets SetGrayscale update it as a normal card.
                upcomingCards.Remove(card.cardId);
            }
        }
    }
}
