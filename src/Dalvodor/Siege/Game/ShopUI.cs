/*
 * Runs the shop screen: a row of four card slots (three daily cards and a limited bundle card in
 * slot 3), the gold, gem and chest listings, a tier bundle offer, and the buy popups with their
 * purchase animations. Initialize wires in the coordinator and leaves the cards face down;
 * RefreshShopContents then fills every listing from the server's StoreContents and the
 * MetaRuleset, and OnScrollToComplete or the once-per-second timer in Update flips the cards face
 * up with DOTween sequences. currentCardState coordinates these flips: slot updates wait while a
 * flip runs, and Update flips the cards down in the last second before rotation and back up on a
 * later tick. Purchases send web requests or start IAP purchases, then play clone-card animations
 * whose landing callbacks advance the XP bar and refresh the popup; flags such as
 * popUpCountAnimating and bundleSoldOutPending hold back UI changes until those animations finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.Serialization;

namespace Dalvodor.Siege.Game
{
    public class ShopUI : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake to the most recent instance, giving other code a static handle to the
        /// shop; nothing in this class clears it.
        /// </summary>
        public static ShopUI instance = null;

        /// <summary>
        /// Supplied by Initialize. Almost every method reads player data through it, so nothing but
        /// Awake and OnDestroy should run before Initialize.
        /// </summary>
        private PlayerModelCoordinator pmc;

        /// <summary>
        /// Duration in seconds of the scroller tween used by all four ScrollTo methods.
        /// </summary>
        public const float gemScrollDuration = 0.5f;

        private enum ShowingType
        {
            None,
            Spell,
            Warrior,
            Titan
        }

        /// <summary>
        /// State of the card row. FaceUp and FaceDown are resting states set instantly by
        /// SetCardsFaceUp and SetCardsFaceDown; Flipping is set while a flip sequence runs.
        /// RefreshShopContents skips slot updates during Flipping, and Update shows the
        /// refresh-deals button only in FaceUp.
        /// </summary>
        private enum ShopCardState
        {
            FaceUp,
            FaceDown,
            Flipping
        }

        [Header("Base Refs")]
        public Canvas canvas;
        public RectTransform goldContainer;
        public RectTransform gemsContainer;
        public RectTransform chestContainer;
        public GoldUIItem[] goldUIItems;
        public GemUIItem[] gemUIItems;
        public ChestUIItem[] chestUIItems;
        public Material grayscaleMaterial;
        public TextMeshProUGUI shopResetTimer;
        public RectTransform scrollerTransform;
        public ShopChestPopup chestPopup;
        public RectTransform chestPopupRect;
        public Button[] cardButtons;
        public DeckBuildingCardUI[] shopCards;
        public TextMeshProUGUI[] costTexts;
        public TextMeshProUGUI[] cardRarities;
        public GameObject[] cardManaBlocks;
        public GameObject[] cardBacks;
        public GameObject[] cardRarityContainers;
        public Image[] cardLabelBackgrounds;
        public CanvasGroup newCardBG;
        public PurchaseCoinsPopup purchaseCoinsPopup;
        
        [Header("Popup")]
        public PopupHandler buyCardPopup;
        public DeckBuildingCardUI shopPopupCard;
        public TextMeshProUGUI costPopupText;
        public TextMeshProUGUI costMultiPopupText;
        public TextMeshProUGUI cardsLeftText;
        public TextMeshProUGUI cardsLeftButtonTitle;
        public GameObject popupButtons;
        public TextMeshProUGUI popupRarity;
        public Button buyCardButton;
        public ParticleSystem popUpCardEffect;
        public ParticleSystem popUpCardUpgradeEffect;
        public Image popUpCardPurchaseFlash;
        public Transform buyCardPopupScaler;
        public RectTransform popUpCardXPRect;
        public TextMeshProUGUI popUpCardXPText;
        public Slider popUpCardXPSlider;

        /// <summary>
        /// Set true by the scale-in tween's OnPlay in PopupCard and false in ClosePopup; PopupCard
        /// replays the scale-in only while it is false, so refreshing an already open popup does
        /// not restart the animation.
        /// </summary>
        public bool isPopUpOpen { get; set; }
        private DG.Tweening.Tweener popUpXPPunch = null;
        private DG.Tweening.Tweener popUpXPFlash = null;
        /// <summary>
        /// Purchase animation state. popUpCanUpgrade and forcePopUpUpgrade gate the upgrade effect
        /// in RefreshPopUpCardCount; popUpCountAnimating stays true from PurchaseCard until the
        /// last clone lands; popUpNewAnimating stays true while a first-copy card plays its longer
        /// entrance.
        /// </summary>
        private bool popUpCanUpgrade = false;
        private bool forcePopUpUpgrade = false;
        private bool popUpCountAnimating = false;
        private bool popUpNewAnimating = false;
        /// <summary>
        /// popUpIsNew, popUpDisplayLevel and currentPopUpCount are loaded by UpdateCardPopUpStatus
        /// from the player's copy of the shown card and then advanced locally, one step per landed
        /// clone, instead of being re-read from the player each time.
        /// </summary>
        private bool popUpIsNew = false;
        private int popUpDisplayLevel = 0;
        private int currentPopUpCount;
        
        [Header("Bundle Card")]
        public Image bundleRarityBorder;
        public Image bundleRarityBackground;
        public RectTransform bundleBackground;
        public RectTransform bundleShine;
        public RectTransform bundleGlare1;
        public RectTransform bundleGlare2;
        public RectTransform bundleArrow;
        public RectTransform bundleTimer;

        public TextMeshProUGUI bundleCountdown;
        public TextMeshProUGUI bundleQuantity;
        public GameObject bundleCardSoldOut;

        [Header("Bundle Popup")]
        public PopupHandler bundlePopup;
        public DeckBuildingCardUI bundlePopupCard;
        public TextMeshProUGUI bundlecostPopupText;
        public TextMeshProUGUI bundleQuantitypopupText;
        public TextMeshProUGUI bundlePopupCountdown;
        public TextMeshProUGUI bundlepopupRarity;
        public Transform bundlePopupScaler;
        public GameObject bundlePopupSoldOut;
        public GameObject bundlePurchaseInfo;
        public GameObject bundlePopupButton;
        public ParticleSystem bundlePopUpEffect;
        public ParticleSystem bundlePopUpUpgradeEffect;
        public Image bundlePopUpPurchaseFlash;
        public Image bundlePopUpCloseButton;
        public RectTransform bundlePopUpXPRect;
        public TextMeshProUGUI bundlePopUpXPText;
        public Slider bundlePopUpXPSlider;

        public bool isBundlePopUpOpen { get; set; }

        [Header("Animation")]
        public ParticleSystem[] newCardEffects;

        [Header("Settings")]
        public Color canAffordColor;
        public Color cantAffordColor;
        /// <summary>
        /// Caps how many clone cards PurchaseCard animates, whatever the purchased quantity; e.g.
        /// buying 8 copies with a cap of 5 animates 5 clones, and the XP counter in the popup
        /// advances 5 steps.
        /// </summary>
        public int maxPopUpCards;

        [Header("Animation Settings")]
        public float cardPreFlipDuration;
        public float cardFlipDuration;
        /// <summary>
        /// Stagger per slot index: slot i's flip starts cardFlipOffset * i seconds after slot 0's,
        /// so the cards turn left to right.
        /// </summary>
        public float cardFlipOffset;
        /// <summary>
        /// cardFaceDownScale multiplies each card's base scale while face down; cardFaceDownOffsetY
        /// is the face-down anchored Y, doubled for slots 2 and 3.
        /// </summary>
        public float cardFaceDownScale;
        public float cardFaceDownOffsetY;
        public AnimationCurve chestPosAnimCurve;
        public AnimationCurve chestRotAnimCurve;
        public AnimationCurve chestScaleAnimCurve;
        public AnimationCurve chestScaleYAnimCurve;
        public AnimationCurve chestScaleXAnimCurve;
        public AnimationCurve popUpCardScaleCurve;
        public AnimationCurve popUpCardAlphaCurve;
        public AnimationCurve popUpCardNewMoveXCurve;
        public AnimationCurve popUpCardNewMoveYCurve;
        public AnimationCurve popUpCardNewScaleCurve;
        public AnimationCurve popUpCardNewAlphaCurve;
        public AnimationCurve scaleInAnimCurve;
        /// <summary>
        /// Sampled at step/total in FlipCardsFaceUp to give each reel step's duration, so the
        /// curve's shape sets how the slot-machine spin speeds up or slows down.
        /// </summary>
        public AnimationCurve slotMachineReelCurve;
        public float popUpCardMoveDuration;
        public float popUpCardNewMoveDuration;
        public Vector2 popUpCardMovePos;
        public float scaleInDuration;
        public float fadeInDuration;

        [Header("Special Offer")]
        public static string GoStoreLastOffer;
        public SpecialOfferCarouselUI specialOfferCarouselA;
        public SpecialOfferCarouselUI specialOfferCarouselB;

        [Header("Refresh Deals")]
        public GameObject RefreshDealsGroup;
        public TextMeshProUGUI RefreshDealsButtonText;
        public TextMeshProUGUI RefreshDealsRefreshesLeftText;
        public TextMeshProUGUI RefreshDealsUnlockText;

        private bool limitedBundleMode = false;
        /// <summary>
        /// Slot whose popup is open: -1 for none, 0 to 2 for the daily cards, 3 for the bundle
        /// card. Purchase methods and animation callbacks index the per-slot arrays with it, so
        /// they need it to be a real slot when they run.
        /// </summary>
        private int nowShowing = -1;
        /// <summary>
        /// Recomputed by every UpdateSpecificCardContents call: true when the store has a limited
        /// bundle and no tutorial is active. While true, slot 3 shows the bundle and slot 2's card
        /// art and price are hidden.
        /// </summary>
        private bool bundleVisible = false;
        private StoreContents shopContents = null;
        /// <summary>
        /// Set when Update sends a store fetch after the rotation time has passed; only
        /// RefreshShopContents clears it, so only one fetch is sent until contents are applied
        /// again.
        /// </summary>
        private bool doingRefresh = false;
        /// <summary>
        /// Set when the cards flip down for a rotation or a deal refresh; Update flips them back up
        /// on a later tick, once they are FaceDown and the rotation time is more than a second
        /// away.
        /// </summary>
        private bool cardRefreshPending = false;
        /// <summary>
        /// bundleSoldOutPending defers the sold-out look after a bundle purchase until the clone
        /// animation ends or the popup closes; bundleIsSoldOut records what SetBundleCardSoldout
        /// last applied and is read by the face-up code.
        /// </summary>
        private bool bundleSoldOutPending = false;
        private bool bundleIsSoldOut = false;
        /// <summary>
        /// Captured in Awake and restored in SetCardsFaceDown, undoing any offset left on the arrow
        /// by its UIBouncer.
        /// </summary>
        private Vector2 bundleArrowStartPos;
        /// <summary>
        /// Time.unscaledTime after which Update next runs its timer block; each run pushes it one
        /// second ahead.
        /// </summary>
        private float nextShopTimerUpdate;
        /// <summary>
        /// Per-slot data with 4 entries for slots 0 to 3, where slot 3 is the bundle; the multi-buy
        /// arrays below hold 3 entries because only the daily slots offer buying all remaining
        /// copies.
        /// </summary>
        private CardId[] cardIds = new CardId[4];
        private bool[] canAfford = new bool[4];
        private bool[] canAffordMulti = new bool[3];
        private int[] cardCosts = new int[4];
        private int[] cardCostsMulti = new int[3];
        private int[] cardsLeft = new int[3];
        /// <summary>
        /// Localized price strings keyed by IAP id; filled lazily from GameMaster.gemStorePrices on
        /// first lookup or replaced wholesale by GotIAPPrices.
        /// </summary>
        private Dictionary<string, string> cachedPrices;
        /// <summary>
        /// One DOTween sequence per slot; both flip methods kill the existing one before building
        /// its replacement, so two flips never drive the same card at once.
        /// </summary>
        private Sequence[] cardFlipSequences = new Sequence[4];
        /// <summary>
        /// Captured once in Initialize; the flip methods scale each card relative to these, so they
        /// depend on Initialize having run.
        /// </summary>
        private Vector3[] cardBaseScales = new Vector3[4];
        private RectTransform[] cardRects = new RectTransform[4];
        /// <summary>
        /// Clone cards currently in flight from PurchaseCard; each removes itself when it lands,
        /// and ClosePopup kills and destroys whatever is left.
        /// </summary>
        private List<PopUpCard> popUpCards = new List<PopUpCard>();
        private ShopCardState currentCardState = ShopCardState.FaceUp;
        
        [Header("Audio")]
        public string addCardSound;
        public string upgradeAvailableSound;
        public string flipCardFaceDownSound;
        public string flipCardFaceUpSound;
        public string flipCardOverSound;
        
        public GameObject tierBundleContainer = null;
        public TextMeshProUGUI tierBundleValueLabel = null;
        public TextMeshProUGUI tierBundleGemLabel = null;
        public TextMeshProUGUI tierBundleGoldLabel = null;
        public TextMeshProUGUI tierBundleTimeLabel = null;
        public TextMeshProUGUI tierBundleGoldAmt = null;
        public TextMeshProUGUI tierBundleGemsAmt = null;
        public TextMeshProUGUI tierBundleHeaderLabel = null;
        public TextMeshProUGUI tierBundleSubheaderLabel = null;
        public TextMeshProUGUI tierBundleCurrencyValue = null;
        public Image tierBundleTierIcon = null;
        public Image tierBundleGoldIcon = null;
        public Image tierBundleGemsIcon = null;
        public ChestUIItem tierBundleChest = null;
        /// <summary>
        /// Tier bundle rule matched by ShowTierBundlePopup; UpdateIAPPrices and
        /// OnTierBundlePurchasePress read its store id and bundle id.
        /// </summary>
        TierBundleRuleV2 bundleRule = null;

        /// <summary>
        /// Kept so ResetUI can kill the chest popup entrance started by OpenChestPopup.
        /// </summary>
        public Sequence chestPurchaseSequence { get; set; }
        
        private void Awake()
        {
            // GotIAPPrices receives the price table whenever the IAP layer reports it; OnDestroy
            // removes the same handler.
            GameMaster.instance.iapInitializedCallbacks += GotIAPPrices;
            instance = this;
            bundleArrowStartPos = bundleArrow.anchoredPosition;
        }

        /// <summary>
        /// Prepares the shop for use: hands the coordinator to the slot and popup card views,
        /// caches each slot's RectTransform and base scale for the flip tweens, closes any popup,
        /// fills every listing from the player's current store contents, and leaves the row face
        /// down.
        /// </summary>
        public void Initialize(PlayerModelCoordinator coordinator)
        {
            pmc = coordinator;

            for(int i = 0; i < 4; ++i)
            {
                shopCards[i].SetPMC(coordinator);
                cardRects[i] = shopCards[i].GetComponent<RectTransform>();
                cardBaseScales[i] = cardRects[i].localScale;
            }

            shopPopupCard.SetPMC(coordinator);
            bundlePopupCard.SetPMC(coordinator);
            ClosePopup();
            RefreshShopContents(pmc.player.StoreContents, pmc.player.StoreDealState, false);
            // The row waits face down until OnScrollToComplete, or the Update timer, flips it up.
            SetCardsFaceDown();
        }

        void OnDestroy()
        {
            // GameMaster may already be destroyed during teardown, so the unsubscribe is guarded.
            if (null != GameMaster.instance)
                GameMaster.instance.iapInitializedCallbacks -= GotIAPPrices;
        }

        /// <summary>
        /// Runs when a scroll onto the shop completes: if the cards are still waiting face down it
        /// plays the full face-up flip, and it shows each carousel's pending special offer that is
        /// not already on screen.
        /// </summary>
        public void OnScrollToComplete()
        {
            if (currentCardState == ShopCardState.FaceDown)
            {
                FlipCardsFaceUp(shopContents);
            }

            if (specialOfferCarouselA.showSpecialOfferPending && !specialOfferCarouselA.specialOfferContainer.activeInHierarchy)
            {
                specialOfferCarouselA.ShowSpecialOffer();
            }

            if (specialOfferCarouselB.showSpecialOfferPending && !specialOfferCarouselB.specialOfferContainer.activeInHierarchy)
            {
                specialOfferCarouselB.ShowSpecialOffer();
            }
        }

        private void UpdateDealRefresh(PlayerStoreDealState dealState)
        {
            // Hidden here on every refresh; Update decides the group's visibility every frame from
            // the rotation timer, CanRefreshDeals and the card state.
            RefreshDealsGroup.SetActive(false);

            // Rich-text red marks a cost the player can't cover; e.g. 40 gems owned against a
            // refresh cost of 50 puts <color=red>50</color> into the button label.
            string gemCost = (pmc.player.PlayerProgress.Gems < dealState.GemCostToRefreshDeals) ?
                string.Format("<color=red>{0}</color>", dealState.GemCostToRefreshDeals) : dealState.GemCostToRefreshDeals.ToString();

            RefreshDealsButtonText.text = string.Format(I2.Loc.ScriptLocalization.Get("RefreshDealsButton"), gemCost);
            RefreshDealsRefreshesLeftText.text = string.Format(I2.Loc.ScriptLocalization.Get("RefreshDealsLeft"), dealState.NumberOfDealRefreshesLeftToday);
            RefreshDealsUnlockText.text = string.Format(I2.Loc.ScriptLocalization.Get("RefreshDealsUnlock"), pmc.player.StoreDealState.TierToUnlockFeature);
            // The unlock hint shows only while the player's display tier is below the tier that
            // unlocks deal refreshes.
            RefreshDealsUnlockText.gameObject.SetActive(pmc.player.DisplayTier() < pmc.player.StoreDealState.TierToUnlockFeature);
        }
        
        /// <summary>
        /// Applies a store snapshot to every listing: card slots, deal refresh, special offers,
        /// gold, gems, chests, the tier bundle and IAP prices. It returns at once in offline mode,
        /// leaving the previous state on screen.
        /// </summary>
        public void RefreshShopContents(StoreContents contents, PlayerStoreDealState dealState, bool contentsAreNew)
        {
            if (GameMaster.instance.offlineMode)
                return;

            shopContents = contents;
            // Clearing this lets Update send another fetch after the next rotation time passes.
            doingRefresh = false;

            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            
            // During a flip the running sequences apply slot contents from their own callbacks, so
            // the cards are not changed in the middle of an animation.
            if (currentCardState != ShopCardState.Flipping)
                UpdateCardContents(contents);

            UpdateDealRefresh(dealState);
            UpdateSpecialOffer();

            // Hides the daily popup's card art when no popup is open.
            SetCardPopupVisibility();
            
            // Gold items
            for (int i = 0; i < rules.StoreRules.GoldItems.Count; ++i)
            {
                // The ruleset may list more gold items than the UI has entries for; the extras are
                // skipped by the length check below.
                GoldStoreItemRule storeItem = rules.StoreRules.GoldItems[i];

                if (goldUIItems.Length < (i + 1))
                    continue;

                GoldUIItem item = goldUIItems[i];
                item.gemCostText.text = storeItem.GemCost.ToString("N0");
                item.goldAmountText.text = storeItem.GoldAmount.ToString("N0");
                item.gemCostText.color = pmc.player.PlayerProgress.CanAfforGold(storeItem) ? canAffordColor : cantAffordColor;
                item.goldNameText.text = I2.Loc.ScriptLocalization.Get(storeItem.GoldId + "_Name");
                // The sprite index is clamped to the last sprite, so item index 3 with only three
                // sprites reuses sprite 2.
                item.goldImage.sprite = SpriteManager.instance.goldPackageSprites[Mathf.Min(i, SpriteManager.instance.goldPackageSprites.Count - 1)];

                // GoldDiscount is the percentage of full price being charged; below 100 the full
                // price is derived back for display, e.g. a cost of 80 gems at GoldDiscount 80
                // shows 80 / 0.8 = 100.
                if (pmc.player.StoreContents.GoldDiscount < 100)
                {
                    item.discountSection.SetActive(true);
                    float basePrice = storeItem.GemCost / (pmc.player.StoreContents.GoldDiscount / 100f);
                    item.discountText.text = basePrice.ToString("N0");
                }
                else
                {
                    item.discountSection.SetActive(false);
                }
            }

            // Gem items
            for (int i = 0; i < rules.StoreRules.GemItems.Count; ++i)
            {
                IapRule item = rules.StoreRules.GemItems[i];

                if (gemUIItems.Length < (i + 1))
                    continue;

                GemUIItem uiItem = gemUIItems[i];
                uiItem.gemIAPId = item.IAPId;
                uiItem.gemID = item.GemId;
                uiItem.gemAmountText.text = item.GemAwardAmount.ToString("N0");
                uiItem.gemNameText.text = I2.Loc.ScriptLocalization.Get(item.GemId + "_Name");
                uiItem.gemImage.sprite = SpriteManager.instance.gemPackageSprites[Mathf.Min(i, SpriteManager.instance.gemPackageSprites.Count - 1)];
            }

            // Chests
            foreach (ChestUIItem item in chestUIItems)
            {
                // Chest prices come from the player's progress and the ruleset, so they are
                // recomputed on every refresh rather than stored.
                int chestCost = pmc.player.PlayerProgress.GetChestCost(rules, item.chestId);

                item.chestTierText.text = string.Format(I2.Loc.ScriptLocalization.Get("TierNumber"), pmc.player.CappedDisplayTier());
                item.chestUI = SpriteManager.instance.ReplaceChestUI(item.chestId, 0, item.chestUI);
                item.chestNameText.text = I2.Loc.ScriptLocalization.Get(GameMaster.instance.MetaRuleset.GetChestById(item.chestId).ChestName + "_Name");
                item.gemCostText.text = chestCost.ToString("N0");
                item.gemCostText.color = pmc.player.PlayerProgress.Gems < chestCost ? cantAffordColor : canAffordColor;

                // Same back-calculation as for gold, e.g. a 300-gem chest at ChestDiscount 75
                // shows 300 / 0.75 = 400 as the full price.
                if(pmc.player.StoreContents.ChestDiscount < 100)
                {
                    item.discountSection.SetActive(true);
                    float basePrice = chestCost / (pmc.player.StoreContents.ChestDiscount / 100f);
                    item.discountText.text = basePrice.ToString("N0");
                }
                else
                {
                    item.discountSection.SetActive(false);
                }


                item.chestCountLeft.SetActive(false);
            }
            
            // Re-running PopupCard refreshes an open popup's prices, counts and rarity from the
            // new snapshot.
            if (nowShowing != -1)
                PopupCard(nowShowing);

            // Gem buttons stay disabled while the IAP manager reports an unfinished purchase.
            if (GameMaster.instance.iapManager != null)
                SetGemButtonsInteractable(!GameMaster.instance.iapManager.OutstandingPurchaseExists());

            if (!string.IsNullOrEmpty(shopContents.tierBundleOfferV2))
            {
                ShowTierBundlePopup(contents, rules);
            }
            else
            {
                tierBundleContainer.SetActive(false);
            }

            // Read by the main menu; true for either a limited card bundle or a tier bundle offer.
            // UpdateSpecificCardContents also sets it true whenever it shows a visible bundle.
            pmc.mainMenu.ShopHasBundleOffer = shopContents.limitedCardBundle != null || (!string.IsNullOrEmpty(shopContents.tierBundleOfferV2));

            specialOfferCarouselA.OnShopRefresh();
            specialOfferCarouselB.OnShopRefresh();
            pmc.mainMenu.launchCarousel.OnShopRefresh();
            // Runs last so the gem items and the tier bundle label show cached store prices after
            // everything else has been filled.
            UpdateIAPPrices();
        }

        private void UpdateSpecialOffer()
        {
            specialOfferCarouselA.UpdateSpecialOffers();
            specialOfferCarouselB.UpdateSpecialOffers();
            pmc.mainMenu.launchCarousel.UpdateSpecialOffers();
        }

        /// <summary>
        /// Looks up the tier bundle rule whose bundleID equals the offered id, stopping at the
        /// first match, and fills the tier bundle panel from bundleRule; the panel is activated
        /// only when bundleRule is set. Tiers are shown one-based, so Tier 2 displays as 3.
        /// </summary>
        private void ShowTierBundlePopup(StoreContents contents, MetaRuleset rules)
        {
            {
                foreach (TierBundleRuleV2 pack in rules.StoreRules.TierBundleItemsV2)
                {
                    if (pack.bundleID == contents.tierBundleOfferV2)
                    {
                        bundleRule = pack;
                        break;
                    }
                }

                if (bundleRule != null)
                {
                    tierBundleValueLabel.text = string.Format("{0}X", bundleRule.ValueAmount);
                    tierBundleGemLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("TierBundleGems"), bundleRule.Tier + 1);
                    tierBundleGoldLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("TierBundleCoins"), bundleRule.Tier + 1);
                    // Time left until the next store rotation; Update overwrites this label each
                    // second with the same countdown.
                    tierBundleTimeLabel.text = UIStringUtils.TimeStringForSeconds(contents.NextStoreRotation - GameMaster.instance.ClientTimeUTC(), true, true);
                    tierBundleGoldAmt.text = bundleRule.GoldCount.ToString("N0");
                    tierBundleGemsAmt.text = bundleRule.GemCount.ToString("N0");

                    tierBundleHeaderLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("TierBundleHeader"), (bundleRule.Tier + 1));
                    // isNewOfferV2 chooses between the two localized descriptions, each formatted
                    // with the one-based tier.
                    tierBundleSubheaderLabel.text = (contents.isNewOfferV2) ? string.Format(I2.Loc.ScriptLocalization.Get("TierBundleNewDescription"), (bundleRule.Tier + 1)) : string.Format(I2.Loc.ScriptLocalization.Get("TierBundleMissedDescription"), (bundleRule.Tier + 1));

                    tierBundleCurrencyValue.text = GetCachedPrice(bundleRule.BundleStoreId);
                    tierBundleTierIcon.sprite = SpriteManager.instance.tierIcons[bundleRule.Tier];
                    // Gold icon values are shifted down by one to index the sprite list while gem
                    // icon values index it directly; both are clamped to the last sprite.
                    tierBundleGoldIcon.sprite = SpriteManager.instance.goldPackageSprites[Mathf.Min(((int) bundleRule.GoldIcon - 1), SpriteManager.instance.goldPackageSprites.Count - 1)];
                    tierBundleGemsIcon.sprite = SpriteManager.instance.gemPackageSprites[Mathf.Min(((int) bundleRule.GemIcon), SpriteManager.instance.gemPackageSprites.Count - 1)];

                    tierBundleChest.chestUI = SpriteManager.instance.ReplaceChestUI(bundleRule.Chest, 0, tierBundleChest.chestUI);
                    tierBundleChest.chestTierText.text = string.Format(I2.Loc.ScriptLocalization.Get("TierNumber"), (bundleRule.Tier + 1));
                    tierBundleChest.chestNameText.text = I2.Loc.ScriptLocalization.Get(rules.GetChestById(bundleRule.Chest).ChestName + "_Name");

                    tierBundleContainer.SetActive(true);
                }
            }
        }

        public void SetCardButtonsInteractable(bool enabled)
        {
            foreach (Button button in cardButtons)
            {
                button.interactable = enabled;
            }
        }
        
        /// <summary>
        /// Refreshes all four slots from a snapshot. Null contents are logged and ignored, leaving
        /// every slot as it was, which is what lets RefreshDeals call FlipCardsFaceDown(null) and
        /// keep the current cards.
        /// </summary>
        public void UpdateCardContents(StoreContents contents)
        {
            if(null == contents)
            {
                Debug.Log("contents = null");
                return;
            }

            // Take all four positions
            for (int cardSlotIndex = 0; cardSlotIndex < 4; ++cardSlotIndex)
            {
                UpdateSpecificCardContents(contents, cardSlotIndex);
            }
        }
        
        /// <summary>
        /// Fills one slot's UI and its cached cost and affordability data. Slots 0 to 2 read
        /// contents.slotCardIds; slot 3 shows the limited bundle, and OverrideCardId replaces the
        /// card it displays so the reel in FlipCardsFaceUp can flash other cards in that slot.
        /// </summary>
        private void UpdateSpecificCardContents(StoreContents contents, int cardSlotIndex, CardId OverrideCardId = CardId.None)
        {
            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            MetaCardRule card = null;
            // Recomputed on every call, so any slot update also refreshes whether the bundle is
            // showing.
            bundleVisible = contents.limitedCardBundle != null && pmc.player.currentActiveTutorial == Tutorial.None;

            // NORMAL SLOTS SET CARD
            if(cardSlotIndex < 3) {
                card = rules.GetCardRule(contents.slotCardIds[cardSlotIndex]);
                cardIds[cardSlotIndex] = contents.slotCardIds[cardSlotIndex];

                // The reel snapshots built in FlipCardsFaceUp leave CardTypesBought null, so
                // during a spin this block is skipped and the slot keeps the costs computed for
                // its real card.
                if (null != contents.CardTypesBought)
                {
                    // Copies left today for this rarity: e.g. a daily cap of 5 with 2 already
                    // bought leaves 3, and the multi-buy cost and affordability below are computed
                    // for those 3 copies.
                    cardsLeft[cardSlotIndex] = rules.StoreRules.MaxCardsPerDay[(int) card.Rarity] - contents.CardTypesBought[(int) card.Rarity];
                    cardCosts[cardSlotIndex] = pmc.player.PlayerProgress.GetCardCost2(contents, rules, card.Rarity, cardSlotIndex, 1);
                    cardCostsMulti[cardSlotIndex] = pmc.player.PlayerProgress.GetCardCost2(contents, rules, card.Rarity, cardSlotIndex, cardsLeft[cardSlotIndex]);
                    canAfford[cardSlotIndex] = pmc.player.PlayerProgress.CanAfforCard(contents, rules, card.CardId, cardSlotIndex, 1);
                    canAffordMulti[cardSlotIndex] = pmc.player.PlayerProgress.CanAfforCard(contents, rules, card.CardId, cardSlotIndex, cardsLeft[cardSlotIndex]);

                    // The price text hides once the day's cap for this rarity is used up.
                    costTexts[cardSlotIndex].gameObject.SetActive(cardsLeft[cardSlotIndex] > 0);
                }
                cardLabelBackgrounds[cardSlotIndex].color = SpriteManager.instance.cardRarityColor[(int)card.Rarity];
            }

            // BUNDLE SLOT SET CARD
            else
            {
                if (bundleVisible)
                {
                    card = rules.GetCardRule(contents.limitedCardBundle.CardId);

                    cardButtons[cardSlotIndex].gameObject.SetActive(true);
                    shopCards[cardSlotIndex].gameObject.SetActive(true);

                    if (OverrideCardId != CardId.None)
                        cardIds[cardSlotIndex] = OverrideCardId;
                    else
                        cardIds[cardSlotIndex] = contents.limitedCardBundle.CardId;

                    // The bundle price is a gem amount that depends only on rarity, so
                    // affordability is a plain comparison with the player's gems.
                    int bundleCardPrice = rules.StoreRules.CardBundleGemCostPerRarity[(int) card.Rarity];
                    cardCosts[cardSlotIndex] = bundleCardPrice;
                    canAfford[cardSlotIndex] = pmc.player.PlayerProgress.Gems >= bundleCardPrice;
                    bundleQuantity.text = "X" + rules.StoreRules.CardBundleQuantityPerRarity[(int)card.Rarity].ToString("N0");

                    // A card already in purchasedLimitedBundle is sold out, but while purchase
                    // clones are still landing the sold-out look is left to bundleSoldOutPending
                    // so the animation can finish first.
                    if (!pmc.player.PlayerProgress.purchasedLimitedBundle.Contains(contents.limitedCardBundle.CardId))
                        SetBundleCardSoldout(false);
                    else if (!popUpCountAnimating)
                        SetBundleCardSoldout(true);
                    
                    pmc.mainMenu.ShopHasBundleOffer = true;
                }

                else
                {
                    // BUNDLE SLOT NOT AVAILABLE
                    cardButtons[cardSlotIndex].gameObject.SetActive(false);
                    // Slot 3's button and card are turned off while no bundle is visible.
                    shopCards[cardSlotIndex].gameObject.SetActive(false);
                }
            }

            // BUNDLE SLOT MANAGE VISIBILITY
            if (cardSlotIndex == 2)
            {
                // With the bundle visible, slot 2's card art and price are hidden while its button
                // stays active; FlipCardsFaceUp turns that button off once its flip ends.
                if (bundleVisible)
                {
                    shopCards[cardSlotIndex].gameObject.SetActive(false);
                    costTexts[cardSlotIndex].gameObject.SetActive(false);
                    cardButtons[cardSlotIndex].gameObject.SetActive(true);
                }
                else
                {
                    shopCards[cardSlotIndex].gameObject.SetActive(true);
                    costTexts[cardSlotIndex].gameObject.SetActive(cardsLeft[cardSlotIndex] > 0);
                    cardButtons[cardSlotIndex].gameObject.SetActive(true);
                }
            }

            // Update a cards UI if it already has a card
            if (cardIds[cardSlotIndex] != CardId.None)
            {
                // Slots whose id is still CardId.None are left as they are; otherwise the card
                // art, price text and price colour are redrawn from the cached arrays.
                shopCards[cardSlotIndex].RefreshUI(cardIds[cardSlotIndex], true);
                costTexts[cardSlotIndex].text = cardCosts[cardSlotIndex].ToString("N0");
                costTexts[cardSlotIndex].color = canAfford[cardSlotIndex] ? canAffordColor : cantAffordColor;

                if (card != null)
                {
                    cardRarities[cardSlotIndex].text = I2.Loc.ScriptLocalization.Get("Rarity_" + ((int)card.Rarity).ToString());
                }
            }
        }
        
        /// <summary>
        /// Snaps every slot instantly into the face-down pose and disables the card buttons; it is
        /// the start pose of FlipCardsFaceUp and the end pose of FlipCardsFaceDown.
        /// </summary>
        public void SetCardsFaceDown()
        {
            SetCardButtonsInteractable(false);

            currentCardState = ShopCardState.FaceDown;

            for (int i = 0; i < 4; ++i)
            {
                cardRarityContainers[i].gameObject.SetActive(false);
                cardRects[i].localScale = cardBaseScales[i] * cardFaceDownScale;

                // Slots 2 and 3 sit twice as low when face down; e.g. with cardFaceDownOffsetY of
                // -20 they rest at -40 while slots 0 and 1 rest at -20.
                float faceDownYFactor = (i == 2 || i == 3) ? 2f : 1f;
                cardRects[i].anchoredPosition = new Vector2(cardRects[i].anchoredPosition.x, cardFaceDownOffsetY * faceDownYFactor);

                if (shopCards[i].progressionDisplay != null)
                {
                    shopCards[i].progressionDisplay.GetComponent<CanvasGroup>().alpha = 0;
                    shopCards[i].progressionDisplay.GetComponent<RectTransform>().localScale = new Vector3(1, 0.25f, 1);
                }

                cardManaBlocks[i].GetComponent<CanvasGroup>().alpha = 0;
                cardManaBlocks[i].GetComponent<RectTransform>().localScale = Vector3.one * 0.25f;
                cardBacks[i].SetActive(true);
                costTexts[i].GetComponent<CanvasGroup>().alpha = 0f;

                // Slot 3 also resets the bundle art: background, arrow and sold-out overlay faded
                // out, the arrow squashed, its bouncer reset and its position restored.
                if(i == 3)
                {
                    bundleBackground.GetComponent<CanvasGroup>().alpha = 0f;
                    bundleArrow.GetComponent<CanvasGroup>().alpha = 0f;
                    bundleArrow.localScale = new Vector3(1, 0.25f, 1);
                    bundleArrow.GetComponent<UIBouncer>().Reset();
                    bundleArrow.anchoredPosition = bundleArrowStartPos;
                    bundleCardSoldOut.GetComponent<CanvasGroup>().alpha = 0f;
                }
            }

            // Slot 2 may have been hidden for the bundle; without a bundle its card has to be
            // active before it flips up.
            if (!bundleVisible)
                shopCards[2].gameObject.SetActive(true);
        }

        /// <summary>
        /// Snaps every slot to the face-up pose and re-enables the card buttons; FlipCardsFaceUp
        /// appends it to its last sequence so the row ends in one consistent state.
        /// </summary>
        public void SetCardsFaceUp()
        {
            SetCardButtonsInteractable(true);

            currentCardState = ShopCardState.FaceUp;

            for (int i = 0; i < 4; ++i)
            {
                cardRarityContainers[i].gameObject.SetActive(true);
                cardRects[i].localScale = cardBaseScales[i];
                cardRects[i].anchoredPosition = new Vector2(cardRects[i].anchoredPosition.x, 0);

                if (shopCards[i].progressionDisplay != null)
                {
                    shopCards[i].progressionDisplay.GetComponent<CanvasGroup>().alpha = 1;
                    shopCards[i].progressionDisplay.GetComponent<RectTransform>().localScale = Vector3.one;
                }

                cardManaBlocks[i].GetComponent<CanvasGroup>().alpha = 1;
                cardManaBlocks[i].GetComponent<RectTransform>().localScale = Vector3.one;
                cardBacks[i].SetActive(false);
                costTexts[i].GetComponent<CanvasGroup>().alpha = 1f;

                // Without a visible bundle the bundle art is simply restored; with one, the
                // face-up sequence fades the background and arrow in itself.
                if(!bundleVisible && i == 3)
                {
                    bundleBackground.GetComponent<CanvasGroup>().alpha = 1f;
                    bundleArrow.GetComponent<CanvasGroup>().alpha = 1f;
                    bundleArrow.localScale = Vector3.one;
                }

                // A sold-out bundle keeps its progress display hidden.
                if (bundleIsSoldOut && i == 3)
                {
                    shopCards[i].progressionDisplay.GetComponent<CanvasGroup>().alpha = 0f;
                }
            }
        }

        /// <summary>
        /// Animates the row from face up to face down. It closes any popup and snaps the row face
        /// up with fresh contents so every tween starts from the same pose. Each slot then waits
        /// cardFlipOffset * i, shrinks its progress display and mana block and fades its price,
        /// scales down and lowers, and half-flips on X to swap in the card back. autoflip chains
        /// straight into FlipCardsFaceUp.
        /// </summary>
        public void FlipCardsFaceDown(StoreContents contents, bool autoflip = false)
        {
            // close it if open
            ClosePopup();
            
            UpdateCardContents(contents);
            SetCardsFaceUp();

            SetCardButtonsInteractable(false);

            currentCardState = ShopCardState.Flipping;

            for (int i = 0; i < 4; ++i)
            {
                cardRarityContainers[i].gameObject.SetActive(false);

                if (cardFlipSequences[i] != null)
                {
                    cardFlipSequences[i].Kill();
                    cardFlipSequences[i] = null;
                }

                int cardIndex = i;
                cardFlipSequences[i] = DOTween.Sequence();
                cardFlipSequences[i].AppendInterval(cardFlipOffset * i);

                if (shopCards[i].progressionDisplay != null)
                {
                    var flipAnim = shopCards[i].progressionDisplay.GetComponent<RectTransform>().DOScaleY(0.25f, cardPreFlipDuration).SetEase(Ease.InBack);
                    cardFlipSequences[i].Append(flipAnim);
                }

                if (i == 3)
                {
                    var arrowFade = bundleArrow.GetComponent<CanvasGroup>().DOFade(0, cardPreFlipDuration);
                    cardFlipSequences[i].Join(arrowFade);
                }

                var manaScale = cardManaBlocks[i].GetComponent<RectTransform>().DOScale(Vector3.one * 0.25f, cardPreFlipDuration).SetEase(Ease.InBack);
                cardFlipSequences[i].Join(manaScale);

                var textFade = costTexts[i].GetComponent<CanvasGroup>().DOFade(0, cardPreFlipDuration);
                cardFlipSequences[i].Join(textFade);
                
                cardFlipSequences[i].AppendCallback(() => {
                    if (shopCards[cardIndex].progressionDisplay != null)
                    {
                        shopCards[cardIndex].progressionDisplay.GetComponent<CanvasGroup>().alpha = 0;
                    }

                    cardManaBlocks[cardIndex].GetComponent<CanvasGroup>().alpha = 0;
                });


                // The flip-down sound plays once, from slot 0's sequence, rather than once per
                // card.
                if (i == 0)
                {
                    cardFlipSequences[i].AppendCallback(() => {
                        AudioManager.instance.PlayUISound(flipCardFaceDownSound, 1f);
                    });
                }

                var scaleDown = cardRects[i].DOScale(cardBaseScales[i] * cardFaceDownScale, cardPreFlipDuration).SetEase(Ease.InOutSine);
                cardFlipSequences[i].Append(scaleDown);

                float faceDownYFactor = (i == 2 || i == 3) ? 2f : 1f;
                var lowerCard = cardRects[i].DOAnchorPosY(cardFaceDownOffsetY * faceDownYFactor, cardPreFlipDuration).SetEase(Ease.InOutSine);
                cardFlipSequences[i].Join(lowerCard);

                if (i == 3)
                {
                    var bgFade = bundleBackground.GetComponent<CanvasGroup>().DOFade(0, cardPreFlipDuration);
                    cardFlipSequences[i].Join(bgFade);
                }

                // X scale goes to zero and back to the face-down width; the card back is switched
                // on at the zero-width midpoint so the swap cannot be seen.
                var closeX = cardRects[i].DOScaleX(0, cardFlipDuration * 0.5f).SetEase(Ease.InCubic);
                cardFlipSequences[i].Append(closeX);
                cardFlipSequences[i].AppendCallback(() => {
                    cardBacks[cardIndex].SetActive(true);
                });
                var closeEndX = cardRects[i].DOScaleX(cardBaseScales[i].x * cardFaceDownScale, cardFlipDuration * 0.5f).SetEase(Ease.OutCubic);
                cardFlipSequences[i].Append(closeEndX);
                // When slot 2 finishes, SetCardsFaceDown snaps the whole row into the face-down
                // pose and sets currentCardState to FaceDown, which Update waits for before
                // flipping back up.
                cardFlipSequences[i].AppendCallback(() => {
                    if (cardIndex == 2)
                    {
                        SetCardsFaceDown();
                    }
                });
            }

            if (autoflip)
            {
                // Autoflip waits for slot 2's sequence, the one ending in SetCardsFaceDown, before
                // flipping up.
                StartCoroutine(FlipCardsFaceUpDelayed(cardFlipSequences[2].Duration(), contents));
            }
        }

        private IEnumerator FlipCardsFaceUpDelayed(float delay, StoreContents contents)
        {
            yield return new WaitForSeconds(delay);
            FlipCardsFaceUp(contents);
        }

        /// <summary>
        /// Reveals the row from face down. It snaps the row face down, then builds one sequence per
        /// shown slot: a staggered wait, an optional slot-machine reel of random cards, a final
        /// half-flip that applies the real contents, a scale-up to base size, and fades for mana,
        /// price and progress. The last slot's sequence ends with SetCardsFaceUp.
        /// </summary>
        public void FlipCardsFaceUp(StoreContents contents)
        {
            ///Peek at the last stored shop rotation to determine if the player has seen this shop.
            ///If already seen, just do a quick flip instead of spinning.
            int lastStoreRotation = PlayerPrefs.GetInt("lastStoreRotationCount", -1);
            // The count is saved immediately, so a second reveal of the same rotation, such as
            // after reopening the shop, takes the quick path.
            bool skipSpin = lastStoreRotation == contents.RotationCount;
            PlayerPrefs.SetInt("lastStoreRotationCount", contents.RotationCount);

            UpdateCardContents(contents);

            SetCardsFaceDown();

            currentCardState = ShopCardState.Flipping;

            Sequence theSequence = null;
            // Without the bundle only slots 0 to 2 animate; slot 3 stays hidden.
            int numCardFaces = bundleVisible ? 4 : 3;

            for (int i = 0; i < numCardFaces; ++i)
            {
                if (cardFlipSequences[i] != null)
                {
                    cardFlipSequences[i].Kill();
                    cardFlipSequences[i] = null;
                }

                int cardIndex = i;
                cardFlipSequences[i] = DOTween.Sequence();
                // After the loop this holds the sequence of the highest animated slot, which the
                // completion callbacks are appended to.
                theSequence = cardFlipSequences[i];
                // With the bundle visible slot 2 gets an empty sequence and no animation, since
                // its card stays hidden while the bundle shows.
                if (bundleVisible && i == 2)
                    continue;
                cardFlipSequences[i].AppendInterval(cardFlipOffset * i);

                CardId overrideBundleCardId = CardId.None;
                // The reel runs only for a rotation not yet seen, outside tutorials and while the
                // main menu is showing the shop.
                if (!skipSpin && TutorialUI.activeTutorial == Tutorial.None && pmc.mainMenu.IsShowingShop())
                {
                    // Unity's integer Random.Range excludes its upper bound, so the jitter is -1
                    // or 0; the step count is 5 + 2i or 6 + 2i, e.g. slot 0 spins 5 or 6 times and
                    // slot 3 spins 11 or 12, so later slots stop later.
                    int newSlotReelCount = 3 + (i * 2) + UnityEngine.Random.Range(-1, 1);
                    newSlotReelCount += 3;

                    // a array of cardlds that will fill the slot
                    CardId[] flipSequence = new CardId[newSlotReelCount];

                    // CardId.MAX marks no neighbour: the first step gets no previous card, and
                    // only the last step gets the slot's real card as its next card.
                    for (int u = 0; u < newSlotReelCount; ++u)
                    {
                        var prevCard = CardId.MAX;
                        var nextCard = CardId.MAX;

                        if (u != 0)
                        {
                            prevCard = flipSequence[u - 1];
                        }

                        if (u == newSlotReelCount - 1)
                        {
                            if(i == 3)
                            {
                                nextCard = contents.limitedCardBundle.CardId;
                            }
                            else
                            {
                                nextCard = contents.slotCardIds[i];
                            }
                        }

                        // Each reel card is chosen by the coordinator for this slot, given the
                        // previous reel card and, on the last step, the real card as context.
                        flipSequence[u] = pmc.GetRandomCardForPlayer(i, prevCard, nextCard);
                    }

                    for (int actionIndex = 0; actionIndex < newSlotReelCount; ++actionIndex)
                    {
                        int flip = actionIndex;
                        // Step duration is the curve at step/total; e.g. with 6 steps the curve is
                        // sampled at 0, 1/6 up to 5/6, never at 1. Each step spends half that
                        // delay closing, half reopening and another half holding.
                        float ratio = (float) flip / (float) newSlotReelCount;
                        float delay = slotMachineReelCurve.Evaluate(ratio);

                        var closeAnim = cardRects[i].DOScaleX(0, delay * 0.5f).SetEase(Ease.InCubic);
                        cardFlipSequences[i].Append(closeAnim);
                        cardFlipSequences[i].AppendCallback(() => {
                            cardBacks[cardIndex].SetActive(false);

                            // A throwaway snapshot puts the reel card in this slot only, with
                            // CardId.MAX elsewhere, and keeps the real bundle so bundleVisible
                            // does not change; since it has no CardTypesBought, costs stay those
                            // of the real card.
                            StoreContents tmp = new StoreContents
                            {
                                slotCardIds = new List<CardId>(4),
                                limitedCardBundle = contents.limitedCardBundle,
                            };
                            for (int scii = 0; scii < 4; scii++)
                            {
                                if (scii == 3)
                                {
                                    // For slot 3 the reel card goes through the override
                                    // parameter, because the bundle branch otherwise reads the
                                    // card from limitedCardBundle; it is reset to None after each
                                    // use.
                                    overrideBundleCardId = scii == cardIndex ? flipSequence[flip] : CardId.MAX;
                                }
                                else {
                                    tmp.slotCardIds.Add(scii == cardIndex ? flipSequence[flip] : CardId.MAX);
                                }
                            }

                            UpdateSpecificCardContents(tmp, cardIndex, overrideBundleCardId);
                            overrideBundleCardId = CardId.None;

                            AudioManager.instance.PlayUISound(flipCardOverSound, 1f);
                        });
                        var closeEndAnim = cardRects[i].DOScaleX(cardBaseScales[i].x * cardFaceDownScale, delay * 0.5f).SetEase(Ease.OutCubic);
                        cardFlipSequences[i].Append(closeEndAnim);
                        cardFlipSequences[i].AppendInterval(delay * 0.5f);
                    }
                }

                var openX = cardRects[i].DOScaleX(0, cardFlipDuration * 0.5f).SetEase(Ease.InCubic);
                cardFlipSequences[i].Append(openX);

                // At the zero-width point of the final flip the real contents are applied, so the
                // reel always ends on the actual card.
                cardFlipSequences[i].AppendCallback(()=> {
                    UpdateSpecificCardContents(contents, cardIndex);
                    cardBacks[cardIndex].SetActive(false);
                    AudioManager.instance.PlayUISound(flipCardOverSound, 1f);
                });

                var openEndX = cardRects[i].DOScaleX(cardBaseScales[i].x * cardFaceDownScale, cardFlipDuration * 0.5f).SetEase(Ease.OutCubic);
                cardFlipSequences[i].Append(openEndX);

                // Holds the card at face-down size for a full flip duration before it scales up.
                cardFlipSequences[i].AppendInterval(cardFlipDuration);

                var scaleUp = cardRects[i].DOScale(cardBaseScales[i], cardPreFlipDuration).SetEase(Ease.InOutSine);
                cardFlipSequences[i].Append(scaleUp);

                var raiseCard = cardRects[i].DOAnchorPosY(0, cardPreFlipDuration).SetEase(Ease.InOutSine);
                cardFlipSequences[i].Join(raiseCard);

                cardFlipSequences[i].AppendCallback(()=>
                {
                    cardManaBlocks[cardIndex].GetComponent<CanvasGroup>().alpha = 1;
                    AudioManager.instance.PlayUISound(flipCardFaceUpSound, 1f);
                });

                // The bundle slot reveals either the sold-out overlay or its progress display,
                // then fades its background in with a small punch and sweeps the shine to twice
                // its own width.
                if (i == 3)
                {
                    if (bundleIsSoldOut)
                    {
                        cardFlipSequences[i].AppendCallback(() =>
                        {
                            shopCards[cardIndex].progressionDisplay.GetComponent<CanvasGroup>().alpha = 0;
                        });

                        var soldOutFadeIn = bundleCardSoldOut.GetComponent<CanvasGroup>().DOFade(1, cardPreFlipDuration);
                        cardFlipSequences[i].Append(soldOutFadeIn);
                    }
                    else
                    {
                        cardFlipSequences[i].AppendCallback(() => shopCards[cardIndex].progressionDisplay.GetComponent<CanvasGroup>().alpha = 1f);
                        var progressPinImageFlipY = shopCards[i].progressionDisplay.GetComponent<RectTransform>().DOScaleY(1, cardPreFlipDuration).SetEase(Ease.OutBack);
                        cardFlipSequences[i].Append(progressPinImageFlipY);
                    }
                    
                    var bgFadeIn = bundleBackground.GetComponent<CanvasGroup>().DOFade(1, cardPreFlipDuration);
                    cardFlipSequences[i].Join(bgFadeIn);

                    // Scale and shine position are reset before the punch and sweep so repeated
                    // reveals start from the same pose.
                    bundleBackground.localScale = Vector3.one;
                    
                    var bgFxPunch = bundleBackground.DOPunchScale(Vector3.one * 0.05f, 0.2f);
                    cardFlipSequences[i].Join(bgFxPunch);
                    
                    bundleShine.anchoredPosition = Vector3.zero;
                    var bgFxMove = bundleShine.DOAnchorPosX(bundleShine.rect.width * 2, 0.3f).SetEase(Ease.InSine);
                    cardFlipSequences[i].Join(bgFxMove);
                } else {
                    cardFlipSequences[i].AppendCallback(() => shopCards[cardIndex].progressionDisplay.GetComponent<CanvasGroup>().alpha = 1);

                    var progressPinImageFlipY = shopCards[i].progressionDisplay.GetComponent<RectTransform>().DOScaleY(1, cardPreFlipDuration).SetEase(Ease.OutBack);
                    cardFlipSequences[i].Append(progressPinImageFlipY);
                }

                var manaScale = cardManaBlocks[i].GetComponent<RectTransform>().DOScale(Vector3.one, cardPreFlipDuration).SetEase(Ease.OutBack);
                cardFlipSequences[i].Join(manaScale);

                var textFadeIn = costTexts[i].GetComponent<CanvasGroup>().DOFade(1, cardPreFlipDuration);
                cardFlipSequences[i].Join(textFadeIn);

                if(i == 3)
                {
                    var arrowFlipY = bundleArrow.DOScaleY(1, cardPreFlipDuration).SetEase(Ease.OutBack);
                    cardFlipSequences[i].Append(arrowFlipY);

                    var arrowFadeIn = bundleArrow.GetComponent<CanvasGroup>().DOFade(1, cardPreFlipDuration);
                    cardFlipSequences[i].Join(arrowFadeIn);
                }

                var container = cardRarityContainers[i];

                // The rarity label comes back last; for the bundle slot the arrow bouncer starts
                // at the same moment.
                cardFlipSequences[i].AppendCallback(() =>
                {
                    if (cardIndex == 3)
                    {
                        bundleArrow.GetComponent<UIBouncer>().Play();
                    }
                    container.SetActive(true);
                });
            }

            // SetCardsFaceUp runs when the last slot's sequence ends, restoring FaceUp and the
            // card buttons; with the bundle shown, slot 2's button is then turned off.
            theSequence.AppendCallback(SetCardsFaceUp);
            theSequence.AppendCallback(() => {
                if (bundleVisible) {
                    cardButtons[2].gameObject.SetActive(false);
                }
            });
        }

        /// <summary>
        /// Relabels only the Package1 gem item as free; the next UpdateIAPPrices call overwrites
        /// that label with the store price.
        /// </summary>
        public void SetFirstGemOptionFree()
        {
            foreach (GemUIItem item in gemUIItems)
            {
                if (item.gemID == GemId.Package1)
                {
                    item.realMoneyCostText.text = I2.Loc.ScriptLocalization.Get("Free");
                }
            }
        }

        /// <summary>
        /// Writes each gem item's store price, or a debug label in debug purchase mode, and the
        /// tier bundle price. A missing id makes GetCachedPrice mark every gem item unavailable and
        /// disable the buttons; the final line then sets interactability from whether a purchase is
        /// outstanding.
        /// </summary>
        public void UpdateIAPPrices()
        {
            foreach (GemUIItem item in gemUIItems)
            {
                item.realMoneyCostText.text = GameMaster.instance.DebugGemPurchase ? "Debug: FREE!" : GetCachedPrice(item.gemIAPId);
            }

            if (bundleRule != null)
            {
                tierBundleCurrencyValue.text = GameMaster.instance.DebugGemPurchase ? "Debug: FREE!" : GetCachedPrice(bundleRule.BundleStoreId);
            }

            SetGemButtonsInteractable(!GameMaster.instance.iapManager.OutstandingPurchaseExists());
        }

        /// <summary>
        /// Looks up a localized store price, copying GameMaster.gemStorePrices into the cache on
        /// first use. Returns the localized Unavailable text when there is no table or no entry,
        /// and as a side effect relabels every gem item the same way.
        /// </summary>
        private string GetCachedPrice(string iapId)
        {
            if (cachedPrices == null)
            {
                cachedPrices = GameMaster.instance.gemStorePrices;
            }

            if (cachedPrices == null || !cachedPrices.ContainsKey(iapId))
            {
                //if we don't have a price for this id, display unavailable.
                UpdateGemPricesUnavailable();
                return I2.Loc.ScriptLocalization.Get("Unavailable");
            }

            return cachedPrices[iapId];
        }

        /// <summary>
        /// Leaves debug purchase labels untouched; otherwise marks every gem item unavailable and
        /// disables their buttons.
        /// </summary>
        public void UpdateGemPricesUnavailable()
        {
            if (GameMaster.instance.DebugGemPurchase)
                return;

            foreach (GemUIItem item in gemUIItems)
            {
                item.realMoneyCostText.text = I2.Loc.ScriptLocalization.Get("Unavailable");
            }

            SetGemButtonsInteractable(false);
        }

        /// <summary>
        /// Receives the full price table from GameMaster's IAP callback, replaces any cached one,
        /// and redraws every price from it.
        /// </summary>
        public void GotIAPPrices(Dictionary<string, string> iapPrices)
        {
            cachedPrices = iapPrices;

            UpdateIAPPrices();
        }

        public void ScrollToGems()
        {
            ClosePopup();
            chestPopup.Hide();

            // Moves the content up by the gems section's negative Y so that section reaches the
            // top of the view; unlike the other scroll methods the target is not clamped.
            scrollerTransform.DOAnchorPos(new Vector2(0f, -gemsContainer.anchoredPosition.y), gemScrollDuration);
        }

        public void ScrollToGemsSlow()
        {
            // The target is clamped to content height minus viewport height so the content stops
            // at its end; e.g. 3000 tall content in a 1200 tall mask allows at most 1800, so a
            // section at Y -2400 scrolls to 1800.
            RectTransform mask = scrollerTransform.parent.GetComponent<RectTransform>();
            float max = scrollerTransform.sizeDelta.y - mask.rect.height;

            ClosePopup();
            chestPopup.Hide();

            scrollerTransform.DOAnchorPos(new Vector2(0f, Math.Min(-gemsContainer.anchoredPosition.y, max)), gemScrollDuration);
        }

        public void ScrollToGold()
        {
            RectTransform mask = scrollerTransform.parent.GetComponent<RectTransform>();
            float max = scrollerTransform.sizeDelta.y - mask.rect.height;

            ClosePopup();
            chestPopup.Hide();

            scrollerTransform.DOAnchorPos(new Vector2(0f, Math.Min(-goldContainer.anchoredPosition.y, max)), gemScrollDuration);
        }

        public void ScrollToChests()
        {
            RectTransform mask = scrollerTransform.parent.GetComponent<RectTransform>();
            float max = scrollerTransform.sizeDelta.y - mask.rect.height;

            ClosePopup();
            chestPopup.Hide();

            scrollerTransform.DOAnchorPos(new Vector2(0f, Math.Min(-chestContainer.anchoredPosition.y, max)), gemScrollDuration);
        }

        private void SetCardPopupVisibility()
        {
            // Applies only to the daily popup: nowShowing of -1 hides its card and 0 to 2 shows
            // it; slot 3 leaves it alone.
            if (nowShowing < 3)
            {
                shopPopupCard.gameObject.SetActive(nowShowing != -1);
            }
        }

        /// <summary>
        /// Opens or refreshes the buy popup for a slot and records the slot in nowShowing. Slot 3
        /// uses the bundle popup with its gem price and bundle quantity; slots 0 to 2 use the card
        /// popup with single and multi prices, copies left and rarity. RefreshShopContents and the
        /// last landing purchase clone call it again to refresh an open popup.
        /// </summary>
        public void PopupCard(int slot)
        {
            nowShowing = slot;

            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            MetaCardRule card = GameMaster.instance.MetaRuleset.GetCardRule(cardIds[nowShowing]);

            if (slot == 3)
            {
                bundlePopup.Show();
                bundlePopupButton.SetActive(true);

                if (!isBundlePopUpOpen)
                {
                    // Scales in from half size only when not already open; the open flag is set
                    // when the tween starts playing.
                    bundlePopupScaler.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    bundlePopupScaler.DOScale(1f, scaleInDuration).SetEase(scaleInAnimCurve).OnPlay(() =>
                    {
                        isBundlePopUpOpen = true;
                    });
                }

                // if the flip animation is playing don't update these yet
                if (!popUpCountAnimating && !popUpNewAnimating)
                {
                    bundlePopupCard.RefreshUI(cardIds[nowShowing], true);
                }

                if (!popUpCountAnimating && !popUpNewAnimating)
                {
                    UpdateCardPopUpStatus();
                }

                bundleQuantitypopupText.text = string.Format(I2.Loc.ScriptLocalization.Get("BuyMultipleCards"), rules.StoreRules.CardBundleQuantityPerRarity[(int) card.Rarity]);
                // The bundle popup shows the rarity's enum name, while the daily popup uses the
                // localized Rarity_ key.
                bundlepopupRarity.text = card.Rarity.ToString();
                bundlepopupRarity.color = SpriteManager.instance.cardRarityColor[(int)card.Rarity];

                int bundleCardPrice = rules.StoreRules.CardBundleGemCostPerRarity[(int) card.Rarity];
                bundlecostPopupText.text = bundleCardPrice.ToString("N0");
                bundlecostPopupText.color = pmc.player.PlayerProgress.Gems < bundleCardPrice ? cantAffordColor : canAffordColor;
            }
            else
            {
                buyCardPopup.Show();

                if (!isPopUpOpen)
                {
                    buyCardPopupScaler.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    buyCardPopupScaler.DOScale(1f, scaleInDuration).SetEase(scaleInAnimCurve).OnPlay(() =>
                    {
                        isPopUpOpen = true;
                    });
                }
                
                SetCardPopupVisibility();

                // if the flip animation is playing don't update these yet
                if (!popUpCountAnimating && !popUpNewAnimating)
                {
                    shopPopupCard.RefreshUI(cardIds[nowShowing], true);
                }

                // if the flip animation is playing don't update these yet
                if (!popUpCountAnimating && !popUpNewAnimating)
                {
                    UpdateCardPopUpStatus();
                }

                costPopupText.text = cardCosts[nowShowing].ToString("N0");
                costMultiPopupText.text = cardCostsMulti[nowShowing].ToString("N0");
                // The single-buy price colour copies the slot's price text, which
                // UpdateSpecificCardContents set from canAfford.
                costPopupText.color = costTexts[nowShowing].color;
                costMultiPopupText.color = canAffordMulti[nowShowing] ? canAffordColor : cantAffordColor;
                cardsLeftButtonTitle.text = string.Format(I2.Loc.ScriptLocalization.Get("BuyMultipleCards"), cardsLeft[nowShowing]);
                // The buy buttons disappear once no copies are left today.
                popupButtons.SetActive(cardsLeft[nowShowing] > 0);
                popupRarity.text = I2.Loc.ScriptLocalization.Get("Rarity_" + ((int)card.Rarity).ToString());
                popupRarity.color = SpriteManager.instance.cardRarityColor[(int)card.Rarity];
                cardsLeftText.text = "x" + cardsLeft[nowShowing].ToString("N0");
            }

            // Fades the dimming background to 75% alpha behind the popup.
            newCardBG.DOFade(0.75f, fadeInDuration).SetEase(Ease.OutQuint);
        }

        /// <summary>
        /// Loads the shown card's owned level and count for the purchase animation. If the player
        /// does not own it, popUpIsNew makes the next purchase use the new-card entrance, and the
        /// level and count keep their previous values.
        /// </summary>
        public void UpdateCardPopUpStatus()
        {
            Card playerCard = null;

            if (pmc != null && pmc.player != null)
            {
                playerCard = pmc.player.GetCardById(cardIds[nowShowing], false);
            }

            if(playerCard != null)
            {
                popUpIsNew = false;
                popUpDisplayLevel = playerCard.DisplayLevel();
                currentPopUpCount = playerCard.Quantity;
            }
            else
            {
                popUpIsNew = true;
            }
            forcePopUpUpgrade = false;
        }

        public void PopupInfo()
        {
            InfoForCard(nowShowing);
        }

        /// <summary>
        /// Opens the info panel for a slot's card at the owned level, or at level 0 with the
        /// not-owned flag when the player lacks the card.
        /// </summary>
        public void InfoForCard(int slot)
        {
            Card card = pmc.player.GetCardById(cardIds[slot], false);
            PublicCard publicCard = new PublicCard { CardId = cardIds[slot] };
            if (card != null)
            {
                publicCard.Level = card.Level;
            }
            else
            {
                publicCard.Level = 0;
            }
            pmc.mainMenu.infoPanel.InitializeCardUI(publicCard,card != null);
        }
        
        /// <summary>
        /// Closes both popups and cancels any purchase animation in flight: clones are killed and
        /// destroyed, every animation flag is cleared and nowShowing returns to -1. A sold-out look
        /// deferred during a bundle purchase is applied here, since no landing callback will run to
        /// apply it.
        /// </summary>
        public void ClosePopup()
        {
            for (int i = 0; i < popUpCards.Count; ++i)
            {
                popUpCards[i].moveSequence.Kill();
                Destroy(popUpCards[i].go);
            }

            popUpCards.Clear();

            popUpCountAnimating = false;
            popUpNewAnimating = false;
            popUpIsNew = false;
            isPopUpOpen = false;
            isBundlePopUpOpen = false;
            nowShowing = -1;
            buyCardPopup.Hide();
            bundlePopup.Hide();
            newCardBG.GetComponent<Canvas>().enabled = false;

            if (bundleSoldOutPending)
                SetBundleCardSoldout(true);
        }

        /// <summary>
        /// Each frame updates the carousels and the refresh-deals button; about once a second it
        /// runs the rotation timer, which fetches new contents, flips cards for a rotation, and
        /// updates the countdown labels. It does nothing until the first RefreshShopContents has
        /// set shopContents.
        /// </summary>
        public void Update()
        {
            if(null != GameMaster.instance && null != shopContents)
            {
                specialOfferCarouselA.UIUpdate();
                specialOfferCarouselB.UIUpdate();
                pmc.mainMenu.launchCarousel.UIUpdate();
                // UPDATE DEAL REFRESH

                var timeUntilNextRotation = shopContents.NextStoreRotation - GameMaster.instance.ClientTimeUTC();

                // In the last minute before rotation the refresh-deals button stays hidden;
                // otherwise it shows only when deals can be refreshed and the cards are face up.
                if (timeUntilNextRotation < TimeSpan.FromSeconds(60))
                {
                    RefreshDealsGroup.SetActive(false);
                }
                else
                {
                    bool showRefreshButton = pmc.player.StoreDealState.CanRefreshDeals && currentCardState != ShopCardState.Flipping && currentCardState != ShopCardState.FaceDown;
                    RefreshDealsGroup.SetActive(showRefreshButton);
                    RefreshDealsUnlockText.gameObject.SetActive(pmc.player.DisplayTier() < pmc.player.StoreDealState.TierToUnlockFeature);
                }

                // The timer block runs on unscaled time, so it keeps ticking even with timeScale
                // at 0.
                if (Time.unscaledTime > nextShopTimerUpdate)
                {
                    // Past the rotation time: fetch new contents once, guarded by doingRefresh,
                    // and show 0s.
                    if (timeUntilNextRotation < TimeSpan.Zero)
                    {
                        if (!doingRefresh)
                        {
                            new FetchStoreContentsWebRequest().Send();
                            doingRefresh = true;
                        }

                        if(canvas.enabled)
                            shopResetTimer.text = "0s";
                    }
                    else if (timeUntilNextRotation < TimeSpan.FromSeconds(1) && timeUntilNextRotation > TimeSpan.Zero)
                    {
                        //init the refresh of the shop slot machines
                        nowShowing = -1;
                        // In the final second the popup is closed and face-up cards flip down;
                        // cardRefreshPending makes a later tick flip them back up.
                        cardRefreshPending = true;

                        if (currentCardState == ShopCardState.FaceUp)
                        {
                            FlipCardsFaceDown(shopContents);
                            ClosePopup();
                        }
                    }
                    else
                    {
                        if (canvas.enabled)
                        {
                            string timeString = UIStringUtils.TimeStringForSeconds(shopContents.NextStoreRotation - GameMaster.instance.ClientTimeUTC(), true, true);
                            shopResetTimer.text = tierBundleTimeLabel.text = timeString;
                        }

                        // Flips back up only once the row has settled FaceDown, so a flip-down
                        // still running is not cut off; it uses the shopContents current at that
                        // tick.
                        if(cardRefreshPending && currentCardState == ShopCardState.FaceDown)
                        {
                            cardRefreshPending = false;
                            FlipCardsFaceUp(shopContents);
                        }
                    }

                    // The bundle countdown runs to the sale end; both bundle labels show 0s once
                    // it passes.
                    if (shopContents.limitedCardBundle != null)
                    {
                        var timeUntilBundleExpire = shopContents.limitedCardBundle.UTCEndSale - GameMaster.instance.ClientTimeUTC();

                        if (timeUntilBundleExpire < TimeSpan.Zero)
                        {
                            if (canvas.enabled)
                                bundlePopupCountdown.text = "0s";
                        }
                        else
                        {
                            if (canvas.enabled)
                                bundlePopupCountdown.text = UIStringUtils.TimeStringForSeconds(shopContents.limitedCardBundle.UTCEndSale - GameMaster.instance.ClientTimeUTC(), true, true);
                        }

                        if (canvas.enabled)
                            bundleCountdown.text = bundlePopupCountdown.text;
                    }

                    // Schedules the next timer tick one second ahead.
                    nextShopTimerUpdate = Time.unscaledTime + 1f;
                }
            }
        }

        /// <summary>
        /// Checks gems first and shows the not-enough-gems popup if short. Otherwise, if
        /// CanRefreshDeals allows it, flips the current cards down (null keeps their contents),
        /// marks a flip-up pending for Update, hides the button and sends the refresh request.
        /// </summary>
        public void RefreshDeals()
        {
            if (pmc.player.PlayerProgress.Gems < pmc.player.StoreDealState.GemCostToRefreshDeals)
            {
                NotEnoughGemsPopup.instance.ShowPopup(pmc);
            }
            else if (pmc.player.StoreDealState.CanRefreshDeals)
            {
                FlipCardsFaceDown(null);
                cardRefreshPending = true;

                RefreshDealsGroup.SetActive(false);
                new RefreshDealsWebRequest().Send();
            }
        }

        /// <summary>
        /// Sends the purchase to the server, passing quantity &gt; 1 as the multi-buy flag, then
        /// plays a local animation. Each clone copies the popup card, loses its DeckBuildingCardUI,
        /// Animator and Button so it is only a visual, and starts invisible and not blocking input.
        /// Each landing calls RefreshPopUpCardCount.
        /// </summary>
        public void PurchaseCard(int slot, int quantity, bool useGems)
        {
            new PurchaseCardWebRequest().Send(cardIds[slot], quantity > 1, slot, useGems);

            int safeQuantity = Mathf.Min(quantity, maxPopUpCards);

            // safeguard animation mode to only do one at a time
            popUpCountAnimating = true;

            // Daily slots clone the card popup's card; the bundle slot switches to the bundle
            // popup's card below.
            DeckBuildingCardUI instancedCard = shopPopupCard;

            if(slot == 3)
            {
                instancedCard = bundlePopupCard;

                // Always flag it because we don't know how many cards we'll be purchasing.
                bundleSoldOutPending = true;
                // The bundle popup shows sold out at once, while the bundle card in the row waits
                // for bundleSoldOutPending.
                bundlePopupSoldOut.SetActive(true);
                bundlePurchaseInfo.SetActive(false);
            }

            RectTransform popupCardRect = instancedCard.GetComponent<RectTransform>();
            // Clones go just after the popup card in sibling order, each later clone above the
            // earlier ones.
            int siblingIndex = popupCardRect.GetSiblingIndex() + 1;

            for (int i = 0; i < safeQuantity; ++i)
            {
                PopUpCard popUpCard = new PopUpCard();
                popUpCards.Add(popUpCard);

                GameObject go = Instantiate(instancedCard.gameObject, popupCardRect.parent);
                popUpCard.go = go;
                RectTransform rect = go.GetComponent<RectTransform>();
                rect.SetSiblingIndex(siblingIndex + i);
                DeckBuildingCardUI card = go.GetComponent<DeckBuildingCardUI>();
                Destroy(card);
                Animator animator = go.GetComponent<Animator>();
                Destroy(animator);
                Button button = go.GetComponent<Button>();
                Destroy(button);
                CanvasGroup group = go.AddComponent<CanvasGroup>();
                group.blocksRaycasts = false;
                group.interactable = false;
                group.alpha = 0f;

                int reverseI = (safeQuantity - 1) - i;
                popUpCard.moveSequence = DOTween.Sequence();

                // Staggering is reversed: with 3 clones the delays are 0.30, 0.15 and 0 seconds,
                // so the topmost clone moves first.
                float delayStagger = reverseI * 0.15f;

                // Only the first clone of a purchase can take the new-card entrance, since
                // popUpIsNew is cleared here; it gets its own sorting canvas above the dimmed
                // background and plays the rarity's particle effect.
                if (popUpIsNew)
                {
                    popUpIsNew = false;
                    popUpNewAnimating = true;

                    Canvas canvas = go.AddComponent<Canvas>();
                    canvas.overrideSorting = true;
                    canvas.sortingLayerName = "UI_MiddleGround";
                    newCardBG.GetComponent<Canvas>().enabled = true;
                    newCardBG.alpha = 0f;
                    
                    popUpCard.moveSequence.AppendCallback(() =>
                    {
                        MetaRuleset rules = GameMaster.instance.MetaRuleset;
                        MetaCardRule cardRule = rules.GetCardRule(cardIds[nowShowing]);
                        newCardEffects[(int)cardRule.Rarity].Play();
                    });

                    var newMoveX = rect.DOAnchorPosX(popUpCardMovePos.x, popUpCardNewMoveDuration).SetEase(popUpCardNewMoveXCurve);
                    popUpCard.moveSequence.Append(newMoveX);

                    var newMoveY = rect.DOAnchorPosY(popUpCardMovePos.y, popUpCardNewMoveDuration).SetEase(popUpCardNewMoveYCurve);
                    popUpCard.moveSequence.Join(newMoveY);

                    var newScale = rect.DOScale(Vector3.one * 0.2f, popUpCardNewMoveDuration).SetEase(popUpCardNewScaleCurve);
                    popUpCard.moveSequence.Join(newScale);

                    var newAlpha = group.DOFade(1, popUpCardNewMoveDuration).SetEase(popUpCardNewAlphaCurve);
                    popUpCard.moveSequence.Join(newAlpha);

                    var bgAlpha = newCardBG.DOFade(1f, popUpCardNewMoveDuration).SetEase(popUpCardNewAlphaCurve);
                    popUpCard.moveSequence.Join(bgAlpha);

                    // When the new-card clone lands the background canvas is hidden, the clone
                    // removed and the XP bar advanced; forcePopUpUpgrade is set afterwards, so it
                    // applies to the next landing.
                    popUpCard.moveSequence.AppendCallback(() => {
                        newCardBG.GetComponent<Canvas>().enabled = false;
                        RemovePopUpCard(popUpCard);
                        RefreshPopUpCardCount(slot);
                        forcePopUpUpgrade = true;
                    });
                }
                else
                {
                    // Other clones wait out the new-card entrance, if one is playing, plus their
                    // own stagger.
                    float newDawnDelay = (popUpNewAnimating ? popUpCardNewMoveDuration : 0);
                    popUpCard.moveSequence.AppendInterval(newDawnDelay + delayStagger);
                    
                    var anchorMove = rect.DOAnchorPos(popUpCardMovePos, popUpCardMoveDuration).SetEase(Ease.InQuint);
                    popUpCard.moveSequence.Append(anchorMove);

                    var scaleDown = rect.DOScale(Vector3.one * 0.2f, popUpCardMoveDuration).SetEase(popUpCardScaleCurve);
                    popUpCard.moveSequence.Join(scaleDown);

                    var fadeIn = group.DOFade(1, popUpCardMoveDuration).SetEase(popUpCardAlphaCurve);
                    popUpCard.moveSequence.Join(fadeIn);

                    popUpCard.moveSequence.AppendCallback(() => {
                        RemovePopUpCard(popUpCard);
                        RefreshPopUpCardCount(slot);
                    });
                }

                popUpCard.moveSequence.Play();
            }
        }

        /// <summary>
        /// Taking the clone out of popUpCards is what lets RefreshPopUpCardCount detect the last
        /// landing by an empty list.
        /// </summary>
        private void RemovePopUpCard(PopUpCard card)
        {
            card.moveSequence.Kill();
            Destroy(card.go);
            popUpCards.Remove(card);
        }

        /// <summary>
        /// Advances the popup's XP display by one landed card, for the card popup or, for slot 3,
        /// the bundle popup. It plays a punch and flash, updates the count text and slider, plays
        /// the add or upgrade effect, and when no clones remain ends animation mode and refreshes
        /// the popup.
        /// </summary>
        public void RefreshPopUpCardCount(int slot)
        {
            if (popUpXPPunch != null)
            {
                popUpXPPunch.Kill();
                popUpXPPunch = null;
            }
            if (popUpXPFlash != null)
            {
                popUpXPFlash.Kill();
                popUpXPFlash = null;
            }

            RectTransform xpRect = popUpCardXPRect;
            TextMeshProUGUI xpText = popUpCardXPText;
            Slider xpSlider = popUpCardXPSlider;
            Image purchaseFlash = popUpCardPurchaseFlash;
            DeckBuildingCardUI popupCard = shopPopupCard;
            ParticleSystem cardEffect = popUpCardEffect;
            ParticleSystem upgradeEffect = popUpCardUpgradeEffect;

            if (slot == 3)
            {
                xpRect        = bundlePopUpXPRect;
                purchaseFlash = bundlePopUpPurchaseFlash;
                xpText        = bundlePopUpXPText;
                xpSlider      = bundlePopUpXPSlider;
                popupCard     = bundlePopupCard;
                cardEffect    = bundlePopUpEffect;
                upgradeEffect = bundlePopUpUpgradeEffect;
            }

            // Scale is reset before punching so interrupted punches do not accumulate.
            xpRect.localScale = Vector3.one;
            popUpXPPunch = xpRect.DOPunchScale(Vector3.one * 0.15f, 0.5f);
            popUpXPFlash = purchaseFlash.DOFade(0.85f, 0.1f).SetEase(Ease.OutQuad).OnComplete(() => {
                purchaseFlash.DOFade(0f, 0.1f).SetEase(Ease.InQuad);
            });

            // The next level is capped at 20; at the cap the required count stays that of level
            // 20.
            int nextLevel = (popUpDisplayLevel == 20) ? popUpDisplayLevel : popUpDisplayLevel + 1;

            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            MetaCardRule card = rules.GetCardRule(cardIds[nowShowing]);
            int nextLevelRequiredCount = rules.CardLevelCounts[card.Rarity][nextLevel];

            // An upgrade becomes possible when this landing crosses the requirement: e.g. at count
            // 4 of 5 the flag is set, the count becomes 5 and the check below plays the upgrade
            // effect once. A landing that starts at 5 or above sets no flag and plays no effect.
            if (currentPopUpCount < nextLevelRequiredCount)
            {
                popUpCanUpgrade = true;
            }

            currentPopUpCount++;

            // For a newly owned card the counter restarts at 0, the bar switches to its normal
            // colours and arrow, and the level is re-read from the player's copy of the card.
            if (popUpNewAnimating)
            {
                popUpNewAnimating = false;
                currentPopUpCount = 0;
                popupCard.sliderFill.color = SpriteManager.instance.XPBarNormal;
                popupCard.levelUpArrow.sprite = SpriteManager.instance.normalUpgradeArrow;
                popupCard.fillBG.sprite = SpriteManager.instance.normalUpgradeBG;
                if (pmc != null && pmc.player != null)
                {
                    popUpDisplayLevel = pmc.player.GetCardById(cardIds[nowShowing], false).DisplayLevel();
                }
                nextLevel = (popUpDisplayLevel == 20) ? popUpDisplayLevel : popUpDisplayLevel + 1;
                nextLevelRequiredCount = rules.CardLevelCounts[card.Rarity][nextLevel];
            }

            // At the level cap the text shows the owned count in brackets instead of a fraction.
            if (nextLevel == 20)
            {
                xpText.text = I2.Loc.ScriptLocalization.Get("MaxedOut") + " (" + currentPopUpCount + ")";
            }
            else
            {
                xpText.text = currentPopUpCount + "/" + nextLevelRequiredCount;
            }


            // Fill is count over requirement, e.g. 3 of 5 gives 0.6.
            xpSlider.value = (float)currentPopUpCount / (float)nextLevelRequiredCount;

            // The last clone has landed: animation mode ends, PopupCard redraws the popup from
            // current data, and a deferred bundle sold-out look is applied.
            if (popUpCards.Count < 1)
            {
                popUpCountAnimating = false;
                PopupCard(nowShowing);

                if(slot == 3 && bundleSoldOutPending)
                {
                    SetBundleCardSoldout(true);
                }
            }

            if (currentPopUpCount >= nextLevelRequiredCount)
            {
                if(popUpCanUpgrade || forcePopUpUpgrade)
                {
                    popUpCanUpgrade = false;
                    forcePopUpUpgrade = false;
                    upgradeEffect.Play();
                    popupCard.RefreshUI(cardIds[nowShowing], true);
                    AudioManager.instance.PlayUISound(upgradeAvailableSound, 1f);
                }
            }
            else
            {
                cardEffect.Play();
                AudioManager.instance.PlayUISound(addCardSound, 1f);
            }
        }

        /// <summary>
        /// Buys one copy of the shown slot. If canAfford is false, the bundle leads to the
        /// not-enough-gems popup and a daily slot offers to cover the shortfall in gems. The
        /// confirm lambda reads nowShowing when it fires, not when the popup opens.
        /// </summary>
        public void PurchaseSlot()
        {
            if (GameMaster.instance.offlineMode)
                return;

            // Do player has money?
            if (canAfford[nowShowing])
            {
                // The bundle is bought with gems, for the per-rarity bundle quantity of cards.
                if (nowShowing == 3)
                {
                    MetaCardRule card = GameMaster.instance.MetaRuleset.GetCardRule(cardIds[nowShowing]);
                    int realCardGemCount = GameMaster.instance.MetaRuleset.StoreRules.CardBundleQuantityPerRarity[(int) card.Rarity];
                    PurchaseCard(nowShowing, realCardGemCount, true);
                }

                PurchaseCard(nowShowing, 1, false);
            }

            // Or gold?
            else
            {
                if (nowShowing == 3)
                {
                    NotEnoughGemsPopup.instance.ShowPopup(pmc);
                }
                else
                {
                    PurchaseCoinsForGemsPopup.instance.ShowPopup(GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(cardCosts[nowShowing], pmc.player.PlayerProgress), () => PurchaseCard(nowShowing, 1, true), pmc);
                }
            }
        }

        /// <summary>
        /// Buys every copy left today for the shown daily slot, hiding the buy buttons first so the
        /// multi-buy can't be pressed again; if canAffordMulti is false it offers the gem
        /// conversion for the multi price instead.
        /// </summary>
        public void PurchaseSlotMulti()
        {
            if (GameMaster.instance.offlineMode)
                return;

            if (canAffordMulti[nowShowing])
            {
                popupButtons.SetActive(false);
                PurchaseCard(nowShowing, cardsLeft[nowShowing], false);
            }
            else
            {
                PurchaseCoinsForGemsPopup.instance.ShowPopup(GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(cardCostsMulti[nowShowing], pmc.player.PlayerProgress), () =>
                {
                    popupButtons.SetActive(false);
                    PurchaseCard(nowShowing, cardsLeft[nowShowing], true);
                }, pmc);
            }
        }

        /// <summary>
        /// Opens the gold purchase popup for a gold item with its cost, amount and whether the
        /// player can afford it.
        /// </summary>
        public void ShowPurchaseGold(int index)
        {
            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            GoldStoreItemRule item = rules.StoreRules.GoldItems[index];

            purchaseCoinsPopup.Show(item.GoldId, item.GemCost, item.GoldAmount, index, pmc.player.PlayerProgress.CanAfforGold(item));
        }

        /// <summary>
        /// Does nothing offline; shows the not-enough-gems popup if the item can't be afforded,
        /// otherwise sends the gold purchase request.
        /// </summary>
        public void PurchaseGold(int index)
        {
            if (GameMaster.instance.offlineMode)
                return;

            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            GoldStoreItemRule item = rules.StoreRules.GoldItems[index];

            if(!pmc.player.PlayerProgress.CanAfforGold(item))
            {
                NotEnoughGemsPopup.instance.ShowPopup(pmc);
                return;
            }

            new PurchaseGoldWebRequest().Send(item.GoldId);
        }

        /// <summary>
        /// Disables the gem buttons before starting the store purchase; UpdateIAPPrices and
        /// RefreshShopContents turn them back on only when no purchase is outstanding.
        /// </summary>
        public void PurchaseGems(int index)
        {
            if (null == GameMaster.instance || GameMaster.instance.offlineMode)
                return;

            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            IapRule item = rules.StoreRules.GemItems[index];

            SetGemButtonsInteractable(false);
            GameMaster.instance.iapManager.BeginPurchase(item.IAPId, "GEMS", item.GemId.ToString());
        }

        public void SetGemButtonsInteractable(bool enabled)
        {
            foreach (GemUIItem item in gemUIItems)
            {
                item.purchaseButton.interactable = enabled;
            }
        }

        /// <summary>
        /// Starts the chest popup entrance: the popup begins at zero scale, tilted -25 degrees at
        /// (40, 450), and over 0.7 seconds moves to (0, 250), straightens and grows to full size,
        /// all tweens joined so they run together with the configured curves.
        /// </summary>
        public void OpenChestPopup(int index)
        {
            chestPurchaseSequence = DOTween.Sequence();

            chestPopupRect.localScale = new Vector3(0, 0, 0);
            chestPopupRect.localRotation = Quaternion.Euler(0, 0, -25);
            chestPopupRect.anchoredPosition = new Vector3(40, 450, 0);

            var yMoveAnim = chestPopupRect.DOAnchorPosY(250, 0.7f).SetEase(chestPosAnimCurve);
            var xMoveAnim = chestPopupRect.DOAnchorPosX(0, 0.7f).SetEase(Ease.OutCubic);
            var rotateAnim = chestPopupRect.DOLocalRotateQuaternion(Quaternion.Euler(0, 0, -0), 0.7f).SetEase(chestRotAnimCurve);
            var scaleYAnim = chestPopupRect.DOScaleY(1, 0.7f).SetEase(chestScaleYAnimCurve);
            var scaleXAnim = chestPopupRect.DOScaleX(1, 0.7f).SetEase(chestScaleXAnimCurve);

            chestPurchaseSequence.Append(yMoveAnim);
            chestPurchaseSequence.Join(xMoveAnim);
            chestPurchaseSequence.Join(rotateAnim);
            chestPurchaseSequence.Join(scaleYAnim);
            chestPurchaseSequence.Join(scaleXAnim);

            chestPopup.Show(pmc, index, this);
        }

        /// <summary>
        /// Does nothing offline; checks the chest's current gem price against the player's gems
        /// before sending the purchase request.
        /// </summary>
        public void PurchaseChest(int index)
        {
            if (GameMaster.instance.offlineMode)
                return;

            ChestUIItem chestUI = chestUIItems[index];
            int chestPrice = pmc.player.PlayerProgress.GetChestCost(GameMaster.instance.MetaRuleset, chestUI.chestId);

            if(pmc.player.PlayerProgress.Gems < chestPrice)
            {
                NotEnoughGemsPopup.instance.ShowPopup(pmc);
                return;
            }

            new PurchaseChestWebRequest().Send(chestUI.chestId);
        }

        /// <summary>
        /// Closes the gem popups, kills the chest entrance, hides both buy popups and scrolls the
        /// shop back to the top.
        /// </summary>
        public void ResetUI()
        {
            PurchaseCoinsForGemsPopup.instance.CloseWindow();
            NotEnoughGemsPopup.instance.CloseWindow();
            chestPurchaseSequence.Kill();
            buyCardPopup.Hide();
            bundlePopup.Hide();

            scrollerTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Applies or removes the sold-out look on the bundle card and the bundle popup: overlay,
        /// hidden timer, arrow and glare, disabled button, and the greyscale material on their
        /// images, keeping the popup's close button unchanged. Applying sold out also clears
        /// bundleSoldOutPending.
        /// </summary>
        public void SetBundleCardSoldout(bool isSoldout)
        {
            bundleIsSoldOut = isSoldout;

            // Bundle card
            bundleCardSoldOut.gameObject.SetActive(isSoldout);
            // The overlay is forced fully opaque, since SetCardsFaceDown may have faded it out.
            bundleCardSoldOut.GetComponent<CanvasGroup>().alpha = 1f;
            bundleTimer.gameObject.SetActive(!isSoldout);
            bundleArrow.gameObject.SetActive(!isSoldout);
            bundleShine.gameObject.SetActive(!isSoldout);
            bundleGlare1.gameObject.SetActive(!isSoldout);
            bundleGlare2.gameObject.SetActive(!isSoldout);
            costTexts[3].gameObject.SetActive(!isSoldout);
            cardButtons[3].enabled = !isSoldout;

            Material soldOutMat = isSoldout ? grayscaleMaterial : null;

            bundleBackground.GetComponent<Image>().material = soldOutMat;
            bundleRarityBorder.material = soldOutMat;
            bundleRarityBackground.material = soldOutMat;

            // loop over all card images and apply the sold out material
            foreach (Image image in shopCards[3].GetComponentsInChildren<Image>())
            {
                image.material = soldOutMat;
            }

            // Popup
            bundlePopupSoldOut.SetActive(isSoldout);
            bundlePurchaseInfo.SetActive(!isSoldout);
            bundlepopupRarity.color = Color.white;

            // loop over background assets and apply the sold out material
            foreach (Image image in bundlePopup.GetComponentsInChildren<Image>())
            {
                if (image == bundlePopUpCloseButton)
                    continue;

                image.material = soldOutMat;
            }

            // If we're sold out let's assume all outstanding purchases are processed and hurry and reset the flag
            if (isSoldout && bundleSoldOutPending)
            {
                bundleSoldOutPending = false;
            }
            
            if (bundleArrow.gameObject.activeSelf)
            {
                // The arrow stays visible only while not sold out and when the bundle card is
                // flagged as new.
                bundleArrow.gameObject.SetActive(shopContents.limitedCardBundle.isNewCard);
            }
        }

        /// <summary>
        /// Does nothing offline; disables the gem buttons and starts the store purchase for the
        /// tier bundle matched by ShowTierBundlePopup, which has to have set bundleRule.
        /// </summary>
        public void OnTierBundlePurchasePress()
        {
            if (null == GameMaster.instance || GameMaster.instance.offlineMode)
                return;

            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            SetGemButtonsInteractable(false);
            GameMaster.instance.iapManager.BeginPurchase(bundleRule.BundleStoreId, "TIERBUNDLE", bundleRule.bundleID);
        }
    }
}
