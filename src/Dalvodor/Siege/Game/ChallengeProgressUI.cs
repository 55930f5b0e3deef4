/*
 * Draws a player's progress through one challenge: a wins bar split into reward dividers, loss
 * marks, the chest's current and next gold and card amounts, and a start or end countdown. Show
 * reads the player's ChallengeState and the ChallengeRule and rebuilds the bar. When
 * victoryPending or lossPending is set, Show draws the counts one step back so that AnimateWin or
 * AnimateLoss can advance them. Those animations clear their flag and end by asking ChallengesUI
 * to redraw the progress. Completion raises a reward overlay that blocks Show until
 * OnChallengeChestPress opens the chest. The static pendingOneTimeReward is paid out when the
 * player taps the screen.
 */
using System;
using System.Collections;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using I2.Loc;


namespace Dalvodor.Siege.Game
{

    public class ChallengeProgressUI : MonoBehaviour
    {
        public ChallengeProgressDivider progressBarSeparatorPrefab;

        public GameObject battleButtonIcon;
        public GameObject battleButton;
        public GameObject backButton;

        public RectTransform progressBarSeparatorParent;
        public Slider progressBar;
        public Text progressChallengeTitle;
        public TextMeshProUGUI winsLabel;
        public TextMeshProUGUI currentGoldLabel;
        public TextMeshProUGUI currentCardLabel;

        public TextMeshProUGUI nextGoldLabel;
        public TextMeshProUGUI nextCardLabel;

        public TextMeshProUGUI challengeProgressLabel;
       
        public TextMeshProUGUI timeRemainingLabel;
        public RectTransform[] lossMarks;
        public Image progressChallengeIcon;
       
        public GameObject rewardChestContainer;

        /// <summary>
        /// Shared by every instance. While non-null, Show marks the divider of a just-claimed
        /// reward as Earned, and Update pays it out on a tap through OnOneTimeRewardProgressPress,
        /// which sets it back to null.
        /// </summary>
        public static GenericRewardPayload pendingOneTimeReward;

        /// <summary>
        /// anchorMin.y of the wins container when losses are counted; causalWinContainerBound
        /// replaces it for lossless challenges, which have no loss row, so the container reaches
        /// lower.
        /// </summary>
        private float defaultWinContainerBound = 0.55f;
        private float causalWinContainerBound = 0.25f;
        /// <summary>
        /// Used as the container's sizeDelta.y, with anchoredPosition.y set to half of its
        /// negation, which is 3.
        /// </summary>
        private float winCountainerBorder = -6f;
        /// <summary>
        /// Update only handles a tap for the one-time reward while this is true.
        /// </summary>
        public bool rewardPopupVisible
        {
            get;
            set;
        }
        /// <summary>
        /// When set, Show plays AnimateOpen, which clears it.
        /// </summary>
        public bool openPending
        {
            get;
            set;
        }
        /// <summary>
        /// While set, Show draws one win fewer and hides the timer label, and DoTimerUpdate pauses;
        /// AnimateWin clears it.
        /// </summary>
        public bool victoryPending
        {
            get;
            set;
        }
        /// <summary>
        /// While set, Show draws one loss fewer so that AnimateLoss can reveal the newest mark;
        /// AnimateLoss clears it.
        /// </summary>
        public bool lossPending
        {
            get;
            set;
        }
        public ChestUI championChest;

        ChallengeRule challenge;
        public GameObject lossesContainer;

        [Header("Open Animation")]
        public RectTransform bannerRect;
        public CanvasGroup bannerGroup;
        public RectTransform titleRect;
        public RectTransform infoContainerRect;
        public CanvasGroup infoContainerGroup;
        public RectTransform battleButtonRect;
        public CanvasGroup battleButtonGroup;
        public RectTransform rewardButtonRect;
        public CanvasGroup rewardButtonGroup;

        [Header("Win Animation")]
        public ParticleSystem winEffect;
        public string winBurstSfx;
        public string goldIncreaseSfx;
        public string cardIncreaseSfx;

        [Header("Loss Animation")]
        public RectTransform lossLabelRect;
        public string lossShowSfx;
        public string lossHitSfx;

        [Header("Champion Chest")]
        public CanvasGroup championChestProgressUI;
        public Slider championProgressSlider;
        public TextMeshProUGUI championProgressLabel;
        public RectTransform championChestShield;
        public ParticleSystem championChestPointEffect;
        public ParticleSystem championChestUpgradeEffect;


