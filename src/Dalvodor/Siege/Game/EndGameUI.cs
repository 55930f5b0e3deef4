/*
 * Builds and plays the end-of-match screen as one DOTween timeline. The timeline runs a "Match
 * Over" banner, then the player and opponent panels slide in, shield icons appear for each side's
 * destruction points, the outcome text and victory-point change show, the chest and gold rewards
 * follow on a win, and the close button comes last. Initialize must run first: it stores the
 * parent GameplayUI, the win state as passed in, the objective count and the reward chest id.
 * CloseEndGameUI later hands those values on to the victory rewards UI, or exits the battle. The
 * emote grid is moved into the endgame container when the screen opens and returned to the
 * gameplay zone when it closes.
 */
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using I2.Loc;
using Dalvodor.Siege.Game;
using Random = System.Random;

namespace Dalvodor.Siege.Game {
    public class EndGameUI : MonoBehaviour {

        /// <summary>
        /// Set by Initialize; CloseEndGameUI and ExitBattle call through it, so they rely on
        /// Initialize having run.
        /// </summary>
        GameplayUI gamePlayUI;

        public UnityEngine.UI.Image background;

        public RectTransform outcomeContainer;
        /// <summary>
        /// Y position the outcome container is reset to on each Initialize; a win with any reward
        /// later slides it to 180.
        /// </summary>
        public float outcomeContainerStartY;

        public RectTransform playerInfoContainer;
        public RectTransform playerNameContainer;
        public Text playerNameLabel;
        public Text playerClanLabel;
        public Image playerClanIcon;
        public Image playerClanBorder;
        public Image playerClanBackground;

        public CanvasGroup victoryPointsGroup;
        public RectTransform victoryPointsRect;
        public TextMeshProUGUI victoryPointsLabel;
        public Color vpLabelColorWin;
        /// <summary>
        /// Used for the "+0" label when the final state is Draw.
        /// </summary>
        public Color vpLabelColorDraw = Color.white;
        public Color vpLabelColorLoss;

        public RectTransform opponentInfoContainer;
        public Text opponentNameLabel;
        public Text opponentClanLabel;
        public Image opponentClanIcon;
        public Image opponentClanBorder;
        public Image opponentClanBackground;

        public TextMeshProUGUI outcomeLabel;

        public GameObject emoteDimmer;

        /// <summary>
        /// Horizontal distance the player panel starts to the left and the opponent panel starts to
        /// the right before both slide to x 0.
        /// </summary>
        public float playerInfoSlideOffset;
        public float playerInfoSlideDuration;
        public Ease playerInfoSlideEase;

        public CanvasGroup playerTowerLeft;
        public  ParticleSystem playerTowerLeftEffect;
        public CanvasGroup playerTowerRight;
        public  ParticleSystem playerTowerRightEffect;
        public CanvasGroup playerCastle;
        public  ParticleSystem playerCastleEffect;
        public CanvasGroup opponentTowerLeft;
        public  ParticleSystem opponentTowerLeftEffect;
        public CanvasGroup opponentTowerRight;
        public  ParticleSystem opponentTowerRightEffect;
        public CanvasGroup opponentCastle;
        public  ParticleSystem opponentCastleEffect;
        /// <summary>
        /// Duration shared by the fade, grow and slide tweens of every shield step in
        /// GetShieldDisplaySequence.
        /// </summary>
        public float shieldFadeDuration;
        /// <summary>
        /// Scale factor each shield starts at before it grows back to 1.
        /// </summary>
        public float shieldScaleStart;
        public Ease shieldScaleEase;
        /// <summary>
        /// X spread of the two tower shields once two are shown; towerShieldOffset2 is the wider
        /// spread used once the castle appears.
        /// </summary>
        public float towerShieldOffset1;
        public float towerShieldOffset2;

        public CanvasGroup chestWarning;
        public CanvasGroup chestRewardGroup;
        public TextMeshProUGUI chestLabel;
        public ChestUI chestUI;
        public CanvasGroup goldRewardGroup;
        public TextMeshProUGUI goldRewardAmount;
        public Image goldImage;
        /// <summary>
        /// Duration of the chest and gold fade-in and of their grow-from-25% pop.
        /// </summary>
        public float rewardFadeDuration;

        public CanvasGroup closeButtonGroup;

