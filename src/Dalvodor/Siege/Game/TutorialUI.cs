/*
 * Runs the scripted tutorials: two inside battles and two in the main menu. Each is a step machine
 * indexed by completedTutorialActions. Other code reports events through TriggerTutorialEvent. An
 * event is dropped unless it matches activeTutorial and the player's stored tutorial state
 * validates. Otherwise the per-tutorial method switches on the current step and reacts only to the
 * action that step expects: it shows pointers, labels and a darkened frame, then advances the
 * counter, often from delayed coroutines or tween callbacks. RegisterPlayerModelCoordinator must
 * run before Initialize, which the gameplay and menu registration methods call.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using TiltingPoint;
using TMPro;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One MonoBehaviour that lives under a Canvas and is reached through the static instance
    /// field. Every tutorial flow keeps its progress in completedTutorialActions and moves it
    /// forward one step at a time. The exceptions are the last step of the first metagame tutorial,
    /// which sets activeTutorial to the second match and resets the counter to 0, and
    /// DisableTutorial, which also resets the counter to 0.
    /// </summary>
    public class TutorialUI : MonoBehaviour
    {


        #region Enums

        /// <summary>
        /// Event kinds passed to TriggerTutorialEvent. A step waits for one or two of these values,
        /// and any other value that reaches the step is ignored without changing state. None starts
        /// a flow from Initialize. FauxButtonPress comes from OnFauxButtonPress, which is the
        /// overlay button placed over the highlighted target in the menu tutorials.
        /// </summary>
        public enum TutorialAction
        {
            None,
            Timeout,
            UnitOne,
            UnitTwo,
            UnitFour,
            ScrollToBase,
            ScrollToFight,
            StageFireball,
            PlayFireball,
            OpenKingdomBenefit,
            StageOrcThrasher,
            PlayOrcThrasher,
            DebugResetPlayer,
            ReceiveFirstTutorialChest,
            ReceiveSecondTutorialChest,
            FauxButtonPress,
            ChestUnlocked,
            ChestUnlockUIClosed,
            ChestUnlocking,
            ChestOpened,
            CardSwapped,
            CardUpgraded,
            CardPurchased,
            CardUpgradeUIClosed,
            MatchComplete,
            ReceivedTutorialGems,
            PlayerLogin,
        } // enum TutorialAction

        #endregion

        


        #region SerializedFields

        [Header("Game Configuration")]
        public int tutorialVersion = 1;

        [Header("Prefabs")]
        public UIPointer pointerPrefab;
        /// <summary>
        /// Instantiated by SpawnTemporaryArrow and destroyed again once its real-time delay ends.
        /// </summary>
        public RectTransform arrowPrefab;
        
        [Header("Battle Information")]
        public CanvasGroup battleInfoContainer;
        public TextMeshProUGUI battleInfoText;
        /// <summary>
        /// Each of these arrows must carry a CanvasGroup, and the tower arrows must also carry an
        /// Image. DoFirstTutorialOpeningSequence fetches these components with GetComponent and
        /// uses them directly, and it copies the castle arrows' Image colours onto the tower
        /// arrows.
        /// </summary>
        public RectTransform playerCastleArrow;
        public RectTransform enemyCastleArrow;
        public RectTransform towerArrowLeft;
        public RectTransform towerArrowRight;
        /// <summary>
        /// The opening sequence shows exactly one of these two icons per info card. The protect
        /// icon goes with the player's own castle and towers, and the destroy icon with the
        /// opponent's.
        /// </summary>
        public CanvasGroup destroyIcon;
        public CanvasGroup protectIcon;

        [Header("Match UI")]
        public RectTransform swipeArrow;
        public RectTransform swipeUpArrow;

        [Header("Pointer Blockers")]
        public GameObject clickBlock;
        /// <summary>
        /// Set together by SetSkipTutorialActive, so the skip button and the leave popup are always
        /// visible or hidden as a pair.
        /// </summary>
        public GameObject exitButton;
        public GameObject leavePopup;
        /// <summary>
        /// Holds four strips that EnableDarkenedFrame anchors around a rectangular hole. The faux
        /// button covers the same hole, so only the highlighted target appears to react to taps.
        /// DisableDarkenedFrame simply deactivates this container.
        /// </summary>
        public RectTransform darkenFrameContainer;
        /// <summary>
        /// A full-screen image that the first match fades from black and the second match dims to
        /// half alpha. Several steps also use its RectTransform position as a screen-centre anchor
        /// for pointers.
        /// </summary>
        public Image darkenBackground;
        public Image darkenFrameLeft;
        public Image darkenFrameRight;
        public Image darkenFrameTop;
        public Image darkenFrameBottom;
        /// <summary>
        /// EnableDarkenedFrame stretches this button over the uncovered rectangle. In the menu
        /// tutorials the player therefore taps this button rather than the real control, and the
        /// current step then calls the real control's handler itself.
        /// </summary>
        public Button fauxButton;

        [Header("TutorialLabel")]
        public TextMeshProUGUI textLabel;
        /// <summary>
        /// The place where a tap pointer is shown after the fireball card is staged, marking where
        /// to cast it.
        /// </summary>
        public RectTransform castFireballPointer;

        [Header("MatchUI")]
        public Image timerBorder;

        [Header("DeckEditor")]
        public CanvasGroup orcDeckBorder;

        public CanvasGroup phantomDeckBorder;

        /// <summary>
        /// The leave-confirmation popup driven by ShowLeaveConfirmation and HideLeaveConfirmation.
        /// </summary>
        public PopupHandler popupDisabler;

        #endregion



        #region CachedComponents

        /// <summary>
        /// Set by RegisterGameplayUI. The battle steps, highlights and the opening sequences use it
        /// without null checks, so they may only run after the battle UI has registered.
        /// </summary>
        private GameplayUI gameplayUI;
        /// <summary>
        /// Set by RegisterMainMenuUI. Metagame dispatch and metagame initialization return early
        /// while it is null.
        /// </summary>
        private MainMenuUI mainMenuUI;
        /// <summary>
        /// Resolved in Initialize. Its worldCamera pixel size turns screen pixels into anchors, and
        /// scaleFactor turns RectTransform sizes into pixels for the frame bounds.
        /// </summary>
        private Canvas canvas;

        /// <summary>
        /// Provides the mana manager for the "enough mana" conditions and the lockstep simulation
        /// for the unit scans in BlinkEnemyUnits and CheckForSiegeUnits.
        /// </summary>
        private GameSimulationContext context;
        /// <summary>
        /// Set only by RegisterPlayerModelCoordinator. While it is null, TriggerTutorialEvent skips
        /// the state validation.
        /// </summary>
        private PlayerModelCoordinator pmc;

        #endregion



        #region InstanceData

        /// <summary>
        /// The one tracked pointer. CreatePointer destroys the previous instance before making a
        /// new one, so at most one tracked pointer exists, and steps destroy it when they advance.
        /// </summary>
        private UIPointer pointer;
        /// <summary>
        /// Static, so it survives between instances. Every TriggerTutorialEvent call is compared
        /// against it, and the first metagame flow switches it to TutorialSecondMatch at its last
        /// step.
        /// </summary>
        public static Tutorial activeTutorial;
        /// <summary>
        /// The index of the current step within activeTutorial, and the value every step switch
        /// branches on. Delayed pointer coroutines compare it with the step they were started for,
        /// to tell whether the player has moved on meanwhile.
        /// </summary>
        private int completedTutorialActions = 0;
        /// <summary>
        /// Loop flag for BlinkEnemyUnits. It is set when that coroutine starts and cleared when the
        /// fireball is played.
        /// </summary>
        private bool blinkEnemies = false;
        private Transform tempParent;

        /// <summary>
        /// Set by Initialize for the first match. delayCardUI is cleared again when the fireball
        /// step reveals the cards. The second match clears the card and timer flags at setup, and
        /// only the no-tutorial path clears delayKingdomBenefitUI.
        /// </summary>
        public bool delayCardUI { get; set; }
        public bool delayKingdomBenefitUI { get; set; }
        public bool delayTimerUI { get; set; }

        /// <summary>
        /// Set when CheckForTutorialFight asks for a tutorial battle, and cleared when a tutorial
        /// battle's gameplay UI registers.
        /// </summary>
        public bool loadingTutorialBattle { get; set; }


        /// <summary>
        /// The first instance to run Awake; later instances do not replace it.
        /// </summary>
        public static TutorialUI instance;

        Tweener bounceTween;

        /// <summary>
        /// Stored so that each tween's own OnComplete can read CompletedLoops, kill the tween and
        /// null the field once its six loops have finished.
        /// </summary>
        Tweener bounceProtectCastle;
        Tweener bounceDestroyCastle;
        Tweener bounceProtectTowers;
        Tweener bounceDestroyTowers;

        /// <summary>
        /// The slow zoom on the battle-info text. Each new info card kills the previous zoom before
        /// starting its own, so only one zoom ever runs on that text.
        /// </summary>
        Tweener battleInfoZoom;

        /// <summary>
        /// Loop flag for DoTimerBorderBlink. Clearing it lets the current red/white cycle finish
        /// before the loop ends.
        /// </summary>
        bool doTimerBorderBlink;



        /// <summary>
        /// Set by Initialize and InitializeFirstMetagame. Resumable steps test "action == X ||
        /// initializationTrigger", so the first event that reaches such a step after initialization
        /// runs it whatever its action is. The step then clears the flag.
        /// </summary>
        bool initializationTrigger;
        /// <summary>
        /// Set by OnFauxButtonPress. SpawnPointerIfNotProgressed clears it when it starts and skips
        /// its pointer if the flag became true during the wait.
        /// </summary>
        bool fauxButtonTrigger;

        // Tutorial 2
        public static bool lostSecondTutorial { get; set; }

        /// <summary>
        /// Once a validation fails, this makes every later TriggerTutorialEvent return at once. No
        /// code shown here clears it.
        /// </summary>
        bool lockTutorialUpdates;
        /// <summary>
        /// Kept so that step 8 of the first metagame tutorial can stop a pending pointer before it
        /// schedules a new one.
        /// </summary>
        Coroutine pointerWaitingCoroutine;
        /// <summary>
        /// The handle of the repeating CheckForSiegeUnits loop. The loop replaces the handle each
        /// time it restarts itself, so stopping through this field always stops the latest run.
        /// </summary>
        Coroutine siegeUnitCheckCoroutine;

        /// <summary>
        /// The tutorial and step of the last faux press that was accepted. OnFauxButtonPress uses
        /// them to drop a second tap on the same step.
        /// </summary>
        Tutorial previousPressTutorial = Tutorial.None;
        int previousPressStep = 0;
        
        #endregion

        #region MonoBehaviour



        /// <summary>
        /// First-wins singleton: a later TutorialUI keeps running but never becomes the shared
        /// instance.
        /// </summary>
        void Awake() {
            if (instance == null) {
                instance = this;
            }
        }



        /// <summary>
        /// Forwards Escape to the back-button handler only while the main menu object is inactive
        /// in the hierarchy. Unity reports the Android back key as KeyCode.Escape, so that key is
        /// included. Each null check short-circuits, so nothing happens before GameMaster and its
        /// pmc are ready.
        /// </summary>
        void Update() {
            if (GameMaster.instance != null
                && GameMaster.instance.pmc != null
                && GameMaster.instance.pmc.mainMenu != null
                && !GameMaster.instance.pmc.mainMenu.gameObject.activeInHierarchy
                && Input.GetKeyDown(KeyCode.Escape)) {
                BackButtonComponent.ActivateBackButton();
            }
        }

        /// <summary>
        /// Removes the tracked pointer, frame, label, click blocker and skip controls, and resets
        /// the step counter to 0. activeTutorial is left unchanged, so a later event for the same
        /// tutorial starts again from step 0.
        /// </summary>
        public void DisableTutorial () {
            if (pointer != null) {
                Destroy(pointer.gameObject);
            }

            DisableDarkenedFrame();
            DisableLabel();
            clickBlock.SetActive(false);
            SetSkipTutorialActive(false);

            completedTutorialActions = 0;
        }

        /// <summary>
        /// With a tutorial active, sends a FixTutorialWebRequest for Tutorial.None at step 0 and
        /// then asks GameMaster to restart. With no tutorial active it does nothing.
        /// </summary>
        public void ExitTutorial () {
            if (activeTutorial != Tutorial.None) {
                new FixTutorialWebRequest().Send(Tutorial.None, 0);
                GameMaster.instance.TryARestart();
            }
        }

        /// <summary>
        /// Called by both registration methods, so it runs once per UI that registers. It reads
        /// activeTutorial, so RegisterPlayerModelCoordinator must already have run. Each case sets
        /// the delay flags and starting UI for its tutorial; an early return when the needed UI is
        /// missing skips the rest of that case.
        /// </summary>
        public void Initialize () {
            canvas = GetComponentInParent<Canvas>();

            switch(activeTutorial) {
                case Tutorial.TutorialFirstMatch:
                    delayCardUI = true;
                    delayKingdomBenefitUI = true;
                    delayTimerUI = true;

                    initializationTrigger = true;

                    SetSkipTutorialActive(true);

                    // The delay flags and the trigger are already set when this returns, so a
                    // later RegisterGameplayUI call repeats the case with the UI present.
                    if (gameplayUI == null) { return; }

                    // All spawn buttons start disabled. The steps then enable one button at a
                    // time, and the fireball step re-enables them all.
                    foreach (SpawnUnitButton button in gameplayUI.spawnButtons) {
                        button.SetButtonInteractability(false);
                    }

                    // Hides the spawn-button strip by moving it 320 units down. Step 1 slides it
                    // back to 0 with DOAnchorPosY over 0.5 s.
                    gameplayUI.spawnButtonScroll.anchoredPosition = new Vector2(0f, -320f);

                    // The cards stay hidden until step 6 activates them and calls UpdateCardUI.
                    foreach (CardUI card in gameplayUI.cardDisplays) {
                        card.gameObject.SetActive(false);
                    }
                    break;
                case Tutorial.TutorialSecondMatch:
                    delayCardUI = false;
                    delayTimerUI = false;

                    initializationTrigger = true;

                    SetSkipTutorialActive(true);
                    break;
                case Tutorial.TutorialFirstMetagame:
                    if (mainMenuUI == null) { return; }

                    // Sets initializationTrigger and fires None, so the flow starts at whichever
                    // step the player model restored.
                    InitializeFirstMetagame();

                    clickBlock.gameObject.SetActive(true);
                    SetSkipTutorialActive(true);
                    break;
                case Tutorial.TutorialSecondMetagame:
                    if (mainMenuUI == null) { return; }

                    clickBlock.gameObject.SetActive(true);
                    SetSkipTutorialActive(true);

                    initializationTrigger = true;
                    // Starts the second metagame flow at the restored step. Steps 1, 5, 8, 9, 12,
                    // 17, 22 and 23 accept the trigger as their resume point.
                    TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialAction.None);
                    break;
                default:
                    // Covers Tutorial.None and any other value: only the kingdom-benefit delay is
                    // cleared and the leave popup is hidden.
                    delayKingdomBenefitUI = false;
                    leavePopup.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Both objects are shown only when isActive is true, a tutorial is active and the
        /// ruleset's ShowSkipTutorialButton allows it. When GameMaster or its MetaRuleset is
        /// missing, neither object changes.
        /// </summary>
        public void SetSkipTutorialActive(bool isActive) {
            if (GameMaster.instance != null && GameMaster.instance.MetaRuleset != null) {
                exitButton.SetActive(isActive && activeTutorial != Tutorial.None && GameMaster.instance.MetaRuleset.ShowSkipTutorialButton);
                leavePopup.SetActive(isActive && activeTutorial != Tutorial.None && GameMaster.instance.MetaRuleset.ShowSkipTutorialButton);
            }
        }

        #endregion



        #region ExternallyRegisteredUI

        void InitializeFirstMetagame () {
            initializationTrigger = true;
            TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialAction.None);
        }

        /// <summary>
        /// Stores the battle UI and context. For the two match tutorials it clears
        /// loadingTutorialBattle and locks camera scrolling, so the player cannot scroll until a
        /// step re-enables it. Initialize then sets up the rest.
        /// </summary>
        public void RegisterGameplayUI (GameplayUI ui, GameSimulationContext context) {
            gameplayUI = ui;
            this.context = context;

            if (activeTutorial == Tutorial.TutorialFirstMatch || activeTutorial == Tutorial.TutorialSecondMatch) {
                loadingTutorialBattle = false;
                SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(false);
            }

            Initialize();
        }

        /// <summary>
        /// The pmc argument is not stored here: the field is set only by
        /// RegisterPlayerModelCoordinator.
        /// </summary>
        public void RegisterMainMenuUI (MainMenuUI ui, PlayerModelCoordinator pmc) {
            mainMenuUI = ui;
            Initialize();
        }

        /// <summary>
        /// Restores the step counter and the active tutorial from the player model. Initialize
        /// branches on activeTutorial, so this must run before either UI registers.
        /// </summary>
        public void RegisterPlayerModelCoordinator (PlayerModelCoordinator pmc) {
            this.pmc = pmc;
            completedTutorialActions = pmc.player.completedTutorialActions;
            activeTutorial = pmc.player.currentActiveTutorial;
        }

        #endregion



        #region TutorialLogic

        /// <summary>
        /// Acts only for the two match tutorials. If the player's stored state is valid at step 0,
        /// it starts tutorial battle 0 or 1. Otherwise it sends a FixTutorialWebRequest for that
        /// tutorial at step 0. loadingTutorialBattle is set in both cases.
        /// </summary>
        public void CheckForTutorialFight () {
            MetaRuleset ruleset = GameMaster.instance.MetaRuleset;

            if (activeTutorial == Tutorial.TutorialFirstMatch) {
                loadingTutorialBattle = true;
                if (pmc.player.TutorialStateIsValid(
                    ruleset, Tutorial.TutorialFirstMatch, 0, GameMaster.instance.ClientTimeUTC())) {
                    GameMaster.instance.PlayTutorial(0);
                } else {
                    new FixTutorialWebRequest().Send(Tutorial.TutorialFirstMatch, 0);
                }
            } else if (activeTutorial == Tutorial.TutorialSecondMatch) {
                loadingTutorialBattle = true;
                if (pmc.player.TutorialStateIsValid(
                    ruleset, Tutorial.TutorialSecondMatch, 0, GameMaster.instance.ClientTimeUTC())) {
                    GameMaster.instance.PlayTutorial(1);
                } else {
                    new FixTutorialWebRequest().Send(Tutorial.TutorialSecondMatch, 0);
                }            
            }
        }

        /// <summary>
        /// Replaces the tracked pointer. targetWorldPosition is given in world space and assigned
        /// to position, not anchoredPosition. The local scale is reset to one because the prefab is
        /// parented with worldPositionStays false.
        /// </summary>
        public void CreatePointer (Vector2 targetWorldPosition, UIPointer.UIPointerAction action = UIPointer.UIPointerAction.Tap) {
            if (pointer != null) {
                Destroy(pointer.gameObject);
            }

            pointer = Instantiate(pointerPrefab, transform, false);
            var pointerRect = pointer.GetComponent<RectTransform>();

            pointerRect.position = targetWorldPosition;
            pointerRect.localScale = Vector3.one;

            pointer.Initialize(action);
        }

        /// <summary>
        /// The text is an I2 localization term. The panel pops from 0.5 to 1 scale over 0.4 s with
        /// OutBack. The tween runs on unscaled time, so it still plays while a battle step has set
        /// Time.timeScale to 0.
        /// </summary>
        public void SetLabel(string text, Vector2 screenPosition) {
            string localized = ScriptLocalization.Get(text);

            textLabel.text = localized;
            textLabel.transform.parent.GetComponent<RectTransform>().anchoredPosition = screenPosition;
            textLabel.transform.parent.gameObject.SetActive(true);

            textLabel.transform.parent.localScale = Vector3.one * 0.5f;
            textLabel.transform.parent.DOScale(1f, 0.4f).SetUpdate(isIndependentUpdate : true).SetEase(Ease.OutBack);        
        }

        /// <summary>
        /// Shrinks the panel to 0.6 over 0.2 s on unscaled time and deactivates it when the tween
        /// completes. The panel is not hidden instantly.
        /// </summary>
        public void DisableLabel () {
            textLabel.transform.parent.DOScale(0.6f, 0.2f).SetUpdate(isIndependentUpdate : true).SetEase(Ease.InBack).OnComplete(()=> {
                textLabel.transform.parent.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Convenience overload that passes a zero actionOrigin.
        /// </summary>
        public void TriggerTutorialEvent(Tutorial tutorial, TutorialAction action) {
            TriggerTutorialEvent(tutorial, action, Vector2.zero);
        }

        /// <summary>
        /// Gate and dispatcher. Events for another tutorial are ignored; for example, while the
        /// first metagame tutorial is active, a TutorialSecondMetagame event returns here.
        /// Validation checks the stored state at the current step. The menu flows also require
        /// mainMenuUI.
        /// </summary>
        public void TriggerTutorialEvent(Tutorial tutorial, TutorialAction action, Vector2 actionOrigin) {
            if (activeTutorial != tutorial || lockTutorialUpdates) { return; }

            if (pmc != null && !pmc.player.TutorialStateIsValid(
                GameMaster.instance.MetaRuleset, 
                activeTutorial, 
                completedTutorialActions, 
                GameMaster.instance.ClientTimeUTC())) {
                // After a failed validation, all further events are blocked and the server is
                // asked to fix the state at the current step.
                lockTutorialUpdates = true;
                new FixTutorialWebRequest().Send(tutorial, completedTutorialActions);
                return;
            }
            
            switch (tutorial) {
                case Tutorial.TutorialFirstMatch: {
                    DoNextFirstTutorialAction(action, actionOrigin);
                    break;
                }
                case Tutorial.TutorialSecondMatch: {
                    DoNextSecondTutorialAction(action, actionOrigin);
                    break;
                }
                case Tutorial.TutorialFirstMetagame: {
                    if (mainMenuUI == null) { return; }

                    DoTutorialFirstMetagameAction(action, actionOrigin);
                    break;
                }
                case Tutorial.TutorialSecondMetagame: {
                    if (mainMenuUI == null) { return; }

                    DoTutorialSecondMetagameAction(action, actionOrigin);
                    break;                
                }
            }
        }

        /// <summary>
        /// Step map for the first match: 0 opening; 1 scroll to the base; 2–3 swordsmen; 4–5
        /// archers; 6 reveal the fireball; 7 stage it; 8 play it; 9 match complete. Step 0 advances
        /// inside the opening sequence's last tween callback, not here.
        /// </summary>
        void DoNextFirstTutorialAction (TutorialAction action, Vector2 actionOrigin) {
            switch (completedTutorialActions) {
                case 0: {
                    if (action == TutorialAction.None) {
                        DoFirstTutorialOpeningSequence();
                    }

                    break;
                }
                case 1 : {
                    if (action == TutorialAction.ScrollToBase) {
                        // The string and number are the FTUE step name and step id sent by
                        // RecordTutorialMetrics.
                        RecordTutorialMetrics("TutorialFirstMatch_ScrollToCastle", 101);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        completedTutorialActions++;
                        SetLabel("RecruitSwordsmen", new Vector2(0f, -150f));
                        // Slides the spawn strip back up from the -320 offset that Initialize
                        // applied.
                        gameplayUI.spawnButtonScroll.DOAnchorPosY(0f, 0.5f).SetUpdate(isIndependentUpdate: true).SetEase(Ease.OutCubic);

                        BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
                        CardRule rule = ruleset.GetCardRule(gameplayUI.spawnButtons[0].unitId);

                        // The pointer appears after 1 scaled second and once mana is strictly
                        // above the first button's card cost. For example, with a cost of 3 and
                        // mana exactly 3.0 it keeps waiting. Time then freezes, so the player must
                        // tap the button.
                        StartCoroutine(InvokeInSecondsConditioinal(1f, () => {
                            CreatePointer(gameplayUI.spawnButtons[0].transform.position);
                            gameplayUI.spawnButtons[0].SetButtonInteractability(true);
                            Time.timeScale = 0f;
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));
                    }

                    break;
                }

                #region First Tutorial: Unit 1

                case 2 : {
                    if (action == TutorialAction.UnitOne) {
                        RecordTutorialMetrics("TutorialFirstMatch_RecruitSwordsmen", 102);

                        // Unfreezes the game that the previous prompt paused, now that the
                        // expected tap has arrived.
                        Time.timeScale = 1f;

                        completedTutorialActions++;
                        DisableLabel();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        gameplayUI.spawnButtons[0].SetButtonInteractability(false);

                        TrainerGameCoordinator trainer = GameCoordinator.instance as TrainerGameCoordinator;

                        if (trainer != null) {
                            TutorialBot bot = trainer.GetTutorialBot();

                            if (bot != null) {
                                // Queues a one-shot Warrior action on the tutorial bot, but only
                                // when the coordinator is a TrainerGameCoordinator that has a bot.
                                // The numeric arguments are passed through unchanged.
                                bot.AddOneShotAction(TutorialBot.NextActionType.Warrior, 0, Vector2Fixed.Zero, 0);
                            }
                        }

                        BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
                        CardRule rule = ruleset.GetCardRule(gameplayUI.spawnButtons[0].unitId);

                        // Both coroutines poll the same mana condition. If mana is already enough,
                        // the label shows at 3 s and the freeze at 3.5 s; if mana only becomes
                        // enough later, both fire in the same frame.
                        StartCoroutine(InvokeInSecondsConditioinal(3f, () => {
                            SetLabel("RecruitMoreSwordsmen", new Vector2(0f, -150f));
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));

                        StartCoroutine(InvokeInSecondsConditioinal(3.5f, () => {
                            CreatePointer(gameplayUI.spawnButtons[0].transform.position);
                            gameplayUI.spawnButtons[0].SetButtonInteractability(true);
                            Time.timeScale = 0f;
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));
                    }

                    break;
                }

                case 3: {
                    if (action == TutorialAction.UnitOne) {
                        RecordTutorialMetrics("TutorialFirstMatch_RecruitSwordsmen2", 103);

                        Time.timeScale = 1f;

                        completedTutorialActions++;
                        DisableLabel();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        gameplayUI.spawnButtons[0].SetButtonInteractability(false);

                        TrainerGameCoordinator trainer = GameCoordinator.instance as TrainerGameCoordinator;

                        if (trainer != null) {
                            TutorialBot bot = trainer.GetTutorialBot();

                            if (bot != null) {
                                bot.AddOneShotAction(TutorialBot.NextActionType.Warrior, 0, Vector2Fixed.Zero, 0);
                            }
                        }

                        BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
                        // Reads button 1's card cost, because the next prompt asks for archers
                        // rather than another swordsman.
                        CardRule rule = ruleset.GetCardRule(gameplayUI.spawnButtons[1].unitId);

                        StartCoroutine(InvokeInSecondsConditioinal(1f, () => {
                            SetLabel("RecruitArchers", new Vector2(0f, -150f));
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));

                        StartCoroutine(InvokeInSecondsConditioinal(1.5f, () => {
                            CreatePointer(gameplayUI.spawnButtons[1].transform.position);
                            gameplayUI.spawnButtons[1].SetButtonInteractability(true);
                            Time.timeScale = 0f;
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));
                    }

                    break;
                }

                #endregion

                #region First Tutorial: Unit 2

                case 4: {
                    if (action == TutorialAction.UnitTwo) {
                        RecordTutorialMetrics("TutorialFirstMatch_RecruitArchers", 104);

                        Time.timeScale = 1f;

                        completedTutorialActions++;
                        DisableLabel();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        gameplayUI.spawnButtons[1].SetButtonInteractability(false);

                        TrainerGameCoordinator trainer = GameCoordinator.instance as TrainerGameCoordinator;

                        if (trainer != null) {
                            TutorialBot bot = trainer.GetTutorialBot();

                            if (bot != null) {
                                bot.AddOneShotAction(TutorialBot.NextActionType.Warrior, 0, Vector2Fixed.Zero, 1);
                            }
                        }

                        BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
                        CardRule rule = ruleset.GetCardRule(gameplayUI.spawnButtons[1].unitId);

                        StartCoroutine(InvokeInSecondsConditioinal(1f, () => {
                            SetLabel("RecruitMoreArchers", new Vector2(0f, -150f));
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));

                        StartCoroutine(InvokeInSecondsConditioinal(1.5f, () => {
                            CreatePointer(gameplayUI.spawnButtons[1].transform.position);
                            gameplayUI.spawnButtons[1].SetButtonInteractability(true);
                            Time.timeScale = 0f;
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));
                    }

                    break;
                }

                // Last unit prompt: all spawn buttons are locked. A temporary swipe pointer
                // appears after 1 s for 2 real seconds. At 6 s the camera stops scrolling and
                // centres over 2 s, and 3 s later this method itself fires ScrollToFight, which
                // step 6 waits for.
                case 5: {
                    if (action == TutorialAction.UnitTwo) {
                        RecordTutorialMetrics("TutorialFirstMatch_RecruitArchers2", 105);

                        Time.timeScale = 1f;

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        DisableLabel();

                        foreach (SpawnUnitButton button in gameplayUI.spawnButtons) {
                            button.SetButtonInteractability(false);
                        }

                        TrainerGameCoordinator trainer = GameCoordinator.instance as TrainerGameCoordinator;

                        if (trainer != null) {
                            TutorialBot bot = trainer.GetTutorialBot();

                            if (bot != null) {
                                bot.AddOneShotAction(TutorialBot.NextActionType.Warrior, 1, Vector2Fixed.Zero, 0);
                            }
                        }

                        StartCoroutine(InvokeInSeconds(1f, delegate {
                            StartCoroutine(SpawnTemporaryPointer(swipeUpArrow, 2f, UIPointer.UIPointerAction.SwipeDown));
                        }));

                        StartCoroutine(InvokeInSeconds(6f, delegate {
                            SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(false);

                            SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToCenter(2f, delegate {
                                StartCoroutine(InvokeInSeconds(3f, delegate {
                                    TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialAction.ScrollToFight);
                                }));
                            });
                        }));

                        // The counter advances synchronously here, before the scheduled callbacks
                        // run, so the self-fired ScrollToFight arrives at step 6.
                        completedTutorialActions++;
                    }

                    break;
                }

                #endregion

                #region First Tutorial: Fireball

                case 6: {
                    if (action == TutorialAction.ScrollToFight) {
                        RecordTutorialMetrics("TutorialFirstMatch_ScrollToFight", 106);

                        BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
                        // With a 0 delay, the coroutine waits only until mana exceeds the fireball
                        // cost.
                        CardRule rule = ruleset.GetCardRule(CardId.Fireball);

                        StartCoroutine(InvokeInSecondsConditioinal(0f, () => {
                            // Freezes time, reveals the cards and disables all three. Card 0 is
                            // re-enabled after 1 second of real time. That wait and
                            // SpawnPointerDelayed use real time because scaled waits would never
                            // finish at a time scale of 0.
                            Time.timeScale = 0f;

                            foreach (CardUI card in gameplayUI.cardDisplays) {
                                card.gameObject.SetActive(true);
                            }

                            gameplayUI.UpdateCardUI();
                            delayCardUI = false;

                            SetLabel("CastSpells", Vector2.zero);

                            gameplayUI.cardDisplays[0].interactable = false;
                            gameplayUI.cardDisplays[1].interactable = false;
                            gameplayUI.cardDisplays[2].interactable = false;

                            StartCoroutine(SpawnPointerDelayed(gameplayUI.cardDisplays[0].transform, 1f));
                            StartCoroutine(InvokeInSecondsRealtime(1f, () => {
                                gameplayUI.cardDisplays[0].interactable = true;
                            }));
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));

                        // Advances as soon as the reveal is scheduled, so step 7 accepts
                        // StageFireball from this point on.
                        completedTutorialActions++;
                    }

                    break;
                }

                case 7: {
                    // After the fireball is staged, enemies start blinking and a pointer marks the
                    // cast position. The card and the cancel button are locked, so the only way on
                    // is to cast.
                    if (action == TutorialAction.StageFireball) {
                        RecordTutorialMetrics("TutorialFirstMatch_SelectFireball", 107);

                        completedTutorialActions++;
                        DisableLabel();

                        StartCoroutine(BlinkEnemyUnits());

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        CreatePointer(castFireballPointer.transform.position);

                        gameplayUI.cardDisplays[0].interactable = false;
                        gameplayUI.cardCancelationButton.interactable = false;
                    }

                    break;
                }

                case 8: {
                    if (action == TutorialAction.PlayFireball) {
                        RecordTutorialMetrics("TutorialFirstMatch_PlayFireball", 108);

                        completedTutorialActions++;
                        // Stops BlinkEnemyUnits at its next loop check, which comes within about
                        // 0.75 real seconds.
                        blinkEnemies = false;

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        // 3 s after the cast, shows a label and unpauses the bot's AI. 3 s later
                        // it hides the label and restarts the siege-tip loop, stopping any earlier
                        // run first so only one loop exists.
                        StartCoroutine(InvokeInSeconds(3f, delegate {
                            SetLabel("SiegeEnemyCastle", Vector2.zero);

                            TrainerGameCoordinator trainer = GameCoordinator.instance as TrainerGameCoordinator;

                            if (trainer != null) {
                                TutorialBot bot = trainer.GetTutorialBot();

                                if (bot != null) {
                                    bot.AddOneShotAction(TutorialBot.NextActionType.UnpauseAI, 0, Vector2Fixed.Zero, 0);
                                }
                            }

                            StartCoroutine(InvokeInSeconds(3f, delegate {
                                if (siegeUnitCheckCoroutine != null) {
                                    StopCoroutine(siegeUnitCheckCoroutine);
                                    siegeUnitCheckCoroutine = null;
                                }

                                siegeUnitCheckCoroutine = StartCoroutine(CheckForSiegeUnits());
                                DisableLabel();
                            }));
                        }));

                        // Hands full control back: scrolling, all buttons, all cards, the cancel
                        // button and normal time.
                        SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(true);

                        foreach (SpawnUnitButton button in gameplayUI.spawnButtons) {
                            button.SetButtonInteractability(true);
                        }

                        foreach (CardUI card in gameplayUI.cardDisplays) {
                            card.interactable = true;
                        }

                        gameplayUI.cardCancelationButton.interactable = true;

                        Time.timeScale = 1f;
                    }

                    break;
                }

                case 9: {
                    // Final step: stops the tip loop and clears the labels and highlights.
                    // Reaching step 10 ends InBattleHandholdingMode for this tutorial.
                    if (action == TutorialAction.MatchComplete) {
                        RecordTutorialMetrics("TutorialFirstMatch_MatchComplete", 109);

                        if (siegeUnitCheckCoroutine != null) {
                            StopCoroutine(siegeUnitCheckCoroutine);
                            siegeUnitCheckCoroutine = null;
                        }

                        DisableLabel();
                        StopUnitHighlights();
                        StopCardHighlights();
                        
                        completedTutorialActions++;
                    }

                    break;
                }

                    #endregion

            }
        }

        /// <summary>
        /// Builds one DOTween sequence. The screen fades from black for 1 s, then comes a 1 s
        /// pause, a 2 s welcome label and a 1 s pause. Four info cards follow: defend castle,
        /// defend towers, destroy towers, destroy castle. Each card's fade-in OnStart resets its
        /// visuals. A six-loop bounce runs with each card, and the bounce's OnComplete hides the
        /// card and moves the camera to the next subject.
        /// </summary>
        void DoFirstTutorialOpeningSequence () {
            var opening = DOTween.Sequence();

            var battleInfoTextGroup = battleInfoText.GetComponent<CanvasGroup>();
            var playerCastleArrowGroup = playerCastleArrow.GetComponent<CanvasGroup>();
            var enemyCastleArrowGroup = enemyCastleArrow.GetComponent<CanvasGroup>();
            var towerArrowLeftGroup = towerArrowLeft.GetComponent<CanvasGroup>();
            var towerArrowRightGroup = towerArrowRight.GetComponent<CanvasGroup>();

            // The camera moves to the player's castle over 1 s while the black overlay fades out.
            SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToPlayerCastle(1f);
            battleInfoContainer.gameObject.SetActive(true);
            battleInfoContainer.alpha = 0f;

            darkenBackground.gameObject.SetActive(true);
            darkenBackground.color = Color.black;
            var darkenTween = darkenBackground.DOFade(0f, 1f);

            opening.Append(darkenTween);
            opening.AppendInterval(1f);
            opening.AppendCallback(()=> {
                SetLabel("WelcomeToSiege", new Vector2(0f, 0f));
            });
            opening.AppendInterval(2f);
            opening.AppendCallback(()=> {
                DisableLabel();
            });
            opening.AppendInterval(1f);

            // OnStart runs when the sequence reaches this tween, so the text, scales and alphas
            // are reset just before the card appears rather than when the sequence is built.
            var battleInfoTween = battleInfoContainer.DOFade(1f, 0.5f).SetEase(Ease.OutCubic).OnStart(delegate {
                battleInfoText.text = ScriptLocalization.Get("DefendCastle");
                battleInfoText.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 1f, 1f);
                playerCastleArrow.localScale = new Vector3(-1f, 0.5f, 1f);
                battleInfoTextGroup.alpha = 0f;
                destroyIcon.alpha = 0f;
                protectIcon.alpha = 1f;
                playerCastleArrowGroup.alpha = 0f;
                enemyCastleArrowGroup.alpha = 0f;
                towerArrowLeftGroup.alpha = 0f;
                towerArrowRightGroup.alpha = 0f;
                
                // These tweens are started on their own with Play() and are not part of the
                // sequence, so they do not lengthen it.
                playerCastleArrowGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                playerCastleArrow.DOScaleY(1f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.2f).Play();
                battleInfoTextGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                battleInfoText.GetComponent<RectTransform>().DOScaleX(1f, 0.3f).SetEase(Ease.OutCubic).SetDelay(0.2f).Play();
                if (battleInfoZoom != null) {
                    battleInfoZoom.Kill(false);
                    battleInfoZoom = null;
                }
                battleInfoZoom = battleInfoText.GetComponent<RectTransform>().DOScale(1.1f, 3f).SetDelay(0.5f).Play();
            });

            opening.Append(battleInfoTween);
            // Yoyo with SetRelative: 6 loops of 0.5 s move the arrow 20 units down and back three
            // times, which takes 3 s. An even loop count leaves the arrow where it started.
            bounceProtectCastle = playerCastleArrow.DOAnchorPosY(-20f, 0.5f)
                .SetLoops(6, LoopType.Yoyo)
                .SetEase(Ease.InCubic)
                .SetRelative(true)
                .OnComplete(() => {
                    // After the loops finish, hides the card and moves the camera to the player's
                    // towers, then kills the tween and clears the field.
                    if (bounceProtectCastle.CompletedLoops() >= 6) {
                        battleInfoContainer.DOFade(0f, 0.25f);
                        SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToPlayerTowers(1f);
                        bounceProtectCastle.Kill(false);
                        bounceProtectCastle = null;

                    }
                });

            // Join starts the bounce together with the card's fade. The sequence only moves on
            // after the longer of the two, the 3 s bounce.
            opening.Join(bounceProtectCastle);
            opening.AppendInterval(1f);

            
            var battleInfoTween2 = battleInfoContainer.DOFade(1f, 0.5f).OnStart(delegate {
                // The previous card's container fade-out runs outside the sequence, so the alpha
                // is forced back to 0 before this card fades in.
                battleInfoContainer.alpha = 0f;
                battleInfoText.text = ScriptLocalization.Get("DefendTowers");
                battleInfoText.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 1f, 1f);
                towerArrowLeft.localScale = new Vector3(1f, 0.5f, 1f);
                towerArrowRight.localScale = new Vector3(1f, -0.5f, 1f);
                battleInfoTextGroup.alpha = 0f;
                destroyIcon.alpha = 0f;
                protectIcon.alpha = 1f;
                playerCastleArrowGroup.alpha = 0f;
                enemyCastleArrowGroup.alpha = 0f;
                towerArrowLeftGroup.alpha = 0f;
                // Both tower arrows take the colour of the player-castle arrow to mark the
                // player's own towers. The destroy-towers card uses the enemy-castle colour
                // instead.
                towerArrowLeft.GetComponent<Image>().color = playerCastleArrow.GetComponent<Image>().color;
                towerArrowRightGroup.alpha = 1f;
                towerArrowRight.GetComponent<Image>().color = playerCastleArrow.GetComponent<Image>().color;

                // kingdomAssetTrackers is indexed by player id; here both of the player's towers
                // flash for 3 s.
                KingdomAssetTracker tracker = GameCoordinator.instance.kingdomAssetTrackers[gameplayUI.playerId];

                tracker.backTower.FlashColor(3f);
                tracker.frontTower.FlashColor(3f);
                
                towerArrowLeftGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                towerArrowLeft.DOScaleY(1f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.2f).Play();
                towerArrowRightGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                // A negative Y scale keeps the right arrow mirrored while it grows.
                towerArrowRight.DOScaleY(-1f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.2f).Play();
                battleInfoTextGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                battleInfoText.GetComponent<RectTransform>().DOScaleX(1f, 0.3f).SetEase(Ease.OutCubic).SetDelay(0.2f).Play();
                if (battleInfoZoom != null) {
                    battleInfoZoom.Kill(false);
                    battleInfoZoom = null;
                }
                battleInfoZoom = battleInfoText.GetComponent<RectTransform>().DOScale(1.1f, 3f).SetDelay(0.5f).Play();
            });

            opening.Append(battleInfoTween2);
            bounceProtectTowers = towerArrowLeft.DOAnchorPosX(-20f, 0.5f)
                .SetLoops(6, LoopType.Yoyo)
                .SetEase(Ease.InCubic)
                .SetRelative(true)
                .OnComplete(() => {
                    if (bounceProtectTowers.CompletedLoops() >= 6) {
                        battleInfoContainer.DOFade(0f, 0.25f);
                        SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToOpponentTowers(2f);
                        bounceProtectTowers.Kill(false);
                        bounceProtectTowers = null;
                        
                    }
                });

            opening.Join(bounceProtectTowers);

            // This bounce runs alongside the left arrow's bounce for the same 3 s, but it has no
            // callback; camera moves are driven only by the left arrow's bounce.
            var towerRightBounceTween = towerArrowRight.DOAnchorPosX(20f, 0.5f)
                .SetLoops(6, LoopType.Yoyo)
                .SetEase(Ease.InCubic)
                .SetRelative(true);

            opening.Join(towerRightBounceTween);
            opening.AppendInterval(2f);

            var battleInfoTween3 = battleInfoContainer.DOFade(1f, 0.5f).OnStart(delegate {
                battleInfoContainer.alpha = 0f;
                battleInfoText.text = ScriptLocalization.Get("DestroyTowers");
                battleInfoText.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 1f, 1f);
                towerArrowLeft.localScale = new Vector3(1f, 0.5f, 1f);
                towerArrowRight.localScale = new Vector3(1f, -0.5f, 1f);
                battleInfoTextGroup.alpha = 0f;
                destroyIcon.alpha = 1f;
                protectIcon.alpha = 0f;
                playerCastleArrowGroup.alpha = 0f;
                enemyCastleArrowGroup.alpha = 0f;
                towerArrowLeftGroup.alpha = 1f;
                towerArrowLeft.GetComponent<Image>().color = enemyCastleArrow.GetComponent<Image>().color;
                towerArrowRightGroup.alpha = 1f;
                towerArrowRight.GetComponent<Image>().color = enemyCastleArrow.GetComponent<Image>().color;
                
                // 1 - playerId selects the other side's tracker, which assumes player ids 0 and 1.
                KingdomAssetTracker tracker = GameCoordinator.instance.kingdomAssetTrackers[1 - gameplayUI.playerId];

                tracker.backTower.FlashColor(3f);
                tracker.frontTower.FlashColor(3f);

                towerArrowLeftGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                towerArrowLeft.DOScaleY(1f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.2f).Play();
                towerArrowRightGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                towerArrowRight.DOScaleY(-1f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.2f).Play();
                battleInfoTextGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                battleInfoText.GetComponent<RectTransform>().DOScaleX(1f, 0.3f).SetEase(Ease.OutCubic).SetDelay(0.2f).Play();
                if (battleInfoZoom != null) {
                    battleInfoZoom.Kill(false);
                    battleInfoZoom = null;
                }
                battleInfoZoom = battleInfoText.GetComponent<RectTransform>().DOScale(1.1f, 3f).SetDelay(0.5f).Play();
            });

            opening.Append(battleInfoTween3);

            bounceDestroyTowers = towerArrowLeft.DOAnchorPosX(-20f, 0.5f)
                .SetLoops(6, LoopType.Yoyo)
                .SetEase(Ease.InCubic)
                .SetRelative(true)
                .OnComplete(() => {
                    if (bounceDestroyTowers.CompletedLoops() >= 6) {
                        battleInfoContainer.DOFade(0f, 0.25f);
                        SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToOpponentCastle(1f);
                        bounceDestroyTowers.Kill(false);
                        bounceDestroyTowers = null;
                        
                    }
                });

            opening.Join(bounceDestroyTowers);

            var towerRightBounceTween2 = towerArrowRight.DOAnchorPosX(20f, 0.5f)
                .SetLoops(6, LoopType.Yoyo)
                .SetEase(Ease.InCubic)
                .SetRelative(true);

            opening.Join(towerRightBounceTween2);
            
            opening.AppendInterval(1f);

            var battleInfoTween4 = battleInfoContainer.DOFade(1f, 0.5f).OnStart(delegate {
                battleInfoContainer.alpha = 0f;
                battleInfoText.text = ScriptLocalization.Get("DestroyCastle");
                battleInfoText.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 1f, 1f);
                enemyCastleArrow.localScale = new Vector3(1f, 0.5f, 1f);
                battleInfoTextGroup.alpha = 0f;
                destroyIcon.alpha = 1f;
                protectIcon.alpha = 0f;
                playerCastleArrowGroup.alpha = 0f;
                enemyCastleArrowGroup.alpha = 0f;
                towerArrowLeftGroup.alpha = 0f;
                towerArrowRightGroup.alpha = 0f;

                enemyCastleArrowGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                enemyCastleArrow.DOScaleY(1f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.2f).Play();
                battleInfoTextGroup.DOFade(1f, 0.5f).SetDelay(0.2f).Play();
                battleInfoText.GetComponent<RectTransform>().DOScaleX(1f, 0.3f).SetEase(Ease.OutCubic).SetDelay(0.2f).Play();
                if (battleInfoZoom != null) {
                    battleInfoZoom.Kill(false);
                    battleInfoZoom = null;
                }
                battleInfoZoom = battleInfoText.GetComponent<RectTransform>().DOScale(1.1f, 3f).SetDelay(0.5f).Play();
            });

            opening.Append(battleInfoTween4);
            bounceDestroyCastle = enemyCastleArrow.DOAnchorPosY(20f, 0.5f)
                .SetLoops(6, LoopType.Yoyo)
                .SetEase(Ease.InCubic)
                .SetRelative(true)
                .OnComplete(() => {
                    // Last card: hides the container, shows the swipe-up pointer, re-enables
                    // scrolling, removes the click blocker and the darkening, and moves the
                    // counter from 0 to 1. ScrollToBase is accepted from then on.
                    if (bounceDestroyCastle.CompletedLoops() >= 6) {
                        battleInfoContainer.DOFade(0f, 0.25f).OnComplete(()=> { battleInfoContainer.gameObject.SetActive(false); });
                        CreatePointer(swipeArrow.position, UIPointer.UIPointerAction.SwipeUp);

                        SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(true);

                        clickBlock.gameObject.SetActive(false);

                        darkenBackground.gameObject.SetActive(false);
                        DisableDarkenedFrame();

                        completedTutorialActions++;

                        bounceDestroyCastle.Kill(false);
                        bounceDestroyCastle = null;
                        
                    }
                });

            opening.Join(bounceDestroyCastle);
            
            opening.Play();
        }

        /// <summary>
        /// Polls realtimeSinceStartup every frame, so the delay also passes while Time.timeScale is
        /// 0. It then places the tracked pointer at the transform's position at that moment.
        /// </summary>
        IEnumerator SpawnPointerDelayed (Transform trans, float delay) {
            float start = Time.realtimeSinceStartup;

            while (Time.realtimeSinceStartup < start + delay) {
                yield return null;
            }

            CreatePointer(trans.position);
        }

        /// <summary>
        /// Makes its own pointer instance, which is not stored in pointer, so CreatePointer cannot
        /// remove it early. The instance destroys itself after delay real seconds.
        /// </summary>
        IEnumerator SpawnTemporaryPointer (Transform trans, float delay, UIPointer.UIPointerAction action = UIPointer.UIPointerAction.Tap) {
            var tempPointer = Instantiate(pointerPrefab, transform, false);
            var pointerRect = tempPointer.GetComponent<RectTransform>();

            pointerRect.position = trans.position;
            pointerRect.localScale = Vector3.one;

            tempPointer.Initialize(action);

            float start = Time.realtimeSinceStartup;

            while (Time.realtimeSinceStartup < start + delay) {
                yield return null;
            }

            Destroy(tempPointer.gameObject);
        }

        /// <summary>
        /// Waits in scaled time, then shows a pointer only if no faux press came in meanwhile and
        /// the step still equals originatingAction. For example, a step-2 pointer scheduled for 1.5
        /// s is skipped if a tap at 1 s moved the flow to step 3. A press made before this
        /// coroutine started does not count, because the flag is cleared here.
        /// </summary>
        IEnumerator SpawnPointerIfNotProgressed (Vector3 position, float delay, int originatingAction) {
            fauxButtonTrigger = false;
            yield return new WaitForSeconds(delay);
            
            if (!fauxButtonTrigger && completedTutorialActions == originatingAction) {
                CreatePointer(position);
                fauxButtonTrigger = false;
            }
        }

        /// <summary>
        /// Like the overload above, but it reads trans.position only after the wait, so the pointer
        /// lands where the target sits once animations have finished. The offset is in world units.
        /// </summary>
        IEnumerator SpawnPointerIfNotProgressed (Transform trans, Vector3 offset, float delay, int originatingAction) {
            fauxButtonTrigger = false;
            yield return new WaitForSeconds(delay);
            
            if (!fauxButtonTrigger && completedTutorialActions == originatingAction) {
                CreatePointer(trans.position + offset);
                fauxButtonTrigger = false;
            }
        }

        void ShowTemporaryArrow (Transform trans, float delay) {
            ShowTemporaryArrow(trans, delay, Vector2.zero);
        }

        /// <summary>
        /// Starts a temporary arrow that removes itself after delay real seconds.
        /// </summary>
        void ShowTemporaryArrow (Transform trans, float delay, Vector2 offset) {
            StartCoroutine(SpawnTemporaryArrow(trans, delay, offset));
        }

        /// <summary>
        /// The arrow is first placed at the target's world position; the offset is then added in
        /// anchored (UI) units.
        /// </summary>
        IEnumerator SpawnTemporaryArrow (Transform trans, float delay, Vector2 offset) {
            var tempArrow = Instantiate(arrowPrefab, transform, false);

            tempArrow.position = trans.position;
            tempArrow.anchoredPosition += offset;
            tempArrow.localScale = Vector3.one;

            float start = Time.realtimeSinceStartup;

            while (Time.realtimeSinceStartup < start + delay) {
                yield return null;
            }

            Destroy(tempArrow.gameObject);
        }

        /// <summary>
        /// Starts one button's highlight. When the duration ends, all unit highlights stop, not
        /// just this one; three buttons highlighted for 3 s together therefore all stop at the same
        /// moment.
        /// </summary>
        void HighlightUnit (int unitIndex, float highlightDuration) {
            gameplayUI.spawnButtons[unitIndex].StartTutorialHighlight();

            StartCoroutine(InvokeInSeconds(highlightDuration, () => {
                StopUnitHighlights();
            }));
        }

        public void StopUnitHighlights () {
            foreach (SpawnUnitButton button in gameplayUI.spawnButtons) {
                button.StopTutorialHighlight();
            }
        }

        /// <summary>
        /// Same scheme as HighlightUnit: after the duration, every card highlight is stopped.
        /// </summary>
        void HighlightCard (int cardIndex, float highlightDuration) {
            gameplayUI.cardDisplays[cardIndex].StartTutorialHighlight();

            StartCoroutine(InvokeInSeconds(highlightDuration, () => {
                StopCardHighlights();
            }));
        }

        public void StopCardHighlights () {
            foreach (CardUI card in gameplayUI.cardDisplays) {
                card.StopTutorialHighlight();
            }
        }

        /// <summary>
        /// Every 0.75 real seconds, calls HandleDamage on each simulant that is a Unit of another
        /// player and has a visualizer. The wait uses real time, so the blinking goes on while time
        /// is frozen.
        /// </summary>
        IEnumerator BlinkEnemyUnits () {
            blinkEnemies = true;

            while (blinkEnemies) {
                context.lockstepSimulation.Process(
                    (ILockstepSimulant simulant) => {
                        var unit = simulant as Unit;
                        
                        if (unit != null && unit.playerIndex != gameplayUI.playerId && unit.unitVisualizer != null) {
                            unit.HandleDamage();
                        }
                    }
                );

                float start = Time.realtimeSinceStartup;

                while (Time.realtimeSinceStartup < start + 0.75f) {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Every pass waits 6 scaled seconds, then scans the living player-0 units that are neither
        /// buildings nor titans. At most one tip is shown, in priority order: no Ballista, then no
        /// other unit, then none on screen. The coroutine then starts a new run of itself and
        /// stores its handle.
        /// </summary>
        IEnumerator CheckForSiegeUnits () {
            yield return new WaitForSeconds(6f);

            bool hasSiegeUnits = false;
            bool hasSiegeProtection = false;
            int playerUnitsOnScreen = 0;
            bool unitsBelow = false;

            context.lockstepSimulation.Process(
                (ILockstepSimulant simulant) => {
                    var unit = simulant as Unit;

                    // Counts only living, non-building, non-titan units that belong to player 0.
                    if (unit != null && unit.Alive
                        && unit.unitStatsModifier.unitStats.playerIndex == GameConstants.player0Index
                        && !unit.unitStatsModifier.lifeStat.isBuilding
                        && !unit.unitStatsModifier.lifeStat.isTitan) {
                        // Ballista is the only unit counted as a siege unit. Any other qualifying
                        // unit counts as protection.
                        if (unit.unitStatsModifier.unitStats.unitId == (int)UnitId.Ballista) {
                            hasSiegeUnits = true;
                        } else {
                            hasSiegeProtection = true;
                        }

                        // The on-screen test uses only camera 0 and only units whose own
                        // playerIndex is player 0.
                        if (unit.playerIndex == GameConstants.player0Index && SiegeCameraControl.siegeCameras[0] != null) {
                            Camera camera = SiegeCameraControl.siegeCameras[0].theCamera;
                            Vector3 screenPoint = camera.WorldToScreenPoint(GameCoordinator.instance.GetInterpolatedUnitPosition(unit));
                            // Turns the screen position into a 0..1 fraction and adds half a
                            // pixel. For example, with a height of 1000 px, y = 500 becomes 0.5 +
                            // 0.0005.
                            Vector3 normalizedPosition = new Vector3(screenPoint.x / camera.pixelWidth, screenPoint.y / camera.pixelHeight);
                            Vector3 vector3 = new Vector3(0.5F / (float)camera.pixelWidth, 0.5F / (float)camera.pixelHeight, 0.0F);
                            normalizedPosition = normalizedPosition + vector3;

                            // Only the vertical position counts. A unit inside 0..1 is on screen,
                            // a unit below 0 sets unitsBelow, and a unit above the screen sets
                            // nothing.
                            if (normalizedPosition.y >= 0f && normalizedPosition.y <= 1f) {
                                playerUnitsOnScreen += 1;
                            } else if (normalizedPosition.y < 0f) {
                                unitsBelow = true;
                            }
                        }
                    }
                }
            );

            if (!hasSiegeUnits) {
                HighlightUnit(3, 3f);
                SetLabel("SiegeUnitTip", new Vector2(0f, -150f));

                yield return new WaitForSeconds(3f);
                DisableLabel();
            } else if (!hasSiegeProtection) {
                HighlightUnit(0, 3f);
                HighlightUnit(1, 3f);
                HighlightUnit(2, 3f);
                SetLabel("ProtectSiegeUnitTip", new Vector2(0f, -150f));

                yield return new WaitForSeconds(3f);
                DisableLabel();
            } else if (playerUnitsOnScreen == 0) {
                // Points with SwipeUp from swipeArrow when units are below the view, and otherwise
                // with SwipeDown from swipeUpArrow.
                if (unitsBelow) {
                    CreatePointer(swipeArrow.position, UIPointer.UIPointerAction.SwipeUp);
                } else {
                    CreatePointer(swipeUpArrow.position, UIPointer.UIPointerAction.SwipeDown);
                }

                yield return new WaitForSeconds(3f);

                if (pointer != null) { Destroy(pointer.gameObject); }
            }

            // Restarts the loop and overwrites the stored handle, so stopping
            // siegeUnitCheckCoroutine elsewhere always ends the newest run.
            siegeUnitCheckCoroutine = StartCoroutine(CheckForSiegeUnits());
        }

        IEnumerator ShowHelperTooltipIfNotProgressed (int originAction, float waitTime, Vector2 pointerPosition, string text, Vector2 textOffset) {
            yield return new WaitForSecondsRealtime(waitTime);

            if (completedTutorialActions == originAction) {
                CreatePointer(pointerPosition);
                SetLabel(text, textOffset);

                while (completedTutorialActions == originAction) { yield return null; }

                if (pointer != null) {
                    Destroy(pointer.gameObject);
                }

                DisableLabel();
            }
        }

        /// <summary>
        /// Step map for the second match: 0 opening (advanced inside its callbacks); 1 stage the
        /// Orc Thrasher; 2 play it; 3 match complete. Step 2 advances only at the end of its
        /// callback chain. After the mana wait, that takes 4 + 4 + 2 + 2 + 5 + 4 = 21 seconds at
        /// least.
        /// </summary>
        void DoNextSecondTutorialAction (TutorialAction action, Vector2 actionOrigin) {
            switch (completedTutorialActions) {
                case 0: {
                    if (action == TutorialAction.None) {
                        DoSecondTutorialOpeningSequence();
                    }

                    break;
                }
                case 1: {
                    if (action == TutorialAction.StageOrcThrasher) {
                        RecordTutorialMetrics("TutorialSecondMatch_SelectOrcThrasher", 301);

                        completedTutorialActions++;

                        Destroy(pointer.gameObject);

                        // The pointer moves to darkenBackground's position, the screen centre, to
                        // mark where to drop the titan, and the card is locked so the player
                        // cannot cancel it.
                        CreatePointer(darkenBackground.rectTransform.position);
                        gameplayUI.cardDisplays[2].interactable = false;
                    }

                    break;
                }
                case 2: {
                    if (action == TutorialAction.PlayOrcThrasher) {
                        RecordTutorialMetrics("TutorialSecondMatch_PlayOrcThrasher", 302);

                        DisableLabel();

                        Destroy(pointer.gameObject);

                        BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
                        CardRule rule = ruleset.GetCardRule(CardId.OrcThrasher);

                        StartCoroutine(InvokeInSecondsConditioinal(4f, () => {
                            TrainerGameCoordinator trainer = GameCoordinator.instance as TrainerGameCoordinator;

                            if (trainer != null) {
                                TutorialBot bot = trainer.GetTutorialBot();

                                if (bot != null) {
                                    // Queues a card action and then an AI unpause on the tutorial
                                    // bot; the arguments are passed through unchanged.
                                    bot.AddOneShotAction(TutorialBot.NextActionType.Card, 0, Vector2Fixed.Up * 30000L, 3000);
                                    bot.AddOneShotAction(TutorialBot.NextActionType.UnpauseAI, 0, Vector2Fixed.Zero, 0);
                                }
                            }

                            // After the camera reaches the opponent's towers, every control is
                            // re-enabled 2 s later. A spells tip follows after 2 more seconds, and
                            // the counter advances 9 s after that as the siege-tip loop restarts.
                            SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToOpponentTowers(4f, () => {
                                StartCoroutine(InvokeInSeconds(2f, () => {
                                    SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(true);

                                    foreach (var button in gameplayUI.spawnButtons) {
                                        button.SetButtonInteractability(true);
                                    }

                                    foreach (var card in gameplayUI.cardDisplays) {
                                        card.interactable = true;
                                    }

                                    gameplayUI.cardCancelationButton.interactable = true;

                                    StartCoroutine(InvokeInSeconds(2f, () => {
                                        HighlightUnit(2, 6f);
                                        HighlightCard(0, 6f);
                                        SetLabel("SpellsTip", new Vector2(0f, -150f));

                                        StartCoroutine(InvokeInSeconds(5f, () => {
                                            DisableLabel();

                                            StartCoroutine(InvokeInSeconds(4f, () => {
                                                completedTutorialActions++;
                                                if (siegeUnitCheckCoroutine != null) {
                                                    StopCoroutine(siegeUnitCheckCoroutine);
                                                    siegeUnitCheckCoroutine = null;
                                                }

                                                siegeUnitCheckCoroutine = StartCoroutine(CheckForSiegeUnits());
                                            }));
                                        }));
                                    }));
                                }));
                            });
                        }, (int unused) => rule.ManaCost < context.manaManager.GetPlayerManaFloat(0)));
                    }

                    break;
                }
                case 3: {
                    if (action == TutorialAction.MatchComplete) {
                        RecordTutorialMetrics("TutorialSecondMatch_MatchComplete", 303);

                        if (siegeUnitCheckCoroutine != null) {
                            StopCoroutine(siegeUnitCheckCoroutine);
                            siegeUnitCheckCoroutine = null;
                        }

                        DisableLabel();
                        StopUnitHighlights();
                        StopCardHighlights();
                        completedTutorialActions++;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Red for 0.15 s, then white for 0.6 s, in scaled time. The flag is checked only at the
        /// top of the loop, so a cycle that has started always finishes.
        /// </summary>
        IEnumerator DoTimerBorderBlink () {
            while (doTimerBorderBlink) {
                timerBorder.color = Color.red;
                yield return new WaitForSeconds(0.15f);
                timerBorder.color = Color.white;
                yield return new WaitForSeconds(0.6f);
            }    
        }

        /// <summary>
        /// Locks every control and dims the screen. It moves the game timer under this object while
        /// the timer and its border blink, and restores the timer's old parent afterwards. When the
        /// blinking ends it points at card 2 and advances the counter to 1.
        /// </summary>
        void DoSecondTutorialOpeningSequence () {
            foreach (var button in gameplayUI.spawnButtons) {
                button.SetButtonInteractability(false);
            }

            foreach (var card in gameplayUI.cardDisplays) {
                card.interactable = false;
            }

            gameplayUI.cardCancelationButton.interactable = false;

            darkenBackground.gameObject.SetActive(true);

            Transform oldTimerParent = gameplayUI.gameTime.transform.parent;
            gameplayUI.gameTime.transform.SetParent(transform);

            if (lostSecondTutorial) {

                // The label's text depends on whether the player lost this tutorial match before.
                SetLabel("DontBeDiscouraged", new Vector2(0f, 500f));
            } else {
                SetLabel("GameTimer", new Vector2(0f, 500f));
            }
            // Fades to 0.5 over 1 s and starts blinking. A second fade to the same 0.5 value then
            // only serves as a 2 s wait, and 1 s after that the blinking stops.
            darkenBackground.DOFade(0.5f, 1f).OnComplete(()=> {
                gameplayUI.StartTimerBlinking();

                timerBorder.gameObject.SetActive(true);
                timerBorder.color = Color.white;

                doTimerBorderBlink = true;
                StartCoroutine(DoTimerBorderBlink());

                darkenBackground.DOFade(0.5f, 2f).OnComplete(()=> {
                    StartCoroutine(InvokeInSeconds(1f, delegate {
                        gameplayUI.EndTimerBlinking();
                        doTimerBorderBlink = false;
                        timerBorder.gameObject.SetActive(false);
                        DisableLabel();

                        darkenBackground.DOFade(0f, 1f);

                        gameplayUI.gameTime.transform.SetParent(oldTimerParent);
                        StartCoroutine(InvokeInSeconds(1.5f, delegate {
                            clickBlock.gameObject.SetActive(false);
                            gameplayUI.cardDisplays[2].interactable = true;
                            DisableDarkenedFrame();
                            // The pointer sits 0.2 world units to the left of card 2, and card 2
                            // is the only interactable card.
                            CreatePointer(gameplayUI.cardDisplays[2].transform.position + Vector3.left * 0.2f);
                            SetLabel("SummonTitan", new Vector2(0f, -150f));
                        }));

                        // Advances to step 1 as soon as the blinking ends, 1.5 s before card 2
                        // becomes usable.
                        completedTutorialActions++;
                    }));
                }).Play();
            }).Play();
            
        }

        void EnableDarkenedFrame (float leftBound, float rightBound, float bottomBound, float topBound) {
            // In this overload the faux button covers exactly the uncovered rectangle.
            EnableDarkenedFrame(leftBound, rightBound, bottomBound, topBound, new Vector2(leftBound, bottomBound), new Vector2(rightBound, topBound));
        }

        /// <summary>
        /// Bounds are screen pixels, divided by the camera's pixel size to give anchors. For
        /// example, on a 1080×1920 camera with bounds of 340, 740, 800 and 1100, the left strip
        /// ends at x ≈ 0.315 and the right strip starts at ≈ 0.685. The top strip starts at y ≈
        /// 0.573 and the bottom strip ends at ≈ 0.417.
        /// </summary>
        void EnableDarkenedFrame (float leftBound, float rightBound, float bottomBound, float topBound, Vector2 buttonAnchorMin, Vector2 buttonAnchorMax) {
            darkenFrameContainer.gameObject.SetActive(true);

            // The side strips run the full height. The top and bottom strips span only between the
            // left and right bounds, so the four strips do not overlap.
            darkenFrameLeft.rectTransform.anchorMin = new Vector2(0f, 0f);
            darkenFrameLeft.rectTransform.anchorMax = new Vector2(leftBound / canvas.worldCamera.pixelWidth, 1f);
            darkenFrameLeft.rectTransform.offsetMin = Vector2.zero;
            darkenFrameLeft.rectTransform.offsetMax = Vector2.zero;

            darkenFrameRight.rectTransform.anchorMin = new Vector2(rightBound / canvas.worldCamera.pixelWidth, 0f);
            darkenFrameRight.rectTransform.anchorMax = new Vector2(1f, 1f);
            darkenFrameRight.rectTransform.offsetMin = Vector2.zero;
            darkenFrameRight.rectTransform.offsetMax = Vector2.zero;

            darkenFrameTop.rectTransform.anchorMin = new Vector2(leftBound / canvas.worldCamera.pixelWidth, topBound / canvas.worldCamera.pixelHeight);
            darkenFrameTop.rectTransform.anchorMax = new Vector2(rightBound / canvas.worldCamera.pixelWidth, 1f);
            darkenFrameTop.rectTransform.offsetMin = Vector2.zero;
            darkenFrameTop.rectTransform.offsetMax = Vector2.zero;

            darkenFrameBottom.rectTransform.anchorMin = new Vector2(leftBound / canvas.worldCamera.pixelWidth, 0f);
            darkenFrameBottom.rectTransform.anchorMax = new Vector2(rightBound / canvas.worldCamera.pixelWidth, bottomBound / canvas.worldCamera.pixelHeight);
            darkenFrameBottom.rectTransform.offsetMin = Vector2.zero;
            darkenFrameBottom.rectTransform.offsetMax = Vector2.zero;

            // Called with (0, Screen.width, 0, Screen.height), the hole and the faux button cover
            // the whole screen, so any tap counts. With (-1, 0, -1, 0), the right strip covers
            // everything and the button lies off-screen.
            var rectTransform = fauxButton.GetComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(buttonAnchorMin.x / canvas.worldCamera.pixelWidth, buttonAnchorMin.y / canvas.worldCamera.pixelHeight);
            rectTransform.anchorMax = new Vector2(buttonAnchorMax.x / canvas.worldCamera.pixelWidth, buttonAnchorMax.y / canvas.worldCamera.pixelHeight);
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }

        void DisableDarkenedFrame () {
            darkenFrameContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Drops a second press on the same tutorial and step. Four steps are exempt: first
        /// metagame steps 8, 17 and 22, and second metagame step 12. On those steps a faux press
        /// pages or closes a popup without advancing, so repeated taps must get through. Both
        /// tutorials are fired, but the gate passes only the active one.
        /// </summary>
        public void OnFauxButtonPress () {
            if (previousPressStep == completedTutorialActions && previousPressTutorial == activeTutorial) {
                if (activeTutorial != Tutorial.TutorialFirstMetagame || completedTutorialActions != 8) {
                    if (activeTutorial != Tutorial.TutorialFirstMetagame || completedTutorialActions != 17) {
                        if (activeTutorial != Tutorial.TutorialFirstMetagame || completedTutorialActions != 22) {
                            if (activeTutorial != Tutorial.TutorialSecondMetagame || completedTutorialActions != 12) {
                                return;
                            }
                        }
                    }
                }
            }

            previousPressStep = completedTutorialActions;
            previousPressTutorial = activeTutorial;

            fauxButtonTrigger = true;
            TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialAction.FauxButtonPress);
            TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialAction.FauxButtonPress);
        }

        /// <summary>
        /// First menu tutorial, steps 0–24. The chest is awarded, unlocked and opened. Then the Orc
        /// Thrasher is selected, used and equipped, Fireball and Swordsman are upgraded, and a
        /// battle starts. Faux-press steps call the real control themselves, then wait for the UI
        /// to settle before framing the next target. Steps 1, 5, 8, 14, 17 and 19 also accept
        /// initializationTrigger as resume points.
        /// </summary>
        void DoTutorialFirstMetagameAction (TutorialAction action, Vector2 actionOrigin) {
            switch (completedTutorialActions) {
                case 0: {
                    if (action == TutorialAction.None) {
                        // Asks the server to award the first tutorial chest. Step 1 then waits for
                        // ReceiveFirstTutorialChest or a resume.
                        new AwardTutorialChestWebRequest().Send(1);
                        completedTutorialActions++;
                    }

                    break;
                }
                case 1: {
                    if (action == TutorialAction.ReceiveFirstTutorialChest || initializationTrigger) {
                        initializationTrigger = false;

                        var chestRect = mainMenuUI.battleScreen.chests[0].GetComponent<RectTransform>();
                        var chestScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, chestRect.position);

                        StartCoroutine(SpawnPointerIfNotProgressed(chestRect, Vector3.up * 0.3f, 1.5f, 2));
                        // Bounds come from the centre minus or plus the scaled size times the
                        // pivot. For example, a chest at x = 540 with width 200, scale factor 1.5
                        // and pivot 0.5 gives 390..690. The top bound is extended 32 px.
                        EnableDarkenedFrame(
                            chestScreenPosition.x - chestRect.rect.width * canvas.scaleFactor * chestRect.pivot.x,
                            chestScreenPosition.x + chestRect.rect.width * canvas.scaleFactor * (1f - chestRect.pivot.x),
                            chestScreenPosition.y - chestRect.rect.height * canvas.scaleFactor * chestRect.pivot.y,
                            chestScreenPosition.y + chestRect.rect.height * canvas.scaleFactor * (1f - chestRect.pivot.y) + 32f
                        );

                        completedTutorialActions++;

                        // Saves step 1 as a checkpoint, matching the resume branch of this step.
                        new UpdateTutorialWebRequest().Send(Tutorial.TutorialFirstMetagame, 1);
                    }

                    break;
                }
                case 2: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_TapChest", 201);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.battleScreen.StartOpenChest(0);

                        var targetRect = mainMenuUI.unlockChestPopup.unlockButton.GetComponent<RectTransform>();

                        DisableDarkenedFrame();

                        StartCoroutine(InvokeInSeconds(0.1f, () => { // wait for the chest UI to show so that we can calculate screen space
                            Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, targetRect.position);

                            // The pointer needs step 3 after 0.5 s; the counter moves to 3 in this
                            // same callback, so the check uses the new step.
                            StartCoroutine(SpawnPointerIfNotProgressed(mainMenuUI.unlockChestPopup.unlockButton.transform, new Vector3(0.5f, 0.15f, 0f), 0.5f, 3));
                            EnableDarkenedFrame(
                                screenPosition.x - targetRect.rect.width * canvas.scaleFactor * targetRect.pivot.x,
                                screenPosition.x + targetRect.rect.width * canvas.scaleFactor * (1f - targetRect.pivot.x),
                                screenPosition.y - targetRect.rect.height * canvas.scaleFactor * targetRect.pivot.y,
                                screenPosition.y + targetRect.rect.height * canvas.scaleFactor * (1f - targetRect.pivot.y)
                            );
                            
                            completedTutorialActions++;
                        }));                        
                    }

                    break;
                }
                case 3: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_TapToUnlock", 202);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.unlockChestPopup.StartOpenClick();

                        DisableDarkenedFrame();
                        completedTutorialActions++;
                    }

                    break;
                }
                case 4: {
                    // Waits for the unlock to start; step 5 then waits for the chest to report
                    // itself unlocked.
                    if (action == TutorialAction.ChestUnlocking) {
                        completedTutorialActions++;
                    }

                    break;
                }
                case 5: {
                    if (action == TutorialAction.ChestUnlocked || initializationTrigger) {
                        initializationTrigger = false;

                        // Each link of the chest lookup is null-checked, so the coroutine just
                        // keeps polling every frame until the first chest exists and reports
                        // itself unlocked at the current client time.
                        StartCoroutine(InvokeInSecondsConditioinal(0f, () => {
                            var chestRect = mainMenuUI.battleScreen.chests[0].GetComponent<RectTransform>();
                            var chestScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, chestRect.position);

                            CreatePointer(chestRect.position + Vector3.up * 0.3f);
                            EnableDarkenedFrame(
                                chestScreenPosition.x - chestRect.rect.width * canvas.scaleFactor * chestRect.pivot.x,
                                chestScreenPosition.x + chestRect.rect.width * canvas.scaleFactor * (1f - chestRect.pivot.x),
                                chestScreenPosition.y - chestRect.rect.height * canvas.scaleFactor * chestRect.pivot.y,
                                chestScreenPosition.y + chestRect.rect.height * canvas.scaleFactor * (1f - chestRect.pivot.y) + 32f
                            );

                            completedTutorialActions++;
                        }, 
                        (int unused) => pmc.player.PlayerProgress.CurrentChests != null
                            && pmc.player.PlayerProgress.CurrentChests.Length > 0
                            && pmc.player.PlayerProgress.CurrentChests[0] != null
                            && pmc.player.PlayerProgress.CurrentChests[0].IsUnlocked(
                                GameMaster.instance.MetaRuleset,
                                GameMaster.instance.pmc.player,
                                GameMaster.instance.ClientTimeUTC())));
                        
                    }

                    break;
                }
                case 6: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_TapToOpen", 203);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.battleScreen.StartOpenChest(0); 

                        DisableDarkenedFrame();

                        // Waits for the chest-open animation, then frames the whole screen so any
                        // tap counts. A pointer 1.3 units above the centre appears if the flow
                        // reaches step 8 and nobody taps within 2 s.
                        StartCoroutine(InvokeInSeconds(mainMenuUI.chestPopupUI.chestOpenDuration, () => {
                            pointerWaitingCoroutine = StartCoroutine(SpawnPointerIfNotProgressed(darkenBackground.rectTransform, Vector3.up * 1.3f, 2f, 8));
                            EnableDarkenedFrame(0f, Screen.width, 0f, Screen.height);
                            }
                        ));

                        completedTutorialActions++;
                    }

                    break;
                }
                case 7: {
                    // Clearing the flag here means a tap during step 7 does not suppress the
                    // pending step-8 pointer.
                    if (action == TutorialAction.ChestOpened) {

                        completedTutorialActions++;
                        fauxButtonTrigger = false;
                    }

                    break;
                }
                case 8: {
                    // Pages the chest contents and keeps the full-screen frame. The counter stays
                    // at 8, so each tap re-arms a 6 s pointer until ChestUnlockUIClosed or a
                    // resume arrives.
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_ChestOpenUI", 204);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        EnableDarkenedFrame(0f, Screen.width, 0f, Screen.height);
                        if (pointerWaitingCoroutine != null) {
                            StopCoroutine(pointerWaitingCoroutine);
                            pointerWaitingCoroutine = null;
                        }
                        pointerWaitingCoroutine = StartCoroutine(SpawnPointerIfNotProgressed(darkenBackground.rectTransform.position + Vector3.up * 1.3f, 6f, completedTutorialActions));
                        mainMenuUI.chestPopupUI.OnNextClick();
                    } else if (action == TutorialAction.ChestUnlockUIClosed || initializationTrigger) {
                        
                        RecordTutorialMetrics("TutorialFirstMetagame_ChestOpenUIClosed", 205);

                        initializationTrigger = false;
                        fauxButtonTrigger = true;

                        // Frames the second page button, with the top bound extended 16 px, to
                        // lead to the deck page.
                        var pageButtonRect = mainMenuUI.pageButtons[1].selectionHighlight.rectTransform;
                        var pageButtonScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, pageButtonRect.position);

                        StartCoroutine(SpawnPointerIfNotProgressed(pageButtonRect, Vector3.up * 0.15f, 1f, 9));

                        EnableDarkenedFrame(
                            pageButtonScreenPosition.x - pageButtonRect.rect.width * canvas.scaleFactor * pageButtonRect.pivot.x,
                            pageButtonScreenPosition.x + pageButtonRect.rect.width * canvas.scaleFactor * (1f - pageButtonRect.pivot.x),
                            pageButtonScreenPosition.y - pageButtonRect.rect.height * canvas.scaleFactor * pageButtonRect.pivot.y,
                            pageButtonScreenPosition.y + pageButtonRect.rect.height * canvas.scaleFactor * (1f - pageButtonRect.pivot.y) + 16f);
                        
                        completedTutorialActions++;
                    }

                    break;
                }
                case 9: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_DeckBuilderTab", 206);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        // Moves to the deck page. After 1 s the deck builder scrolls to 0.9 over
                        // 0.15 s, and once the scroll has finished the Orc Thrasher library card
                        // is framed and the counter advances.
                        mainMenuUI.ScrollToDeckBuildingPage();
                        DisableDarkenedFrame();

                        StartCoroutine(InvokeInSeconds(1f, delegate {
                            mainMenuUI.deckBuilder.scrollRect.DOVerticalNormalizedPos(0.9f, 0.15f).OnComplete(()=> {
                                var libraryCardRect = mainMenuUI.deckBuilder.spellTabUI.GetLibraryCard(CardId.OrcThrasher).selection.rectTransform;
                                var libraryCardScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, libraryCardRect.position);

                                StartCoroutine(SpawnPointerIfNotProgressed(libraryCardRect, Vector3.up * 0.8f, 0f, 10));
                                EnableDarkenedFrame(
                                    libraryCardScreenPosition.x - libraryCardRect.rect.width * canvas.scaleFactor * libraryCardRect.pivot.x,
                                    libraryCardScreenPosition.x + libraryCardRect.rect.width * canvas.scaleFactor * (1f - libraryCardRect.pivot.x),
                                    libraryCardScreenPosition.y - libraryCardRect.rect.height * canvas.scaleFactor * libraryCardRect.pivot.y,
                                    libraryCardScreenPosition.y + libraryCardRect.rect.height * canvas.scaleFactor * (1f - libraryCardRect.pivot.y));

                                completedTutorialActions++;
                            });
                        }));
                    }

                    break;
                }
                case 10: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_SelectOrcThrasher", 207);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.deckBuilder.spellTabUI.GetLibraryCard(CardId.OrcThrasher).OnCardPress();
                        DisableDarkenedFrame();

                        // Waits for the selection tween so the glow rect has its final place. The
                        // hole's bottom edge is raised 48 px and its top extended 16 px, while the
                        // pointer targets the use control.
                        StartCoroutine(InvokeInSeconds(mainMenuUI.deckBuilder.spellTabUI.selectAwakeTweenDuration, delegate {
                            var cardSelectionRect = mainMenuUI.deckBuilder.spellTabUI.cardSelectionGlow;
                            var cardSelectionScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, cardSelectionRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(mainMenuUI.deckBuilder.spellTabUI.cardSelectionUIUse, Vector3.up * 0.3f, 0.75f, 11));
                            EnableDarkenedFrame(
                                cardSelectionScreenPosition.x - cardSelectionRect.rect.width * canvas.scaleFactor * cardSelectionRect.pivot.x,
                                cardSelectionScreenPosition.x + cardSelectionRect.rect.width * canvas.scaleFactor * (1f - cardSelectionRect.pivot.x),
                                cardSelectionScreenPosition.y - cardSelectionRect.rect.height * canvas.scaleFactor * cardSelectionRect.pivot.y + 48f,
                                cardSelectionScreenPosition.y + cardSelectionRect.rect.height * canvas.scaleFactor * (1f - cardSelectionRect.pivot.y) + 16f
                            );

                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 11: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_UseOrcThrasher", 208);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.deckBuilder.spellTabUI.OnUseButtonPress();
                        DisableDarkenedFrame();

                        StartCoroutine(InvokeInSeconds(mainMenuUI.deckBuilder.spellTabUI.selectTweenDuration, delegate {
                            // Targets the deck card looked up with CardId.None, the slot that the
                            // selected card is swapped into.
                            var deckCardRect = mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(CardId.None).selection.rectTransform;
                            var deckCardScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, deckCardRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(deckCardRect, Vector3.up * 0.8f, 0f, 12));
                            orcDeckBorder.gameObject.SetActive(true);
                            orcDeckBorder.alpha = 0f;
                            orcDeckBorder.DOFade(1f, 0.5f).Play();
                            EnableDarkenedFrame(
                                deckCardScreenPosition.x - deckCardRect.rect.width * canvas.scaleFactor * deckCardRect.pivot.x,
                                deckCardScreenPosition.x + deckCardRect.rect.width * canvas.scaleFactor * (1f - deckCardRect.pivot.x),
                                deckCardScreenPosition.y - deckCardRect.rect.height * canvas.scaleFactor * deckCardRect.pivot.y,
                                deckCardScreenPosition.y + deckCardRect.rect.height * canvas.scaleFactor * (1f - deckCardRect.pivot.y)
                            );

                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 12: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_EquipOrcThrasher", 209);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        orcDeckBorder.DOFade(0f, 0.5f).OnComplete(delegate { orcDeckBorder.gameObject.SetActive(false); }).Play();

                        mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(CardId.None).OnCardPress();
                        DisableDarkenedFrame();

                        StartCoroutine(InvokeInSeconds(mainMenuUI.deckBuilder.spellTabUI.selectTweenDuration, delegate {
                            SetLabel("FireballUpgradable", new Vector2(0f, -50f));

                            var fireballRect = mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(CardId.Fireball).selection.rectTransform;
                            var fireballScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, fireballRect.position);

                            EnableDarkenedFrame(
                                fireballScreenPosition.x - fireballRect.rect.width * canvas.scaleFactor * fireballRect.pivot.x,
                                fireballScreenPosition.x + fireballRect.rect.width * canvas.scaleFactor * (1f - fireballRect.pivot.x),
                                fireballScreenPosition.y - fireballRect.rect.height * canvas.scaleFactor * fireballRect.pivot.y,
                                fireballScreenPosition.y + fireballRect.rect.height * canvas.scaleFactor * (1f - fireballRect.pivot.y)
                            );

                            StartCoroutine(SpawnPointerIfNotProgressed(fireballRect, Vector3.up * 0.8f, 1.5f, 14));
                        }));

                        // Advances to 13 at once, so step 13 is waiting for CardSwapped. The
                        // fireball pointer needs step 14, 1.5 s after the callback runs.
                        completedTutorialActions++;
                    }

                    break;
                }
                case 13: {
                    if (action == TutorialAction.CardSwapped) {
                        // Saves checkpoint 14, the step whose resume branch rebuilds the fireball
                        // highlight.
                        new UpdateTutorialWebRequest().Send(Tutorial.TutorialFirstMetagame, 14);
                        completedTutorialActions++;
                    }

                    break;
                }
                case 14: {
                    if (action == TutorialAction.FauxButtonPress || initializationTrigger) {
                        // Resume branch: it reopens the deck page and waits 1.6 s for the page
                        // scroll before framing Fireball. The counter stays at 14, so the next
                        // faux press runs the normal branch.
                        if (initializationTrigger) {
                            mainMenuUI.ScrollToDeckBuildingPage();
                            StartCoroutine(InvokeInSeconds(1.6f, delegate {
                                var fireballRect = mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(CardId.Fireball).selection.rectTransform;
                                var fireballScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, fireballRect.position);

                                EnableDarkenedFrame(
                                    fireballScreenPosition.x - fireballRect.rect.width * canvas.scaleFactor * fireballRect.pivot.x,
                                    fireballScreenPosition.x + fireballRect.rect.width * canvas.scaleFactor * (1f - fireballRect.pivot.x),
                                    fireballScreenPosition.y - fireballRect.rect.height * canvas.scaleFactor * fireballRect.pivot.y,
                                    fireballScreenPosition.y + fireballRect.rect.height * canvas.scaleFactor * (1f - fireballRect.pivot.y)
                                );
                                SetLabel("FireballUpgradable", new Vector2(0f, -50f));

                                StartCoroutine(SpawnPointerIfNotProgressed(fireballRect, Vector3.up * 0.8f, 1.5f, 14));
                            }));
                            initializationTrigger = false;
                        } else {
                            // Opens Fireball's info panel; 0.1 s later it frames the upgrade
                            // button, extended 16 px upward, and advances the counter.
                            RecordTutorialMetrics("TutorialFirstMetagame_SelectFireball", 210);

                            if (pointer != null) {
                                Destroy(pointer.gameObject);
                            }
                            initializationTrigger = false;

                            mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(CardId.Fireball).OnCardPress();
                            DisableDarkenedFrame();
                            DisableLabel();

                            StartCoroutine(InvokeInSeconds(0.1f, delegate {
                                var upgradeButtonRect = mainMenuUI.infoPanel.upgradeButton.GetComponent<RectTransform>();
                                var upgradeScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, upgradeButtonRect.position);

                                StartCoroutine(SpawnPointerIfNotProgressed(upgradeButtonRect, Vector3.up * 0.55f, 0.75f, 15));
                                EnableDarkenedFrame(
                                    upgradeScreenPosition.x - upgradeButtonRect.rect.width * canvas.scaleFactor * upgradeButtonRect.pivot.x,
                                    upgradeScreenPosition.x + upgradeButtonRect.rect.width * canvas.scaleFactor * (1f - upgradeButtonRect.pivot.x),
                                    upgradeScreenPosition.y - upgradeButtonRect.rect.height * canvas.scaleFactor * upgradeButtonRect.pivot.y,
                                    upgradeScreenPosition.y + upgradeButtonRect.rect.height * canvas.scaleFactor * (1f - upgradeButtonRect.pivot.y) + 16f
                                );

                                completedTutorialActions++;
                            }));                            
                        }
                    }

                    break;
                }
                case 15: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_UpgradeFireball", 211);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }
                        
                        // Performs the upgrade; step 16 then waits for CardUpgraded.
                        mainMenuUI.infoPanel.UpgradeCard();
                        DisableDarkenedFrame();

                        completedTutorialActions++;
                    }

                    break;
                }
                case 16: {
                    if (action == TutorialAction.CardUpgraded) {
                        // Saves checkpoint 19, closes the info panel and frames the whole screen
                        // so any tap closes the level-up window.
                        new UpdateTutorialWebRequest().Send(Tutorial.TutorialFirstMetagame, 19);

                        mainMenuUI.infoPanel.OnClosePress();

                        StartCoroutine(SpawnPointerIfNotProgressed(darkenBackground.rectTransform, Vector3.down * 2.5f, 3f, 17));
                        EnableDarkenedFrame(0, Screen.width, 0f, Screen.height);
                        
                        completedTutorialActions++;
                    }

                    break;
                }
                case 17: {
                    // The faux press only closes the level-up window, after clearing infoWasOpen.
                    // The counter advances when CardUpgradeUIClosed arrives.
                    if (action == TutorialAction.FauxButtonPress) {
                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.cardLeveUpUI.infoWasOpen = false;
                        mainMenuUI.cardLeveUpUI.CloseWindow();
                    } else if (action == TutorialAction.CardUpgradeUIClosed || initializationTrigger) {
                        RecordTutorialMetrics("TutorialFirstMetagame_CloseUpgradeUI", 212);

                        // Resume branch: it reopens the deck page and the unit tab and frames the
                        // swordsman card after 1.6 s and 0.1 s. The counter is not advanced here.
                        if (initializationTrigger) {
                            mainMenuUI.ScrollToDeckBuildingPage();
                            StartCoroutine(InvokeInSeconds(1.6f, delegate {
                                mainMenuUI.deckBuilder.ShowUnitScreen();
                            
                                StartCoroutine(InvokeInSeconds(0.1f, delegate {
                                    SetLabel("SwordsmanUpgradable", new Vector2(0f, -50f));

                                    var swordsmenRect = mainMenuUI.deckBuilder.warriorTabUI.GetDeckCard(CardId.Swordsman).selection.rectTransform;
                                    var swordsmenScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, swordsmenRect.position);

                                    StartCoroutine(SpawnPointerIfNotProgressed(swordsmenRect, Vector3.up * 0.8f, 1.3f, 18));
                                    EnableDarkenedFrame(
                                        swordsmenScreenPosition.x - swordsmenRect.rect.width * canvas.scaleFactor * swordsmenRect.pivot.x,
                                        swordsmenScreenPosition.x + swordsmenRect.rect.width * canvas.scaleFactor * (1f - swordsmenRect.pivot.x),
                                        swordsmenScreenPosition.y - swordsmenRect.rect.height * canvas.scaleFactor * swordsmenRect.pivot.y,
                                        swordsmenScreenPosition.y + swordsmenRect.rect.height * canvas.scaleFactor * (1f - swordsmenRect.pivot.y)
                                    );
                                }));
                            
                            }));
                            initializationTrigger = false;
                        } else {
                            if (pointer != null) {
                                Destroy(pointer.gameObject);
                            }

                            // After 2.5 s a label is shown, and 1.5 s later the unit-tab button is
                            // framed, narrowed by 32 px on each side. The counter reaches 18 only
                            // then, so the pointer is created directly.
                            StartCoroutine(InvokeInSeconds(2.5f, delegate {
                                SetLabel("ViewWarriors", new Vector2(0f, 250f));

                                StartCoroutine(InvokeInSeconds(1.5f, delegate {
                                    var viewWarriorButtonRect = mainMenuUI.deckBuilder.unitTabButton.GetComponent<RectTransform>();
                                    var viewWarriorScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, viewWarriorButtonRect.position);

                                    CreatePointer(viewWarriorButtonRect.position + Vector3.up * 0.8f, UIPointer.UIPointerAction.Tap);
                                    EnableDarkenedFrame(
                                        viewWarriorScreenPosition.x - viewWarriorButtonRect.rect.width * canvas.scaleFactor * viewWarriorButtonRect.pivot.x + 32f,
                                        viewWarriorScreenPosition.x + viewWarriorButtonRect.rect.width * canvas.scaleFactor * (1f - viewWarriorButtonRect.pivot.x) - 32f,
                                        viewWarriorScreenPosition.y - viewWarriorButtonRect.rect.height * canvas.scaleFactor * viewWarriorButtonRect.pivot.y,
                                        viewWarriorScreenPosition.y + viewWarriorButtonRect.rect.height * canvas.scaleFactor * (1f - viewWarriorButtonRect.pivot.y)
                                    );

                                    completedTutorialActions++;
                                }));
                            }));                                
                        }
                    }

                    break;
                }
                case 18: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_ViewWarriors", 213);

                        DisableLabel();

                        // Switches to the unit tab; 0.25 s later it frames the swordsman deck
                        // card. The counter advances immediately, so the pointer needs step 19.
                        mainMenuUI.deckBuilder.ShowUnitScreen();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        DisableDarkenedFrame();

                        StartCoroutine(InvokeInSeconds(0.25f, delegate {
                            SetLabel("SwordsmanUpgradable", new Vector2(0f, -50f));

                            var libraryCardRect = mainMenuUI.deckBuilder.warriorTabUI.GetDeckCard(CardId.Swordsman).selection.rectTransform;
                            var libraryCardScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, libraryCardRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(libraryCardRect, Vector3.up * 0.8f, 1.5f, 19));
                            EnableDarkenedFrame(
                                libraryCardScreenPosition.x - libraryCardRect.rect.width * canvas.scaleFactor * libraryCardRect.pivot.x,
                                libraryCardScreenPosition.x + libraryCardRect.rect.width * canvas.scaleFactor * (1f - libraryCardRect.pivot.x),
                                libraryCardScreenPosition.y - libraryCardRect.rect.height * canvas.scaleFactor * libraryCardRect.pivot.y,
                                libraryCardScreenPosition.y + libraryCardRect.rect.height * canvas.scaleFactor * (1f - libraryCardRect.pivot.y)
                            );
                        }));

                        completedTutorialActions++;
                    }

                    break;
                }
                case 19: {
                    // Same pattern as step 14, but for the swordsman. The resume branch rebuilds
                    // the highlight, and the normal branch opens the info panel and frames its
                    // upgrade button.
                    if (action == TutorialAction.FauxButtonPress || initializationTrigger) {
                        if (initializationTrigger) {
                            mainMenuUI.ScrollToDeckBuildingPage();
                            StartCoroutine(InvokeInSeconds(1.6f, delegate {
                                mainMenuUI.deckBuilder.ShowUnitScreen();
                                StartCoroutine(InvokeInSeconds(0.1f, delegate {
                                    var swordsmenRect = mainMenuUI.deckBuilder.warriorTabUI.GetDeckCard(CardId.Swordsman).selection.rectTransform;
                                    var swordsmenScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, swordsmenRect.position);

                                    StartCoroutine(SpawnPointerIfNotProgressed(swordsmenRect, Vector3.up * 0.8f, 1.5f, 19));
                                    EnableDarkenedFrame(
                                        swordsmenScreenPosition.x - swordsmenRect.rect.width * canvas.scaleFactor * swordsmenRect.pivot.x,
                                        swordsmenScreenPosition.x + swordsmenRect.rect.width * canvas.scaleFactor * (1f - swordsmenRect.pivot.x),
                                        swordsmenScreenPosition.y - swordsmenRect.rect.height * canvas.scaleFactor * swordsmenRect.pivot.y,
                                        swordsmenScreenPosition.y + swordsmenRect.rect.height * canvas.scaleFactor * (1f - swordsmenRect.pivot.y)
                                    );
                                    SetLabel("SwordsmanUpgradable", new Vector2(0f, -50f));
                                }));
                            }));
                            initializationTrigger = false;
                        } else {
                            RecordTutorialMetrics("TutorialFirstMetagame_SelectSwordsman", 214);
                            initializationTrigger = false;
                            mainMenuUI.deckBuilder.warriorTabUI.GetDeckCard(CardId.Swordsman).OnCardPress();
                            DisableDarkenedFrame();
                            DisableLabel();

                            if (pointer != null) {
                                Destroy(pointer.gameObject);
                            }

                            StartCoroutine(InvokeInSeconds(0.1f, delegate {
                                var upgradeButtonRect = mainMenuUI.infoPanel.upgradeButton.GetComponent<RectTransform>();
                                var upgradeScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, upgradeButtonRect.position);

                                StartCoroutine(SpawnPointerIfNotProgressed(upgradeButtonRect, Vector3.up * 0.55f, 1.5f, 20));
                                EnableDarkenedFrame(
                                    upgradeScreenPosition.x - upgradeButtonRect.rect.width * canvas.scaleFactor * upgradeButtonRect.pivot.x,
                                    upgradeScreenPosition.x + upgradeButtonRect.rect.width * canvas.scaleFactor * (1f - upgradeButtonRect.pivot.x),
                                    upgradeScreenPosition.y - upgradeButtonRect.rect.height * canvas.scaleFactor * upgradeButtonRect.pivot.y,
                                    upgradeScreenPosition.y + upgradeButtonRect.rect.height * canvas.scaleFactor * (1f - upgradeButtonRect.pivot.y) + 16f
                                );

                                completedTutorialActions++;
                            }));
                        }
                    }

                    break;
                }
                case 20: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_UpgradeSwordsman", 215);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.infoPanel.UpgradeCard();
                        DisableDarkenedFrame();
                        completedTutorialActions++;
                    }

                    break;
                }
                case 21: {
                    if (action == TutorialAction.CardUpgraded) {
                        // The checkpoint saved here is the second match at step 0, so a restore
                        // after this point starts the battle tutorial.
                        new UpdateTutorialWebRequest().Send(Tutorial.TutorialSecondMatch, 0);

                        mainMenuUI.infoPanel.OnClosePress();

                        StartCoroutine(SpawnPointerIfNotProgressed(darkenBackground.rectTransform, Vector3.down * 2.5f, 3f, 22));
                        EnableDarkenedFrame(0f, Screen.width, 0f, Screen.height);

                        completedTutorialActions++;
                    }

                    break;
                }
                case 22: {
                    if (action == TutorialAction.FauxButtonPress) {
                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.cardLeveUpUI.infoWasOpen = false;
                        mainMenuUI.cardLeveUpUI.CloseWindow();
                    } else if (action == TutorialAction.CardUpgradeUIClosed) {
                        RecordTutorialMetrics("TutorialFirstMetagame_CloseUpgradeUI2", 216);

                        // Frames the third page button, with its top bound extended 16 px.
                        var pageButtonRect = mainMenuUI.pageButtons[2].selectionHighlight.rectTransform;
                        var pageButtonScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, pageButtonRect.position);

                        StartCoroutine(SpawnPointerIfNotProgressed(pageButtonRect, Vector3.up * 0.15f, 1.5f, 23));

                        EnableDarkenedFrame(
                            pageButtonScreenPosition.x - pageButtonRect.rect.width * canvas.scaleFactor * pageButtonRect.pivot.x,
                            pageButtonScreenPosition.x + pageButtonRect.rect.width * canvas.scaleFactor * (1f - pageButtonRect.pivot.x),
                            pageButtonScreenPosition.y - pageButtonRect.rect.height * canvas.scaleFactor * pageButtonRect.pivot.y,
                            pageButtonScreenPosition.y + pageButtonRect.rect.height * canvas.scaleFactor * (1f - pageButtonRect.pivot.y) + 16f);
                            
                        completedTutorialActions++;
                    }

                    break;
                }
                case 23: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_BattleTab", 217);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        mainMenuUI.ScrollToBattlePage();
                        DisableDarkenedFrame();

                        StartCoroutine(InvokeInSeconds(1.6f, delegate {
                            SetLabel("TryNewTitan", new Vector2(0f, 150f));

                            // Scrolls the deck builder's scroll rect before framing the battle
                            // button, which is measured only once that tween has completed.
                            mainMenuUI.deckBuilder.scrollRect.DOVerticalNormalizedPos(0.9f, 0.15f).OnComplete(()=> {
                                var battleButtonRect = mainMenuUI.battleScreen.battleButtonContainer;
                                var battleButtonScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, battleButtonRect.position);

                                StartCoroutine(SpawnPointerIfNotProgressed(battleButtonRect, Vector3.up * 0.5f, 1.5f, 24));
                                EnableDarkenedFrame(
                                    battleButtonScreenPosition.x - battleButtonRect.rect.width * canvas.scaleFactor * battleButtonRect.pivot.x,
                                    battleButtonScreenPosition.x + battleButtonRect.rect.width * canvas.scaleFactor * (1f - battleButtonRect.pivot.x),
                                    battleButtonScreenPosition.y - battleButtonRect.rect.height * canvas.scaleFactor * battleButtonRect.pivot.y,
                                    battleButtonScreenPosition.y + battleButtonRect.rect.height * canvas.scaleFactor * (1f - battleButtonRect.pivot.y)
                                );
                            });
                        }));

                        completedTutorialActions++;
                    }

                    break;
                }
                case 24: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialFirstMetagame_DoBattle", 218);

                        DisableLabel();
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        // Removes the click blocker and switches the in-memory state to the second
                        // match. The increment followed by the reset leaves the counter at 0
                        // before the battle starts.
                        clickBlock.gameObject.SetActive(false);
                        completedTutorialActions++;
                        activeTutorial = Tutorial.TutorialSecondMatch;
                        completedTutorialActions = 0;

                        mainMenuUI.battleScreen.StartBattle();
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Second menu tutorial, steps 0–24. The second chest is awarded; gems are collected from
        /// the store, where the first gem option is made free; the chest is opened with gems. A
        /// titan card is bought and Phantom is equipped, the login UI is shown, and a real battle
        /// starts. Checkpoints are saved at steps 1, 8, 17 and 22.
        /// </summary>
        void DoTutorialSecondMetagameAction (TutorialAction action, Vector2 actionOrigin) {
            switch (completedTutorialActions) {
                case 0: {
                    if (action == TutorialAction.None) {
                        // Asks the server to award the second tutorial chest.
                        new AwardTutorialChestWebRequest().Send(2);
                        completedTutorialActions++;
                    }

                    break;
                }
                case 1: {
                    if (action == TutorialAction.ReceiveSecondTutorialChest || initializationTrigger) {
                        initializationTrigger = false;

                        var chestRect = mainMenuUI.battleScreen.chests[0].GetComponent<RectTransform>();
                        var chestScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, chestRect.position);

                        StartCoroutine(SpawnPointerIfNotProgressed(chestRect, Vector3.up * 0.3f, 1.5f, 2));
                        EnableDarkenedFrame(
                            chestScreenPosition.x - chestRect.rect.width * canvas.scaleFactor * chestRect.pivot.x,
                            chestScreenPosition.x + chestRect.rect.width * canvas.scaleFactor * (1f - chestRect.pivot.x),
                            chestScreenPosition.y - chestRect.rect.height * canvas.scaleFactor * chestRect.pivot.y,
                            chestScreenPosition.y + chestRect.rect.height * canvas.scaleFactor * (1f - chestRect.pivot.y) + 32f
                        );

                        completedTutorialActions++;

                        new UpdateTutorialWebRequest().Send(Tutorial.TutorialSecondMetagame, 1);
                    }

                    break;
                }
                case 2: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_TapChest", 401);
                        mainMenuUI.battleScreen.StartOpenChest(0);

                        var targetRect = mainMenuUI.unlockChestPopup.unlockButton.GetComponent<RectTransform>();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        DisableDarkenedFrame();

                        StartCoroutine(InvokeInSeconds(0.1f, () => { // wait for the chest UI to show so that we can calculate screen space
                            Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, targetRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(mainMenuUI.unlockChestPopup.unlockButton.transform, new Vector3(0.5f, 0.15f, 0f), 0.75f, 3));
                            EnableDarkenedFrame(
                                screenPosition.x - targetRect.rect.width * canvas.scaleFactor * targetRect.pivot.x,
                                screenPosition.x + targetRect.rect.width * canvas.scaleFactor * (1f - targetRect.pivot.x),
                                screenPosition.y - targetRect.rect.height * canvas.scaleFactor * targetRect.pivot.y,
                                screenPosition.y + targetRect.rect.height * canvas.scaleFactor * (1f - targetRect.pivot.y)
                            );
                            
                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 3: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_TapToUnlock", 402);
                        mainMenuUI.unlockChestPopup.StartOpenClick();

                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        completedTutorialActions++;
                    }

                    break;
                }
                case 4: {
                    if (action == TutorialAction.ChestUnlocking) {
                        // Frames page button 0 at once. Label and pointer follow after 1 s, and
                        // the counter advances in that same callback.
                        var targetRect = mainMenuUI.pageButtons[0].selectionHighlight.rectTransform;
                        var targetScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, targetRect.position);

                        StartCoroutine(InvokeInSeconds(1f, () => {
                            SetLabel("GetGems", new Vector2(0f, -100f));

                            StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.1f, 1.25f, 5));
                            completedTutorialActions++;
                        }));

                        EnableDarkenedFrame(
                            targetScreenPosition.x - targetRect.rect.width * canvas.scaleFactor * targetRect.pivot.x,
                            targetScreenPosition.x + targetRect.rect.width * canvas.scaleFactor * (1f - targetRect.pivot.x),
                            targetScreenPosition.y - targetRect.rect.height * canvas.scaleFactor * targetRect.pivot.y,
                            targetScreenPosition.y + targetRect.rect.height * canvas.scaleFactor * (1f - targetRect.pivot.y)
                        );

                    }

                    break;
                }
                case 5: {
                    if (action == TutorialAction.FauxButtonPress || initializationTrigger) {
                        RecordTutorialMetrics("TutorialSecondMetagame_StoreTab", 403);

                        DisableLabel();
                        initializationTrigger = false;
                        // Opens the gem shop and makes the first gem option free. The target rect
                        // is read now, but its screen position is measured 2.1 s later, after the
                        // shop has moved into place.
                        mainMenuUI.GotoGemShopSlow();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        var shopRect = mainMenuUI.Shop.gemUIItems[0].gemImage.transform.parent.GetComponent<RectTransform>();

                        mainMenuUI.Shop.SetFirstGemOptionFree();
                        DisableDarkenedFrame();

                        StartCoroutine(InvokeInSeconds(2.1f, () => {
                            var shopScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, shopRect.position);

                            SetLabel("FirstOneOnUs", new Vector2(0f, 125f));

                            StartCoroutine(SpawnPointerIfNotProgressed(shopRect, new Vector3(0.5f, 0.5f, 0f), 0.75f, 6));
                            EnableDarkenedFrame(
                                shopScreenPosition.x - shopRect.rect.width * canvas.scaleFactor * shopRect.pivot.x,
                                shopScreenPosition.x + shopRect.rect.width * canvas.scaleFactor * (1f - shopRect.pivot.x),
                                shopScreenPosition.y - shopRect.rect.height * canvas.scaleFactor * shopRect.pivot.y,
                                shopScreenPosition.y + shopRect.rect.height * canvas.scaleFactor * (1f - shopRect.pivot.y)
                            );

                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 6: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_BuyGems", 404);
                        DisableLabel();
                        // Requests the tutorial gems; step 7 then waits for ReceivedTutorialGems.
                        new AwardTutorialGemsWebRequest().Send();

                        DisableDarkenedFrame();
                        mainMenuUI.Shop.UpdateIAPPrices();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        completedTutorialActions++;
                    }

                    break;
                }
                case 7: {
                    if (action == TutorialAction.ReceivedTutorialGems) {
                        var targetRect = mainMenuUI.pageButtons[2].selectionHighlight.rectTransform;
                        var targetScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, targetRect.position);

                        StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.1f, 2.75f, 8));
                        
                        EnableDarkenedFrame(
                            targetScreenPosition.x - targetRect.rect.width * canvas.scaleFactor * targetRect.pivot.x,
                            targetScreenPosition.x + targetRect.rect.width * canvas.scaleFactor * (1f - targetRect.pivot.x),
                            targetScreenPosition.y - targetRect.rect.height * canvas.scaleFactor * targetRect.pivot.y,
                            targetScreenPosition.y + targetRect.rect.height * canvas.scaleFactor * (1f - targetRect.pivot.y) + 16f
                        );
                        completedTutorialActions++;

                        // Saves checkpoint 8, matching the resume branch of step 8.
                        new UpdateTutorialWebRequest().Send(Tutorial.TutorialSecondMetagame, 8);
                    }

                    break;
                }
                case 8: {
                    if (action == TutorialAction.FauxButtonPress || initializationTrigger) {
                        RecordTutorialMetrics("TutorialSecondMetagame_BattleTab", 405);
                        initializationTrigger = false;

                        mainMenuUI.ScrollToBattlePage();
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        // After the 1.6 s page scroll, frames the chest with its top bound
                        // extended 32 px and shows the open-with-gems label.
                        StartCoroutine(InvokeInSeconds(1.6f, delegate {
                            var chestRect = mainMenuUI.battleScreen.chests[0].GetComponent<RectTransform>();
                            var chestScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, chestRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(chestRect, Vector3.up * 0.3f, 0.75f, 9));
                            EnableDarkenedFrame(
                                chestScreenPosition.x - chestRect.rect.width * canvas.scaleFactor * chestRect.pivot.x,
                                chestScreenPosition.x + chestRect.rect.width * canvas.scaleFactor * (1f - chestRect.pivot.x),
                                chestScreenPosition.y - chestRect.rect.height * canvas.scaleFactor * chestRect.pivot.y,
                                chestScreenPosition.y + chestRect.rect.height * canvas.scaleFactor * (1f - chestRect.pivot.y) + 32f
                            );
                            SetLabel("OpenNowWithGems", new Vector2(0f, -100f));

                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 9: {
                    if (action == TutorialAction.FauxButtonPress || initializationTrigger) {
                        RecordTutorialMetrics("TutorialSecondMetagame_TapChest2", 406);
                        DisableLabel();

                        initializationTrigger = false;
                        mainMenuUI.battleScreen.StartOpenChest(0);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        DisableDarkenedFrame();

                        // After 0.1 s, when the popup can be measured, frames its open-now button.
                        StartCoroutine(InvokeInSeconds(0.1f, delegate {
                            var openNowRect = mainMenuUI.unlockChestPopup.openNowButton.GetComponent<RectTransform>();
                            var openNowScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, openNowRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(mainMenuUI.unlockChestPopup.openNowButton.transform, new Vector3(0.5f, 0.5f, 0f), 0.75f, 10));
                            EnableDarkenedFrame(
                                openNowScreenPosition.x - openNowRect.rect.width * canvas.scaleFactor * openNowRect.pivot.x,
                                openNowScreenPosition.x + openNowRect.rect.width * canvas.scaleFactor * (1f - openNowRect.pivot.x),
                                openNowScreenPosition.y - openNowRect.rect.height * canvas.scaleFactor * openNowRect.pivot.y,
                                openNowScreenPosition.y + openNowRect.rect.height * canvas.scaleFactor * (1f - openNowRect.pivot.y)
                            );

                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 10: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_SpendGems", 407);
                        DisableLabel();
                        // Spends gems to open the chest; step 11 waits for ChestOpened and then
                        // frames the whole screen.
                        mainMenuUI.unlockChestPopup.OpenWithGemsClick();

                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        completedTutorialActions++;
                    }

                    break;
                }
                case 11: {
                    if (action == TutorialAction.ChestOpened) {
                        EnableDarkenedFrame(0f, Screen.width, 0f, Screen.height);

                        completedTutorialActions++;
                    }

                    break;
                }
                case 12: {
                    // Pages the chest contents without advancing, like step 8 of the first menu
                    // tutorial. The close event or a resume moves on.
                    if (action == TutorialAction.FauxButtonPress) {
                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        EnableDarkenedFrame(0f, Screen.width, 0f, Screen.height);

                        mainMenuUI.chestPopupUI.OnNextClick();
                    } else if (action == TutorialAction.ChestUnlockUIClosed || initializationTrigger) {
                        RecordTutorialMetrics("TutorialSecondMetagame_ChestOpenUIClosed", 408);
                        
                        initializationTrigger = false;
                        var targetRect = mainMenuUI.pageButtons[0].selectionHighlight.rectTransform;
                        var targetScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, targetRect.position);

                        StartCoroutine(InvokeInSeconds(1f, () => {
                            SetLabel("NewTitan", new Vector2(0f, -100f));

                            StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.15f, 0.75f, 13));
                        }));

                        EnableDarkenedFrame(
                            targetScreenPosition.x - targetRect.rect.width * canvas.scaleFactor * targetRect.pivot.x,
                            targetScreenPosition.x + targetRect.rect.width * canvas.scaleFactor * (1f - targetRect.pivot.x),
                            targetScreenPosition.y - targetRect.rect.height * canvas.scaleFactor * targetRect.pivot.y,
                            targetScreenPosition.y + targetRect.rect.height * canvas.scaleFactor * (1f - targetRect.pivot.y) + 16f
                        );
                        
                        completedTutorialActions++;
                    }

                    break;
                }
                case 13: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_StoreTab2", 409);

                        DisableLabel();
                        // Opens the shop page; 1.6 s later it frames the parent of the third shop
                        // card.
                        mainMenuUI.ScrollToShopPage(false);
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        StartCoroutine(InvokeInSeconds(1.6f, delegate {
                            var shopRect = mainMenuUI.Shop.shopCards[2].transform.parent.GetComponent<RectTransform>();
                            var shopScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, shopRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(shopRect, Vector3.up, 0f, 14));
                            EnableDarkenedFrame(
                                shopScreenPosition.x - shopRect.rect.width * canvas.scaleFactor * shopRect.pivot.x,
                                shopScreenPosition.x + shopRect.rect.width * canvas.scaleFactor * (1f - shopRect.pivot.x),
                                shopScreenPosition.y - shopRect.rect.height * canvas.scaleFactor * shopRect.pivot.y,
                                shopScreenPosition.y + shopRect.rect.height * canvas.scaleFactor * (1f - shopRect.pivot.y)
                            );
                        }));

                        completedTutorialActions++;
                    }

                    break;
                }
                case 14: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_ClickTitan", 410);

                        // Opens the popup for shop card 2; 0.75 s later it frames the buy button.
                        mainMenuUI.Shop.PopupCard(2);
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        StartCoroutine(InvokeInSeconds(0.75f, delegate {
                            var buyRect = mainMenuUI.Shop.buyCardButton.GetComponent<RectTransform>();
                            var buyScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, buyRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(buyRect, Vector3.up * 0.1f, 0f, 15));
                            EnableDarkenedFrame(
                                buyScreenPosition.x - buyRect.rect.width * canvas.scaleFactor * buyRect.pivot.x,
                                buyScreenPosition.x + buyRect.rect.width * canvas.scaleFactor * (1f - buyRect.pivot.x),
                                buyScreenPosition.y - buyRect.rect.height * canvas.scaleFactor * buyRect.pivot.y,
                                buyScreenPosition.y + buyRect.rect.height * canvas.scaleFactor * (1f - buyRect.pivot.y)
                            );
                        }));

                        completedTutorialActions++;
                    }

                    break;
                }
                case 15: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_BuyTitan", 411);

                        // Buys the card with the click blocker on. After the popup move plus 1 s,
                        // it closes the popup and fires CardPurchased itself; by then the counter
                        // is already at 16, the step that waits for that event.
                        mainMenuUI.Shop.PurchaseSlot();
                        clickBlock.SetActive(true);
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        StartCoroutine(InvokeInSeconds(mainMenuUI.Shop.popUpCardNewMoveDuration + 1f, delegate {
                            mainMenuUI.Shop.ClosePopup();
                            clickBlock.SetActive(true);
                            TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialAction.CardPurchased);
                        }));

                        completedTutorialActions++;
                    }

                    break;
                }
                case 16: {
                    if (action == TutorialAction.CardPurchased) {
                        // Saves checkpoint 17 at once; the label, frame and counter advance follow
                        // 1 s later.
                        var targetRect = mainMenuUI.pageButtons[1].selectionHighlight.rectTransform;
                        var targetScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, targetRect.position);

                        StartCoroutine(InvokeInSeconds(1f, () => {
                            SetLabel("AddToHand", new Vector2(0f, 0f));

                            StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.1f, 1.25f, 17));
                            EnableDarkenedFrame(
                                targetScreenPosition.x - targetRect.rect.width * canvas.scaleFactor * targetRect.pivot.x,
                                targetScreenPosition.x + targetRect.rect.width * canvas.scaleFactor * (1f - targetRect.pivot.x),
                                targetScreenPosition.y - targetRect.rect.height * canvas.scaleFactor * targetRect.pivot.y,
                                targetScreenPosition.y + targetRect.rect.height * canvas.scaleFactor * (1f - targetRect.pivot.y) + 16f
                            );

                            completedTutorialActions++;
                        }));

                        new UpdateTutorialWebRequest().Send(Tutorial.TutorialSecondMetagame, 17);
                    }

                    break;
                }
                case 17: {
                    if (action == TutorialAction.FauxButtonPress || initializationTrigger) {
                        RecordTutorialMetrics("TutorialSecondMetagame_DeckBuilderTab", 412);

                        DisableLabel();
                        initializationTrigger = false;
                        mainMenuUI.ScrollToDeckBuildingPage();
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        StartCoroutine(InvokeInSeconds(1f, delegate {
                            mainMenuUI.deckBuilder.scrollRect.DOVerticalNormalizedPos(0.9f, 0.15f).OnComplete(()=> {
                                // Same deck flow as the Orc Thrasher steps, now for the Phantom
                                // library card.
                                var libraryCardRect = mainMenuUI.deckBuilder.spellTabUI.GetLibraryCard(CardId.Phantom).selection.rectTransform;
                                var libraryCardScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, libraryCardRect.position);

                                StartCoroutine(SpawnPointerIfNotProgressed(libraryCardRect, Vector3.up * 0.8f, 0.75f, 18));
                                EnableDarkenedFrame(
                                    libraryCardScreenPosition.x - libraryCardRect.rect.width * canvas.scaleFactor * libraryCardRect.pivot.x,
                                    libraryCardScreenPosition.x + libraryCardRect.rect.width * canvas.scaleFactor * (1f - libraryCardRect.pivot.x),
                                    libraryCardScreenPosition.y - libraryCardRect.rect.height * canvas.scaleFactor * libraryCardRect.pivot.y,
                                    libraryCardScreenPosition.y + libraryCardRect.rect.height * canvas.scaleFactor * (1f - libraryCardRect.pivot.y)
                                );
                            });
                        }));

                        completedTutorialActions++;
                    }

                    break;
                }
                case 18: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_SelectPhantom", 413);
                        mainMenuUI.deckBuilder.spellTabUI.GetLibraryCard(CardId.Phantom).OnCardPress();
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        StartCoroutine(InvokeInSeconds(mainMenuUI.deckBuilder.spellTabUI.selectAwakeTweenDuration, delegate {
                            var cardSelectionRect = mainMenuUI.deckBuilder.spellTabUI.cardSelectionGlow;
                            var cardSelectionScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, cardSelectionRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(mainMenuUI.deckBuilder.spellTabUI.cardSelectionUIUse, Vector3.up * 0.3f, 0.75f, 19));
                            EnableDarkenedFrame(
                                cardSelectionScreenPosition.x - cardSelectionRect.rect.width * canvas.scaleFactor * cardSelectionRect.pivot.x,
                                cardSelectionScreenPosition.x + cardSelectionRect.rect.width * canvas.scaleFactor * (1f - cardSelectionRect.pivot.x),
                                cardSelectionScreenPosition.y - cardSelectionRect.rect.height * canvas.scaleFactor * cardSelectionRect.pivot.y + 48f,
                                cardSelectionScreenPosition.y + cardSelectionRect.rect.height * canvas.scaleFactor * (1f - cardSelectionRect.pivot.y) + 16f
                            );
                                
                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 19: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_UsePhantom", 414);
                        mainMenuUI.deckBuilder.spellTabUI.OnUseButtonPress();
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        StartCoroutine(InvokeInSeconds(mainMenuUI.deckBuilder.spellTabUI.selectTweenDuration, delegate {
                            var deckCardRect = mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(CardId.None).selection.rectTransform;
                            var deckCardScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, deckCardRect.position);

                            StartCoroutine(SpawnPointerIfNotProgressed(deckCardRect, Vector3.up * 0.8f, 0f, 20));
                            phantomDeckBorder.gameObject.SetActive(true);
                            phantomDeckBorder.alpha = 0f;
                            phantomDeckBorder.DOFade(1f, 0.5f).Play();
                            EnableDarkenedFrame(
                                deckCardScreenPosition.x - deckCardRect.rect.width * canvas.scaleFactor * deckCardRect.pivot.x,
                                deckCardScreenPosition.x + deckCardRect.rect.width * canvas.scaleFactor * (1f - deckCardRect.pivot.x),
                                deckCardScreenPosition.y - deckCardRect.rect.height * canvas.scaleFactor * deckCardRect.pivot.y,
                                deckCardScreenPosition.y + deckCardRect.rect.height * canvas.scaleFactor * (1f - deckCardRect.pivot.y)
                            );
                                
                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 20: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_EquipPhantom", 415);
                        // Equips Phantom; step 21 then waits for CardSwapped.
                        mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(CardId.None).OnCardPress();
                        phantomDeckBorder.DOFade(0f, 0.5f).OnComplete(delegate { phantomDeckBorder.gameObject.SetActive(false); }).Play();

                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        completedTutorialActions++;
                    }

                    break;
                }
                case 21: {
                    if (action == TutorialAction.CardSwapped) {
                        var targetRect = mainMenuUI.pageButtons[2].selectionHighlight.rectTransform;
                        var targetScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, targetRect.position);

                        StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.15f, 0.75f, 22));

                        EnableDarkenedFrame(
                            targetScreenPosition.x - targetRect.rect.width * canvas.scaleFactor * targetRect.pivot.x,
                            targetScreenPosition.x + targetRect.rect.width * canvas.scaleFactor * (1f - targetRect.pivot.x),
                            targetScreenPosition.y - targetRect.rect.height * canvas.scaleFactor * targetRect.pivot.y,
                            targetScreenPosition.y + targetRect.rect.height * canvas.scaleFactor * (1f - targetRect.pivot.y) + 16f
                        );

                        // Saves checkpoint 22, matching the resume branch of the next step.
                        new UpdateTutorialWebRequest().Send(Tutorial.TutorialSecondMetagame, 22);
                        completedTutorialActions++;
                    }

                    break;
                }
                case 22: {
                    if (action == TutorialAction.FauxButtonPress || initializationTrigger) {
                        initializationTrigger = false;

                        mainMenuUI.ScrollToBattlePage();
                        DisableDarkenedFrame();

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        // Bounds of -1, 0, -1, 0 darken the whole screen and put the faux button
                        // off-screen, so no tap can advance. After 1.6 s the login UI is
                        // initialized with pmc, and step 23 waits for PlayerLogin.
                        EnableDarkenedFrame(-1f, 0f, -1f, 0f);

                        StartCoroutine(InvokeInSeconds(1.6f, delegate {
                            LoginUI.instance.Initialize(pmc);
                            completedTutorialActions++;
                        }));
                    }

                    break;
                }
                case 23: {
                    if (action == TutorialAction.PlayerLogin || initializationTrigger) {
                        RecordTutorialMetrics("TutorialSecondMetagame_BattleTab2", 416);
                        initializationTrigger = false;
                        DisableDarkenedFrame();
                        
                        // Hides the background dim as well as the frame before pointing at the
                        // battle button.
                        darkenBackground.gameObject.SetActive(false);

                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        SetLabel("BattleRealOpponent", new Vector2(0f, 150f));
                        var battleRect = mainMenuUI.battleScreen.battleButtonContainer;
                        var battleScreenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, battleRect.position);

                        StartCoroutine(SpawnPointerIfNotProgressed(battleRect, Vector3.up * 0.3f, 0f, 24));
                        EnableDarkenedFrame(
                            battleScreenPosition.x - battleRect.rect.width * canvas.scaleFactor * battleRect.pivot.x,
                            battleScreenPosition.x + battleRect.rect.width * canvas.scaleFactor * (1f - battleRect.pivot.x),
                            battleScreenPosition.y - battleRect.rect.height * canvas.scaleFactor * battleRect.pivot.y,
                            battleScreenPosition.y + battleRect.rect.height * canvas.scaleFactor * (1f - battleRect.pivot.y)
                        );

                        completedTutorialActions++;
                    }

                    break;
                }
                case 24: {
                    if (action == TutorialAction.FauxButtonPress) {
                        RecordTutorialMetrics("TutorialSecondMetagame_DoBattle", 417);
                        
                        DisableDarkenedFrame();
                        DisableLabel();
                        // Clears activeTutorial at once, so every later TriggerTutorialEvent is
                        // ignored. After 0.7 s it saves Tutorial.None, starts the battle and
                        // reports FTUE completion through TiltingPointSDK.
                        activeTutorial = Tutorial.None;
                        SetSkipTutorialActive(false);
                        if (pointer != null) {
                            Destroy(pointer.gameObject);
                        }

                        StartCoroutine(InvokeInSeconds(0.7f, () => {
                            clickBlock.gameObject.SetActive(false);
                            completedTutorialActions++;
                            new UpdateTutorialWebRequest().Send(Tutorial.None, 0);
                            mainMenuUI.battleScreen.StartBattle();

                            TiltingPointSDK.Instance.TrackFtueCompleted(null, true);
                        }));
                    }

                    break;
                }
            }
        }

        #endregion



        #region Coroutines

        /// <summary>
        /// Waits in scaled time, so it stalls while Time.timeScale is 0. The callback is skipped if
        /// the coroutine is stopped or this object is deactivated first.
        /// </summary>
        IEnumerator InvokeInSeconds (float delay, Action callback) {
            yield return new WaitForSeconds(delay);
            callback();
        }

        /// <summary>
        /// Real-time variant for callbacks that must fire while the game is frozen.
        /// </summary>
        IEnumerator InvokeInSecondsRealtime (float delay, Action callback) {
            yield return new WaitForSecondsRealtime(delay);
            callback();
        }

        /// <summary>
        /// Waits the scaled delay, then polls the condition once per frame. The int argument is
        /// always 0 and every predicate here ignores it. If the condition never becomes true, the
        /// callback never runs.
        /// </summary>
        IEnumerator InvokeInSecondsConditioinal (float delay, Action callback, Predicate<int> condition) {
            yield return new WaitForSeconds(delay);

            while (!condition(0)) { yield return null; }

            callback();
        }

        #endregion


        #region Metrics
    
        /// <summary>
        /// Sends the step name, step id and tutorialVersion to TiltingPointSDK's TrackFtueStep.
        /// </summary>
        void RecordTutorialMetrics(string step, int stepID) {
            TiltingPointSDK.Instance.TrackFtueStep(step, stepID, tutorialVersion, null, true);
        }

        #endregion

        #region Popup

        /// <summary>
        /// Shows the popup only when the ruleset allows skipping the tutorial.
        /// </summary>
        public void ShowLeaveConfirmation () {
            if (GameMaster.instance.MetaRuleset.ShowSkipTutorialButton) {
                popupDisabler.Show();
            }
        }

        public void HideLeaveConfirmation () {
            popupDisabler.Hide();
        }

        /// <summary>
        /// Hides the popup first, then leaves through ExitTutorial, which does nothing when no
        /// tutorial is active.
        /// </summary>
        public void OnLeaveConfirmPress () {
            HideLeaveConfirmation();
            ExitTutorial();
        }

        /// <summary>
        /// True while a match tutorial is before its match-complete step: first match steps 0–8,
        /// second match steps 0–2. For example, first match step 9 returns false.
        /// </summary>
        public bool InBattleHandholdingMode () {
            if (activeTutorial == Tutorial.TutorialFirstMatch && completedTutorialActions < 9) {
                return true;
            } else if (activeTutorial == Tutorial.TutorialSecondMatch && completedTutorialActions < 3) {
                return true;
            } else {
                return false;
            }
        }

        #endregion

    } // class TutorialUI
} // namespace Dalvodor.Siege.Game