        [Header("Complete Animation")]
        public Canvas rewardCanvas;
        public Image backgroundFade;
        public RectTransform rewardButtonContainer;
        public RectTransform text;
        public ParticleSystem shine;
        public ParticleSystem textShine;
        public ParticleSystem textEffect;
        public RectTransform textGlow;
        public Button backgroundButton;
        public Button challengeChestButton;

        /// <summary>
        /// Set by Show from the drawn win and loss counts. AnimateOpen skips the battle button
        /// intro when it is true.
        /// </summary>
        private bool challengeComplete;
        /// <summary>
        /// True from AnimateComplete until OnChallengeChestPress. While it is set, Show returns at
        /// once, so the completion overlay can't be redrawn under the player.
        /// </summary>
        private bool challengeCompleteShowing;

        /// <summary>
        /// Each sequence is kept so that its Animate method can kill a running copy before it
        /// builds a new one.
        /// </summary>
        private Sequence openSequence;
        private Sequence winSequence;
        private Sequence completeSequence;
        private Sequence lossSequence;

        /// <summary>
        /// The champion chest progress stays invisible until ShowChampionChestProgress fades it in.
        /// </summary>
        private void Awake()
        {
            championChestProgressUI.alpha = 0;
        }

        /// <summary>
        /// Unity stops coroutines when the object is disabled, so the countdown is restarted on
        /// re-enable, using the isTimed value from the last Show.
        /// </summary>
        void OnEnable()
        {
            if (isTimed)
            {
                StartCoroutine(DoTimerUpdate());
            }
        }

        /// <summary>
        /// Nothing runs until Show has set the challenge. After that, a mouse press or a first
        /// touch pays out a pending one-time reward, but only on main menu tier page 4 while the
        /// reward popup is visible.
        /// </summary>
        void Update()
        {
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null || challenge == null)
            {
                return;
            }

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            if (gameObject.activeInHierarchy)
            {
                if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
                {
                    if (pmc.mainMenu.currentTierPage == 4 && rewardPopupVisible && pendingOneTimeReward != null)
                    {
                        OnOneTimeRewardProgressPress();
                    }
                }
            }
        }

        /// <summary>
        /// Redraws every part of the panel from the rule and the player's state, then starts the
        /// open, complete or timer behaviour that the flags ask for. It does nothing while the
        /// completion overlay is showing.
        /// </summary>
        public void Show(ChallengeRule challenge, bool showRewardAnimation)
        {
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null || challengeCompleteShowing)
            {
                return;
            }

            Player player = GameMaster.instance.pmc.player;

            int wins = player.ChallengeState.Wins;
            int losses = player.ChallengeState.Losses;
            bool losslessChallenge = challenge.MaxLosses == 0;
            // && binds tighter than ||. For example, with MaxLosses 3 and 3 losses this is true,
            // and with MaxLosses 0 only wins >= MaxWins counts. It uses the real counts, before
            // the pending adjustment below.
            bool challengeFailed = (losses >= challenge.MaxLosses) && !(losslessChallenge) || wins >= challenge.MaxWins;

            endTime = challenge.EndDate;
            startTime = challenge.StartDate;
            isTimed = !challenge.isStandard;

            timeRemainingLabel.gameObject.SetActive(isTimed && !victoryPending);

            // Step back to the state before the last battle, so the pending animation can show the
            // change.
            if (victoryPending)
            {
                wins -= 1;
            }

            if (lossPending)
            {
                losses -= 1;
            }

            this.challenge = challenge;

            lossesContainer.SetActive(!(losslessChallenge));
            
            // The grandparent of winsLabel is resized: anchorMin.y is 0.25 for a lossless
            // challenge and 0.55 otherwise.
            RectTransform lossesContainerRect = ((RectTransform)winsLabel.transform.parent.parent).GetComponent<RectTransform>();
            lossesContainerRect.anchorMin = new Vector2(lossesContainerRect.anchorMin.x, losslessChallenge ? causalWinContainerBound : defaultWinContainerBound);
            lossesContainerRect.anchoredPosition = new Vector2(lossesContainerRect.anchoredPosition.x, -(winCountainerBorder) / 2f);
            lossesContainerRect.sizeDelta = new Vector2(lossesContainerRect.sizeDelta.x, winCountainerBorder);


            // Same test as challengeFailed but on the adjusted counts. With victoryPending and
            // wins equal to MaxWins, challengeFailed is true but this is false, so the chest
            // appears only after the win animation.
            challengeComplete = (losses >= challenge.MaxLosses && !(losslessChallenge)) || wins >= challenge.MaxWins;