        /// <summary>
        /// The player's destruction points, shown as shields. It is zeroed after the timeline is
        /// built during the first two tutorial matches, and it is passed to AnimateEndGame on
        /// close.
        /// </summary>
        private int objectivesComplete;
        /// <summary>
        /// Rarity of the awarded chest, used as its id; reset to 0 on each Initialize, so a result
        /// with no chest reports 0.
        /// </summary>
        public int rewardChestId;

        public string endGameSound;

        public string towerShieldBlueSound;
        public string towerShieldRedSound;
        public string castleShieldBlueSound;
        public string castleShieldRedSound;
        public string victorySound;
        public string defeatSound;
        public string drawSound;

        public enum WinState {
            Win,
            Loss,
            Draw
        }

        /// <summary>
        /// Master timeline; each Initialize creates a new one and plays it.
        /// </summary>
        private Sequence endGameSequence;
        /// <summary>
        /// Win state exactly as passed to Initialize, before the victory-points override.
        /// CloseEndGameUI reads this value, not the overridden one.
        /// </summary>
        private WinState _winState;

        /// <summary>
        /// Steps are added in screen order: Append starts a step after everything queued before it,
        /// and Join runs a step alongside the last appended one. The opponent is read as 1 -
        /// playerId, so playerId must be 0 or 1 (0 gives opponent 1). rewardPayload is dereferenced
        /// throughout, so it must not be null.
        /// </summary>
        public void Initialize(GameplayUI parentUI, GameSimulationContext context, int playerId, WinState winState, PlayerBattleRewardPayload rewardPayload) {
            gamePlayUI = parentUI;
            _winState = winState;

            // Both tutorial matches receive MatchComplete. If one of them is active and the player
            // won, the payload is replaced by a local one: a rarity-2 chest, gold taken from
            // WonMatchGoldRewardByTier at the player's level, zero victory points, and slot 0's
            // destruction points. Because its victory points are 0, the state stays Win and the
            // points label is hidden.
            if (TutorialUI.instance != null) {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.MatchComplete);     // check tutorial objectives
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.MatchComplete);     // check tutorial objectives
                if (TutorialUI.activeTutorial == Tutorial.TutorialFirstMatch || TutorialUI.activeTutorial == Tutorial.TutorialSecondMatch) {
                    if (winState == WinState.Win) {
                        ChestSlot newChest = new ChestSlot { Rarity = 2 };
                        int newGold = GameMaster.instance.MetaRuleset.WonMatchGoldRewardByTier[GameMaster.instance.pmc.player.PlayerProgress.Level];
                        rewardPayload = new PlayerBattleRewardPayload { Player = GameMaster.instance.pmc.player, VictoryPoints = 0, Chest = newChest, GoldAward = newGold, DestructionPoints = context.playerDestructionPoints[0]}; // fake payload to display victory screen
                    }
                }
            }

            endGameSequence = DOTween.Sequence();

            // outcome container
            outcomeContainer.anchoredPosition = new Vector2(0, outcomeContainerStartY);
            outcomeLabel.text = ScriptLocalization.Get("Match Over");
            RectTransform outcomeLabelRect = outcomeLabel.GetComponent<RectTransform>();
            outcomeLabelRect.localScale = new Vector3(0.4f, 1f, 1f);
            endGameSequence.Append(outcomeLabelRect.DOScaleX(1, 0.3f).SetEase(Ease.OutBack));
            endGameSequence.AppendInterval(1.2f);
            background.color = new Color(0, 0, 0, 0f);
            endGameSequence.Append(background.DOFade(0.62f, 0.3f));
            endGameSequence.Join(outcomeLabel.GetComponent<CanvasGroup>().DOFade(0, 0.3f));
            endGameSequence.Join(outcomeLabelRect.DOScaleX(0.4f, 0.3f).SetEase(Ease.InBack).OnComplete(() =>{
                // Restores full scale once the banner is hidden, so the later punch on this same
                // label starts from normal size.
                outcomeLabelRect.localScale = Vector3.one;
            }
            ));

