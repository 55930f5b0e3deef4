/*
 * Drives the local player's in-match heads-up display: mana crystals and counter, the card hand,
 * unit spawn buttons, spell targeting reticles, the match clock, kingdom benefit panels, emotes,
 * the opening gate sequence and the result screen. InitializeGameUI must run first. It stores the
 * simulation context, command forwarder and camera, builds the result screen, and subscribes to
 * the deck dealer's events, which push card and unit plays into the hand and opponent displays.
 * Each frame Update reads mana and tower state from the context, while the CheckGameTime coroutine
 * ticks the clock once per second. Player input becomes commands through the forwarder;
 * OnContextRemoved unsubscribes and clears the context.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Lockstep.Math;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
    public class GameplayUI : MonoBehaviour, IGameUI
    {
        public RectTransform mainRect;
        public Image[] filledManaSlots;
        public Image[] manaCrystalFill;
        public GameObject manaFullCrystal;
        public GameObject manaFullBar;
        public RectTransform manaFullShine1;
        /// <summary>
        /// Anchored position of the shine, captured at init, so ShowManaFull can restart the
        /// looping sweep from the same place each time.
        /// </summary>
        Vector2 manaFullShineStartPos;
        Tweener manaFullShine1Tween;

        public CanvasGroup lowManaWarning;
        public CanvasGroup lowManaBorderGroup;
        public RectTransform lowManaBorderRect;
        Tweener lowManaBorderTween;
        Tweener lowManaWarningFadeIn;
        Tweener lowManaWarningFadeOut;

        public TextMeshProUGUI currentManaText;
        public RectTransform fullscreenActivationUI;
        public TextMeshProUGUI fullscreenCardActivationText;
        public GameObject fullCardActivateText;
        public Button cardCancelationButton;
        public SpawnUnitButton[] spawnButtons;
        public RectTransform spawnButtonScroll;
        public float unitButtonTweenHeight = -100;
        public float unitButtonTweenHeightDrag = -200;
        public float unitButtonTweenHeightDragMult = -0.8f;
        public float unitButtonTweenDuration = 0.25f;

        public CardUI[] cardDisplays;
        public PreviewCardUI previewCardUI;
        public GameObject inGameDisabler;
        public TextMeshProUGUI gameTime;
        public OpponentCardUI opponentCardPrefab;
        public RectTransform opponentCardContainer;

        Tweener unitButtonTween;
        Tweener emoteTween;
        Tweener emoteFadeTween;
        public Ease unitButtonTweenEase;

        public RectTransform manaTotalContainer;
        Tweener manaPopTween;
        public Ease manaPopTweenEase;

        public float manaPopTweenSize = -100f;

        public float manaPopTweenDuration = 0.25f;

        public ParticleSystem playCardEffectPrefab;
        public Material[] sparkMaterials;

        public string playCardSfx;
        public string stageCardSfx;
        public string unstageCardSfx;
        public string discardCardSfx;
        public string drawCardSfx;

        public string unitSpawnSuccessSfx;
        public string unitSpawnFailedSfx;
        public string incomeSfx;
        public string gatesSfx;

        public Image inputIcon;
        public Sprite keyboardMouseInputSprite;
        public Sprite controllerInputSprite;

        GameSimulationContext context;
        ICommandForwarder commandForwarder;
        Camera gameCamera;

        public Text fpsText;
        float fpsDeltaTime = 0.0f;
        public GameObject errorPanel;
        public Text errorText;

        public GameObject redSpellWindup;
        public GameObject blueSpellWindup;

        public CardDragReticle redSpellDrag;
        public CardDragReticle blueSpellDrag;

        public GameObject spellWarning;

        public GameObject spellPlayableZone;
        GameObject playableZoneObject;
        CardPlayableZone playableZone;

        bool frontEnemyTowerDown;
        bool backEnemyTowerDown;

        public Text opponentNameLabel;
        public TextMeshProUGUI opponentLevelLabel;

        /// <summary>
        /// Last fill written to each mana crystal, by zero-based slot. InitializeGameUI sets every
        /// entry to -1, so the first SetManaCrystalFill for a slot always writes, since real fills
        /// lie from 0 to 1.
        /// </summary>
        float[] lastManaCrystalFill;

        public bool playfieldClickDown;
        public bool playfieldClickUp;

        public bool playfieldClick;

        public GameplayTimerUI gameplayTimerUI;
        public OpponentSpawnDisplayUI opponentSpawnDisplayUI;
        public KingdomBenefitUI playerKingdomBenefit;
        public KingdomBenefitUI opponentKingdomBenefit;
        public Color defaultTimerColor;
        public Color timeLeftWarningColor;
        float kingdomBenefitDuration;
        bool playingKBenefitTimeout;
        public float kingdomBenefitTimeoutDuration = 10f;
        public float timeLeftWarningTime = 10f;

        public BuildingStateUI buildingStateUI;
        bool doTimerBlink = false;

        public EndGameUI endGameUIPrefab;
        EndGameUI endGameUI;

        public Emote emotePrefab;
        public EmoteButton emoteButtonPrefab;
        public CanvasGroup emoteButtonCanvas;
        public RectTransform emoteButtonGrid;
        public RectTransform enemyEmoteOrigin;
        public RectTransform selfEmoteOrigin;
        public RectTransform emoteButtonContainer;
        public RectTransform gameplayEmoteContainer;
        public RectTransform endgameEmoteContainer;

        public Image muteForeground;
        public Image muteCircle;
        public Image muteLine;

        public Color muteInactiveColor;
        public Color muteActiveColor;

        float lastSelfEmoteTime;
        float lastEnemyEmoteTime;
        int selfEmoteSpawnPosIndex;
        int enemyEmoteSpawnPosIndex;

        public float emotePosOffset = 100f;
        /// <summary>
        /// Size of the cycle for the emote spawn position counters; each counter wraps back to 0
        /// after reaching this many.
        /// </summary>
        const int emotePositionCount = 7;
        public float resetEmotePosInSeconds = 2f; //Reset the next emote position to the 0th index if enough time has passed since the last emote

        List<EmoteButton> emoteButtons = new List<EmoteButton>();

        RectTransform emoteContainerParent;
        public float emoteContainerParentBaseY;

        bool endGameSpeedUpBegun;
        public CanvasGroup overtimeBanner;
        public CanvasGroup suddenDeathLabel;
        public CanvasGroup speedUpBanner;
        public CanvasGroup speedUpLabel;
        public TextMeshProUGUI timeRemainingText;
        public RectTransform overtimeLabel;
        public RectTransform timeRemainingLabel;
        public float overtimeTweenDuration = 1f;
        public float popInDuration = 0.3f;
        public float fadeInDelay = 2f;
        public float fadeOutDelay = 4f;
        public Ease overtimeTweenEase = Ease.Linear;

        public GameObject dragCancelFrame;
        public Image castleDamageFrame;
        public float castleDamageTweenDuration = 0.2f;
        public float castleDamageTweenAlpha = 0.5f;
        public Transform cancelDragSprite;
        Tweener castleDamageTween;
        bool scheduleTweenRestart;
        Canvas myCanvas;

        /// <summary>
        /// Sibling index the instantiated result screen is given under mainRect, which sets its
        /// draw order among mainRect's children.
        /// </summary>
        const int endGameChildIndex = 2;

        public RectTransform loadEmotesButton;
        Tweener loadEmotesButtonTween;
        public List<Emote> selfActiveEmotes = new List<Emote>();
        public List<Emote> opponentActiveEmotes = new List<Emote>();
        public int maxActiveEmotes = 4;

        public float loadEmotesTweenDuration = 0.35f;
        public Ease loadEmotesTweenEase = Ease.Linear;
        float laodEmotesButtonYOffset = 32;
        bool muteEmotes = false;

        /// <summary>
        /// Sample counter for the FPS mean; it runs from 1 to 30 and then restarts (see
        /// UpdateCumulativeMovingAverageFPS).
        /// </summary>
        int qty = 0;
        float currentAvgFPS;

        /// <summary>
        /// Whether the current drag reticle was built for the have-mana state; a change rebuilds
        /// the reticle in the other colour.
        /// </summary>
        bool dragVisualizerManaReady;
        /// <summary>
        /// Whole mana from the previous frame. UpdateManaUI pops the counter and rechecks card
        /// affordability only when this changes.
        /// </summary>
        int lastmana;

        public GameObject gates;
        public RectTransform leftGate;
        public RectTransform rightGate;
        public Image getReadyGlow;
        public Color getReadyGlowColor;
        public TextMeshProUGUI getReadyText;
        public TextMeshProUGUI countDownText;

        public float gateOpenDelay;

        public ParticleSystem[] dustEffects;

        float gateSequenceDuration;

        /// <summary>
        /// Horizontal plane at height zero. Screen rays are cast onto it to turn taps and drags
        /// into battlefield positions.
        /// </summary>
        Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

        int lastIntFps = -1;

        /// <summary>
        /// Hand slot of the card staged for play, or -1 when none is staged. PlayfieldClicked plays
        /// only when it is 0 or more, and ShowSpellReticle and CancelActivationUI set it back to
        /// -1.
        /// </summary>
        public int DisplayedCardIndex { get; set; }

        public bool DPadVerticlePressed { get; set; }
        public bool DPadRightPressed { get; set; }
        public bool DPadLeftPressed { get; set; }

        bool pauseSpawn { get; set; }

        public float buttonPressTimeout = 0.2f;
        /// <summary>
        /// Time of the last playfield press. float.MinValue marks no press, so a release without a
        /// press gives a huge elapsed time and never counts as a tap.
        /// </summary>
        float buttonPressStartTime = float.MinValue;

        public bool WaitingForCardToBePlayed { get; set; }

        public int playerId { get; set; }

		CardDragReticle dragReticle { get; set; }

		public VictoryRewardUI victoryRewardUI { get; set; }

		public void InitializeMenuUI(PlayerModelCoordinator coordinator, Camera cam) {
		}

        /// <summary>
        /// Init gameplay only ui elements.
        /// </summary>
        public void InitializeGameUI(ICommandForwarder commandForwarder, Camera cam, GameSimulationContext simContext)
        {
            // The Canvas is looked up on the parent, then on the grandparent. ShowCancelDrag needs
            // it to map the mouse into canvas space.
            myCanvas = transform.parent.GetComponent<Canvas>();
            if (myCanvas == null) {
            	myCanvas = transform.parent.parent.GetComponent<Canvas>();
            }

            this.commandForwarder = commandForwarder;

            #region Init
            // One cache entry per crystal image, all -1, so every crystal is written on the first
            // mana update.
            lastManaCrystalFill = new float[manaCrystalFill.Length];
            for (int i = 0; i < lastManaCrystalFill.Length; i++) {
                lastManaCrystalFill[i] = -1;
            }
            playingKBenefitTimeout = false;

            this.gameCamera = cam;
            this.context = simContext;
            // The forwarder's player id decides which side this HUD shows. The opponent is
            // addressed as 1 - playerId, which assumes ids 0 and 1.
            playerId = commandForwarder.commandPlayerId;

            DisplayedCardIndex = -1;

            // With a tutorial running, the tutorial may hold back the hand. Otherwise the cards
            // are loaded now from the deck dealer.
            if (TutorialUI.instance != null) TutorialUI.instance.RegisterGameplayUI(this, context);
            if (TutorialUI.instance == null || !TutorialUI.instance.delayCardUI) {
                UpdateCardUI();
            }
            InitializeSpawnButtons();

            manaFullShineStartPos = manaFullShine1.anchoredPosition;
            HideManaFull();
            HideLowManaWarning();

            // Any result screen from a previous match is destroyed, and a fresh one is built from
            // the prefab and hidden by ResetEndGame. It must exist before CheckGameTime starts,
            // because that loop tests whether it is shown.
            if (endGameUI != null) {
                Destroy(endGameUI.gameObject);
            }
            endGameUI = Instantiate(endGameUIPrefab);
            endGameUI.transform.SetParent(mainRect, false);
            endGameUI.transform.localScale = Vector3.one;
            endGameUI.transform.SetSiblingIndex(endGameChildIndex);
            ResetEndGame();

            RefreshInputIcons();

            // These four handlers keep the hand and opponent displays in step with the simulation.
            // OnContextRemoved removes them; calling this method again without it would add each
            // handler a second time.
            simContext.deckDealer.DeckInitialized += DeckInitialized;
            simContext.deckDealer.CardEnteredHand += CardEnteredHand;
            simContext.deckDealer.CardPlayed += CardPlayed;
            simContext.deckDealer.UnitPlayed += UnitPlayed;

            // StartGameEndTime is divided by 1000 so it can be compared with the elapsed seconds
            // that CheckGameTime and the check below derive from simulation frames.
            kingdomBenefitDuration = context.ruleset.MatchRuleset.StartGameEndTime / 1000;

            StartCoroutine(CheckGameTime());

            // The level is shown one higher than stored, so a stored 0 reads as 1.
            opponentNameLabel.text = simContext.playerProfiles[1 - playerId].GetDisplayName();
            opponentLevelLabel.text = (simContext.playerProfiles[1 - playerId].Level + 1).ToString();

            GameCoordinator.instance.gameUI = this;

            #endregion

            #region HUD
            gameplayTimerUI.Initialize(context);

            overtimeLabel.localScale = Vector3.zero;
            overtimeBanner.alpha = 0;
            suddenDeathLabel.alpha = 0;

            speedUpBanner.alpha = 0;
            speedUpLabel.alpha = 0;

            gameTime.color = defaultTimerColor;

            // Tutorials can keep the timer and kingdom benefit panels hidden. Otherwise both
            // benefit panels are shown and set up, one for each side.
            if (TutorialUI.instance != null && TutorialUI.instance.delayTimerUI) {
                gameplayTimerUI.gameObject.SetActive(false);
            }

            if (TutorialUI.instance == null || !TutorialUI.instance.delayKingdomBenefitUI) {
                playerKingdomBenefit.gameObject.SetActive(true);
                opponentKingdomBenefit.gameObject.SetActive(true);
                InitializeKingdomBenefitUI(playerId, playerKingdomBenefit);
                InitializeKingdomBenefitUI(1 - playerId, opponentKingdomBenefit);
            } else {
                playerKingdomBenefit.gameObject.SetActive(false);
                opponentKingdomBenefit.gameObject.SetActive(false);
            }

            buildingStateUI.SetCommandForwarder(simContext, commandForwarder);

            frontEnemyTowerDown = backEnemyTowerDown = false;

            // Emote buttons are created once, one per emote in SpriteManager's current set, and
            // kept across matches. Every init only re-binds them to the new forwarder and context.
            if (emoteButtons.Count == 0) {
                for (int i = 0; i < SpriteManager.instance.currentEmotes.Count; i++) {
                    EmoteButton b = Instantiate(emoteButtonPrefab, emoteButtonGrid);
                    b.transform.localScale = Vector3.one;
                    emoteButtons.Add(b);
                }
            }
            for (int i = 0; i < emoteButtons.Count; i++) {
                emoteButtons[i].Initialize(i, commandForwarder, context, playerId, this);
            }
            //Position and state initialization
            emoteButtonGrid.gameObject.SetActive(false);
            // The gameplay emote area is shown only when no tutorial is active.
            gameplayEmoteContainer.gameObject.SetActive(TutorialUI.activeTutorial == Tutorial.None);
            emoteContainerParent = emoteButtonGrid.parent.GetComponent<RectTransform>();
            emoteContainerParent.anchoredPosition = new Vector2(emoteContainerParent.anchoredPosition.x, emoteContainerParentBaseY);
            emoteButtonCanvas.alpha = 0;

            // A match that is not yet running shows the closed gates for StartGameGates to open.
            // Joining a running match hides them at once.
            if (!context.gameRunning) {
                ResetGameGates();
            } else {
                EndGameGates();
            }

            dragCancelFrame.SetActive(false);
            castleDamageFrame.enabled = false;
            EndDragSpellReticle();
            HideCancelDrag();

            // Elapsed seconds are frame count over frames per second; for example, 1800 frames at
            // 30 per second is 60 s. If the benefit period is already over, as when joining late,
            // the panels are disabled now instead of waiting for CheckGameTime.
            float gameSeconds = context.lockstepSimulation.SimulationFrame / (float)context.lockstepSimulation.SimulationFramesPerSecond;
            if (gameSeconds > kingdomBenefitDuration) {
                if (playerKingdomBenefit.gameObject.activeInHierarchy || opponentKingdomBenefit.gameObject.activeInHierarchy) {
                    playerKingdomBenefit.Disable();
                    opponentKingdomBenefit.Disable();
                }
            }

            // The emote area may still be under the end-game container from the last match, so it
            // is moved back here.
            if (emoteButtonGrid.transform.parent != gameplayEmoteContainer) {
                MoveEmoteContainerToGameplayZone();
            }

            loadEmotesButton.anchoredPosition = new Vector2(loadEmotesButton.anchoredPosition.x, 0);

            // Mute starts off, with the inactive colours and the grayscale material.
            muteEmotes = false;
            muteCircle.color = muteInactiveColor;
            muteForeground.material = SpriteManager.instance.grayscaleMat;
            muteLine.color = muteInactiveColor;

            if (AudioManager.instance != null) {
                AudioManager.instance.PlayNewMusic(AudioManager.instance.inGameMusic);
            }
            #endregion
        }

        /// <summary>
        /// Both sides use the same end time, converted by dividing by 1000; the final flag is true
        /// only for the opponent's panel.
        /// </summary>
        public void InitializeKingdomBenefitUI(int pId, KingdomBenefitUI benefitUI) {
            KingdomId pKingdom = (KingdomId)context.playerProfiles[pId].CurrentKingdom;
            long endTime = context.ruleset.MatchRuleset.StartGameEndTime / 1000;
            benefitUI.Initialize(pKingdom, context.ruleset, (int)endTime, pId != playerId);
        }

        /// <summary>
        /// Finds every active ParticleSystem in the scene and deactivates its GameObject. It only
        /// turns them off; nothing here turns them back on.
        /// </summary>
        public void ToggleParticles() {
            ParticleSystem[] particleSystems = FindObjectsOfType(typeof(ParticleSystem)) as ParticleSystem[];
            foreach(ParticleSystem p in particleSystems) {
                p.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Raised by the deck dealer once the deck is set. It rebuilds the spawn buttons and the
        /// hand, then has each card record its base position for later staging animations.
        /// </summary>
        void DeckInitialized()
        {
            InitializeSpawnButtons();
            UpdateCardUI();
            for (int j = 0; j < cardDisplays.Length; j++)
            {
                cardDisplays[j].SetBasePosition();
            }
        }

        #region Card Updates

        /// <summary>
        /// Button i shows the unit the deck dealer holds in slot i for the local player.
        /// </summary>
        void InitializeSpawnButtons() {
            for (int i = 0; i < spawnButtons.Length; i++) {
                CardId unitId = context.deckDealer.GetUnitInSlot(playerId, i);
                spawnButtons[i].Initialize(unitId, commandForwarder, i, context, this);
            }
        }

        /// <summary>
        /// Deck dealer event. An opponent's card shows as a popup, while the local player's card
        /// runs its play animation and the fullscreen targeting overlay is closed.
        /// </summary>
        public void CardPlayed(int playerIndex, CardId cardId, int index) {
            if (playerIndex != playerId) {
                ShowOpponentCardPlayed(cardId);
            } else {
                SetCardPlaying(index);
                fullscreenActivationUI.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Opponent units go to the opponent spawn display with their slot index; the local
        /// player's units flash their spawn button as a success.
        /// </summary>
        public void UnitPlayed(int playerIndex, CardId cardId, int index) {
            if (playerIndex != playerId) {
                ShowOpponentUnitPlayed(cardId, index, playerIndex);
                return;
            } else {
                FlashUnitButton(cardId, true);
            }
        }

        /// <summary>
        /// Loads the drawn card into hand slot index together with its rule; draws by the opponent
        /// are ignored.
        /// </summary>
        public void CardEnteredHand(int playerIndex, CardId cardId, int index) {
            if (playerIndex != playerId)    // only draw card for the local player
                return;

            cardDisplays[index].LoadCardUI(cardId, context.ruleset.GetCardRule(cardId), context, playerId);
        }
        #endregion

        /// <summary>
        /// Running mean that restarts every 30 samples. qty counts 1 to 30, and each sample moves
        /// the mean by (new - mean) / qty. At sample 31 qty drops to 1, so the mean becomes that
        /// sample; for example, a mean of 55 and a new 60 gives 60.
        /// </summary>
        float UpdateCumulativeMovingAverageFPS(float newFPS)
        {
            qty++;

            if (qty > 30)
                qty = 1;

            currentAvgFPS = currentAvgFPS + ((newFPS - currentAvgFPS) / (float)qty);
            return currentAvgFPS;
        }

        void Update()
        {        
            // fpsDeltaTime is an exponential average of frame time that moves 10 % toward each new
            // delta. Its inverse feeds the 30-sample mean, and the text is rebuilt only when the
            // rounded-down value differs from lastIntFps.
            if (fpsText.gameObject.activeInHierarchy) {
                fpsDeltaTime += (Time.deltaTime - fpsDeltaTime) * 0.1f;
                float fps = 1.0f / fpsDeltaTime;
                int intFps = Mathf.FloorToInt(UpdateCumulativeMovingAverageFPS(fps));
                if (intFps != lastIntFps) {
                    fpsText.text = string.Format("{0:0.}", intFps);
                }
            }

            // Without a context, the emote area is moved to the end-game container (except under a
            // replay coordinator) and hidden whenever no result screen is shown. In-game elements
            // are switched off and nothing else runs.
            if (context == null) {
                if (emoteButtonGrid.transform.parent.gameObject.activeSelf) {
                    if (endGameUI == null || !endGameUI.gameObject.activeInHierarchy) {
                        bool replayNotLive = GameCoordinator.instance != null && GameCoordinator.instance as ReplayGameCoordinator != null;
                        if (emoteButtonGrid.transform.parent != endgameEmoteContainer && !replayNotLive) {
                            MoveEmoteContainerToEndgame();
                        }
                        emoteButtonGrid.transform.parent.gameObject.SetActive(false);
                    }
                }
                if (inGameDisabler.activeSelf) {
                    inGameDisabler.SetActive(false);
                }
                return;
            } else {
                // With a context, in-game elements and the emote area are switched back on.
                if (!inGameDisabler.activeSelf) {
                    inGameDisabler.SetActive(true);
                }

                if (!emoteButtonGrid.transform.parent.gameObject.activeSelf) {
                    emoteButtonGrid.transform.parent.gameObject.SetActive(true);
                }
                // A bad simulation state shows the error panel once with the simulation's message
                // and skips the rest of this frame.
                if (context.simulationManager.badStateDetected && !errorPanel.activeSelf) {
                    errorPanel.SetActive(true);
                    errorText.text = context.simulationManager.badStateMessage;
                    return;
                }
                // None of the HUD refresh below runs before the game starts, for example during
                // the gate sequence.
                if (!context.gameRunning) {
                    return;
                }
            }

            UpdateManaUI();
            UpdateCardManaUI();
            UpdateCooldownRadials();

            // Each tower flag is set once and never cleared. Player 0 watches the blue towers and
            // player 1 the red ones. When one falls, the playable zone is rebuilt, since the spawn
            // limit is looked up by tower count.
            if (!frontEnemyTowerDown) {
                if ((playerId == 0) && !context.blueForeTowerUnit.Alive) {
                    frontEnemyTowerDown = true;
                } else if ((playerId == 1) && !context.redForeTowerUnit.Alive) {
                    frontEnemyTowerDown = true;
                }
                if (frontEnemyTowerDown) UpdatePlayableZone(true);
            }
            if (!backEnemyTowerDown) {
                if ((playerId == 0) && !context.blueBackTowerUnit.Alive) {
                    backEnemyTowerDown = true;
                } else if ((playerId == 1) && !context.redBackTowerUnit.Alive) {
                    backEnemyTowerDown = true;
                }
                if (backEnemyTowerDown) UpdatePlayableZone(true);
            }
        }

        /// <summary>
        /// Puts both emote origins and the button container under the end-game container. Each gets
        /// its own Canvas with overrideSorting on the Effects_ForeGround layer, so it is sorted
        /// apart from its parent, and a GraphicRaycaster so its buttons still receive clicks on
        /// that nested canvas.
        /// </summary>
        public void MoveEmoteContainerToEndgame() {
            selfEmoteOrigin.transform.SetParent(endgameEmoteContainer, true);
            emoteButtonContainer.transform.SetParent(endgameEmoteContainer, true);
            enemyEmoteOrigin.transform.SetParent(endgameEmoteContainer, true);

            Canvas selfCanvas = selfEmoteOrigin.gameObject.GetComponent<Canvas>();
            Canvas enemyCanvas = enemyEmoteOrigin.gameObject.GetComponent<Canvas>();
            Canvas buttonCanvas = emoteButtonContainer.gameObject.GetComponent<Canvas>();

            GraphicRaycaster selfRaycaster = selfEmoteOrigin.gameObject.GetComponent<GraphicRaycaster>();
            GraphicRaycaster enemyRaycaster = enemyEmoteOrigin.gameObject.GetComponent<GraphicRaycaster>();
            GraphicRaycaster buttonRaycaster = emoteButtonContainer.gameObject.GetComponent<GraphicRaycaster>();

            // Components are added only if missing, so repeated moves do not stack them.
            if (selfCanvas == null) selfCanvas = selfEmoteOrigin.gameObject.AddComponent<Canvas>();
            if (enemyCanvas == null) enemyCanvas = enemyEmoteOrigin.gameObject.AddComponent<Canvas>();
            if (buttonCanvas == null) buttonCanvas = emoteButtonContainer.gameObject.AddComponent<Canvas>();

            if (selfRaycaster == null) selfRaycaster = selfEmoteOrigin.gameObject.AddComponent<GraphicRaycaster>();
            if (enemyRaycaster == null) enemyRaycaster = enemyEmoteOrigin.gameObject.AddComponent<GraphicRaycaster>();
            if (buttonRaycaster == null) buttonRaycaster = emoteButtonContainer.gameObject.AddComponent<GraphicRaycaster>();

            selfCanvas.overrideSorting = true;
            selfCanvas.sortingLayerName = "Effects_ForeGround";

            enemyCanvas.overrideSorting = true;
            enemyCanvas.sortingLayerName = "Effects_ForeGround";

            buttonCanvas.overrideSorting = true;
            buttonCanvas.sortingLayerName = "Effects_ForeGround";
        }

        /// <summary>
        /// Any running button tween is killed first, so two tweens never fight over the position.
        /// The target y is -emoteContainerParentBaseY - container height + button height + 32; for
        /// example, base 0, container 300 and button 60 give -208. The move takes
        /// loadEmotesTweenDuration / 2.5 seconds.
        /// </summary>
        public void TweenLoadEmotesButtonDown(System.Action callback = null) {
            if (loadEmotesButtonTween != null) loadEmotesButtonTween.Kill();

            loadEmotesButtonTween = loadEmotesButton.DOAnchorPosY((-emoteContainerParentBaseY) - emoteButtonContainer.sizeDelta.y + loadEmotesButton.sizeDelta.y + laodEmotesButtonYOffset, loadEmotesTweenDuration/2.5f).SetEase(loadEmotesTweenEase);
            if (callback != null) {
                loadEmotesButtonTween.OnComplete(() => {
                    callback();
                });
            }
        }
        
        /// <summary>
        /// Returns the button to y 0 in a fifth of loadEmotesTweenDuration. The optional callback
        /// runs when the move completes; OnEmoteSelectionPress uses it to open emotes only after
        /// the button is up.
        /// </summary>
        public void TweenLoadEmotesButtonUp(System.Action callback = null) {
            if (loadEmotesButtonTween != null) loadEmotesButtonTween.Kill();

            loadEmotesButtonTween = loadEmotesButton.DOAnchorPosY(0, loadEmotesTweenDuration/5).SetEase(loadEmotesTweenEase); 
            if (callback != null) {
                loadEmotesButtonTween.OnComplete(() => {
                    callback();
                });
            }
        }

        /// <summary>
        /// Reverses MoveEmoteContainerToEndgame. The local player's origin and the buttons return
        /// to the gameplay container, the enemy origin goes first under the in-game root, and the
        /// extra canvases are removed.
        /// </summary>
        public void MoveEmoteContainerToGameplayZone() {
            selfEmoteOrigin.transform.SetParent(gameplayEmoteContainer, true);
            emoteButtonContainer.transform.SetParent(gameplayEmoteContainer, true);
            enemyEmoteOrigin.transform.SetParent(inGameDisabler.transform, true);
            enemyEmoteOrigin.transform.SetAsFirstSibling();

            Canvas selfCanvas = selfEmoteOrigin.GetComponent<Canvas>();
            Canvas enemyCanvas = enemyEmoteOrigin.GetComponent<Canvas>();
            Canvas buttonCanvas = emoteButtonContainer.GetComponent<Canvas>();

            GraphicRaycaster selfRaycaster = selfEmoteOrigin.GetComponent<GraphicRaycaster>();
            GraphicRaycaster enemyRaycaster = enemyEmoteOrigin.GetComponent<GraphicRaycaster>();
            GraphicRaycaster buttonRaycaster = emoteButtonContainer.GetComponent<GraphicRaycaster>();

            // Raycasters are destroyed before canvases, because a GraphicRaycaster requires a
            // Canvas on the same object.
            if (selfRaycaster != null) Destroy(selfRaycaster);
            if (enemyRaycaster != null) Destroy(enemyRaycaster);
            if (buttonRaycaster != null) Destroy(buttonRaycaster);
            if (selfCanvas != null) Destroy(selfCanvas);
            if (enemyCanvas != null) Destroy(enemyCanvas);
            if (buttonCanvas != null) Destroy(buttonCanvas);
        }

        /// <summary>
        /// Each radial shows the missing share of a cost: 1 - available / cost, where available is
        /// mana minus spent mana. For example, cost 4 with 1 available gives 0.75.
        /// </summary>
        public void UpdateCooldownRadials() {
            foreach (var spawnButton in spawnButtons) {
                // Unit buttons are clamped to 0 once the unit is affordable.
                int unitCost = context.ruleset.GetCardRule(spawnButton.unitId).ManaCost;
                if (unitCost > context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)) {
                    float amt = 1-((context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId))/unitCost);
                    spawnButton.SetPortraitCooldownRadial(amt);
                } else {
                    spawnButton.SetPortraitCooldownRadial(0);
                }
            }
            // Card radials are not clamped; with 6 available and cost 4 the value is -0.5. index
            // walks the hand slots in step with cardDisplays.
            int index = 0;
            foreach (var cardUI in cardDisplays) {
                CardId cardId =  context.deckDealer.GetCardInSlot(playerId, index);
                int cardCost = context.ruleset.GetCardRule(cardId).ManaCost;
                float amt = 1 - ((context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId))/cardCost);
                cardUI.SetPortraitCooldownRadial(amt);
                index++;
            }
        }

        /// <summary>
        /// Shows the result screen first, then clears the speed-up flag so the next match can show
        /// its banner again, and switches off any tutorial.
        /// </summary>
        public void EndGame(GameSimulationContext gameSimulationContext, bool won, float gameLength, PlayerBattleRewardPayload rewardPayload)
        {
            ShowEndGame(gameSimulationContext, won, gameLength, rewardPayload);
            endGameSpeedUpBegun = false;
            if (TutorialUI.instance != null) {
                TutorialUI.instance.DisableTutorial();
            }
        }

        void ShowEndGame(GameSimulationContext gameSimulationContext, bool won, float gameLength, PlayerBattleRewardPayload rewardPayload) {
            // Multiplying by (1,1,1,0) keeps the damage frame's colour but sets its alpha to 0.
            castleDamageFrame.color *= new Vector4(1,1,1,0);
            inGameDisabler.SetActive(false);
            AudioManager.instance.PlayVictoryCheer();

            // The state starts as Draw; only a match with a winner becomes Win or Loss, according
            // to won.
            EndGameUI.WinState state = EndGameUI.WinState.Draw;
            // A Draw winner means there is no winning side, and that is shown as a
            // draw.
            if (gameSimulationContext.winner != WinningPlayer.Draw) {
                state = won ? EndGameUI.WinState.Win : EndGameUI.WinState.Loss;
            }
            
            // Whole minutes and seconds, zero-padded; for example, 125.7 s becomes 02:05.
            string timeString = string.Format("{0}:{1}", ((int)gameLength / 60).ToString("00"), ((int)gameLength % 60).ToString("00"));
            gameTime.gameObject.SetActive(true);
            gameTime.text = timeString;

            endGameUI.gameObject.SetActive(true);
            Debug.Log("**Showing End Game UI: " + Time.time);
            if (playerId == 0) {
                endGameUI.Initialize(this.gameObject.GetComponent<GameplayUI>(), gameSimulationContext, playerId, state, rewardPayload);
            } else {
                endGameUI.Initialize(this.gameObject.GetComponent<GameplayUI>(), gameSimulationContext, playerId, state, rewardPayload);
            }
        }

        /// <summary>
        /// Hides the result and error panels before leaving the battle through the coordinator.
        /// </summary>
        public void RestartGameClick()
        {
            ResetEndGame();
            GameCoordinator.instance.LeaveBattle();
        }

        /// <summary>
        /// Plays the staged card at the tapped point. optionalPos is a screen position; without it
        /// the mouse position is used. An open emote grid is closed first.
        /// </summary>
        public void PlayfieldClicked(Vector2? optionalPos = null) {
            if (context == null || !context.gameRunning) {
                return;
            }
            #region HUD
            if (emoteButtonGrid.gameObject.activeInHierarchy) {
                RaiseUnitButtonContainer();
                SetCardUnstaging(-1);
                UnstageEmoteUI();
            }
            #endregion

            // With no staged card, the tap only closes emotes. If the staged card is unaffordable,
            // the low-mana warning shows with its cost instead.
            if(DisplayedCardIndex >= 0) {
                if (cardDisplays[DisplayedCardIndex].HaveManaForCard()) {
                    if (playableZoneObject != null) {
                        playableZoneObject.SetActive(false);
                    }
                    Vector2 touchPosition = optionalPos.HasValue ? optionalPos.Value : (Vector2)Input.mousePosition;
                    Ray intersectRay = gameCamera.ScreenPointToRay(touchPosition);
                    float rayDistance;
                    // The screen ray is cast onto the ground plane; a ray that misses it plays
                    // nothing.
                    if (groundPlane.Raycast(intersectRay, out rayDistance)) {
                        //TUTORIAL//////////////////////////// 
                        if (TutorialUI.instance != null && cardDisplays[DisplayedCardIndex].cardId == CardId.Fireball) {
                            TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.PlayFireball);
                        } 
                        else if (TutorialUI.instance != null && cardDisplays[DisplayedCardIndex].cardId == CardId.OrcThrasher) {
                            TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.PlayOrcThrasher);
                        }
                        ////////////////////////////////////// 

                        Vector2Fixed pos = intersectRay.GetPoint(rayDistance).ToVector2Fixed();
                        // The hit point is converted to fixed-point and clamped by the card
                        // factory to where this card may be played, so the command carries that
                        // clamped position.
                        pos = context.cardFactory.RestrictCardToPlayableBounds(cardDisplays[DisplayedCardIndex].cardId, playerId, pos);
                        
                        // A unit card with a restricted zone gets a one-second warning marker if
                        // the raw hit point lies beyond the spawn line. The line is the
                        // tower-count limit divided by 1000: above +limit is beyond for player 0,
                        // below -limit for player 1. The card is still played at the clamped
                        // position.
                        if (cardDisplays[DisplayedCardIndex].CardSpawnsUnit()) {
                            if (cardDisplays[DisplayedCardIndex].CardPlayableZoneRestricted()) {
                                Vector3 warningPos = intersectRay.GetPoint(rayDistance) + Vector3.up*0.5f;
                                bool invalid = false;
                                if (playerId == 0 && warningPos.z > context.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[context.blueTowerCount]/1000f) {
                                    //Blue
                                    invalid = true;
                                }
                                if (playerId == 1 && warningPos.z < -context.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[context.redTowerCount]/1000f) {
                                    //Red
                                    invalid = true;
                                }

                                if (invalid) {
                                    // Marker size is 2 by default, or the card's spellRadius at
                                    // the level of its deck entry divided by 1000; when several
                                    // entries hold the card, the last one wins.
                                    float radius = 2;
                                    CardRule cardRule = context.ruleset.GetCardRule(cardDisplays[DisplayedCardIndex].cardId);
                                    if (cardRule.Stats.ContainsKey("spellRadius")) {
                                        for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++) {
                                            if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardDisplays[DisplayedCardIndex].cardId) {
                                                radius = cardRule.Stats["spellRadius"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000f;
                                            }
                                        }
                                    } 

                                    // The marker is turned to face the clamped position, pointing
                                    // from the tap toward where the card will land.
                                    GameObject warning = Instantiate(spellWarning, warningPos, Quaternion.identity);
                                    warning.transform.LookAt(pos.ToVector3());
                                    warning.transform.localScale = Vector3.one * radius;
                                    Destroy(warning, 1);
                                }
                            }
                            // For unit cards, the local player's camera chases the clamped point
                            // and is given ShowSpellReticle as its callback, which then clears the
                            // staged card.
                            commandForwarder.PlayerActionPlayCard(DisplayedCardIndex, pos);

                            for (int i = 0; i < SiegeCameraControl.siegeCameras.Length; i++) {
                                if (SiegeCameraControl.siegeCameras[i] != null && i == playerId) {
                                    SiegeCameraControl.siegeCameras[i].SetChaseObjectPosition(pos.ToVector3(), cardDisplays[DisplayedCardIndex].cardId, context.ruleset.GetCardRule(cardDisplays[DisplayedCardIndex].cardId), ShowSpellReticle);
                                }
                            }
                        } else {
                            // Other cards show their reticle at the raw hit point at once;
                            // ShowSpellReticle also clears the staged card.
                            commandForwarder.PlayerActionPlayCard(DisplayedCardIndex, pos);
                            ShowSpellReticle(intersectRay.GetPoint(rayDistance), cardDisplays[DisplayedCardIndex].cardId, context.ruleset.GetCardRule(cardDisplays[DisplayedCardIndex].cardId));
                        }

                        HideLowManaWarning();
                    }
                } else {
                    ShowLowManaWarning(cardDisplays[DisplayedCardIndex].GetManaCost());
                }
            }
        }

        /// <summary>
        /// Spawns a one-second windup reticle sized to the card's area and clears the staged card,
        /// leaving the HUD ready for the next card.
        /// </summary>
        public void ShowSpellReticle(Vector3 position, CardId cardId, CardRule rule) {
            if (context == null) return;

            // Radius sources in order: spellRadius at the card's deck level over 1000; else half
            // of rectWidth, so 3000 becomes 3 and then 1.5; else the spell visualizer's reticle
            // radius; else the default 2.
            float radius = 2;
            if (rule.Stats.ContainsKey("spellRadius")) {
                for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++) {
                    if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId) {
                        radius = rule.Stats["spellRadius"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000f;
                    }
                }
            } else if (rule.Stats.ContainsKey("rectWidth")) { //Use the width of the rect to show what it covers
                for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++) {
                    if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId) {
                        radius = rule.Stats["rectWidth"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000f;
                        radius = radius*0.5f;
                    }
                }
            } else { //Use the visualizer
                var spFactory = context.spellVisualizerFactory as SpellVisualizerFactory;
                if (spFactory != null) {
                    var visualizer = spFactory.GetSpellVisualizer(cardId);
                    radius = visualizer.GetTargetReticleRadius();
                }
            }

            // The reticle colour follows the team material index, not the player id, and index 0
            // uses the red windup. Player 0's reticle is turned 180° about the vertical axis.
            GameObject windupObj = GameCoordinator.instance.teamMaterialIndex[playerId] == 0 ? redSpellWindup : blueSpellWindup;
            GameObject reticle = Instantiate(windupObj, position + Vector3.up * 0.5f, Quaternion.identity);
            reticle.transform.localScale = Vector3.one * radius;
            
            if (playerId == 0) reticle.transform.Rotate(new Vector3(0, 180, 0));
			
            Destroy(reticle, 1);

            WaitingForCardToBePlayed = false;
            DisplayedCardIndex = -1;
        }

        /// <summary>
        /// Keeps a drag reticle under the pointer while a spell is dragged. It is rebuilt only when
        /// missing or when the have-mana state flips, so its colour follows affordability without
        /// making a new object each frame.
        /// </summary>
        public void ShowDragSpellReticle(Vector3 position, CardId cardId, CardRule rule) {
            if (context == null || cardDisplays == null || cardDisplays.Length <= 0) return;
            if (DisplayedCardIndex == -1) return;

            // Having mana here means available mana strictly above the cost.
            bool haveMana = context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId) > rule.ManaCost;

            if (dragReticle == null || haveMana != dragVisualizerManaReady) {
                dragVisualizerManaReady = haveMana;

                float radius = 2;
                if (rule.Stats.ContainsKey("spellRadius")) {
                    for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++) {
                        if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId) {
                            radius = rule.Stats["spellRadius"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000f;
                        }
                    }
                } else if (rule.Stats.ContainsKey("rectWidth")) { //Use the width of the rect to show what it covers
                    for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++) {
                        if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId) {
                            radius = rule.Stats["rectWidth"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000f;
                            radius = radius*0.5f;
                        }
                    }
                } else { //Use the visualizer
                    var spFactory = context.spellVisualizerFactory as SpellVisualizerFactory;
                    if (spFactory != null) {
                        var visualizer = spFactory.GetSpellVisualizer(cardId);
                        radius = visualizer.GetTargetReticleRadius();
                    }
                }

                // The old reticle is destroyed before a new one is made. Cards whose zone is the
                // whole field get no reticle; the whole-map zone is lit in the matching colour
                // instead.
                if (dragReticle != null) {Destroy(dragReticle.gameObject);}

                if (!cardDisplays[DisplayedCardIndex].CardZoneIsWholeField()) {
                    CardDragReticle reticleObj = dragVisualizerManaReady ? blueSpellDrag : redSpellDrag;
                    dragReticle = Instantiate(reticleObj, position + Vector3.up * 0.5f, Quaternion.identity);
                    dragReticle.transform.localScale = Vector3.one * radius;
                    
                    if (playerId == 0) dragReticle.transform.Rotate(new Vector3(0, 180, 0));
                } else {
                    playableZone.TurnOnWholeMap(dragVisualizerManaReady);
                }
            }

            // position is then used as a screen point: the reticle is placed where that ray meets
            // the ground, raised by 0.5, and the zone warning is rechecked.
            if (dragReticle != null) {
                Ray ray = gameCamera.ScreenPointToRay(position);
                float dst;
                if (groundPlane.Raycast(ray, out dst)) {
                    dragReticle.transform.position = ray.GetPoint(dst) + Vector3.up * 0.5f;

                    UpdateDragReticleWarning();
                }
            }
        }

        /// <summary>
        /// Needs dragReticle and a staged card. The reticle's z is checked against the same spawn
        /// line as in PlayfieldClicked; a limit of 12000 gives 12, so player 1 is outside below z
        /// -12. Cards without zone restriction never warn.
        /// </summary>
        public void UpdateDragReticleWarning() {
            bool restrictionActive = false;
            if (playerId == 0) {
                if (dragReticle.transform.position.z > context.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[context.blueTowerCount]/1000f) {
                    //Blue
                    restrictionActive = true;
                }
            }
            if (playerId == 1) {
                if (dragReticle.transform.position.z < -context.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[context.redTowerCount]/1000f) {
                    //Red
                    restrictionActive = true;
                }
            }

            if (!cardDisplays[DisplayedCardIndex].CardPlayableZoneRestricted()) {
                restrictionActive = false;
            }

            // The warning is made only once and replaces the main reticle; leaving the restricted
            // area destroys it and brings the reticle back.
            if (restrictionActive && dragReticle.warning == null) {
                dragReticle.warning = Instantiate(spellWarning, dragReticle.transform);
                dragReticle.mainReticle.SetActive(false);
            }

            if (!restrictionActive) {
                DestroyDragReticleWarning();
            }
        }

        /// <summary>
        /// Acts only while a warning exists: the warning is destroyed, the main reticle is shown
        /// again and its particles are restarted.
        /// </summary>
        public void DestroyDragReticleWarning() {
            if (dragReticle.warning != null) {
                Destroy(dragReticle.warning.gameObject);
                dragReticle.warning = null;
                dragReticle.mainReticle.SetActive(true);
                dragReticle.mainReticleParticles.Play();
            }
        }

        public void EndDragSpellReticle() {
            if (dragReticle != null)
                Destroy(dragReticle.gameObject);
        }

        /// <summary>
        /// Maps the mouse into the canvas's local space using its camera, then back to world space,
        /// so the cancel sprite sits under the pointer.
        /// </summary>
        public void ShowCancelDrag() {
            cancelDragSprite.gameObject.SetActive(true);
            Vector2 movePos;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out movePos);
            cancelDragSprite.position = myCanvas.transform.TransformPoint(movePos);
        }

        public void HideCancelDrag() {
            if (cancelDragSprite.gameObject.activeSelf) {
                cancelDragSprite.gameObject.SetActive(false);
            }
        }

        public void OnPlayfieldClickDown()
        {
            buttonPressStartTime=Time.time;
        }

        /// <summary>
        /// A release counts as a tap only within buttonPressTimeout seconds of the press (0.2 by
        /// default); longer holds are ignored. The press time is then reset, so a second release
        /// does not count.
        /// </summary>
        public void OnPlayfieldClickUp()
        {
            float t = Time.time-buttonPressStartTime;
            
            if (t <= buttonPressTimeout) {
                PlayfieldClicked();
            }

            buttonPressStartTime = float.MinValue;
        }

        public void ResetEndGame()
        {
            endGameUI.gameObject.SetActive(false);
            errorPanel.SetActive(false);
        }

        void CheatInputProcessor()
        {

        }

        /// <summary>
        /// Sends a spawn command for the unit slot, but only while the game is running.
        /// </summary>
        void SpawnUnitKey(int slotIndex)
        {
            if (context == null || !context.gameRunning) {
                return;
            }
            commandForwarder.PlayerActionSpawnUnit(slotIndex);
        }

        /// <summary>
        /// Opens the fullscreen targeting overlay and stages the card in cardIndex. With more than
        /// one Xbox controller, the controller prompt shows. Otherwise the activation text shows
        /// only when the tutorial UI is present and the first tutorial match is not active.
        /// </summary>
        public void DisplayCard(int cardIndex)
        { 
            if (XboxControllerCount() > 1) {
                fullscreenCardActivationText.gameObject.SetActive(false);
                fullCardActivateText.SetActive(true);
            } else {
                fullCardActivateText.SetActive(false);
                if (TutorialUI.instance != null && TutorialUI.activeTutorial != Tutorial.TutorialFirstMatch) {
                    fullscreenCardActivationText.gameObject.SetActive(true);
                } else {
                    fullscreenCardActivationText.gameObject.SetActive(false);
                }
            }

            fullscreenActivationUI.gameObject.SetActive(true);
            
            DisplayedCardIndex = cardIndex;
            SetCardStaging(cardIndex);
            
            //TUTORIAL//////////////////////////// 
            if (TutorialUI.instance != null && cardDisplays[cardIndex].cardId == CardId.Fireball) {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.StageFireball);
            } else if (TutorialUI.instance != null && cardDisplays[cardIndex].cardId == CardId.OrcThrasher) {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.StageOrcThrasher);
            }
            ////////////////////////////////////// 

            if (cardDisplays[DisplayedCardIndex].CardPlayableZoneRestricted()) {
                // Restricted cards show the zone up to the spawn line. Whole-field cards rebuild
                // the zone without rechecking the reticle warning and light the whole map in the
                // current mana colour.
                UpdatePlayableZone();
                playableZoneObject.SetActive(true);
                playableZone.TurnOnZoneRestriction();
            } else if (cardDisplays[DisplayedCardIndex].CardZoneIsWholeField()) {
                UpdatePlayableZone(false);
                playableZoneObject.SetActive(true);
                playableZone.TurnOnWholeMap(dragVisualizerManaReady);
            }
        }

        /// <summary>
        /// Places and sizes the zone overlay around the spawn line. zonePos.z is the limit over
        /// 1000, positive for player 0 and negative for player 1, whose overlay is turned 180°.
        /// Each side starts at 58 and shifts by z: for player 0 with z 10, red is 48 and blue 68,
        /// and the whole map spans 116, offset by (48 - 68) / 2 = -10.
        /// </summary>
        void UpdatePlayableZone(bool showReticle = true) {
            if (context == null || context.ruleset == null || context.ruleset.MatchRuleset == null) {
                return;
            }

            Vector3 zonePos = new Vector3(0, 0.5f, 0);
            Vector3 rotation = Vector3.zero;
            float redSize = 58f;
            float blueSize = 58f;

            if (playerId == 0) {
                zonePos.z = context.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[context.blueTowerCount]/1000f;
                redSize = redSize - zonePos.z;
                blueSize = blueSize + zonePos.z;
            }

            if (playerId == 1) {
                zonePos.z = -context.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[context.redTowerCount]/1000f;
                redSize = redSize + zonePos.z;
                blueSize = blueSize - zonePos.z;

                rotation = new Vector3(0, 180f, 0);
            }

            // The overlay is instantiated once, at the scene root, and stays inactive until a card
            // is staged.
            if (playableZoneObject == null) {
                playableZoneObject = Instantiate(spellPlayableZone, null, true);
                playableZoneObject.transform.localScale = Vector3.one;
                playableZone = playableZoneObject.GetComponent<CardPlayableZone>();
                playableZoneObject.SetActive(false);
            }

            playableZoneObject.transform.position = zonePos;
            playableZoneObject.transform.eulerAngles = rotation;

            playableZone.redSide.sizeDelta = new Vector2(playableZone.redSide.sizeDelta.x, redSize);
            playableZone.blueSide.sizeDelta = new Vector2(playableZone.blueSide.sizeDelta.x, blueSize);

            playableZone.wholeMap.sizeDelta = new Vector2(playableZone.blueSide.sizeDelta.x, redSize + blueSize);
            playableZone.wholeMap.anchoredPosition3D = new Vector3(playableZone.blueSide.anchoredPosition3D.x, playableZone.blueSide.anchoredPosition3D.y, (redSize - blueSize)/2);

            if (dragReticle != null && showReticle) {
                UpdateDragReticleWarning();
            }
        }

        /// <summary>
        /// Does nothing while the container is hidden; otherwise a popup is created under it at its
        /// anchor.
        /// </summary>
        public void ShowOpponentCardPlayed(CardId cardId) {
            if (!opponentCardContainer.gameObject.activeInHierarchy) {
                return;
            }
            OpponentCardUI ocui = Instantiate(opponentCardPrefab);
            var rect = ocui.GetComponent<RectTransform>();
            rect.SetParent(opponentCardContainer);
            rect.localScale = Vector3.one;
            rect.anchoredPosition = Vector2.zero;
            ocui.InitializeUI(cardId, 1 - playerId, context, this);
        }

        /// <summary>
        /// Shows the opponent's unit in that slot with its stored level plus one and its sprite,
        /// looked up by the card id's number.
        /// </summary>
        public void ShowOpponentUnitPlayed(CardId cardId, int index, int playerIndex) {
            opponentSpawnDisplayUI.ShowUnitSpawn((context.playerProfiles[playerIndex].ActiveDeck.TroopCards[index].Level + 1).ToString(), SpriteManager.instance.cardSprites[(int)cardId], index);
        }

        /// <summary>
        /// Closes targeting and, if a card was staged, unstages it, raises the unit buttons, closes
        /// emotes and clears the staged slot.
        /// </summary>
        public void CancelActivationUI() {
            DisableActivationUI();
            if (DisplayedCardIndex >= 0) {
                if (context != null) {
                    CardUI cui = GetCardUIFromCard(context.deckDealer.GetCardInSlot(playerId, DisplayedCardIndex));
                    SetCardUnstaging(cui.cardIndex);
                }
                RaiseUnitButtonContainer();
                UnstageEmoteUI();
                WaitingForCardToBePlayed = false;
                DisplayedCardIndex = -1;
            }
        }

        public void DisableActivationUI() {
            fullscreenActivationUI.gameObject.SetActive(false);
            StartCoroutine(PauseSpawnInput());
        }

        /// <summary>
        /// pauseSpawn stays true only until the next frame.
        /// </summary>
        IEnumerator PauseSpawnInput() {
            pauseSpawn = true;
            yield return null;
            pauseSpawn = false;
        }

        #region Card UI

        /// <summary>
        /// Loads the first three hand slots; empty slots keep what they showed before.
        /// </summary>
        public void UpdateCardUI()
        {
            if (context == null) {
                return;
            }
            for (int i = 0; i < 3; i++)
            {
                if (context.deckDealer.GetCardInSlot(playerId, i) != CardId.None) {
                    CardId card = context.deckDealer.GetCardInSlot(playerId, i);
                    cardDisplays[i].LoadCardUI(card, context.ruleset.GetCardRule(card), context, playerId);
                }
            }
        }

        #endregion

        #region Mana UI

        /// <summary>
        /// Splits available mana into whole crystals and the fraction of the next one. For 3.4,
        /// mana is 3 and fill 0.4, so crystals 1-3 are full, crystal 4 is 40 % filled and 5-10 are
        /// empty. Expects at least 10 entries in both crystal arrays.
        /// </summary>
        public void UpdateManaUI()
        {
            if (context == null) {
                return;
            }

            int mana = Mathf.FloorToInt(context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId));
            float manaFillAmount = (context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)) - mana;

            // Work that depends only on the whole number runs when it changes: the counter pops,
            // cards are rechecked, and the text, floored at 0, is updated. Exactly 10 shows the
            // full-mana effect.
            if (mana != lastmana) {
                StartManaPopTween();
                UpdateCardManaUI();
                
                int displayMana = Mathf.Max(Mathf.FloorToInt(context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)), 0);
                currentManaText.text = displayMana.ToString();
                if (displayMana == 10) {
                    ShowManaFull();
                } else {
                    HideManaFull();
                }
            }
            lastmana = mana;

            for (int i = 0; i < 10; i++) {
                if (mana >= (i+1)) {
                    SetManaCrystalFill(i+1, 1);
                    filledManaSlots[i].gameObject.SetActive(true);
                } else if (mana + 1 == (i+1)) {
                    SetManaCrystalFill(i+1, manaFillAmount);
                } else {
                    SetManaCrystalFill(i+1, 0); 
                    filledManaSlots[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Toggles a card's playable look only when affordability differs from its current state,
        /// and recolours the whole-map zone for a staged card.
        /// </summary>
        void UpdateCardManaUI()
        {
            if (context == null) {
                return;
            }
            for (int i = 0; i < cardDisplays.Length; i++) {
                CardId cardId = context.deckDealer.GetCardInSlot(playerId, i);
                CardRule cardRule = context.ruleset.GetCardRule(cardId);
                if (cardRule.ManaCost <= context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)) {
                    if (!cardDisplays[i].isPlayable) cardDisplays[i].SetIsPlayableVisuals(true);

                    if (playableZone != null && cardDisplays[i].isStaged) playableZone.UpdateWholeMapColor(true);
                } else {
                    if (cardDisplays[i].isPlayable) cardDisplays[i].SetIsPlayableVisuals(false);
                    
                    if (playableZone != null && cardDisplays[i].isStaged) playableZone.UpdateWholeMapColor(false);
                }
            }
        }

        /// <summary>
        /// manaSlot is one-based, and a slot is written only when its fill changed. Colour changes
        /// only near the ends, grey below 0.01 and white above 0.99, so a partly filled crystal
        /// keeps its last colour.
        /// </summary>
        public void SetManaCrystalFill(int manaSlot, float fillAmount) {

            if (lastManaCrystalFill[manaSlot-1] != fillAmount) {
                lastManaCrystalFill[manaSlot-1] = fillAmount;
                manaCrystalFill[manaSlot-1].fillAmount = fillAmount;

                if (fillAmount < 0.01f) {
                    manaCrystalFill[manaSlot-1].color = new Color(0.65f,0.65f,0.65f);
                } else if (fillAmount > 0.99f) {
                    manaCrystalFill[manaSlot-1].color = new Color(1.0f,1.0f,1.0f);
                }
            }
        }

        /// <summary>
        /// A running pop is jumped back to its start and killed, so its scale change is undone
        /// before a new punch starts from the resting scale.
        /// </summary>
        private void StartManaPopTween()
        {
            if (manaPopTween != null) {
                manaPopTween.Goto(0);
                manaPopTween.Kill();
            }

            if(manaPopTween != null && manaPopTween.IsPlaying())
                return;

            manaPopTween = manaTotalContainer.DOPunchScale(new Vector3(manaPopTweenSize, manaPopTweenSize, manaPopTweenSize), manaPopTweenDuration);
           
            manaPopTween.Play();
        }

        #endregion

        #region Unit UI

        /// <summary>
        /// Returns the index of the last spawn button showing unitId, or -1 if none does.
        /// FlashUnitButton expects the unit to be on a button.
        /// </summary>
        public int GetUnitUIIndex(CardId unitId) {
            int unitIndex = -1;
            for (int i = 0; i < spawnButtons.Length; i++) {
                if (spawnButtons[i].unitId == unitId) {
                    unitIndex = i;
                }
            }
            return unitIndex;
        }

        public void FlashUnitButton(CardId unitId, bool spawnSucceeded) {
            int unitIndex = GetUnitUIIndex(unitId);
            if (spawnSucceeded) {
                spawnButtons[unitIndex].SpawnSuccess();
                AudioManager.instance.PlayUISound(unitSpawnSuccessSfx);
            } else {
                spawnButtons[unitIndex].SpawnFailed();
                AudioManager.instance.PlayUISound(unitSpawnFailedSfx);
            }
        }
        
        #endregion

        #region Window Management

        /// <summary>
        /// Marks every hand display showing card as empty.
        /// </summary>
        public void UnloadCardUI(CardId card) {
            foreach (var c in cardDisplays) {
                if (c.cardId == card) {
                    c.cardId = CardId.None;
                }
            }
        }

        /// <summary>
        /// Returns the last hand display showing card, or null if none does.
        /// </summary>
        public CardUI GetCardUIFromCard(CardId card) {
            CardUI cardUI = null;
            foreach (var c in cardDisplays) {
                if (c.cardId == card) {
                    cardUI = c;
                }
            }
            return cardUI;
        }
        
        /// <summary>
        /// When dragging, the container lowers by unitButtonTweenHeightDragMult times the scroll's
        /// height, so -0.8 × 200 = -160; otherwise it moves to unitButtonTweenHeight. This tween
        /// runs independent of Time.timeScale.
        /// </summary>
        public void LowerUnitButtonContainer(bool lowerForDragging) {
            if (unitButtonTween != null) unitButtonTween.Kill();

            RectTransform rect = spawnButtonScroll.GetComponent<RectTransform>();
            unitButtonTween = rect.DOAnchorPosY(lowerForDragging ? unitButtonTweenHeightDragMult * rect.sizeDelta.y : unitButtonTweenHeight, unitButtonTweenDuration).SetEase(unitButtonTweenEase).SetUpdate(true);
            unitButtonTween.Play();
        }

        public void RaiseUnitButtonContainer() {
            if (unitButtonTween != null) unitButtonTween.Kill();

            RectTransform rect = spawnButtonScroll.GetComponent<RectTransform>();
            unitButtonTween = rect.DOAnchorPosY(0, unitButtonTweenDuration).SetEase(unitButtonTweenEase);
            unitButtonTween.Play();
        }

        /// <summary>
        /// The chosen card plays its staging animation and all others hide. Passing -1 hides every
        /// card, which emote staging uses.
        /// </summary>
        public void SetCardStaging(int cardIndex) {
            for (int i = 0; i < cardDisplays.Length; i++) {
                if (i == cardIndex) {
                    cardDisplays[i].StartCardStagingAnimation();
                } else {
                    cardDisplays[i].StartCardHideAnim();
                }
            }
            emoteButtonGrid.gameObject.SetActive(false);
        }

        /// <summary>
        /// Every card unhides, the chosen one also plays its unstaging animation, and the zone
        /// overlay is hidden.
        /// </summary>
        public void SetCardUnstaging(int cardIndex) {
            if (playableZoneObject != null) {
                playableZoneObject.SetActive(false);
            }
            for (int i = 0; i < cardDisplays.Length; i++) {
                if (i == cardIndex) {
                    cardDisplays[i].StartCardUnstagingAnimation();
                } 
                cardDisplays[i].StartCardUnhideAnim();
            }
            emoteButtonGrid.gameObject.SetActive(false);
        }

        /// <summary>
        /// After a play, the played card animates, the other cards return, and the unit buttons and
        /// emotes reset.
        /// </summary>
        public void SetCardPlaying(int cardIndex) {
            for (int i = 0; i < cardDisplays.Length; i++) {
                if (i == cardIndex) {
                    cardDisplays[i].StartCardPlayingAnimation();
                } else {
                    cardDisplays[i].StartCardUnhideAnim();
                }
            }
            emoteButtonGrid.gameObject.SetActive(false);
            RaiseUnitButtonContainer();
            UnstageEmoteUI();
        }

        #endregion

        #region Input

        /// <summary>
        /// Counts joystick names containing the upper-case text XBOX; empty names are skipped.
        /// </summary>
        int XboxControllerCount() {
            var joystickNames = Input.GetJoystickNames();
            int count = 0;
            foreach (var name in joystickNames) {
                if (!string.IsNullOrEmpty(name) && name.Contains("XBOX")) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The icon is hidden unless the coordinator is a LocalGameCoordinator. The controller
        /// sprite is chosen only for two or more Xbox controllers; none or one shows keyboard and
        /// mouse.
        /// </summary>
        public void RefreshInputIcons() {
            if (!(GameCoordinator.instance is LocalGameCoordinator)) {
                inputIcon.gameObject.SetActive(false);
            }
            int numControllers = XboxControllerCount();
            if (numControllers == 1) {
                inputIcon.sprite = keyboardMouseInputSprite;
            } else if (numControllers > 1) {
                inputIcon.sprite = controllerInputSprite;
            } else {
                inputIcon.sprite = keyboardMouseInputSprite;
            }
        }

        #endregion

        #region Game Messages

        /// <summary>
        /// Runs once a second until the result screen shows or the context is cleared. It recolours
        /// the clock in the last timeLeftWarningTime seconds, starts the speed-up banner after
        /// EndGameStartTime, switches to overtime once TimeLimit passes, writes the remaining time,
        /// and times out the benefit panels. The first tutorial match skips both banners.
        /// </summary>
        IEnumerator CheckGameTime() {
            long rseconds = context.ruleset.MatchRuleset.TimeLimit/1000;
            gameTime.color = defaultTimerColor;
            while (!endGameUI.gameObject.activeInHierarchy) {
                float seconds = context.lockstepSimulation.SimulationFrame/(float)context.lockstepSimulation.SimulationFramesPerSecond;

                // seconds != 0 keeps the warning colour off before the first simulation frame.
                if (seconds != 0 && rseconds - seconds <= timeLeftWarningTime && gameTime.color != timeLeftWarningColor) {
                    gameTime.color = timeLeftWarningColor;
                }

                if (!endGameSpeedUpBegun && seconds > context.ruleset.MatchRuleset.EndGameStartTime/1000 && TutorialUI.activeTutorial != Tutorial.TutorialFirstMatch) {
                    DoSpeedUpAnimation();
                    endGameSpeedUpBegun = true;
                }

                // Passing the time limit extends the deadline to TimeLimit plus OvertimeTimeLimit
                // and plays the sudden-death banner here and on the timer panel.
                if (seconds > rseconds && TutorialUI.activeTutorial != Tutorial.TutorialFirstMatch) {
                    rseconds = (context.ruleset.MatchRuleset.TimeLimit + context.ruleset.MatchRuleset.OvertimeTimeLimit)/1000;
                    DoSuddenDeathAnimation();
                    gameplayTimerUI.DoSuddenDeathAnimation();
                }

                // Remaining time as mm:ss; a limit of 180 with 125.5 elapsed leaves 54.5, shown as
                // 00:54.
                string timeString = string.Format("{0}:{1}", ((int)((rseconds - seconds) / 60) % 60).ToString("00"), ((int)(rseconds - seconds) % 60).ToString("00"));
                gameTime.text = timeString;

                // The fade starts once, kingdomBenefitTimeoutDuration seconds before the benefit
                // ends. After that, passing the end disables both panels.
                if (seconds > kingdomBenefitDuration - kingdomBenefitTimeoutDuration && !playingKBenefitTimeout) {
                    playerKingdomBenefit.StartTimeoutFade();
                    opponentKingdomBenefit.StartTimeoutFade();

                    playingKBenefitTimeout = true;
                } else if (seconds > kingdomBenefitDuration) {
                    if (playerKingdomBenefit.gameObject.activeInHierarchy || opponentKingdomBenefit.gameObject.activeInHierarchy) {
                        playerKingdomBenefit.Disable();
                        opponentKingdomBenefit.Disable();
                    }
                }
                yield return new WaitForSeconds(1);
                // The context may be cleared during the wait; the loop then stops instead of
                // reading it.
                if (context == null) {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Resets the clock colour and builds one sequence from five tweens inserted at its start,
        /// each with its own ease and delay. The banner fades in, the overtime label pops in and is
        /// later collapsed, the sudden-death label fades in, and the banner later fades out.
        /// </summary>
        void DoSuddenDeathAnimation() {
            gameTime.color = defaultTimerColor;
            suddenDeathLabel.alpha = 0f;
            Sequence s = DOTween.Sequence();
            Tweener tween1 = overtimeBanner.DOFade(1f, popInDuration).SetEase(overtimeTweenEase);
            Tweener tween2 = suddenDeathLabel.DOFade(1f, overtimeTweenDuration).SetEase(overtimeTweenEase).SetDelay(fadeInDelay);
            Tweener tween3 = overtimeLabel.DOScale(1f, popInDuration).SetEase(overtimeTweenEase);
            Tweener tween4 = overtimeLabel.DOScale(0f, 0f).SetDelay(fadeInDelay);
            
            Tweener tween5 = overtimeBanner.DOFade(0f, overtimeTweenDuration).SetEase(overtimeTweenEase).SetDelay(fadeOutDelay);
            s.Insert(0, tween1);
            s.Insert(0, tween2);
            s.Insert(0, tween3);
            s.Insert(0, tween4);
            s.Insert(0, tween5);

            s.Play();
        }

        void DoSpeedUpAnimation() {
            speedUpLabel.alpha = 0f;
            // The localized SecondsRemaining format receives the seconds between EndGameStartTime
            // and TimeLimit.
            timeRemainingText.text = string.Format(ScriptLocalization.Get("SecondsRemaining"), (context.ruleset.MatchRuleset.TimeLimit - context.ruleset.MatchRuleset.EndGameStartTime)/1000);
            Sequence s = DOTween.Sequence();
            Tweener tween1 = speedUpBanner.DOFade(1f, popInDuration).SetEase(overtimeTweenEase);
            Tweener tween2 = speedUpLabel.DOFade(1f, overtimeTweenDuration).SetEase(overtimeTweenEase).SetDelay(fadeInDelay);
            Tweener tween3 = timeRemainingLabel.DOScale(1f, popInDuration).SetEase(overtimeTweenEase);
            Tweener tween4 = timeRemainingLabel.DOScale(0f, 0f).SetDelay(fadeInDelay);
            
            Tweener tween5 = speedUpBanner.DOFade(0f, overtimeTweenDuration).SetEase(overtimeTweenEase).SetDelay(fadeOutDelay);
            s.Insert(0, tween1);
            s.Insert(0, tween2);
            s.Insert(0, tween3);
            s.Insert(0, tween4);
            s.Insert(0, tween5);

            s.Play();
        }

        #region Intro-Outro
        /// <summary>
        /// Closes the gates: both halves sit at their anchor and the text and glow are hidden,
        /// ready for EndGameGatesGo.
        /// </summary>
        void ResetGameGates() {
            gates.SetActive(true);
            getReadyText.text = ScriptLocalization.Get("Get Ready");
            getReadyText.gameObject.SetActive(false);
            countDownText.gameObject.SetActive(false);
            leftGate.anchoredPosition = Vector3.zero;
            rightGate.anchoredPosition = Vector3.zero;
            getReadyGlow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Begin the gates sequence, and return its duration in seconds.
        /// </summary>
        public float StartGameGates() {
            // Returns gateOpenDelay plus 7 seconds to the caller. The coroutine itself waits
            // gateOpenDelay, three one-second count steps and one more second before hiding the
            // gates.
            gateSequenceDuration = gateOpenDelay + 7f;
            StartCoroutine(EndGameGatesGo());
            
            return gateSequenceDuration;
        }

        public void RemoveGameGates() {
            gates.SetActive(false);
        }

        /// <summary>
        /// Stops the dust, recentres the shaken gate root and hides it.
        /// </summary>
        void EndGameGates() {
            for (int i = 0; i < dustEffects.Length; i++) {
                dustEffects[i].Stop();
            }

            gates.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            gates.SetActive(false);
        }

        /// <summary>
        /// Get Ready stretches in. After gateOpenDelay the gates shake and slide apart by their own
        /// widths over 3 s with dust, and the count runs 3, 2, 1 a second apart. GO then flashes
        /// with a fading glow, and a second later the gates are removed.
        /// </summary>
        IEnumerator EndGameGatesGo() {
            RectTransform getReadyRect = getReadyText.GetComponent<RectTransform>();
            RectTransform glowRect = getReadyGlow.GetComponent<RectTransform>();
            RectTransform countDownRect = countDownText.GetComponent<RectTransform>();

            getReadyText.gameObject.SetActive(true);
            getReadyRect.localScale = new Vector3(0.25f, 1f, 1f);
            getReadyRect.DOScaleX(1f, gateOpenDelay * 0.5f).SetEase(Ease.OutBack);
            
            AudioManager.instance.PlayUISound(gatesSfx);

            yield return new WaitForSeconds((gateOpenDelay));
            
            //Do dust
            
            gates.GetComponent<RectTransform>().DOShakeAnchorPos(0.3f, 12f, 25, 90f, false);

            leftGate.DOAnchorPos(new Vector3(-leftGate.rect.width, 0, 0), 3f).SetEase(Ease.InQuad);
            rightGate.DOAnchorPos(new Vector3(rightGate.rect.width, 0, 0), 3f).SetEase(Ease.InQuad);
            for (int i = 0; i < dustEffects.Length; i++) {
                dustEffects[i].Play();
            }

            getReadyText.gameObject.SetActive(false);
            countDownText.gameObject.SetActive(true);
            countDownText.text = "3";
            countDownRect.localScale = Vector3.one * 0.25f;
            countDownRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutCubic);
            yield return new WaitForSeconds(1f);
            countDownText.text = "2";
            countDownRect.localScale = Vector3.one * 0.25f;
            countDownRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutCubic);
            yield return new WaitForSeconds(1f);
            countDownText.text = "1";
            countDownRect.localScale = Vector3.one * 0.25f;
            countDownRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutCubic);
            
            yield return new WaitForSeconds(1f);

            getReadyText.gameObject.SetActive(true);
            countDownText.gameObject.SetActive(false);
            getReadyText.text = ScriptLocalization.Get("GO");
            getReadyRect.localScale = Vector3.one * 0.25f;
            getReadyRect.DOScale(Vector3.one*1.5f, 0.5f).SetEase(Ease.OutQuart);
            getReadyGlow.gameObject.SetActive(true);
            getReadyGlow.color = getReadyGlowColor;
            getReadyGlow.DOColor(new Color(getReadyGlow.color.r, getReadyGlow.color.g, getReadyGlow.color.b, 0), 0.5f).SetEase(Ease.OutQuart);
            
            glowRect.localScale = Vector3.one;
            glowRect.DOScale(new Vector3(2f, 0.01f, 1f), 0.5f).SetEase(Ease.OutQuart);
            
            yield return new WaitForSeconds(1f);
            EndGameGates();
        }

        #endregion

        #endregion

        public void StartTimerBlinking() {
            doTimerBlink = true;
            StartCoroutine(DoTimerBlink());
        }

        /// <summary>
        /// Alternates red for 0.15 s and white for 0.6 s until EndTimerBlinking clears the flag;
        /// the loop only notices the cleared flag at its next check.
        /// </summary>
        IEnumerator DoTimerBlink() {
            while (doTimerBlink) {
                gameTime.color = Color.red;
                yield return new WaitForSeconds(0.15f);
                gameTime.color = Color.white;
                yield return new WaitForSeconds(0.6f);
            }
            yield return new WaitForSeconds(20f);
        }

        public void EndTimerBlinking() {
            doTimerBlink = false;
        }

        /// <summary>
        /// Shows the full-mana crystal and bar, and loops the shine from its start position to
        /// twice the bar's width at 1.5 s per pass.
        /// </summary>
        void ShowManaFull()
        {
            manaFullCrystal.SetActive(true);
            manaFullBar.SetActive(true);

            float off = manaFullBar.GetComponent<RectTransform>().rect.size.x*2;
            manaFullShine1.anchoredPosition = manaFullShineStartPos;

            manaFullShine1Tween = manaFullShine1.DOAnchorPosX(off, 1.5f).SetLoops(-1, LoopType.Restart).Play();
        }

        /// <summary>
        /// Kills and forgets the shine tween so ShowManaFull can start a fresh one.
        /// </summary>
        void HideManaFull()
        {
            manaFullCrystal.SetActive(false);
            if (manaFullShine1Tween != null) {
                manaFullShine1Tween.Kill();
                manaFullShine1Tween = null;
            }

            manaFullBar.SetActive(false);
        }

        /// <summary>
        /// Clears any warning already showing, then fades the text in over 0.25 s and out after a
        /// 1.25 s delay. The border width is requiredMana tenths of the bar, so 7 gives 0.7. The
        /// border blinks through six 0.25 s yoyo loops and then hides everything.
        /// </summary>
        public void ShowLowManaWarning(int requiredMana)
        {
            HideLowManaWarning();

            lowManaWarningFadeIn = lowManaWarning.DOFade(1, 0.25f).Play();
            lowManaWarningFadeOut = lowManaWarning.DOFade(0, 0.25f).SetDelay(1.25f).Play();
            
            lowManaBorderRect.anchorMax = new Vector2(requiredMana*0.1f, 1);
            
            lowManaBorderTween = lowManaBorderGroup.DOFade(1, 0.25f).SetLoops(6, LoopType.Yoyo).OnComplete(()=>{
                if (lowManaBorderTween.CompletedLoops() >= 6) {
                    HideLowManaWarning();
                }
            }).Play();
        } 

        /// <summary>
        /// Kills every warning tween and zeroes both alphas, so it can be called at any time, even
        /// with nothing showing.
        /// </summary>
        public void HideLowManaWarning() {
            if (lowManaWarningFadeIn != null) {
                lowManaWarningFadeIn.Kill();
                lowManaWarningFadeIn = null;
            }
            if (lowManaWarningFadeOut != null) {
                lowManaWarningFadeOut.Kill();
                lowManaWarningFadeOut = null;
            }
            lowManaWarning.alpha = 0;
            if (lowManaBorderTween != null) {
                lowManaBorderTween.Kill();
                lowManaBorderTween = null;
            }
            lowManaBorderGroup.alpha = 0;
        }

        /// <summary>
        /// Unsubscribes the deck dealer handlers and clears the context. Update then hides the
        /// in-game parts, and CheckGameTime stops after its current wait.
        /// </summary>
        public void OnContextRemoved()
        {
            if (context != null) {
                context.deckDealer.DeckInitialized -= DeckInitialized;
                context.deckDealer.CardEnteredHand -= CardEnteredHand;
                context.deckDealer.CardPlayed -= CardPlayed;
                context.deckDealer.UnitPlayed -= UnitPlayed;
                context = null;
            }
        }

        /// <summary>
        /// Only the local player's castle flashes. A flash fades the frame up to
        /// castleDamageTweenAlpha and back over two yoyo loops. A hit during a flash sets
        /// scheduleTweenRestart; when the frame returns to alpha 0, that flag calls Play again,
        /// otherwise the tween is dropped and the frame disabled.
        /// </summary>
        public void CastleDamaged(int damagedPlayerId)
        {
            if (playerId != damagedPlayerId) {
                return;
            }

            castleDamageFrame.enabled = true;
            if (castleDamageTween == null || !castleDamageTween.IsPlaying()) {
                castleDamageTween = castleDamageFrame.DOFade(castleDamageTweenAlpha, castleDamageTweenDuration).SetLoops(2, LoopType.Yoyo);
                castleDamageTween.OnStepComplete(()=>{
                    if (castleDamageFrame.color.a == 0) {
                        if (scheduleTweenRestart) {
                            castleDamageTween.Play();
                            scheduleTweenRestart = false;
                        } else {
                            castleDamageTween = null;
                            castleDamageFrame.enabled = false;
                        }
                    }
                });
            }  else {
                scheduleTweenRestart = true;
            }
        }

        /// <summary>
        /// Returns the HUD to a neutral state: overlay closed, spawn buttons at rest, gates
        /// removed, cards reset, four opponent spawn slots cleared, menus and notices reset, and
        /// the timer shown.
        /// </summary>
        public void ResetUI()
        {
            fullscreenActivationUI.gameObject.SetActive(false);

            RectTransform rect = spawnButtonScroll.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 0);

            RemoveGameGates();

            foreach (var card in cardDisplays) {
                card.KillAllMotionTweens();
                card.OnPlayAnimInterrupt();
                card.ResetUI();
            }
            for (int i = 0; i < 4; i++) {
                opponentSpawnDisplayUI.ClearActiveUIs(i);
            }

            if (ReplayControlUI.instance != null) ReplayControlUI.instance.expandingMenu.Reset();
            if (TrainerControlUI.instance != null) TrainerControlUI.instance.exitMenuExpander.Reset();
            PlayerConnectNotificationUI pcui = PlayerConnectNotificationUI.instance;
            if (pcui != null) {
                pcui.ClearText();
            }
            
            gameplayTimerUI.gameObject.SetActive(true);
        }

        #region Emote
        /// <summary>
        /// The local player's emotes are shown even while muted; opponent emotes are dropped while
        /// muted. Each emote spawns at its side's origin. When maxActiveEmotes are already active,
        /// the oldest is told to remove itself before the new one is listed. The position counter
        /// resets to 0 after resetEmotePosInSeconds of real time without an emote.
        /// </summary>
        public void ShowEmote(bool fromYou, int emoteIndex) {
            if (fromYou) {
                if (lastSelfEmoteTime + resetEmotePosInSeconds < Time.realtimeSinceStartup) {
                    selfEmoteSpawnPosIndex = 0;
                }
                Emote e = Instantiate(emotePrefab, selfEmoteOrigin);
                RectTransform eTransform = e.GetComponent<RectTransform>();
                eTransform.localPosition = Vector3.zero;
                eTransform.localScale = Vector3.one;
                eTransform.anchoredPosition = new Vector2(0, eTransform.anchoredPosition.y);
                selfEmoteSpawnPosIndex = (selfEmoteSpawnPosIndex + 1) % emotePositionCount;

                lastSelfEmoteTime = Time.realtimeSinceStartup;
                e.SetupEmote(fromYou, emoteIndex, this);
                if (selfActiveEmotes.Count >= maxActiveEmotes) {
                    selfActiveEmotes[0].Remove();
                }
                selfActiveEmotes.Add(e);
            } else {
                if (!muteEmotes) {
                    if (lastEnemyEmoteTime + resetEmotePosInSeconds < Time.realtimeSinceStartup) {
                        enemyEmoteSpawnPosIndex = 0;
                    }
                    Emote e = Instantiate(emotePrefab, enemyEmoteOrigin);
                    RectTransform eTransform = e.GetComponent<RectTransform>();
                    eTransform.localPosition = Vector3.zero;
                    eTransform.localScale = Vector3.one;
                    eTransform.anchoredPosition = new Vector2(0, eTransform.anchoredPosition.y);
                    enemyEmoteSpawnPosIndex = (enemyEmoteSpawnPosIndex + 1) % emotePositionCount;

                    lastEnemyEmoteTime = Time.realtimeSinceStartup;
                    e.SetupEmote(fromYou, emoteIndex, this);
                    if (opponentActiveEmotes.Count >= maxActiveEmotes) {
                        opponentActiveEmotes[0].Remove();
                    }
                    opponentActiveEmotes.Add(e);
                }
            }   
            
            HorizontallyAlignEmotes(fromYou);
        }

        /// <summary>
        /// Re-spreads one side's emotes using each emote's position in the list and the list size.
        /// </summary>
        public void HorizontallyAlignEmotes(bool fromYou) {
            if (fromYou) {
                for (int i = 0; i < selfActiveEmotes.Count; i++) {
                    selfActiveEmotes[i].AlignHorizontally(i, selfActiveEmotes.Count);
                }
            } else {
                for (int i = 0; i < opponentActiveEmotes.Count; i++) {
                    opponentActiveEmotes[i].AlignHorizontally(i, opponentActiveEmotes.Count);
                }
            }
        }

        /// <summary>
        /// Drops the emote from its side's list; an emote not in the list is ignored.
        /// </summary>
        public void TryRemoveEmote(Emote emote, bool fromYou) {
            if (fromYou) {
                selfActiveEmotes.Remove(emote);
            } else {
                opponentActiveEmotes.Remove(emote);
            }
        }

        /// <summary>
        /// Toggles the emote grid. On the result screen, the load-emotes button moves up first and
        /// the grid opens when that finishes. During play the grid opens at once, with the unit
        /// buttons lowered and the cards hidden.
        /// </summary>
        public void OnEmoteSelectionPress() {
            if (emoteButtonGrid.gameObject.activeInHierarchy) {
                RaiseUnitButtonContainer();
                SetCardUnstaging(-1);
                UnstageEmoteUI();
            } else if (endGameUI != null && endGameUI.gameObject.activeInHierarchy) {
                TweenLoadEmotesButtonUp(() => {
                    LowerUnitButtonContainer(true);
                    SetCardStaging(-1);
                    StageEmoteUI();
                });
            } else {
                LowerUnitButtonContainer(true);
                SetCardStaging(-1);
                StageEmoteUI();
            }
        }

        /// <summary>
        /// Fades the emote canvas in and dims the result screen behind it.
        /// </summary>
        public void StageEmoteUI() {
            emoteButtonGrid.gameObject.SetActive(true);
            if (emoteFadeTween != null) emoteFadeTween.Kill();
            emoteFadeTween = emoteButtonCanvas.DOFade(1, unitButtonTweenDuration).SetEase(unitButtonTweenEase);
            emoteFadeTween.Play();
            if (endGameUI != null) {
                endGameUI.emoteDimmer.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the grid, moves its parent back to emoteContainerParentBaseY, fades the canvas out
        /// and clears the dimmer. On the result screen it also slides the load-emotes button down.
        /// </summary>
        public void UnstageEmoteUI() {
            emoteButtonGrid.gameObject.SetActive(false);
            if (emoteTween != null) emoteTween.Kill();
            emoteTween = emoteContainerParent.DOAnchorPosY(emoteContainerParentBaseY, unitButtonTweenDuration).SetEase(unitButtonTweenEase);
            emoteTween.Play();
            if (emoteFadeTween != null) emoteFadeTween.Kill();
            emoteFadeTween = emoteButtonCanvas.DOFade(0, unitButtonTweenDuration).SetEase(unitButtonTweenEase);
            emoteFadeTween.Play();
            if (endGameUI != null) {
                endGameUI.emoteDimmer.SetActive(false);
            }

            if (endGameUI != null && endGameUI.gameObject.activeInHierarchy) {
                TweenLoadEmotesButtonDown();
            }
        }

        /// <summary>
        /// Uses the same drag and rest heights as the unit buttons, offset by the first card's
        /// hiding offset, and runs independent of Time.timeScale.
        /// </summary>
        public void LowerEmoteUI(bool lowerForDragging) { 
            if (emoteTween != null) emoteTween.Kill();

            RectTransform rect = emoteButtonGrid.parent.GetComponent<RectTransform>();
            RectTransform unitButtonRect = spawnButtonScroll.GetComponent<RectTransform>();
            emoteTween = rect.DOAnchorPosY(lowerForDragging ? unitButtonTweenHeightDragMult * unitButtonRect.sizeDelta.y + cardDisplays[0].GetHidingOffset() : unitButtonTweenHeight - cardDisplays[0].GetHidingOffset(), unitButtonTweenDuration).SetEase(unitButtonTweenEase).SetUpdate(true);
            emoteTween.Play();
        }

        /// <summary>
        /// When muted, the icon uses the active colour and no material; when unmuted, the inactive
        /// colour and the grayscale material.
        /// </summary>
        public void OnEmoteMutePress() {
            muteEmotes = !muteEmotes;
            muteCircle.color = muteEmotes ? muteActiveColor : muteInactiveColor;
            muteForeground.material = muteEmotes ? null : SpriteManager.instance.grayscaleMat;
            muteLine.color = muteEmotes ? muteActiveColor : muteInactiveColor;
        }
        #endregion
   }
}