            //Clear Progressbar
            for (int i = progressBarSeparatorParent.childCount - 1; i >= 0; i--)
            {
                // The loop runs backwards because children are removed by index. Destroy takes
                // effect at the end of the frame, so the new dividers sit beside the old ones
                // until then.
                Destroy(progressBarSeparatorParent.GetChild(i).gameObject);
            }

            //Regen Progressbar
            for (int i = 0; i < challenge.MaxWins; i++)
            {
                OneTimeChallengeRewardRule rewardRule = null;

                //See if this index has any rewards
                foreach (var reward in challenge.OneTimeRewards)
                {
                    // If several rewards need the same win count, the last one in the list is
                    // used.
                    if (reward.WinsRequired - 1 == i)
                    {
                        rewardRule = reward;
                    }
                }

                ChallengeProgressDivider.RewardState state = ChallengeProgressDivider.RewardState.Hidden;
                //If there was one, was it recieved and earned?
                if (rewardRule != null)
                {
                    state = ChallengeProgressDivider.RewardState.Unearned;

                    // A claimed reward is stored as the challenge id, "-->", and the win count,
                    // for example id plus "-->3" for the divider at i = 2.
                    bool received = player.ChallengeHistory.ClaimedChallengeRewards.Contains(challenge.Id + "-->" + (i + 1));

                    //If already received
                    if (received)
                    {
                        state = ChallengeProgressDivider.RewardState.Collected;
                        //If just earned
                        if (pendingOneTimeReward != null)
                        {
                            // Only while a reward is pending: it shows as Earned if the drawn wins
                            // reach it, or as Unearned if the drawn wins are one short. That
                            // happens when victoryPending took one off, for example a WinsRequired
                            // of 3 with a real count of 3 drawn as 2.
                            if (wins == rewardRule.WinsRequired)
                            {
                                state = ChallengeProgressDivider.RewardState.Earned;
                            }
                            else if (wins == rewardRule.WinsRequired - 1)
                            {
                                state = ChallengeProgressDivider.RewardState.Unearned;
                            }
                        }
                    }
                }

                ChallengeProgressDivider div = Instantiate(progressBarSeparatorPrefab, progressBarSeparatorParent);

                // 1 marks the first divider and -1 the last. With MaxWins 1 the single divider
                // gets 1, because the first test wins.
                int showEdge = 0;
                if (i == 0)
                {
                    showEdge = 1;
                }
                else if (i == challenge.MaxWins - 1)
                {
                    showEdge = -1;
                }

                div.Initialize(i != 0, rewardRule, showEdge, state);
            }

            progressBar.value = (float)wins / (float)challenge.MaxWins;

            progressChallengeTitle.text = challenge.GetDisplayName(LocalizationManager.CurrentLanguageCode.ToLower());

            winsLabel.text = wins.ToString();

            // For example, a base of 100 with 20 per tier and 3 wins gives 160. These fields are
            // also the starting values that AnimateWin tweens from.
            currentGoldCount = challenge.ChestContents.GoldMinBase + (challenge.ChestContents.GoldMinPerTier * wins);
            currentGoldLabel.text = currentGoldCount.ToString("N0");

            currentCardCount = challenge.ChestContents.CardCountBase + (challenge.ChestContents.CardCountPerTier * wins);
            currentCardLabel.text = currentCardCount.ToString("N0");

            // The next labels show the amount each further win adds, and they are hidden once the
            // challenge is complete.
            nextGoldLabel.text = string.Format("+{0}", challenge.ChestContents.GoldMinPerTier);
            nextCardLabel.text = string.Format("+{0}", challenge.ChestContents.CardCountPerTier);

            nextGoldLabel.transform.parent.gameObject.SetActive(!(challengeComplete));
            nextCardLabel.transform.parent.gameObject.SetActive(!(challengeComplete));

            challengeProgressLabel.text = string.Format(ScriptLocalization.Get("ChallengeProgress"), wins, challenge.MaxWins);
            
            int lossMarkCount = 0;
            // At most three marks are filled. For example, with MaxLosses 3 and 1 loss, mark 0 is
            // shown and slots 1 and 2 stay visible but empty.
            for (int i = 0; i < Mathf.Min(3, losses); i++)
            {
                lossMarks[i].gameObject.SetActive(true);
                lossMarks[i].transform.parent.gameObject.SetActive(true);
                lossMarkCount++;
            }