            // player info container
            playerInfoContainer.anchoredPosition = new Vector2(-playerInfoSlideOffset, playerInfoContainer.anchoredPosition.y);
            playerInfoContainer.gameObject.SetActive(false);
            endGameSequence.Join(playerInfoContainer.DOAnchorPosX(0, playerInfoSlideDuration).SetEase(playerInfoSlideEase).OnPlay(()=> {
                playerInfoContainer.gameObject.SetActive(true);
            }));
            // opponent info container
            opponentInfoContainer.anchoredPosition = new Vector2(playerInfoSlideOffset, opponentInfoContainer.anchoredPosition.y);
            opponentInfoContainer.gameObject.SetActive(false);
            endGameSequence.Join(opponentInfoContainer.DOAnchorPosX(0, playerInfoSlideDuration).SetEase(playerInfoSlideEase).OnPlay(() =>
            {
                opponentInfoContainer.gameObject.SetActive(true);
            }));
            endGameSequence.AppendInterval(0.5f);

            // player info
            PlayerProfile playerProfile = context.playerProfiles[playerId];
            playerNameLabel.text = playerProfile.GetDisplayName();
            // A non-null ClanID uses the profile's icon, border and background values as indexes
            // into SpriteManager's arrays; otherwise the label reads "No Clan" and index 0 sprites
            // are shown.
            if (playerProfile.ClanID != null) {
                playerClanLabel.text = playerProfile.ClanName;
                playerClanIcon.sprite = SpriteManager.instance.clanIcons[playerProfile.ClanIcon];
                playerClanBorder.sprite = SpriteManager.instance.clanBorders[playerProfile.ClanBorder];
                playerClanBackground.sprite = SpriteManager.instance.clanBackgrounds[playerProfile.ClanBackground];
            } else {
                playerClanLabel.text = ScriptLocalization.Get("No Clan");
                playerClanIcon.sprite = SpriteManager.instance.clanIcons[0];
                playerClanBorder.sprite = SpriteManager.instance.clanBorders[0];
                playerClanBackground.sprite = SpriteManager.instance.clanBackgrounds[0];
            }

            // oppononet info
            PlayerProfile opponentProfile = context.playerProfiles[1 - playerId];
            opponentNameLabel.text = opponentProfile.GetDisplayName();
            if (opponentProfile.ClanID != null)
            {
                opponentClanLabel.text = opponentProfile.ClanName;
                opponentClanIcon.sprite = SpriteManager.instance.clanIcons[opponentProfile.ClanIcon];
                opponentClanBorder.sprite = SpriteManager.instance.clanBorders[opponentProfile.ClanBorder];
                opponentClanBackground.sprite = SpriteManager.instance.clanBackgrounds[opponentProfile.ClanBackground];
            }
            else
            {
                opponentClanLabel.text = ScriptLocalization.Get("No Clan");
                opponentClanIcon.sprite = SpriteManager.instance.clanIcons[0];
                opponentClanBorder.sprite = SpriteManager.instance.clanBorders[0];
                opponentClanBackground.sprite = SpriteManager.instance.clanBackgrounds[0];
            }

            // Raised to y 200. The player's first shield tween slides it down to 0, so it stays
            // raised when the player earned no destruction points.
            playerNameContainer.anchoredPosition = new Vector2(0, 200);

            // All six shields start hidden; only the earned ones fade in.
            playerTowerLeft.alpha = 0;
            playerTowerRight.alpha = 0;
            playerCastle.alpha = 0;
            opponentTowerLeft.alpha = 0;
            opponentTowerRight.alpha = 0;
            opponentCastle.alpha = 0;

            // Opponent shields are queued before the player's, and only when the opponent scored.
            int opponentDestructionPoints = context.playerDestructionPoints[1-playerId];
            if (opponentDestructionPoints > 0) {
                Sequence opponentShieldSeq = GetShieldDisplaySequence(opponentDestructionPoints, opponentTowerLeft, opponentTowerRight, opponentCastle, false);
                endGameSequence.Append(opponentShieldSeq);
            }

            // Friendly battles take the count from the match context; other matches take it from
            // the reward payload.
            objectivesComplete = GameMaster.instance.inFriendlyBattle ? context.playerDestructionPoints[playerId] : rewardPayload.DestructionPoints;     // in a friendly battle, we just want to use the context data
            if (objectivesComplete > 0) {
                // The 0.25 s gap is added only when both sides show shields.
                if (opponentDestructionPoints > 0) {
                    endGameSequence.AppendInterval(0.25f);
                }
                Sequence playerShieldSeq = GetShieldDisplaySequence(objectivesComplete, playerTowerLeft, playerTowerRight, playerCastle, true);
                endGameSequence.Append(playerShieldSeq);
            }
            if (objectivesComplete > 0 || opponentDestructionPoints > 0) {
                // give time to watch final shield stars appear
                endGameSequence.AppendInterval(0.5f);
            }

