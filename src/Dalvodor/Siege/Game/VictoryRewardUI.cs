/*
 * Plays the two-stage reward animation that runs after a battle. First, shields for completed
 * objectives and any reward chest fly from the end-game screen onto this overlay. Later, they fly
 * from the overlay to the battle screen's champion-chest target and free chest slot. Initialize
 * must run first: it restores the layouts captured in Awake, picks the first empty chest slot and
 * snapshots the pre-reward points and gold. AnimateEndGame then sets objectivesComplete and
 * chestReceived, which AnimateRewards reads to decide which tweens to build.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    public class VictoryRewardUI : MonoBehaviour
    {
        /// <summary>
        /// Changes only through ShowUI and HideUI, and only when the object's active state actually
        /// flips.
        /// </summary>
        public bool visible { get; private set; }

        public Image dimmer;
        public CanvasGroup loadingText;
        public CanvasGroup towerLeftShield;
        public CanvasGroup towerRightShield;
        public CanvasGroup castleShield;
        public ChestUI chestUI;
        /// <summary>
        /// Duration shared by every shield and chest tween that AnimateEndGame builds.
        /// </summary>
        public float endGameMoveDuration;
        public AnimationCurve endGameMoveEase;
        public AnimationCurve endGameChestYMoveEase;
        public AnimationCurve endGameChestXMoveEase;
        /// <summary>
        /// Duration shared by every shield and chest flight that AnimateRewards builds.
        /// </summary>
        public float battleScreenMoveDuration;
        public AnimationCurve battleScreenMoveEase;
        public AnimationCurve battleScreenScaleEase;
        public Ease battleScreenMoveEaseX;
        public Ease battleScreenMoveEaseY;
        public Ease battleChestToSlot;
        /// <summary>
        /// Size delta that each shield shrinks toward while flying to the champion-chest target.
        /// </summary>
        public Vector2 shieldTargetScale;
        /// <summary>
        /// Helper rect that is briefly reparented to convert the champion target's anchored
        /// position into this overlay's coordinate space.
        /// </summary>
        public RectTransform shieldTargetRect;
        /// <summary>
        /// Helper rect that converts the chosen chest slot's position into this overlay's space, in
        /// the same way as shieldTargetRect.
        /// </summary>
        public RectTransform chestTargetRect;

        /// <summary>
        /// Index of the first null entry in the player's CurrentChests, or -1 when every slot is
        /// filled. AnimateRewards indexes battleScreenUI.chests with it when a chest was received.
        /// </summary>
        public int openChestSlot { get; set; }
        public int ChampionChestCount { get; set; }
        public int ChampionChestRarityBump { get; set; }
        /// <summary>
        /// Copied from the player in Initialize; AnimateRewards adds one each time a shield lands
        /// on the champion target.
        /// </summary>
        public int ChampionChestPoints { get; set; }
        /// <summary>
        /// Values from before the rewards were applied, so the battle screen can animate upward
        /// from them.
        /// </summary>
        public int prevVictoryPoints { get; set; }
        public int prevGoldAmount { get; set; }
        /// <summary>
        /// Read and then reset to false by AnimateEndGame, so it affects only the next end-game
        /// animation; when true, objectives are zeroed.
        /// </summary>
        public bool inFriendlyBattle { get; set; }
        /// <summary>
        /// Set from outside; these decide the tutorial early hide and which challenge win or loss
        /// animation plays.
        /// </summary>
        public bool victory { get; set; }
        public bool defeat { get; set; }

        /// <summary>
        /// Start layouts are captured once in Awake. Initialize restores them, and AnimateEndGame
        /// uses them as end positions.
        /// </summary>
        private RectTransform towerLeftShieldRect;
        private Vector2 towerLeftShieldStartPos;
        private Vector3 towerLeftShieldStartSize;
        private RectTransform towerRightShieldRect;
        private Vector2 towerRightShieldStartPos;
        private Vector3 towerRightShieldStartSize;
        private RectTransform castleShieldRect;
        private Vector2 castleShieldStartPos;
        private Vector2 castleShieldStartSize;
        private RectTransform chestUIRect;
        private Vector2 chestUIStartPos;
        private Vector3 chestUIStartSize;

        /// <summary>
        /// Compared only with thresholds 0, 1 and 2, so any value above 3 animates like 3.
        /// </summary>
        private int objectivesComplete;
        /// <summary>
        /// Set by AnimateEndGame from a non-zero chestId; it gates the chest flight in
        /// AnimateRewards.
        /// </summary>
        private bool chestReceived;

        /// <summary>
        /// Captures the layouts before any tween moves the rects, so later runs can reset them.
        /// AnimateEndGame may later swap chestUI and chestUIRect for a replacement instance.
        /// </summary>
        void Awake()
        {
            towerLeftShieldRect = towerLeftShield.GetComponent<RectTransform>();
            towerLeftShieldStartPos = towerLeftShieldRect.anchoredPosition;
            towerLeftShieldStartSize = towerLeftShieldRect.sizeDelta;
            towerRightShieldRect = towerRightShield.GetComponent<RectTransform>();
            towerRightShieldStartPos = towerRightShieldRect.anchoredPosition;
            towerRightShieldStartSize = towerRightShieldRect.sizeDelta;
            castleShieldRect = castleShield.GetComponent<RectTransform>();
            castleShieldStartPos = castleShieldRect.anchoredPosition;
            castleShieldStartSize = castleShieldRect.sizeDelta;
            chestUIRect = chestUI.GetComponent<RectTransform>();
            chestUIStartPos = chestUIRect.anchoredPosition;
            chestUIStartSize = chestUIRect.localScale;
        }

        /// <summary>
        /// Releases the scroll lock in case the overlay is destroyed while shown. The null chain
        /// avoids errors when GameMaster or the menu is already gone.
        /// </summary>
        void OnDestroy()
        {
            if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
            {
                GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -40);
            }
        }

        /// <summary>
        /// Must run after Awake, because it writes back the start layouts that Awake captured.
        /// </summary>
        public void Initialize(Player player)
        {
            towerLeftShieldRect.anchoredPosition = towerLeftShieldStartPos;
            towerLeftShieldRect.sizeDelta = towerLeftShieldStartSize;
            towerRightShieldRect.anchoredPosition = towerRightShieldStartPos;
            towerRightShieldRect.sizeDelta = towerRightShieldStartSize;
            castleShieldRect.anchoredPosition = castleShieldStartPos;
            castleShieldRect.sizeDelta = castleShieldStartSize;
            chestUIRect.anchoredPosition = chestUIStartPos;
            // Restores the chest's scale from the stored scale value, undoing what the previous
            // run left it at.
            chestUIRect.localScale = chestUIStartSize;
            // Makes the dimmer fully transparent black so the fade-in in AnimateEndGame starts
            // from zero.
            dimmer.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);

            // The scan keeps the first empty slot. For example, chests [A, null, null, B] give 1.
            openChestSlot = -1;
            for (var b = 0; b < player.PlayerProgress.CurrentChests.Length; b++)
            {
                if (player.PlayerProgress.CurrentChests[b] == null)
                {
                    openChestSlot = b;
                    break;
                }
            }
            openChestSlot = openChestSlot;

            // Snapshot of the player's state before the battle's rewards, used later as animation
            // start values.
            ChampionChestPoints = player.ChampionChestPoints;
            ChampionChestCount = player.ChampionChestCount;
            ChampionChestRarityBump = player.ChampionChestRarityBump;
            prevVictoryPoints = player.PlayerProgress.VictoryPoints;
            prevGoldAmount = player.PlayerProgress.Gold;

            // Keeps the overlay hidden until ShowUI is called.
            HideUI();
        }

        /// <summary>
        /// Builds one sequence. The dimmer fades in over 0.5s, and shield tweens are inserted at
        /// absolute times 0.03, 0.06 and 0.09 so they overlap the fade. The chest tween is joined
        /// or appended after them, and a final callback exits the battle.
        /// </summary>
        public void AnimateEndGame(EndGameUI endGameUI, int playerObjectivesComplete, int chestId)
        {
            // Hides every shield and the chest; only those earned below are shown again.
            towerLeftShield.alpha = 0.0f;
            towerRightShield.alpha = 0.0f;
            castleShield.alpha = 0.0f;
            chestUI.gameObject.SetActive(false);
            objectivesComplete = playerObjectivesComplete;

            var seq = DOTween.Sequence();

            dimmer.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            var dimmerTween = dimmer.DOFade(1.0f, 0.5f);
            seq.Append(dimmerTween);

            // The towers, castle and chest from the end-game screen are reparented to this rect
            // before their positions are copied.
            var rect = endGameUI.GetComponent<RectTransform>();

            // skip objectives while the champion chest timer is still running
            if (GameMaster.instance.pmc != null && GameMaster.instance.pmc.player.ChampionChestCount < 1)
            {
                // With no champion chest held and the next one due, say, 30 seconds from now, the
                // difference is positive and objectives drop to 0.
                if ((GameMaster.instance.pmc.player.NextChampionChest - GameMaster.instance.ClientTimeUTC()).TotalSeconds > 0.0)
                {
                    objectivesComplete = 0;
                }
            }

            // skip objectives on friendly
            if (inFriendlyBattle)
            {
                objectivesComplete = 0;
            }
            // Resetting the flag here limits it to this one end-game animation.
            inFriendlyBattle = false;

            // Shields animate only under a BattleRelayGameCoordinator; otherwise the else branch
            // forces objectivesComplete to 0, which AnimateRewards also reads.
            if ((objectivesComplete > 0) && (GameCoordinator.instance as BattleRelayGameCoordinator) != null)
            {
                var towerLeft = endGameUI.playerTowerLeft.GetComponent<RectTransform>();
                var towerRight = endGameUI.playerTowerRight.GetComponent<RectTransform>();
                var castle = endGameUI.playerCastle.GetComponent<RectTransform>();

                towerLeft.SetParent(rect);
                towerRight.SetParent(rect);
                castle.SetParent(rect);

                towerLeftShieldRect.anchoredPosition = towerLeft.anchoredPosition;
                towerLeftShieldRect.localRotation = towerLeft.localRotation;
                towerRightShieldRect.anchoredPosition = towerRight.anchoredPosition;
                towerRightShieldRect.localRotation = towerRight.localRotation;
                castleShieldRect.anchoredPosition = castle.anchoredPosition;
                castleShieldRect.sizeDelta = castle.sizeDelta;
                // Only the left shield is shown here; the right shield and the castle shield
                // appear below once objectivesComplete exceeds 1 and 2.
                towerLeftShield.alpha = 1.0f;

                // The originals are hidden so the shields seem to lift off from where the
                // buildings stood.
                towerLeft.gameObject.SetActive(false);
                towerRight.gameObject.SetActive(false);
                castle.gameObject.SetActive(false);

                // End x depends on the objective count. With a start x of -200, one objective
                // gives 0, two give -100 and three give -200.
                var towerLeftEndPos = new Vector2(0.0f, towerLeftShieldStartPos.y);
                if (objectivesComplete > 1)
                {
                    towerLeftEndPos = new Vector2(towerLeftShieldStartPos.x * 0.5f, towerLeftShieldStartPos.y);
                }
                if (objectivesComplete > 2)
                {
                    towerLeftEndPos = towerLeftShieldStartPos;
                }
                var tweenLeft = towerLeftShieldRect.DOAnchorPos(towerLeftEndPos, endGameMoveDuration).SetEase(endGameMoveEase);
                var tweenLeftRot = towerLeftShieldRect.DORotate(Vector3.zero, endGameMoveDuration).SetEase(endGameMoveEase);
                // All tweens are placed by absolute time, so the left shield starts at 0.03, the
                // castle at 0.06 and the right shield at 0.09, regardless of the order of these
                // calls.
                seq.Insert(0.03f, tweenLeft);
                seq.Insert(0.03f, tweenLeftRot);

                if (objectivesComplete > 1)
                {
                    towerRightShield.alpha = 1.0f;
                    // With two objectives the right shield stops halfway (start x times 0.5); with
                    // three it returns to its full start position.
                    var towerRightEndPos = new Vector2(towerRightShieldStartPos.x * 0.5f, towerRightShieldStartPos.y);
                    if (objectivesComplete > 2)
                    {
                        towerRightEndPos = towerRightShieldStartPos;
                    }
                    if (objectivesComplete > 2)
                    {
                        castleShield.alpha = 1.0f;
                        var castleTween = castleShieldRect.DOAnchorPos(castleShieldStartPos, endGameMoveDuration).SetEase(endGameMoveEase);
                        var castleTweenSize = castleShieldRect.DOSizeDelta(castleShieldStartSize, endGameMoveDuration).SetEase(endGameMoveEase);
                        seq.Insert(0.06f, castleTween);
                        seq.Insert(0.06f, castleTweenSize);
                    }
                    var tweenRight = towerRightShieldRect.DOAnchorPos(towerRightEndPos, endGameMoveDuration).SetEase(endGameMoveEase);
                    var tweenRightRot = towerRightShieldRect.DORotate(Vector3.zero, endGameMoveDuration).SetEase(endGameMoveEase);
                    seq.Insert(0.09f, tweenRight);
                    seq.Insert(0.09f, tweenRightRot);
                }
            }
            else
            {
                objectivesComplete = 0;
            }

            if (chestId != 0)
            { 
                // Only whether chestId is non-zero matters here; the chest art comes from
                // endGameUI.rewardChestId.
                var cachedChestUI = endGameUI.chestUI.GetComponent<RectTransform>();
                cachedChestUI.SetParent(rect);

                chestReceived = true;
                chestUI.gameObject.SetActive(true);
                // ReplaceChestUI may return a different instance, so chestUIRect is fetched again
                // and every later tween targets the returned object.
                chestUI = SpriteManager.instance.ReplaceChestUI(endGameUI.rewardChestId, 0, chestUI);
                chestUIRect = chestUI.GetComponent<RectTransform>();
                // The chest starts where the end-game chest sat and tweens back to the position
                // and scale captured in Awake.
                chestUIRect.anchoredPosition = cachedChestUI.anchoredPosition;
                chestUIRect.localScale = cachedChestUI.localScale;

                cachedChestUI.gameObject.SetActive(false);

                var chestTweenX = chestUIRect.DOAnchorPosX(chestUIStartPos.x, endGameMoveDuration).SetEase(endGameChestXMoveEase);
                var chestTweenY = chestUIRect.DOAnchorPosY(chestUIStartPos.y, endGameMoveDuration).SetEase(endGameChestYMoveEase);
                var chestTweenScale = chestUIRect.DOScale(chestUIStartSize, endGameMoveDuration).SetEase(endGameMoveEase);

                // With shields, the chest joins the sequence without waiting; without them, it is
                // appended and starts after the dimmer fade ends.
                if (objectivesComplete > 0)
                {
                    seq.Join(chestTweenX);
                    seq.Join(chestTweenY);
                }
                else
                {
                    seq.Append(chestTweenX);
                    seq.Join(chestTweenY);
                }
                seq.Join(chestTweenScale);
            }
            else
            {
                chestReceived = false;
            }

            loadingText.alpha = 0.0f;

            // Runs after every tween. In the first two tutorial matches, a non-victory hides the
            // overlay before ExitBattle, and then the replay headers are reloaded.
            seq.AppendCallback(delegate
            {
                if (TutorialUI.instance != null)
                {
                    if ((TutorialUI.activeTutorial == Tutorial.TutorialFirstMatch) ||
                        (TutorialUI.activeTutorial == Tutorial.TutorialSecondMatch))
                    {
                        if (victory == false)
                        {
                            HideUI();
                        }
                    }
                }

                Debug.Log("**Calling Exit Battle: " + Time.time);
                endGameUI.ExitBattle();

                GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.LoadReplayHeaders();
            });

            seq.Play();
        }

        /// <summary>
        /// Must follow AnimateEndGame on the same instance, because it reads objectivesComplete,
        /// chestReceived and the shield and chest layouts left there. The dimmer fades out, then
        /// shields and chest fly in, followed by the point and gold updates and finally HideUI.
        /// </summary>
        public void AnimateRewards(BattleScreenUI battleScreenUI)
        {
            Debug.Log("**Animating Rewards: " + Time.time);

            var seq = DOTween.Sequence();
            var showingChallengeProgress = false;
            // When tier page 4 shows challenge progress, shields target that panel instead, and
            // win or loss flags are queued for the final callback.
            if ((GameMaster.instance.pmc.mainMenu.currentTierPage == 4) && (ChallengesUI.instance.challengeProgressUI.gameObject.activeInHierarchy == true))
            {
                showingChallengeProgress = true;

                if (victory)
                {
                    ChallengesUI.instance.challengeProgressUI.victoryPending = true;
                }
                else if (defeat)
                {
                    ChallengesUI.instance.challengeProgressUI.lossPending = true;
                }
                ChallengesUI.instance.challengeProgressUI.openPending = true;

                ChallengesUI.instance.ShowChallengeProgress(false);
            }

            Tweener dimmerTween = dimmer.DOFade(0.0f, 0.5f);
            seq.Append(dimmerTween);
            // The labels are reset to the pre-reward values so the later increase animations count
            // up from them.
            battleScreenUI.victoryPointAmtLabel.text = prevVictoryPoints.ToString("N0");
            HeaderStatAnimationUI.instance.SetGoldAmount(prevGoldAmount);

            if (objectivesComplete > 0)
            {
                var championTarget = battleScreenUI.championChestShield;

                if (showingChallengeProgress)
                {
                    ChallengesUI.instance.challengeProgressUI.ShowChampionChestProgress();
                    championTarget = ChallengesUI.instance.challengeProgressUI.championChestShield;
                }
 
                // Placing the helper under the target's parent copies the target's anchored
                // position. Reparenting it with worldPositionStays true then yields the equivalent
                // anchored position in this overlay.
                shieldTargetRect.SetParent(championTarget.parent);
                shieldTargetRect.anchoredPosition = championTarget.anchoredPosition;
                shieldTargetRect.SetParent(transform, true);
                Vector2 shieldTargetPosition = shieldTargetRect.anchoredPosition;
                // Only the left shield's start time scales with the count: 0.5, 0.75 or 1.0. The
                // right shield starts at 0.5 and the castle at 0.75, so the left shield always
                // lands last.
                var time = 0.5f;
                if (objectivesComplete > 1)
                {
                    time = 0.75f;
                }
                if (objectivesComplete > 2)
                {
                    time = 1.0f;
                }
                // Each landing hides its shield and adds one point, so three objectives add three
                // ChampionChestPoints.
                var tween = towerLeftShieldRect.DOAnchorPos(shieldTargetPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(delegate
                {
                    towerLeftShield.alpha = 0.0f;
                    ChampionChestPoints++;
                    battleScreenUI.RefreshChampionChest(true);
                });
                seq.Insert(time, tween);
                var tweenScale = towerLeftShieldRect.DOSizeDelta(shieldTargetScale, battleScreenMoveDuration).SetEase(battleScreenScaleEase);
                seq.Join(tweenScale);
                if (objectivesComplete > 1)
                {
                    var tween2 = towerRightShieldRect.DOAnchorPos(shieldTargetPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(delegate
                    {
                        towerRightShield.alpha = 0.0f;
                        ChampionChestPoints++;
                        battleScreenUI.RefreshChampionChest(true);
                    });
                    seq.Insert(0.5f, tween2);
                    var tweenScale2 = towerRightShieldRect.DOSizeDelta(shieldTargetScale, battleScreenMoveDuration).SetEase(battleScreenScaleEase);
                    seq.Join(tweenScale2);

                    if (objectivesComplete > 2)
                    {
                        var tween3 = castleShieldRect.DOAnchorPos(shieldTargetPosition, battleScreenMoveDuration).SetEase(battleScreenMoveEase).OnComplete(delegate
                        {
                            castleShield.alpha = 0.0f;
                            ChampionChestPoints++;
                            battleScreenUI.RefreshChampionChest(true);
                        });
                        seq.Insert(0.75f, tween3);
                        var tweenScale3 = castleShieldRect.DOSizeDelta(shieldTargetScale, battleScreenMoveDuration).SetEase(battleScreenScaleEase);
                        seq.Join(tweenScale3);
                    }
                }
            }
            else
            {
                // With no shields to deliver, the battle screen's queued champion-chest update is
                // cancelled.
                battleScreenUI.CancelPendingChampionChestUpdate();
            }

            if (chestReceived)
            {
                // Same parent-swap conversion as for shields; it requires openChestSlot to index a
                // real slot.
                chestTargetRect.SetParent(battleScreenUI.chests[openChestSlot].chestParent);
                chestTargetRect.anchoredPosition = battleScreenUI.chests[openChestSlot].chestUI.GetComponent<RectTransform>().anchoredPosition;
                chestTargetRect.SetParent(transform, true);

                // When the X move finishes, the flying chest hides and the real slot is
                // initialized to show the new chest.
                var tweenX = chestUIRect.DOAnchorPosX(chestTargetRect.anchoredPosition.x, battleScreenMoveDuration).SetEase(battleScreenMoveEaseX).OnComplete(delegate
                {
                    chestUI.gameObject.SetActive(false);
                    battleScreenUI.InitializeChestSlot(openChestSlot, true);
                });

                // Appended so the chest flight starts after the dimmer and shield tweens; the Y
                // and scale tweens are joined to run alongside it.
                seq.Append(tweenX);

                var tweenY = chestUIRect.DOAnchorPosY(chestTargetRect.anchoredPosition.y, battleScreenMoveDuration).SetEase(battleScreenMoveEaseY);
                var tweenScale = chestUIRect.DOScale(battleScreenUI.chests[openChestSlot].chestUI.transform.localScale, battleScreenMoveDuration).SetEase(battleScreenMoveEaseY);
                seq.Join(tweenY);
                seq.Join(tweenScale);
            }

            // Appended, so the victory point change starts only after every flight has finished.
            seq.AppendCallback(delegate
            {
                battleScreenUI.DoVictoryPointChange(prevVictoryPoints);
            });

            // A positive duration adds a 0.5s pause, a count-up to previous gold plus any pending
            // one-time reward gold, and a wait for that duration. Otherwise the header update flag
            // is cleared at once.
            float goldIncrease = battleScreenUI.GetGoldIncreaseDuration(prevGoldAmount);
            if (goldIncrease > 0.0f)
            {
                seq.AppendInterval(0.5f);
                seq.AppendCallback(delegate
                {
                    int pendingGold = (ChallengeProgressUI.pendingOneTimeReward == null) ? 0 : ChallengeProgressUI.pendingOneTimeReward.GoldAwarded;
                    battleScreenUI.DoGoldIncrease(prevGoldAmount + pendingGold);
                });
                seq.AppendInterval(goldIncrease);
            }
            else
            {
                battleScreenUI.pendingHeaderUpdate = false;
            }

            // The final step plays the queued challenge animation, then ends the sequence on the
            // battle screen and hides the overlay.
            seq.AppendCallback(delegate
            {
                if (showingChallengeProgress)
                {
                    ChallengesUI.instance.challengeProgressUI.HideChampionChestProgress();

                    if (victory)
                    {
                        ChallengesUI.instance.challengeProgressUI.AnimateWin();
                    }
                    else if (defeat)
                    {
                        ChallengesUI.instance.challengeProgressUI.AnimateLoss();
                    }
                }

                battleScreenUI.EndVictoryRewardSequence();
                HideUI();
            });

            seq.Play();
        }

        /// <summary>
        /// The tier-change wait flag is set on every call, but the scroll lock is taken only on the
        /// hidden-to-shown transition, which keeps it paired with HideUI.
        /// </summary>
        public void ShowUI()
        {
            TierUI.tierChangeAnimationWait = true;

            if (!gameObject.activeSelf)
            {
                GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -40);
                gameObject.SetActive(true);
                visible = true;
            }
        }

        /// <summary>
        /// Clears the wait flag on every call; it releases the scroll lock only when the overlay
        /// was actually shown.
        /// </summary>
        public void HideUI()
        {
            TierUI.tierChangeAnimationWait = false;

            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                visible = false;

                GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -40);
            }
        }
    }
}