            for (int i = lossMarkCount; i < lossMarks.Length; i++)
            {
                lossMarks[i].gameObject.SetActive(false);
                // Unused marks are hidden, and their slot is kept only when its index is below
                // MaxLosses.
                lossMarks[i].transform.parent.gameObject.SetActive(i < challenge.MaxLosses);
            }

            progressChallengeIcon.sprite = SpriteManager.instance.GetChallengeIcon(challenge.Id);

            battleButtonIcon.SetActive(true);

            if (challengeComplete)
            {
                // A chest with drafts uses id 30; any other chest uses the id the ruleset gives
                // for "Challenge".
                SpriteManager.instance.ReplaceChestUI(
                   challenge.ChestContents.Drafts > 0 ? 30 : GameMaster.instance.MetaRuleset.GetChestIDByName("Challenge"),
                    0, rewardChestContainer.GetComponentInChildren<ChestUI>(true));
            }

            if (challengeFailed)
            {
                // The scroll is locked only while a win or loss animation for a finished challenge
                // is pending. OnChallengeChestPress releases it with the same -130 offset.
                if (victoryPending || lossPending)
                {
                    GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -130);
                }
            }

            rewardChestContainer.SetActive(challengeComplete);
            rewardCanvas.enabled = challengeComplete;

            // The completion overlay plays only when no win or loss animation is still due.
            // Otherwise its pieces are hidden so that none are left over from an earlier
            // completion.
            if (showRewardAnimation && challengeComplete && !victoryPending && !lossPending)
            {
                AnimateComplete();
            }
            else
            {
                backgroundFade.gameObject.SetActive(false);
                text.gameObject.SetActive(false);
                textGlow.gameObject.SetActive(false);
            }

            backButton.SetActive(!(challengeComplete));
            battleButton.SetActive(!(challengeComplete) && !(challengeFailed));

            // Activating the object may fire OnEnable, which starts a timer, and StopAllCoroutines
            // below drops it. This leaves one DoTimerUpdate running. It also stops a DoStartBattle
            // still waiting.
            gameObject.SetActive(true);

            if (openPending)
            {
                AnimateOpen();
            }

            StopAllCoroutines();

            if (isTimed && gameObject.activeInHierarchy)
            {
                StartCoroutine(DoTimerUpdate());
            }
        }

        /// <summary>
        /// Timeline in seconds: the banner fades and drops 32 units over 0–0.5 and stretches from a
        /// quarter height over 0.1–0.4. The info block fades and drops 64 units over 0.2–0.6. The
        /// battle button pops in over 0.3–0.55 unless the challenge is complete, and the title
        /// punches at 0.4. Start offsets are applied at once and the resting positions are read
        /// from the current layout.
        /// </summary>
        public void AnimateOpen()
        {
            openPending = false;

            if (openSequence != null)
            {
                openSequence.Kill();
                openSequence = null;
            }

            openSequence = DOTween.Sequence();

            bannerGroup.alpha = 0;
            Tweener bOpacity = bannerGroup.DOFade(1f, 0.5f).SetEase(Ease.OutCubic);
            openSequence.Append(bOpacity);

            float bannerDefaultY = bannerRect.anchoredPosition.y;
            bannerRect.anchoredPosition = new Vector2(bannerRect.anchoredPosition.x, bannerRect.anchoredPosition.y + 32);
            Tweener bMove = bannerRect.DOAnchorPosY(bannerDefaultY, 0.5f).SetEase(Ease.OutCubic);
            openSequence.Join(bMove);

            bannerRect.localScale = new Vector3(1, 0.25f, 1);
            Tweener bScale = bannerRect.DOScaleY(1f, 0.3f).SetEase(Ease.OutBack);
            openSequence.Insert(0.1f, bScale);


            infoContainerGroup.alpha = 0;
            Tweener iOpacity = infoContainerGroup.DOFade(1f, 0.4f).SetEase(Ease.OutCubic);
            openSequence.Insert(0.2f, iOpacity);

            float infoContainerDefaultY = infoContainerRect.anchoredPosition.y;
            infoContainerRect.anchoredPosition = new Vector2(infoContainerRect.anchoredPosition.x, infoContainerRect.anchoredPosition.y + 64);
            Tweener iMove = infoContainerRect.DOAnchorPosY(infoContainerDefaultY, 0.4f).SetEase(Ease.OutCubic);
            openSequence.Insert(0.2f, iMove);

            if (!challengeComplete)
            {
                battleButtonGroup.alpha = 0;
                Tweener battleOpacity = battleButtonGroup.DOFade(1f, 0.25f).SetEase(Ease.OutCubic);
                openSequence.Insert(0.3f, battleOpacity);

                battleButtonRect.localScale = Vector3.one * 0.4f;
                Tweener battleScale = battleButtonRect.DOScale(1, 0.25f).SetEase(Ease.OutBack);
                openSequence.Insert(0.3f, battleScale);
            }

            Tweener tPunch = titleRect.DOPunchScale(Vector3.one * 0.3f, 0.4f, 2, 0);
            openSequence.Insert(0.4f, tPunch);

            openSequence.Play();
        }

        public void ShowChampionChestProgress()
        {
            championChestProgressUI.DOFade(1, 0.25f);
        }

        /// <summary>
        /// The fade-out waits one second before it starts.
        /// </summary>
        public void HideChampionChestProgress()
        {
            championChestProgressUI.DOFade(0, 0.25f).SetDelay(1f);
        }

        /// <summary>
        /// Timeline: the challenge icon shrinks and lightens from black to grey over 0.8 s, then
        /// grows to 1.5 and turns white in 0.15 s. A callback then sets the wins label to the real
        /// count and plays the burst. The icon springs back while the wins label swells and
        /// returns. Gold and cards then count up one tier each, 0.5 s apiece, and ChallengesUI
        /// finally redraws the progress.
        /// </summary>
        public void AnimateWin()
        {
            victoryPending = false;

            if (winSequence != null)
            {
                winSequence.Kill();
                winSequence = null;
            }

            winSequence = DOTween.Sequence();

            RectTransform progressIconRect = progressChallengeIcon.GetComponent<RectTransform>();
            progressIconRect.localScale = Vector3.one;
            Tweener iScale = progressIconRect.DOScale(Vector3.one * 0.6f, 0.8f).SetEase(Ease.OutQuart);
            winSequence.Append(iScale);

            progressChallengeIcon.color = new Color(0, 0, 0, 1);
            Tweener iUnColor = progressChallengeIcon.DOColor(new Color(0.5f, 0.5f, 0.5f, 1), 0.8f).SetEase(Ease.OutQuart);
            winSequence.Join(iUnColor);

            Tweener iUp = progressIconRect.DOScale(Vector3.one * 1.5f, 0.15f).SetEase(Ease.InSine);
            winSequence.Append(iUp);
            Tweener iSet = progressChallengeIcon.DOColor(new Color(1, 1, 1, 1), 0.15f);
            winSequence.Join(iSet);

            winSequence.AppendCallback(() =>
            {
                winsLabel.text = GameMaster.instance.pmc.player.ChallengeState.Wins.ToString();

                winEffect.Play();
                AudioManager.instance.PlayUISound(winBurstSfx, true);
            });
            Tweener iDown = progressIconRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
            winSequence.Append(iDown);

            RectTransform winsRect = winsLabel.GetComponent<RectTransform>();
            winsRect.localScale = Vector3.one;
            Tweener wScaleDown = winsRect.DOScale(Vector3.one * 1.25f, 0.5f).SetEase(Ease.OutQuart);
            winSequence.Join(wScaleDown);
            Tweener wRecolor = progressChallengeIcon.DOColor(new Color(0, 0, 0, 1), 0.5f).SetEase(Ease.OutQuart);
            winSequence.Join(wRecolor);

            Tweener wScaleUp = winsRect.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
            winSequence.Append(wScaleUp);

            //Tween for bonus ticker text
            previousGoldBounceNumber = currentGoldCount;
            RectTransform goldLabelRect = currentGoldLabel.GetComponent<RectTransform>();
            Tweener goldSlide = DOTween.To(() => currentGoldCount, x => currentGoldCount = x, currentGoldCount + challenge.ChestContents.GoldMinPerTier, 0.5f).OnUpdate(() =>
            {
                currentGoldLabel.text = currentGoldCount.ToString("N0");
                if (!goldQtyBouncing && previousGoldBounceNumber != currentGoldCount)
                {
                    goldQtyBouncing = true;
                    goldLabelRect.localScale = Vector3.one;
                    goldLabelRect.DOPunchScale(Vector3.one * 0.2f, 0.1f, 10, 1).OnComplete(() =>
                    {
                        goldQtyBouncing = false;
                        previousGoldBounceNumber = currentGoldCount;
                    });

                    AudioManager.instance.PlayUISound(goldIncreaseSfx, true);
                }
            });
            winSequence.Append(goldSlide);

            previousCardBounceNumber = currentCardCount;
            RectTransform cardLabelRect = currentCardLabel.GetComponent<RectTransform>();
            Tweener cardSlide = DOTween.To(() => currentCardCount, x => currentCardCount = x, currentCardCount + challenge.ChestContents.CardCountPerTier, 0.5f).OnUpdate(() =>
            {
                currentCardLabel.text = currentCardCount.ToString("N0");
                if (!cardQtyBouncing && previousCardBounceNumber != currentCardCount)
                {
                    cardQtyBouncing = true;
                    cardLabelRect.localScale = Vector3.one;
                    cardLabelRect.DOPunchScale(Vector3.one * 0.2f, 0.1f, 10, 1).OnComplete(() =>
                    {
                        cardQtyBouncing = false;
                        previousCardBounceNumber = currentCardCount;
                    });

                    AudioManager.instance.PlayUISound(cardIncreaseSfx, true);
                }
            });
            winSequence.Append(cardSlide);

            winSequence.AppendCallback(() =>
            {
                // The redraw runs after victoryPending was cleared at the start, so Show now draws
                // the real counts.
                ChallengesUI.instance.ShowChallengeProgress(true);
            });


            winSequence.Play();
        }

        /// <summary>
        /// A lossless challenge has no marks, so it only redraws. Otherwise the newest mark fades
        /// in while punching and shrinks from double size. A hit sound then plays, and the loss
        /// label and every mark slot shake for 0.8 s before the progress is redrawn.
        /// </summary>
        public void AnimateLoss()
        {
            lossPending = false;

            if (challenge.MaxLosses == 0)
            {
                ChallengesUI.instance.ShowChallengeProgress(false);
                return;
            }

            if (lossSequence != null)
            {
                lossSequence.Kill();
                lossSequence = null;
            }

            lossSequence = DOTween.Sequence();

            // Losses counts from 1, so 2 losses animate mark index 1, which Show left hidden
            // because lossPending took one off.
            int newLossIndex = GameMaster.instance.pmc.player.ChallengeState.Losses - 1;
            lossMarks[newLossIndex].gameObject.SetActive(true);

            lossSequence.AppendCallback(() =>
            {
                AudioManager.instance.PlayUISound(lossShowSfx, true);
            });

            CanvasGroup lossGroup = lossMarks[newLossIndex].GetComponent<CanvasGroup>();
            lossGroup.alpha = 0;
            Tweener iOpacity = lossGroup.DOFade(1, 0.3f).SetEase(Ease.InQuart);
            lossSequence.Append(iOpacity);

            RectTransform lossRect = lossMarks[newLossIndex].GetComponent<RectTransform>();
            lossRect.localScale = Vector3.one * 2;
            Tweener pScale = lossRect.DOPunchScale(Vector3.one * 2.2f, 0.3f, 2, 0);
            lossSequence.Join(pScale);
            Tweener iScale = lossRect.DOScale(1, 0.8f).SetEase(Ease.InQuart);
            lossSequence.Append(iScale);

            lossSequence.AppendCallback(() =>
            {
                AudioManager.instance.PlayUISound(lossHitSfx, true);
            });

            Tweener pTick = lossLabelRect.DOPunchScale(Vector3.one * 0.2f, 0.3f, 2, 0);
            lossSequence.Append(pTick);

            Tweener sTick = lossLabelRect.DOShakeAnchorPos(0.8f, 10, 10, 90, false);
            lossSequence.Join(sTick);

            foreach (RectTransform mark in lossMarks)
            {
                // Each mark's parent slot is shaken, and all shakes join the label shake so that
                // they run together.
                RectTransform markRect = mark.transform.parent.GetComponent<RectTransform>();
                Tweener sMarkRot = markRect.DOShakeRotation(0.8f, 12f, 10, 90);
                lossSequence.Join(sMarkRot);
                Tweener sMarkTick = markRect.DOShakeAnchorPos(0.8f, 6, 10, 90, false);
                lossSequence.Join(sMarkTick);
            }

            lossSequence.AppendCallback(() =>
            {
                ChallengesUI.instance.ShowChallengeProgress(true);
            });

            lossSequence.Play();
        }

        /// <summary>
        /// Fades a dark backdrop to 0.85 alpha over 0.5 s, then scales the title text and its glow
        /// up from zero. At 1 s the text punches, its effect and the burst sound play, and the
        /// reward buttons scale in. Both buttons stay disabled until the last callback, so early
        /// taps are ignored.
        /// </summary>
        public void AnimateComplete()
        {
            Debug.Log("AnimateComplete");
            challengeCompleteShowing = true;

            if (completeSequence != null)
            {
                completeSequence.Kill();
                completeSequence = null;
            }

            completeSequence = DOTween.Sequence();

            rewardChestContainer.SetActive(true);
            backgroundFade.gameObject.SetActive(true);
            text.gameObject.SetActive(true);
            textGlow.gameObject.SetActive(true);
            backgroundButton.enabled = false;
            challengeChestButton.enabled = false;

            Color c = backgroundFade.color;
            c.a = 0;
            backgroundFade.color = c;

            shine.Play(true);
            textShine.Play(true);

            text.localScale = Vector3.one * 0;
            // A duration of zero snaps the text to the centre at once.
            text.DOAnchorPos(new Vector2(0f, 0f), 0f, false);

            Tweener aFade = backgroundFade.DOFade(0.85f, 0.5f).SetEase(Ease.OutQuint);
            completeSequence.Append(aFade);

            TextMeshProUGUI textText = text.GetComponent<TextMeshProUGUI>();
            Color tColor = textText.color;
            tColor.a = 1;

            Image textGlowImage = textGlow.GetComponent<Image>();
            Color glColor = textGlowImage.color;
            glColor.a = 1;

            text.localScale = Vector3.one * 0;
            Tweener iScale = text.DOScale(1, 0.7f).SetEase(Ease.OutBack);
            completeSequence.Append(iScale);
            textGlow.localScale = Vector3.one * 0;
            Tweener iScaleG = textGlow.DOScale(1, 0.7f).SetEase(Ease.OutBack);
            completeSequence.Join(iScaleG);

            Tweener iReveal = text.DOPunchScale(Vector3.one * 0.3f, 0.4f, 2, 0);
            completeSequence.Insert(1f, iReveal);
            completeSequence.InsertCallback(1f, () =>
            {
                text.localScale = Vector3.one;

                textEffect.Play(true);

                AudioManager.instance.PlayUISound(winBurstSfx, true);
            });

            rewardButtonContainer.localScale = Vector3.one * 0;
            Tweener bScale = rewardButtonContainer.DOScale(1, 0.7f).SetEase(Ease.OutBack);
            completeSequence.Insert(1f, bScale);

            completeSequence.AppendCallback(() =>
            {
                backgroundButton.enabled = true;
                challengeChestButton.enabled = true;
            });

            completeSequence.Play();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnProgressReturnButtonPress()
        {
            ChallengesUI.instance.ShowChallengeSelectionScreen();
        }

        public void OnBattleButtonPress()
        {
            StartCoroutine(DoStartBattle());
        }

        /// <summary>
        /// The icon is hidden while the transition plays from its screen position. The wait lasts
        /// as long as the transition reports, or zero if there is none. The icon is shown again
        /// after the battle scene load is requested.
        /// </summary>
        IEnumerator DoStartBattle()
        {
            float delay = 0;
            if (BattleTransitionUI.instance != null)
            {
                battleButtonIcon.SetActive(false);
                delay = BattleTransitionUI.instance.TransitionToLoading(battleButtonIcon.transform.position);
            }

            yield return new WaitForSeconds(delay);

            GameMaster.instance.inFriendlyBattle = false;
            GameMaster.instance.LoadBattleRelayScene(true);
            battleButtonIcon.SetActive(true);
        }

        /// <summary>
        /// Hands out the pending one-time reward. Gems and gold animate in the header from the
        /// total minus the award; for example, 150 gems with 50 awarded count up from 100. Cards
        /// and chests are queued on the chest popup, then the reward is cleared and the progress is
        /// redrawn.
        /// </summary>
        public void OnOneTimeRewardProgressPress()
        {
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null)
            {
                return;
            }

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            TutorialUI.instance.clickBlock.SetActive(false);
            pmc.mainMenu.SetScrollLock(false, -110);

            if (pendingOneTimeReward.GemsAwarded != 0)
            {
                HeaderStatAnimationUI.instance.AnimateGemAmount(pendingOneTimeReward.GemsAwarded, GameMaster.instance.pmc.player.PlayerProgress.Gems - pendingOneTimeReward.GemsAwarded, new Vector3(1.5f, -1, 0));
            }
            if (pendingOneTimeReward.GoldAwarded != 0)
            {
                HeaderStatAnimationUI.instance.AnimateGoldAmount(pendingOneTimeReward.GoldAwarded, pmc.player.PlayerProgress.Gold - pendingOneTimeReward.GoldAwarded, Vector3.zero, null);
            }

            //Show the card & chest rewards
            if (pendingOneTimeReward.ChestPayloads != null && pendingOneTimeReward.CardPayloads != null)
            {
                // Queued only when both lists exist and at least one has entries. The divider
                // canvases are then turned off while the popup is queued.
                if (pendingOneTimeReward.ChestPayloads.Count > 0 || pendingOneTimeReward.CardPayloads.Count > 0)
                {
                    pmc.mainMenu.chestPopupUI.QueueRewards(pendingOneTimeReward.CardPayloads, pendingOneTimeReward.ChestPayloads, pendingOneTimeReward.Player, null);
                    
                    SetDividerCanvases(false);
                }
            }

            pendingOneTimeReward = null;

            ChallengesUI.instance.ShowChallengeProgress(false);
        }

        /// <summary>
        /// Opens the reward chest only when the player's real state is complete or failed, with the
        /// same precedence as in Show. The draft flag is passed to the request. It then hides the
        /// overlay, stops and clears all three particle systems, clears challengeCompleteShowing so
        /// that Show works again, and releases the scroll lock Show took.
        /// </summary>
        public void OnChallengeChestPress()
        {
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null || challenge == null)
            {
                return;
            }

            Player player = GameMaster.instance.pmc.player;

            SetDividerCanvases(false);

            if (player.ChallengeState.Losses >= challenge.MaxLosses && challenge.MaxLosses != 0 || player.ChallengeState.Wins >= challenge.MaxWins)
            {
                new OpenChallengeChestWebRequest().Send(challenge.ChestContents.Drafts > 0);
            }

            rewardCanvas.enabled = false;

            //Stop any confetti that might be going.
            shine.Stop(true);
            shine.Clear(true);
            textShine.Stop(true);
            textShine.Clear(true);
            textEffect.Stop(true);
            textEffect.Clear(true);

            challengeCompleteShowing = false;

            GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -130);
        }

        /// <summary>
        /// Children without a divider are skipped. DisableRendering is static, so it applies to
        /// dividers everywhere and is always set to the opposite of isActive.
        /// </summary>
        public void SetDividerCanvases(bool isActive)
        {
            foreach (Transform child in progressBarSeparatorParent)
            {
                var divider = child.GetComponent<ChallengeProgressDivider>();
                if (divider != null)
                {
                    divider.dividerOneTimeContainer.GetComponent<Canvas>().enabled = isActive;
                }
            }
            ChallengeProgressDivider.DisableRendering = !isActive;
        }

        public void OnInfoClick()
        {
            ChallengesUI.instance.infoPopup.Show(challenge);
        }

        /// <summary>
        /// Set by each Show from the rule; only challenges that aren't standard are timed.
        /// </summary>
        DateTime endTime;
        DateTime startTime;
        bool isTimed;

        /// <summary>
        /// Runs until the coroutines are stopped or the object is disabled, refreshing once a
        /// second. Before the start it shows "StartsIn", before the end "EndsIn", and after the end
        /// it hides the label but keeps looping; the next Show turns the label back on.
        /// </summary>
        IEnumerator DoTimerUpdate()
        {
            while (true)
            {
                while (GameMaster.instance == null || victoryPending)
                {
                    yield return null;
                }

                DateTime timeNowUtc = GameMaster.instance.ClientTimeUTC();
                if (timeNowUtc < startTime)
                {
                    timeRemainingLabel.text = string.Format(ScriptLocalization.Get("StartsIn"), UIStringUtils.TimeStringForSeconds(startTime - timeNowUtc, true, true));
                }
                else if (timeNowUtc < endTime)
                {
                    timeRemainingLabel.text = string.Format(ScriptLocalization.Get("EndsIn"), UIStringUtils.TimeStringForSeconds(endTime - timeNowUtc, true, true));
                }
                else
                {
                    timeRemainingLabel.gameObject.SetActive(false);
                }

                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// The chest amounts last drawn. Show sets them and AnimateWin tweens them upward.
        /// </summary>
        int currentGoldCount;
        int currentCardCount;

        /// <summary>
        /// The value at the end of the last punch. With the bouncing flags below, it keeps the
        /// counter labels from starting a new punch on every update.
        /// </summary>
        int previousGoldBounceNumber;
        int previousCardBounceNumber;
        bool goldQtyBouncing;
        bool cardQtyBouncing;
    }
}