            // Punches the outcome label 0.3 wider over 0.3 s with 10 vibrations and elasticity 1.
            // It is created now so the outcome-specific OnPlay below can swap the text at the
            // moment the punch starts.
            Tween vpPunchTween = outcomeLabelRect.DOPunchScale(new Vector3(0.3f, 0f, 0f), 0.3f, 10, 1f);
            // The sign of the victory points overrides the state passed in; zero keeps it.
            // Example: passed Draw with +12 points becomes a Win screen showing "+12", while
            // _winState stays Draw.
            if (rewardPayload.VictoryPoints > 0) {
                winState = WinState.Win;
            } else if (rewardPayload.VictoryPoints < 0) {
                winState = WinState.Loss;
            }

            switch (winState) {
                case WinState.Win:
                    // Positive ints print without a sign, so "+" is prefixed. Negative values
                    // already carry "-", and Draw always shows "+0".
                    victoryPointsLabel.text = "+" + rewardPayload.VictoryPoints;
                    victoryPointsLabel.color = vpLabelColorWin;
                    vpPunchTween.OnPlay(()=> {
                        outcomeLabel.text = ScriptLocalization.Get("Victory");
                        outcomeLabel.gameObject.SetActive(true);
                    });
                    break;
                case WinState.Loss:
                    victoryPointsLabel.text = rewardPayload.VictoryPoints.ToString();
                    victoryPointsLabel.color = vpLabelColorLoss;
                    vpPunchTween.OnPlay(() => {
                        outcomeLabel.text = ScriptLocalization.Get("Defeat");
                        outcomeLabel.gameObject.SetActive(true);
                    });
                    break;
                case WinState.Draw:
                    victoryPointsLabel.text = "+0";
                    victoryPointsLabel.color = vpLabelColorDraw;
                    vpPunchTween.OnPlay(() => {
                        outcomeLabel.text = ScriptLocalization.Get("Draw");
                        outcomeLabel.gameObject.SetActive(true);
                    });
                    break;
            }
            endGameSequence.Append(vpPunchTween);
            // sounds
            endGameSequence.Join(outcomeLabel.GetComponent<CanvasGroup>().DOFade(1f, 0.3f).OnPlay(() => {
                PlayOutcomeSound(winState);
            }));
            endGameSequence.AppendInterval(0.5f);


            // With zero points the whole points label is hidden; otherwise it fades in from alpha
            // 0 over 0.25 s.
            if (rewardPayload.VictoryPoints == 0) {
                victoryPointsRect.gameObject.SetActive(false);
            } else {
                victoryPointsRect.gameObject.SetActive(true);
                victoryPointsGroup.alpha = 0;
                endGameSequence.Join(victoryPointsGroup.DOFade(1, 0.25f));
            }

            // Both reward groups stay transparent unless the win branch below fades them in.
            chestRewardGroup.alpha = 0;
            goldRewardGroup.alpha = 0;
            rewardChestId = 0;

            if (rewardPayload.Chest != null) {
                // The chest rarity becomes the id. ReplaceChestUI swaps chestUI for a new instance
                // of that rarity, and the title is localized from the chest's name plus "_Name".
                rewardChestId = rewardPayload.Chest.Rarity; // save chest id for challenge progress rewards
                chestUI = SpriteManager.instance.ReplaceChestUI(rewardPayload.Chest.Rarity, 0, chestUI); // instantiate new chest UI and delete old one
                chestLabel.text = ScriptLocalization.Get(GameMaster.instance.MetaRuleset.GetChestById(rewardPayload.Chest.Rarity).ChestName + "_Name");
            } 
            if (rewardPayload.GoldAward != 0) {
                // Gold text is written only for a non-zero award.
                goldRewardAmount.text = string.Format(rewardPayload.GoldAward.ToString());
            }
            chestWarning.gameObject.SetActive(false);           

