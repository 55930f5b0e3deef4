/*
 * Draws one card in the deck-building screens and adjusts its layout, art, text and behaviour to
 * where the card is shown. Awake caches child images, texts and the original border and card-back
 * geometry, and every later layout change is computed from those cached values. Initialize stores
 * the coordinator, rules, slot and location, then RefreshUI fills name, art, cost and progress
 * from the player's copy of the card and applies per-location layout. For cards the player lacks
 * that appear in the upcoming list, RefreshUI switches to the coming-soon look. MarkCardUnfound,
 * MarkCardFound and MarkCardComingSoon share the cached colours and the isTextGray and
 * isComingSoon flags to switch between grey and normal looks.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
    public class DeckBuildingCardUI : MonoBehaviour
    {
        //------------------------------+
        // Public Variables             |
        //------------------------------+
        public RectTransform contentRoot;
        /// <summary>
        /// Must be assigned, because Awake reads its size without a null check.
        /// </summary>
        public Image border;
        public Image innerBorder;
        /// <summary>
        /// Passed with icon and border to SpriteManager.SetCardArt whenever the art is applied.
        /// </summary>
        public Image titanBorder;

        public Image icon;
        /// <summary>
        /// Only toggled on and off by DisplaySelectionGlow and HideSelectionGlow.
        /// </summary>
        public Image selection;

        public TextMeshProUGUI displayNameText;
        public TextMeshProUGUI costText;
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI levelProgressText;
        public TextMeshProUGUI tierUnlockText;
        public GameObject progressionDisplay;
        /// <summary>
        /// Filled from the owned card's progress, or set to 0 when RefreshUI is asked for empty
        /// progress.
        /// </summary>
        public Slider progresSlider;

        /// <summary>
        /// Shown only while the upgrade animation runs.
        /// </summary>
        public GameObject cardUpgradeGlow;

        public Image levelUpArrow;
        public Image sliderFill;
        public Image fillBG;

        /// <summary>
        /// Duration of the DOMove started in PlayMoveTween.
        /// </summary>
        public float moveTweenDuration;
        public Ease moveTweenEase;
        /// <summary>
        /// Initialize destroys these particles for every location except TierUI.
        /// </summary>
        public ParticleSystem tierOpenParticles;

        public GameObject cardBack;
        public GameObject manaCostBlock;

        public GameObject comingSoonContainer;
        public TextMeshProUGUI comingSoonText;
        public TextMeshProUGUI comingSoonCountdownText;

        /// <summary>
        /// Custom ease for the punch-scale on levelUpArrow in the upgrade animation.
        /// </summary>
        public AnimationCurve upgradeArrowBounce;
        /// <summary>
        /// Flash strip that slides from x -33 to x 260 during the upgrade animation.
        /// </summary>
        public RectTransform upgradeCardFlash;

        //------------------------------+
        // Private Variables            |
        //------------------------------+
        private PlayerModelCoordinator  pmc;
        /// <summary>
        /// Set by PlayMoveTween, which kills any previous tween first; HideIfNotMoving leaves the
        /// object active while this is non-null.
        /// </summary>
        private Tweener                 moveTween;

        /// <summary>
        /// Indexed like cardTexts; filled when text is greyed and read back by MarkCardFound.
        /// </summary>
        private Color[]                 originalTextColors;
        /// <summary>
        /// Collected once in Awake; GetComponentsInChildren without includeInactive returns only
        /// components active at that moment, so images enabled later are neither greyed nor
        /// restored.
        /// </summary>
        private Image[]                 cardImages;
        private TextMeshProUGUI[]       cardTexts;

        /// <summary>
        /// Stops MarkCardComingSoon from running twice and gates DoComingSoonUpdate; the other Mark
        /// methods clear it.
        /// </summary>
        private bool                    isComingSoon;
        /// <summary>
        /// Keeps a second greying pass from overwriting the saved colours with gray.
        /// </summary>
        private bool                    isTextGray;

        /// <summary>
        /// The three cached originals make the 21-unit tier and coming-soon shifts absolute, so
        /// repeating them never accumulates.
        /// </summary>
        private Vector2                 originalBorderSizeDelta;
        private Vector2                 originalInnerBorderOffsetMin;
        private Vector2                 originalCardBackOffsetMin;
        private RectTransform           cardbackXform;

        /// <summary>
        /// Created by ShowUpgradeAnimation and killed and nulled by HideUpgradeAnimation.
        /// </summary>
        private Sequence                upgradeCardFlashSequence;
        private Sequence                upgradeCardGlowSequence;
        private Tween                   upgradeCardBounceTween;
        private Tween                   upgradeCardFlashTween;

        //------------------------------+
        // Public Data Members          |
        //------------------------------+
        public CardId cardId { get; set; }
        /// <summary>
        /// While null, RefreshUI stops before touching any UI and ShowCard refuses to make the card
        /// visible.
        /// </summary>
        public MetaCardRule metaCardRule { get; private set; }
        public CardRule battleCardRule {get; private set;}
        /// <summary>
        /// Hiding sets this group's alpha instead of deactivating the object, so the card stays
        /// active in its parent.
        /// </summary>
        public CanvasGroup canvasHider { get; set; }

        /// <summary>
        /// Selects the per-location layout in RefreshUI and the press handler in OnCardPress;
        /// Unfound and TierUI presses fall through to the info panel.
        /// </summary>
        public enum DisplayLocation
        { 
            Library,
            Deck,
            Unfound,
            TierUI,
            DonationUI,
            ComingSoon,
        }

        public DisplayLocation  displayLocation { get; set; }

        /// <summary>
        /// Deck slot passed to OnDeckPress; -1 until Initialize sets it.
        /// </summary>
        public int slotIndex { get; set; }

        public bool                     nextComingSoon { get; set; }

        //------------------------------+
        // Unity Functions              |
        //------------------------------+
        public void Awake()
        {
            // -1 marks a card that is not yet in a deck slot.
            slotIndex           = -1;
            canvasHider         = GetComponent<CanvasGroup>();
            cardImages          = transform.GetComponentsInChildren<Image>();
            cardTexts           = transform.GetComponentsInChildren<TextMeshProUGUI>();
            // Sized to cardTexts so both arrays share indices.
            originalTextColors  = new Color[cardTexts.Length];

            // cache initial anchor for later
            if(cardBack != null)
            {
                cardbackXform = cardBack.GetComponent<RectTransform>();
                // Cached so the later +21 card-back shift always starts from the authored value.
                originalCardBackOffsetMin = cardbackXform.offsetMin;
            }

            // Cache initial sizes for later
            originalBorderSizeDelta = border.rectTransform.sizeDelta;

            if(innerBorder != null)
            {
                // Cached only when an inner border is assigned.
                originalInnerBorderOffsetMin = innerBorder.rectTransform.offsetMin;
            }
        }

        // No Update for clicking/tapping on cards
        //------------------------------+
        // Public Functions             |
        //------------------------------+
        public void Initialize(PlayerModelCoordinator coordinator, MetaCardRule metaRule, CardRule battleRule, int sIndex, DisplayLocation location)
        {
            pmc = coordinator;
            slotIndex = sIndex;
            metaCardRule = metaRule;
            battleCardRule = battleRule;
            // A null meta rule gives CardId.None; otherwise the id comes from battleRule, which
            // must then be non-null. Because cardId now equals the id passed to RefreshUI below,
            // RefreshUI keeps these rules instead of reloading them.
            cardId = metaRule == null ? CardId.None : battleRule.CardId;
            displayLocation = location;

            if (tierOpenParticles != null && location != DisplayLocation.TierUI)
            {
                // The particles are only used in the tier view, and the field is nulled so later
                // calls skip them.
                Destroy(tierOpenParticles.gameObject);
                tierOpenParticles = null;
            }

            // Initialize UI for tutorial (player doesn't have a card built, etc)
            RefreshUI(cardId);
        }

        /// <summary>
        /// Replaces the coordinator whose player data RefreshUI, the Mark methods and OnCardPress
        /// read.
        /// </summary>
        public void SetPMC(PlayerModelCoordinator coordinator)
        {
            pmc = coordinator;
        }

        /// <summary>
        /// showEmptyProgress only matters when the player does not own the card, giving the
        /// tutorial a zeroed progress bar.
        /// </summary>
        public void RefreshUI(CardId newId, bool showEmptyProgress = false)
        {
            // If the id is unchanged, the cached rules are kept and the Deck pop-in animation is
            // skipped.
            var hasNewCardId = newId != cardId;
            var metaRules = GameMaster.instance.MetaRuleset;
            
            if(hasNewCardId)
            {
                // only update rules if the card has actually changed Id's
                cardId = newId;

                metaCardRule = metaRules.GetCardRule(cardId);
                battleCardRule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);
            }

            if(cardId == CardId.None)
            {
                // An empty slot only fades out through canvasHider and returns before any other
                // field is touched.
                HideCard();
                return;
            }

            if(metaCardRule == null)
            {
                // Safety check incase metarules are null
                return;
            }
            // The localisation key is the card id followed by "_Name".
            displayNameText.text    = I2.Loc.ScriptLocalization.Get(metaCardRule.CardId + "_Name");
            SpriteManager.instance.SetCardArt(cardId, icon, border, titanBorder);

            // set card cost based on battle rules
            costText.text = battleCardRule.ManaCost.ToString();

            // by default the card back is invisible, only mark invisible when actually showing
            if(cardBack)
            {
                // Cleared on every refresh; DoComingSoonUpdate may show it again later in this
                // same call.
                SetCardBackVisible(false);
            }

            // hide card entirely if player doesn't have it
            var card = pmc != null && pmc.player != null ? pmc.player.GetCardById(cardId) : null;
            // Level and progress come from the player's own copy of the card.
            if(card != null)
            {
                if(levelText != null)
                {
                    levelText.text = String.Format(I2.Loc.ScriptLocalization.Get("LevelDisplay"), card.DisplayLevel());
                }

                if(progressionDisplay != null)
                {
                    progressionDisplay.SetActive(true);

                    // Slider value and label both come from the card's progress against the meta
                    // rules.
                    progresSlider.value             = card.ProgressBarValue(metaRules);
                    levelProgressText.text          = card.ProgressBarDisplayText(metaRules);

                    // An upgradable card gets upgrade colours and the looping animation; any other
                    // card gets normal colours, and its animation is stopped.
                    if(card.CanUpgrade(metaRules))
                    {
                        sliderFill.color            = SpriteManager.instance.XPBarUpgrade;
                        levelUpArrow.sprite         = SpriteManager.instance.upgradeUpgradeArrow;
                        fillBG.sprite               = SpriteManager.instance.upgradeUpgradeBG;

                        ShowUpgradeAnimation();
                    }
                    else
                    {
                        sliderFill.color            = SpriteManager.instance.XPBarNormal;
                        levelUpArrow.sprite         = SpriteManager.instance.normalUpgradeArrow;
                        fillBG.sprite               = SpriteManager.instance.normalUpgradeBG;

                        HideUpgradeAnimation();
                    }
                }
            }
            else if(showEmptyProgress)
            {
                // use fallback initialization for tutorial
                if(levelText != null)
                {
                    levelText.text = I2.Loc.ScriptLocalization.Get("New Card");
                }

                // Tutorial fallback with a bar at 0 and a "0/0" label.
                progresSlider.value             = 0;
                levelProgressText.text          = "0/0";

                sliderFill.color                = SpriteManager.instance.XPBarNewCard;
                levelUpArrow.sprite             = SpriteManager.instance.newCardUpgradeArrow;
                fillBG.sprite                   = SpriteManager.instance.newCardUpgradeBG;
            }
            else if(progressionDisplay != null)
            {
                // An unowned card without empty progress hides its progress UI.
                progressionDisplay.SetActive(false);
            }

            if(manaCostBlock != null)
            {
                // The mana block is hidden only in the tier view.
                manaCostBlock.SetActive(displayLocation != DisplayLocation.TierUI);
            }

            if(comingSoonContainer != null)
            {
                // Reset here; the ComingSoon branch or the upcoming-card check below can turn it
                // on again.
                comingSoonContainer.SetActive(false);
            }

            // specific settings for each display location
            if(displayLocation == DisplayLocation.Deck)
            {
                // Deck cards are forced active on each refresh.
                gameObject.SetActive(true);

                if(hasNewCardId)
                {
                    // When the slot receives a new card, it pops from 0.8 to full scale over 0.3
                    // seconds.
                    transform.GetComponent<RectTransform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    transform.GetComponent<RectTransform>().DOScale(1.0f, 0.3f).SetEase(Ease.InOutBounce).Play();
                }
            }
            else if(displayLocation == DisplayLocation.TierUI)
            {
                // The tier view drops progress, level and mana cost, and progressionDisplay and
                // levelText must be assigned here.
                progressionDisplay.SetActive(false);
                levelText.gameObject.SetActive(false);
                costText.transform.parent.gameObject.SetActive(false);
                // The tier layout shrinks the border and inner border by 21 and raises the card
                // back by 21 from their cached originals, so calling this again gives the same
                // layout. MarkCardUnfound, MarkCardFound and MarkCardComingSoon restore the
                // cached sizes instead.
                border.rectTransform.sizeDelta = new Vector2(originalBorderSizeDelta.x, originalBorderSizeDelta.y - 21.0f);
                innerBorder.rectTransform.offsetMin = new Vector2(originalInnerBorderOffsetMin.x, originalInnerBorderOffsetMin.y - 21.0f);
                cardbackXform.offsetMin = new Vector2(originalCardBackOffsetMin.x, originalCardBackOffsetMin.y + 21.0f);
            }
            else if(displayLocation == DisplayLocation.DonationUI)
            {
                // hide mana cost so that the card names line up
                costText.transform.parent.gameObject.SetActive(false);
            }
            else if(displayLocation == DisplayLocation.ComingSoon)
            {
                // hide mana cost so that the card names line up
                manaCostBlock.SetActive(false);
                // The countdown text inside is filled by DoComingSoonUpdate.
                comingSoonContainer.SetActive(true);
            }

            // do additional overriding updates for certain display locations
            if(pmc != null && pmc.player != null && !pmc.player.HasCard(cardId))
            {
                // Upcoming cards are listed in order, and the card's index in that list decides
                // how DoComingSoonUpdate shows it.
                var cardsInOrder = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC(), CardType.Any);
                for(int i = 0; i < cardsInOrder.Count; i++)
                {
                    if(cardId == cardsInOrder[i])
                    {
                        // This overrides whatever look the location branch applied, so an unowned
                        // upcoming card always ends in the coming-soon look.
                        MarkCardComingSoon();
                        DoComingSoonUpdate(i);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing without a glow object or in the tier view.
        /// </summary>
        public void ShowUpgradeAnimation()
        {
            if(cardUpgradeGlow == null || displayLocation == DisplayLocation.TierUI)
            {
                return;
            }

            // RefreshUI calls this on every refresh of an upgradable card, so old sequences are
            // killed first to keep them from stacking.
            HideUpgradeAnimation();

            cardUpgradeGlow.SetActive(true);
            upgradeCardFlash.gameObject.SetActive(true);

            // The flash sequence restarts forever until HideUpgradeAnimation kills it.
            upgradeCardFlashSequence = DOTween.Sequence().SetLoops(-1, LoopType.Restart);
            upgradeCardGlowSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);

            // Each run starts the flash at its left rest position.
            upgradeCardFlash.anchoredPosition = new Vector3(-(33.0f), 0, 0);

            // Punches the arrow scale by 0.2 over 0.5 seconds, with vibrato and elasticity at 0,
            // shaped by upgradeArrowBounce.
            upgradeCardBounceTween = levelUpArrow.rectTransform
                .DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 0, 0.0f)
                .SetEase(upgradeArrowBounce);
            
            // Slides the flash to x 260 over 0.9 seconds.
            upgradeCardFlashTween = upgradeCardFlash
                .DOAnchorPos(new Vector3(260, 0, 0), 0.9f, false)
                .SetEase(Ease.OutQuad);
            
            // Timeline: bounce from 0 to 0.5 s, flash from 0.05 to 0.95 s, then a 2 s pause
            // appended after 0.95 s, so each loop lasts about 2.95 s.
            upgradeCardFlashSequence.Append(upgradeCardBounceTween);
            upgradeCardFlashSequence.Insert(0.05f, upgradeCardFlashTween);
            upgradeCardFlashSequence.AppendInterval(2.0f);
        }
        /// <summary>
        /// Safe to call when nothing is running, and it returns the flash, glow and arrow to rest.
        /// </summary>
        public void HideUpgradeAnimation()
        {
            // reset to starting position
            if(upgradeCardFlashSequence != null)
            {
                // Killing the sequence also stops the bounce and flash tweens nested in it.
                upgradeCardFlashSequence.Kill();
                upgradeCardFlashSequence = null;
            }

            if(upgradeCardFlash != null)
            {
                // Returns the flash to its start position so the next run begins there.
                upgradeCardFlash.anchoredPosition = new Vector3(-(33.0f), 0, 0);
                upgradeCardFlash.gameObject.SetActive(false);
            }

            if(upgradeCardGlowSequence != null)
            {
                upgradeCardGlowSequence.Kill();
                upgradeCardGlowSequence = null;
            }

            // turn off glow
            if(cardUpgradeGlow != null)
            {
                cardUpgradeGlow.SetActive(false);
            }

            // Restores the arrow's scale if the punch was cut off mid-way; levelUpArrow must be
            // assigned.
            levelUpArrow.rectTransform.localScale = Vector3.one;
        }

        public void DisplaySelectionGlow()
        {
            selection.gameObject.SetActive(true);
        }

        public void HideSelectionGlow()
        {
            selection.gameObject.SetActive(false);
        }

        public void HideCard()
        {
            // Only the alpha changes, so the object stays active.
            canvasHider.alpha = 0.0f;
        }

        public void ShowCard()
        {
            // Keeps empty or unruled slots invisible even when a move tween completes onto them.
            if(cardId == CardId.None || metaCardRule == null)
            {
                return;
            }

            canvasHider.alpha = 1.0f;
        }

        private void SetCardBackVisible(bool visible)
        {
            cardBack.SetActive(visible);
        }

        //
        // Mark the card in various ways
        //

        public void MarkCardUnfound()
        {
            // Clearing the flag lets a later MarkCardComingSoon run in full.
            isComingSoon = false;

            // 1) hide additional UI elements
            progressionDisplay.SetActive(false);
            levelText.gameObject.SetActive(false);

            if(displayLocation != DisplayLocation.TierUI)
            {
                // Outside the tier view, the cached layout undoes any tier or coming-soon shift,
                // and the tier label shows the zero-based AvailableTier plus one, so tier 0 reads
                // as 1.
                border.rectTransform.sizeDelta = originalBorderSizeDelta;
                innerBorder.rectTransform.offsetMin = originalInnerBorderOffsetMin;
                cardbackXform.offsetMin = originalCardBackOffsetMin;

                // update tier unlock text
                tierUnlockText.text = String.Format(I2.Loc.ScriptLocalization.Get("TierNumber"), metaCardRule.AvailableTier + 1);
            }

            // 2) show/hide additional UI elements
            if(manaCostBlock != null)
            {
                manaCostBlock.SetActive(displayLocation != DisplayLocation.TierUI);
            }

            if(comingSoonContainer != null)
            {
                comingSoonContainer.SetActive(false);
            }

            // 3) show grayscale over all images
            foreach(Image image in cardImages)
            {
                // don't gray out the glow so it can backlight the card
                if(cardUpgradeGlow != null && image.gameObject == cardUpgradeGlow)
                {
                    continue;
                }
                else
                {
                    // Needs pmc and its deck builder set, because the grayscale material is taken
                    // from there.
                    image.material = pmc.mainMenu.deckBuilder.grayscaleMaterial;
                }
            }

            // 4) show gray text
            for (int i = 0; i < cardTexts.Length; i++)
            {
                // Texts whose names start with Released or UnlockTier keep their colour, and their
                // saved colour entries are left untouched.
                if(cardTexts[i].name.StartsWith("Released") || cardTexts[i].name.StartsWith("UnlockTier")) 
                {
                    continue;
                }

                TextMeshProUGUI text    = cardTexts[i];
                // The current colour is saved before greying, unless the text is already grey.
                if(!isTextGray)
                    originalTextColors[i]   = text.color;
                text.color              = Color.gray;
            }
            isTextGray = true;

            // last) update level label from Level to Name
            if(displayLocation != DisplayLocation.TierUI)
            {
                // The level label is reused to show the card's name.
                levelText.text      = I2.Loc.ScriptLocalization.Get(metaCardRule.CardId + "_Name");
                levelText.gameObject.SetActive(true);
            }
            
            // The card stays pressable, so an Unfound card opens the info panel through
            // OnCardPress.
            GetComponent<Button>().interactable = true;
        }

        public void MarkCardFound()
        {
            // Leaves the coming-soon state so a later MarkCardComingSoon applies again.
            isComingSoon = false;

            // 1) Show unhidden progression UI
            progressionDisplay.SetActive(displayLocation != DisplayLocation.TierUI);
            // Level and progress stay hidden in the tier view.
            levelText.gameObject.SetActive(displayLocation != DisplayLocation.TierUI);

            if(displayLocation != DisplayLocation.TierUI)
            {
                border.rectTransform.sizeDelta = originalBorderSizeDelta;
                innerBorder.rectTransform.offsetMin = originalInnerBorderOffsetMin;
                cardbackXform.offsetMin = originalCardBackOffsetMin;
            }

            // 2) show/hide additional UI elements
            if(manaCostBlock != null)
            {
                manaCostBlock.SetActive(displayLocation != DisplayLocation.TierUI);
            }

            if(comingSoonContainer != null)
            {
                comingSoonContainer.SetActive(false);
            }

            // 3) show normal material
            foreach(Image image in cardImages)
            {
                // A null material returns each image to the default UI material, including the
                // glow that MarkCardUnfound skipped.
                image.material      = null;
            }

            // 4) show normal text colors
            for (int i = 0; i < cardTexts.Length; i++)
            {
                if(cardTexts[i].name.StartsWith("Released") || cardTexts[i].name.StartsWith("UnlockTier")) 
                {
                    continue;
                }

                TextMeshProUGUI text    = cardTexts[i];
                // Restores the colours saved during greying, skipping the same names
                // MarkCardUnfound skips.
                text.color              = originalTextColors[i];
            }
            isTextGray = false;

            // 5) allow pressing now
            GetComponent<Button>().interactable = true;

            // 6) reset back to normal card back
            SetCardBackVisible(false);

            if(tierUnlockText != null)
            {
                // Clears the tier label that MarkCardUnfound filled.
                tierUnlockText.text = string.Empty;
            }

            SpriteManager.instance.SetCardArt(cardId, icon, border, titanBorder);
        }

        public void MarkCardComingSoon()
        {
            // RefreshUI calls this on every refresh of an upcoming card, so the work runs only on
            // the first entry.
            if(isComingSoon)
                return;

            isComingSoon = true;

            // 1) hide additional UI elements
            progressionDisplay.SetActive(false);
            levelText.gameObject.SetActive(false);
            // Same 21-unit shrink and card-back raise as the tier view, computed from the cached
            // originals.
            border.rectTransform.sizeDelta = new Vector2(originalBorderSizeDelta.x, originalBorderSizeDelta.y - 21.0f);
            innerBorder.rectTransform.offsetMin = new Vector2(originalInnerBorderOffsetMin.x, originalInnerBorderOffsetMin.y - 21.0f);
            cardbackXform.offsetMin = new Vector2(originalCardBackOffsetMin.x, originalCardBackOffsetMin.y + 21.0f);

            // 2) show/hide additional UI elements
            manaCostBlock.SetActive(false);
            comingSoonContainer.SetActive(true);

            // 3) show grayscale over all images
            foreach(Image image in cardImages)
            {
                // Unlike MarkCardUnfound, this also greys the glow image.
                image.material = pmc.mainMenu.deckBuilder.grayscaleMaterial;
            }

            // 4) show gray text
            for (int i = 0; i < cardTexts.Length; i++)
            {
                // Only texts named Released keep their colour here.
                if(cardTexts[i].name.StartsWith("Released")) 
                {
                    continue;
                }

                TextMeshProUGUI text    = cardTexts[i];
                if(!isTextGray)
                    originalTextColors[i]   = text.color;
                text.color              = Color.gray;
            }
            isTextGray = true;
        }

        //
        // Card press logic
        //

        public void OnCardPress()
        {
            // Library and Deck presses go to the deck builder, and Deck presses also pass the slot
            // index.
            if(displayLocation == DisplayLocation.Library)
            {
                pmc.mainMenu.deckBuilder.OnLibraryPress(this);
            }
            else if(displayLocation == DisplayLocation.Deck)
            {
                pmc.mainMenu.deckBuilder.OnDeckPress(this, slotIndex);
            }
            else if(displayLocation == DisplayLocation.DonationUI)
            {
                pmc.mainMenu.clanScreen.clanHub.donationSelectionUI.OnCardPress(this);
            }
            else if(displayLocation == DisplayLocation.ComingSoon)
            {
                // don't do an info panel for upcoming card, just show an explanatory message that it's locked
                var timeUntilRelease = metaCardRule.ReleaseDate - GameMaster.instance.ClientTimeUTC();
                // Time left is the release date minus client UTC now, shown as floating text.
                pmc.mainMenu.ShowFloatingText(String.Format(I2.Loc.ScriptLocalization.Get("CardReleasedIn"), UIStringUtils.TimeStringForSeconds(timeUntilRelease, false, true)), Color.white);
            }
            else
            {
                // can't fit id + level directly in cardid
                PublicCard cardToDisplay = new PublicCard() 
                { 
                    CardId = cardId, 
                    Level = 0, 
                };

                // The panel receives only the id, at level 0.
                pmc.mainMenu.infoPanel.InitializeCardUI(cardToDisplay, false);
            }
        }

        //
        // Move Tween
        //

        public void PlayMoveTween(MetaCardRule rule, Vector3 moveTarget, PlayerModelCoordinator coordinator, DeckBuildingCardUI targetCard)
        {
            // The player must own this card, because its progress is read without a null check.
            MetaRuleset metaRules = GameMaster.instance.MetaRuleset;

            metaCardRule = rule;
            cardId = rule.CardId;

            Card card = coordinator.player.GetCardById(cardId);
            CardRule battleRule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);

            progresSlider.value             = card.ProgressBarValue(metaRules);
            levelProgressText.text          = card.ProgressBarDisplayText(metaRules);

            if(card.CanUpgrade(metaRules))
            {
                sliderFill.color            = SpriteManager.instance.XPBarUpgrade;
                levelUpArrow.sprite         = SpriteManager.instance.upgradeUpgradeArrow;
                fillBG.sprite               = SpriteManager.instance.upgradeUpgradeBG;
            }
            else
            {
                sliderFill.color                = SpriteManager.instance.XPBarNormal;
                levelUpArrow.sprite             = SpriteManager.instance.normalUpgradeArrow;
                fillBG.sprite                   = SpriteManager.instance.normalUpgradeBG;
            }
            
            displayNameText.text    = I2.Loc.ScriptLocalization.Get(metaCardRule.CardId + "_Name");

            SpriteManager.instance.SetCardArt(cardId, icon, border, titanBorder);
            
            costText.text = battleRule.ManaCost.ToString();
            levelText.text = String.Format(I2.Loc.ScriptLocalization.Get("LevelDisplay"), card.DisplayLevel());

            // Starts from the parent's origin, then moves in world space to moveTarget.
            transform.localPosition = Vector3.zero;
            gameObject.SetActive(true);

            // Killing the running move first prevents two tweens from driving the transform at
            // once.
            if(moveTween != null)
            {
                moveTween.Kill();
                moveTween = null;
            }

            // On completion, the target card is revealed through ShowCard, which applies its own
            // id and rule checks, and this moving copy is deactivated.
            moveTween = transform.DOMove(moveTarget, moveTweenDuration, snapping: false)
                .SetEase(moveTweenEase)
                .OnComplete(()=>
                {
                    targetCard.ShowCard();
                    gameObject.SetActive(false);
                });
        }

        public void HideIfNotMoving()
        {
            // Resets the mana block, coming-soon box and card back before the object may be
            // hidden.
            manaCostBlock.SetActive(true);
            comingSoonContainer.SetActive(false);
            SetCardBackVisible(false);

            // only hide if not currently animating
            // (because input blocking is disabled while animating)
            if(moveTween == null)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true only for the first upcoming card with less than an hour left, telling the
        /// caller to fetch new release data. For example, 45 minutes left gives true, 2 hours gives
        /// false, and an already passed date gives true; RefreshUI ignores the result.
        /// </summary>
        public bool DoComingSoonUpdate(int index)
        {
            // Non-coming-soon cards get no countdown.
            if(!isComingSoon)
            {
                return false;
            }

            var timeUntilRelease = metaCardRule.ReleaseDate - GameMaster.instance.ClientTimeUTC();

            // Later upcoming cards show the card back and a plain label instead of a countdown.
            if(index != 0)
            {
                // if card is not the first card in the upcoming set, 
                // don't show it's countdown, it's current release date is unknown
                // so it is not yet showing card back
                SetCardBackVisible(true);
                
                comingSoonText.text = String.Empty;
                comingSoonCountdownText.text = I2.Loc.ScriptLocalization.Get("ComingSoon");
                return false;
            }
            else
            {
                SetCardBackVisible(false);
                
                comingSoonText.text = I2.Loc.ScriptLocalization.Get("ReleasedIn");
                // Only the next card in the list shows a live countdown.
                comingSoonCountdownText.text = UIStringUtils.TimeStringForSeconds(timeUntilRelease, false, true);

                // ask to fetch new release data 1 hour before it's release date, to get
                // only the next actual card out
                return timeUntilRelease < TimeSpan.FromHours(1);
            }
        }
    }
}
