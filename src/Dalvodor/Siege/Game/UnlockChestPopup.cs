/*
 * Fills a chest detail popup from the chest reward ruleset for a chest id and tier, then shows it
 * through its PopupHandler and plays an intro animation with DOTween. Show stores the coordinator,
 * callbacks and time-left function in fields that the countdown coroutine and the button handlers
 * use later, so Show must run before those. The buttons shown depend on whether another chest is
 * unlocking and whether this one can be unlocked. Hide stops the countdown as well as hiding the
 * canvas.
 */
using System;
using System.Collections;
using DG.Tweening;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class UnlockChestPopup : MonoBehaviour
    {
        public PopupHandler myCanvas;
        public TextMeshProUGUI tierText;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI goldText;
        public TextMeshProUGUI gemsText;
        public TextMeshProUGUI cardsText;
        public TextMeshProUGUI uncommonCountText;
        public TextMeshProUGUI titanCountText;
        public TextMeshProUGUI rareCountText;
        public TextMeshProUGUI heroicCountText;

        public TextMeshProUGUI costToOpenText;
        public TextMeshProUGUI timeToOpenText;
        public TextMeshProUGUI timeLeftToUnlockText;

        public ChestUI chestUI;
        public Image container;

        public RectTransform animateChestRect;
        public RectTransform unlockChestScaleRect;

        public GameObject unlockButton;
        public GameObject openNowButton;
        public GameObject openNowContainer;

        public GameObject rarityContainer;
        public GameObject rarityPointer;
        public GameObject uncommonContainer;
        public GameObject titanContainer;
        public GameObject rareContainer;
        public GameObject heroicContainer;

        public GameObject bonusCardArea;
        public ChestPopupCard[] bonusCardDisplays;

        public AnimationCurve chestPosAnimCurve;
        public AnimationCurve chestRotAnimCurve;
        public AnimationCurve chestScaleYAnimCurve;
        public AnimationCurve chestScaleXAnimCurve;
        public AnimationCurve infoScaleCurve;

        private bool canAfford = false;
        private PlayerModelCoordinator pmc;
        private Action onStartOpenCallback;
        private Action onOpenNowCallback;
        /// <summary>
        /// Read once for the unlock duration and polled by the countdown, so it must be non-null
        /// whenever somethingIsUnlocking or isUnlockable is true.
        /// </summary>
        private Func<TimeSpan> timeLeft;

        public Sequence chestPopupSequence { get; set; }

        /// <summary>
        /// gemsToOpen defaults to int.MaxValue, so when no cost is given the price shows as
        /// unaffordable unless the gem count equals int.MaxValue.
        /// </summary>
        public void Show(PlayerModelCoordinator coordinator,
            string chestName, int chestId, int chestTier,
            int gemsToOpen = int.MaxValue, bool somethingIsUnlocking = false, bool isUnlockable = false,
            Action onStartOpenCallback = null, Action onOpenNowCallback = null, Func<TimeSpan> timeLeft = null)
        {
            // The player comes from GameMaster's coordinator; the coordinator argument is used
            // only for the gem check, the cost colors and the countdown's loop condition.
            var player = GameMaster.instance.pmc.player;
            this.timeLeft = timeLeft;
            this.onStartOpenCallback = onStartOpenCallback;
            this.onOpenNowCallback = onOpenNowCallback;
            this.pmc = coordinator;

            var metaRuleset = GameMaster.instance.MetaRuleset;
            var chestRewardRuleset = metaRuleset.ChestRewardRuleset;

            goldText.text = chestRewardRuleset.PotentialCoinStringForChest(chestId, chestTier);
            gemsText.text = chestRewardRuleset.PotentialGemStringForChest(chestId, chestTier);
            // The gem row's parent is hidden when the ruleset returns no gem text.
            if (gemsText.text == string.Empty)
                gemsText.transform.parent.gameObject.SetActive(false);
            else
                gemsText.transform.parent.gameObject.SetActive(true);
            cardsText.text = chestRewardRuleset.PotentialCardStringForChest(chestId, chestTier);

            chestUI = SpriteManager.instance.ReplaceChestUI(chestId, chestTier, chestUI);

            nameText.text = chestName;
            // Prestige chests use a per-tier localized name; other chests show the tier one-based,
            // so tier 0 reads as 1.
            if (chestId == metaRuleset.GetChestIDByName("Prestige"))
                tierText.text = I2.Loc.ScriptLocalization.Get($"PrestigeTier_{chestTier}");
            else
                tierText.text = string.Format(I2.Loc.ScriptLocalization.Get("TierNumber"), chestTier + 1);
            // For Prestige chests the player's progress tier, capped at 8, goes to the card count
            // lookups; other chests pass -1.
            var prestigeTier = chestId == metaRuleset.GetChestIDByName("Prestige") ? Mathf.Min(player.PlayerProgress.Tier, 8) : -1;

            var chestRaritySettings = chestRewardRuleset.GetChestById(chestId);
            var uncommonCount = chestRaritySettings.MinimumCardCountForRarity(chestId, Rarity.Uncommon, chestTier, metaRuleset, player, prestigeTier);
            var titanCount = chestRaritySettings.MinimumCardCountForRarity(chestId, Rarity.Titan, chestTier, metaRuleset, player, prestigeTier);
            var rareCount = chestRaritySettings.MinimumCardCountForRarity(chestId, Rarity.Rare, chestTier, metaRuleset, player, prestigeTier);
            var heroicCount = chestRaritySettings.MinimumCardCountForRarity(chestId, Rarity.Heroic, chestTier, metaRuleset, player, prestigeTier);
            var haveBonusCard = chestRaritySettings.BonusCardAwards != null && chestRaritySettings.BonusCardAwards.Count > 0;

            uncommonCountText.text = uncommonCount.ToString("N0");
            titanCountText.text = titanCount.ToString("N0");
            rareCountText.text = rareCount.ToString("N0");
            heroicCountText.text = heroicCount.ToString("N0");
            uncommonContainer.SetActive(uncommonCount > 0);
            titanContainer.SetActive(titanCount > 0);
            rareContainer.SetActive(rareCount > 0);
            heroicContainer.SetActive(heroicCount > 0);
            // The rarity block and its pointer hide only when all four minimum counts sum to zero.
            if (rareCount + uncommonCount + titanCount + heroicCount == 0)
            {
                rarityContainer.SetActive(false);
                rarityPointer.SetActive(false);
            }
            else
            {
                rarityContainer.SetActive(true);
                rarityPointer.SetActive(true);
            }
            bonusCardArea.SetActive(haveBonusCard);
            if (haveBonusCard)
            {
                // Every slot is cleared first so slots from an earlier Show don't stay visible,
                // then one slot is filled per bonus award in list order.
                for (int i = 0; i < bonusCardDisplays.Length; i++)
                {
                    bonusCardDisplays[i].gameObject.SetActive(false);
                }
                int activeCount = 0;
                foreach (var bonusRule in chestRaritySettings.BonusCardAwards)
                {
                    bonusCardDisplays[activeCount].gameObject.SetActive(true);
                    bonusCardDisplays[activeCount].Initialize(bonusRule.CardId, bonusRule.CardQuantity, bonusRule.IntChance);
                    activeCount++;
                }

            }

            // While another chest is unlocking, the unlock button gives way to the open-now gem
            // cost and a live countdown.
            if (somethingIsUnlocking)
            {
                unlockButton.SetActive(false);
                openNowContainer.SetActive(true);
                var gemCost = gemsToOpen;
                costToOpenText.text = gemCost.ToString();
                canAfford = pmc.player.PlayerProgress.Gems >= gemCost;
                if (canAfford)
                    costToOpenText.color = pmc.mainMenu.Shop.canAffordColor;
                else
                    costToOpenText.color = pmc.mainMenu.Shop.cantAffordColor;
                StartCoroutine(UnlockCountdown());
            }
            else
            {
                if (isUnlockable)
                {
                    // Shows how long unlocking this chest would take, with a second unit only
                    // where it is nonzero.
                    timeToOpenText.text = UIStringUtils.TimeStringForSeconds(timeLeft(), false, true);
                    unlockButton.SetActive(true);
                    openNowContainer.SetActive(false);
                }
                else
                {
                    unlockButton.SetActive(false);
                    openNowContainer.SetActive(false);
                }
            }
            // Showing through PopupHandler also registers the back button and sets the menu scroll
            // lock.
            myCanvas.Show();
            AnimateShow();
        }

        public void AnimateShow()
        {
            // Killing a previous sequence stops its tweens from overriding the reset values below
            // when the popup is reopened mid-animation.
            if (chestPopupSequence != null)
            {
                chestPopupSequence.Kill();
                chestPopupSequence = null;
            }
            chestPopupSequence = DOTween.Sequence();

            // The chest starts at zero scale, tilted -25 degrees and offset to (40, 450); the info
            // panel starts at zero scale.
            animateChestRect.localScale = new Vector3(0f, 0f, 0f);
            animateChestRect.localRotation = Quaternion.Euler(0, 0, -25f);
            animateChestRect.anchoredPosition = new Vector3(40, 450, 0f);

            unlockChestScaleRect.localScale = Vector3.zero;

            // Append puts the 0.3 s info scale first, and the Join calls below start the five 0.7
            // s chest tweens at the same time, so the whole sequence lasts 0.7 s.
            var scaleTween = unlockChestScaleRect.DOScale(Vector3.one, 0.3f).SetEase(infoScaleCurve);
            chestPopupSequence.Append(scaleTween);

            var posTween = animateChestRect.DOAnchorPosY(350, 0.7f).SetEase(chestPosAnimCurve);
            var posXTween = animateChestRect.DOAnchorPosX(0, 0.7f).SetEase(Ease.OutCubic);
            var rotationTween = animateChestRect.DOLocalRotateQuaternion(Quaternion.Euler(0, 0, 0), 0.7f).SetEase(chestRotAnimCurve);
            var botScaleHeight = animateChestRect.DOScaleY(1f, 0.7f).SetEase(chestScaleYAnimCurve);
            var botScaleWidth = animateChestRect.DOScaleX(1f, 0.7f).SetEase(chestScaleXAnimCurve);

            chestPopupSequence.Join(posTween);
            chestPopupSequence.Join(posXTween);
            chestPopupSequence.Join(rotationTween);
            chestPopupSequence.Join(botScaleHeight);
            chestPopupSequence.Join(botScaleWidth);

            chestPopupSequence.Play();
        }

        /// <summary>
        /// Refreshes the time-left text about once per real-time second while the popup is visible
        /// and waits one frame at a time while it is hidden; the loop ends when timeLeft reaches
        /// zero or pmc is null.
        /// </summary>
        private IEnumerator UnlockCountdown()
        {
            while (pmc != null && timeLeft().TotalSeconds > 0.0)
            {
                if (myCanvas.IsDisplayed)
                {
                    timeLeftToUnlockText.text = UIStringUtils.TimeStringForSeconds(timeLeft(), false, true);
                    yield return new WaitForSecondsRealtime(1);
                }
                else
                {
                    yield return null;
                }
            }
        }

        public void Hide()
        {
            myCanvas.Hide();
            StopAllCoroutines();
        }

        public void StartOpenClick()
        {
            // Needs the start callback passed to Show; the popup closes after starting the unlock,
            // whereas the gem path leaves it open.
            onStartOpenCallback();
            Hide();
        }

        public void OpenWithGemsClick()
        {
            onOpenNowCallback();
        }
    }
}