            if (winState == WinState.Win) {
                BattleRelayGameCoordinator battleRelayGameCoordinator = GameCoordinator.instance as BattleRelayGameCoordinator;

                // With any reward, the outcome block slides up to y 180 over 0.5 s, and the chest
                // and gold pops below are joined to that slide.
                if (rewardPayload.Chest != null || rewardPayload.GoldAward != 0) {
                    Tweener thirdChestRewardScreenslideTween = outcomeContainer.DOAnchorPosY(180, 0.5f).SetEase(Ease.InOutCubic);
                    endGameSequence.Append(thirdChestRewardScreenslideTween);
                }

                if (rewardPayload.Chest != null) {
                    chestUI.gameObject.SetActive(true);
                    chestLabel.gameObject.SetActive(true);
                    endGameSequence.Join(chestRewardGroup.DOFade(1, rewardFadeDuration));
                    RectTransform chestRect = chestUI.GetComponent<RectTransform>();
                    // The chest's authored scale is kept so it can shrink to 25% of it and grow
                    // back with an overshooting OutBack ease.
                    Vector3 startScale = chestRect.localScale;
                    chestRect.localScale *= 0.25f;  //start at 25%
                    endGameSequence.Join(chestRect.DOScale(startScale, rewardFadeDuration).SetEase(Ease.OutBack));
                }
                else if (battleRelayGameCoordinator != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.player.EmptyChestSlots() == 0 && GameMaster.instance.inFriendlyBattle == false) {
                    if (battleRelayGameCoordinator.battleRelayConnector == null || !battleRelayGameCoordinator.battleRelayConnector.matchBracket.Contains("challenge")) {
                        chestUI.gameObject.SetActive(false);
                        chestLabel.gameObject.SetActive(false);
                        chestWarning.gameObject.SetActive(true);
                        endGameSequence.Join(chestRewardGroup.DOFade(1, rewardFadeDuration));
                    }
                    
                }
                if (rewardPayload.GoldAward != 0) {
                    endGameSequence.Join(goldRewardGroup.DOFade(1, rewardFadeDuration));
                    RectTransform goldRect = goldImage.GetComponent<RectTransform>();
                    // The gold icon is always reset to 25% and grown to full scale, unlike the
                    // chest, which grows back to its own starting scale.
                    goldRect.localScale = Vector3.one * 0.25f; //start at 25%
                    endGameSequence.Join(goldRect.DOScale(Vector3.one, rewardFadeDuration).SetEase(Ease.OutBack));
                }
            }

            closeButtonGroup.alpha = 0;
            // The close button is the last step; OnPlay activates it only once its fade begins.
            endGameSequence.Append(closeButtonGroup.DOFade(1, 0.25f).OnPlay(() => {
                closeButtonGroup.gameObject.SetActive(true);
            }));    

            endGameSequence.Play();
            // The end-game sound plays as soon as the timeline starts, not as a timeline step.
            AudioManager.instance.PlayUISound(endGameSound, 1f);       

            if (TutorialUI.instance != null) {
                if (TutorialUI.activeTutorial == Tutorial.TutorialFirstMatch || TutorialUI.activeTutorial == Tutorial.TutorialSecondMatch) {
                    // The shields have already been queued with the real count; zeroing here only
                    // changes what CloseEndGameUI passes to AnimateEndGame.
                    objectivesComplete = 0; // manually set objective complete to 0 here
                }
            }

            // True when the current coordinator is a ReplayGameCoordinator.
            bool viewingReplay = GameCoordinator.instance != null && GameCoordinator.instance as ReplayGameCoordinator != null;

            // after creating endgame UI, move emote button grid so it is visible
            if (gamePlayUI.emoteButtonGrid.transform.parent != gamePlayUI.endgameEmoteContainer && !viewingReplay) {
                gamePlayUI.MoveEmoteContainerToEndgame();
            }

            // enable emote menu button
            if (gamePlayUI != null) {
                gamePlayUI.emoteButtonGrid.transform.parent.gameObject.SetActive(true);
                gamePlayUI.TweenLoadEmotesButtonDown(null);
                // The dimmer is shown only when the emote grid is active in the hierarchy.
                emoteDimmer.SetActive(gamePlayUI.emoteButtonGrid.gameObject.activeInHierarchy);
            }

            // Stored statically; CloseEndGameUI checks it to block input and lock the menu scroll.
            ChallengeProgressUI.pendingOneTimeReward = rewardPayload.ChallengeRewards;
        }

        /// <summary>
        /// Returns a timeline that reveals shields in order, with 0.25 s gaps. With 1, the left
        /// tower appears centred at x 0. With 2, the right tower appears at +towerShieldOffset1
        /// while the left one slides to -towerShieldOffset1 and tilts 15 degrees. With 3 or more,
        /// the castle appears and both towers spread to plus and minus towerShieldOffset2. A value
        /// of 0 or less returns an empty sequence. isPlayer chooses blue or red sounds and which
        /// side's particle effects play, independent of the groups passed in.
        /// </summary>
        Sequence GetShieldDisplaySequence(int objectiveComplete, CanvasGroup towerLeft, CanvasGroup towerRight, CanvasGroup castle, bool isPlayer) {
            Sequence sequence = DOTween.Sequence();
            if (objectiveComplete > 0) {
                RectTransform towerLeftRect = towerLeft.GetComponent<RectTransform>();
                // Resets the left tower's position and tilt, which an earlier two-shield run may
                // have changed.
                towerLeftRect.anchoredPosition = new Vector2(0, towerLeftRect.anchoredPosition.y);
                towerLeftRect.localRotation = Quaternion.Euler(0, 0, 0);

                Tweener towerLeftFadeTweener = towerLeft.DOFade(1f, shieldFadeDuration).OnPlay(()=> { 
                    if (isPlayer) {
                        playerTowerLeftEffect.Play();
                        AudioManager.instance.PlayUISound(towerShieldBlueSound, 1f);
                    } else {
                        opponentTowerLeftEffect.Play();
                        AudioManager.instance.PlayUISound(towerShieldRedSound, 1f);
                    }
                });
                sequence.Append(towerLeftFadeTweener);
                
                towerLeftRect.localScale = Vector3.one * shieldScaleStart;
                Tweener towerLeftScaleTweener = towerLeftRect.DOScale(Vector3.one, shieldFadeDuration).SetEase(shieldScaleEase);
                sequence.Join(towerLeftScaleTweener);

                if (isPlayer) {
                    // Slides the player's name down from 200 to 0 together with the first shield.
                    Tweener namePositionTweener = playerNameContainer.DOAnchorPosY(0, shieldFadeDuration);
                    sequence.Join(namePositionTweener);
                }

                if (objectiveComplete > 1) {
                    sequence.AppendInterval(0.25f);
                    RectTransform towerRightRect = towerRight.GetComponent<RectTransform>();
                    // The right tower starts directly at its two-shield offset; only the left
                    // tower moves to make room.
                    towerRightRect.anchoredPosition = new Vector2(towerShieldOffset1, towerRightRect.anchoredPosition.y);

                    Tweener towerRightFadeTweener = towerRight.DOFade(1f, shieldFadeDuration).OnPlay(() => {
                        if (isPlayer) {
                            playerTowerRightEffect.Play();
                            AudioManager.instance.PlayUISound(towerShieldBlueSound, 1f);
                        } else {
                            opponentTowerRightEffect.Play();
                            AudioManager.instance.PlayUISound(towerShieldRedSound, 1f);
                        }
                    });
                    sequence.Append(towerRightFadeTweener);

                    towerRightRect.localScale = Vector3.one * shieldScaleStart;
                    Tweener towerRightScaleTweener = towerRightRect.DOScale(Vector3.one, shieldFadeDuration).SetEase(shieldScaleEase);
                    sequence.Join(towerRightScaleTweener);

                    Tweener towerLeftPositionTweener = towerLeftRect.DOAnchorPosX(-towerShieldOffset1, shieldFadeDuration);
                    sequence.Join(towerLeftPositionTweener);

                    Tweener towerLeftRotateTweener = towerLeftRect.DORotate(new Vector3(0, 0, 15), shieldFadeDuration);
                    sequence.Join(towerLeftRotateTweener);
                

                    if (objectiveComplete > 2) {
                        sequence.AppendInterval(0.25f);
                        // The castle's position is never set here; only its alpha and scale
                        // animate.
                        RectTransform castleRect = castle.GetComponent<RectTransform>();

                        Tweener castleFadeTweener = castle.DOFade(1f, shieldFadeDuration).OnPlay(() => {
                            if (isPlayer) {
                                playerCastleEffect.Play();
                                AudioManager.instance.PlayUISound(castleShieldBlueSound, 1f);
                            } else {
                                opponentCastleEffect.Play();
                                AudioManager.instance.PlayUISound(castleShieldRedSound, 1f);
                            }
                        });
                        sequence.Append(castleFadeTweener);

                        castleRect.localScale = Vector3.one * shieldScaleStart;
                        Tweener castleScaleTweener = castleRect.DOScale(Vector3.one, shieldFadeDuration).SetEase(shieldScaleEase);
                        sequence.Join(castleScaleTweener);

                        Tweener towerLeftPositionTweener2 = towerLeftRect.DOAnchorPosX(-towerShieldOffset2, shieldFadeDuration);
                        sequence.Join(towerLeftPositionTweener2);

                        Tweener towerRightPositionTweener = towerRightRect.DOAnchorPosX(towerShieldOffset2, shieldFadeDuration);
                        sequence.Join(towerRightPositionTweener);
                    }
                }
            }
            return sequence;
        }

        /// <summary>
        /// Win, Loss and Draw each map to their own UI sound; it is called from the outcome fade's
        /// OnPlay.
        /// </summary>
        public void PlayOutcomeSound(WinState winState) {
            switch (winState) {
                case WinState.Win:
                    AudioManager.instance.PlayUISound(victorySound, 1f);
                    break;
                case WinState.Loss:
                    AudioManager.instance.PlayUISound(defeatSound, 1f);
                    break;
                case WinState.Draw:
                    AudioManager.instance.PlayUISound(drawSound, 1f);
                    break;
            }
        }

        /// <summary>
        /// Hides the panels and labels, returns the emote grid to the gameplay zone, and blocks
        /// input when a challenge reward is pending. It then either starts the victory rewards
        /// animation or exits the battle straight away.
        /// </summary>
        public void CloseEndGameUI() {
            playerInfoContainer.gameObject.SetActive(false);
            opponentInfoContainer.gameObject.SetActive(false);
            outcomeLabel.gameObject.SetActive(false);
            victoryPointsRect.gameObject.SetActive(false);
            chestRewardGroup.alpha = 0;
            goldRewardGroup.alpha = 0;
            closeButtonGroup.gameObject.SetActive(false);

            // after closing endgame UI, return emote button grid to gameplay zone
            if (gamePlayUI != null) {
                gamePlayUI.emoteButtonGrid.transform.parent.gameObject.SetActive(false);
                gamePlayUI.MoveEmoteContainerToGameplayZone();
            }

            // A pending challenge reward blocks input and locks the menu scroll so the reward UI
            // can be shown next. The click block is only set when a TutorialUI instance exists.
            if (ChallengeProgressUI.pendingOneTimeReward != null)
            {
                if (TutorialUI.instance != null) {
                    TutorialUI.instance.clickBlock.SetActive(true);
                }
                // Locks the main menu scroll, passing -110 with the lock.
                GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -110);
            }

            if (gamePlayUI.victoryRewardUI != null && gamePlayUI.victoryRewardUI.visible == false) {  //need to use reference not instance (OpponentVictoryRewardsUI will lose the showinstance of victoryrewardsui)
                gamePlayUI.victoryRewardUI.ShowUI();
                Debug.Log("**Showing Victory Rewards UI: " + Time.time);
                // The flags come from _winState, the state as passed in. Example: a Draw passed
                // with positive points showed "Victory" but sets victory false here.
                gamePlayUI.victoryRewardUI.victory = _winState == WinState.Win;
                gamePlayUI.victoryRewardUI.defeat = _winState == WinState.Loss;
                // Passes this screen, the objective count (0 in the first two tutorial matches)
                // and the chest rarity id (0 when there was no chest).
                gamePlayUI.victoryRewardUI.AnimateEndGame(this, objectivesComplete, rewardChestId);
            } else {
                ExitBattle();
            }
        }

        /// <summary>
        /// Leaves the match through the parent UI's restart handler.
        /// </summary>
        public void ExitBattle() {
            gamePlayUI.RestartGameClick();
        }
    }
}
