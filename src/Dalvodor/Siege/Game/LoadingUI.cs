/*
 * Drives the full-screen loading and matchmaking overlay, the disablerObject canvas, which stays
 * up while assets load or a battle connection is set up. Callers report progress through
 * ShowInitialLoad and ShowLoadPercent, or by adding AsyncOperations to asyncLoads; Update folds
 * these into the fill bar and percent text. Update also watches the battle relay connector's state
 * and, on each change, updates the status text and buttons. DisplayMyLoadingScreen and
 * DisplayOpponent fill the two player panels. StartGateClosingAnimation runs the gate tween, whose
 * end hides the overlay and sets loadingDelayFinished.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;
using DG.Tweening;

namespace Dalvodor.Siege.Game {
    public class LoadingUI : MonoBehaviour {
        /// <summary>
        /// Set by the most recent Awake, so the last instance to wake wins.
        /// </summary>
        public static LoadingUI instance;
        public Canvas disablerObject;
        public GameObject reconnectingMsg;

        public RawImage[] loadingEnergy;
        public float scrollspeed;
        public float scrollspeed2;
        public AnimationCurve animateCurve;

        /// <summary>
        /// Operations whose progress feeds the bar. Null and finished entries are skipped, and the
        /// list is emptied once none is still running.
        /// </summary>
        public List<AsyncOperation> asyncLoads { get; set; }
        /// <summary>
        /// Set true only when the gate animation ends; nothing here sets it back to false.
        /// </summary>
        public bool loadingDelayFinished { get; set; }
        float loadEndTime;

        public TextMeshProUGUI vsText;

        public TextMeshProUGUI loadingText;
        public Image loadingFill;

        public GameObject[] opponentInfoObjects;
        public Image opponentKingdom;
        public Image opponentClanBackground;
        public Image opponentClanBorder;
        public Image opponentClanIcon;
        public Image opponentTierIcon;
        public Text opponentName;
        public Text opponentClan;
        public TextMeshProUGUI opponentVPText;
        public TextMeshProUGUI opponentLevelText;

        public GameObject myGameObject;
        public Image myKingdom;
        public Image myClanBackground;
        public Image myClanBorder;
        public Image myClanIcon;
        public Image myTierIcon;
        public Text myName;
        public Text myClan;
        public TextMeshProUGUI myVPText;
        public TextMeshProUGUI myLevelText;

        public GameObject cancelMatchButton;
        public GameObject battleABotButton;

        public TextMeshProUGUI connectionStatusValueText;

        public RectTransform gates;
        public RectTransform leftGate;
        public RectTransform rightGate;
        public ParticleSystem[] dustEffects;
        public string gatesSfx;
        bool gatesAnimating;

        /// <summary>
        /// Starts as -1 so that the first Update that finds a coordinator runs the state switch,
        /// unless the connector reports that same raw value.
        /// </summary>
        BattleRelayConnector.ConnectionState lastConnectionState = (BattleRelayConnector.ConnectionState) (-1);

        /// <summary>
        /// Cached "0%" to "100%" strings indexed by the rounded percent, so per-frame text updates
        /// build no new strings.
        /// </summary>
        string[] percentStrings;
        /// <summary>
        /// Last value given to ShowLoadPercent; Update adds async progress on top of this baseline.
        /// </summary>
        float lastPercent;
        float percent;
        int loads;
        float totalProgress;
        Rect currentUV;
        float yVal;
        Vector3 currentScale;
        /// <summary>
        /// Latched back request. Escape or outside code sets it, and it is cleared only when it
        /// triggers a cancel.
        /// </summary>
        public bool backbuttonhit = false;

        void Awake() {
            instance = this;
            
            // precalculate percent strings
            percentStrings = new string[101];
            for(int i = 0; i <= 100; i++) {
                percentStrings[i] = i + "%";
            }
            
            asyncLoads = new List<AsyncOperation>();
            battleABotButton.SetActive(false);
            reconnectingMsg.SetActive(false);
            connectionStatusValueText.text = I2.Loc.ScriptLocalization.Get("Loading");
        }

        /// <summary>
        /// Besides showing the percent, this hides the opponent panel and resets the status text to
        /// Loading.
        /// </summary>
        public void ShowInitialLoad(float loadPercent) {
            HideOpponentInfo();
            ShowLoadPercent(loadPercent);
            connectionStatusValueText.text = I2.Loc.ScriptLocalization.Get("Loading");
        }

        /// <summary>
        /// loadPercent must round to 0..100 after multiplying by 100, since it indexes the
        /// 101-entry table. For example, 0.456 gives 46 and "46%".
        /// </summary>
        public void ShowLoadPercent(float loadPercent) {
            disablerObject.enabled = true;
            // Sets the fill directly, so unlike Update this can move the bar backwards.
            loadingFill.fillAmount = loadPercent;
            loadingText.enabled = true;
            vsText.enabled = false;

            loadingText.text = percentStrings[Mathf.RoundToInt(loadPercent * 100)];
            lastPercent = loadPercent;
            // The skip-tutorial control is hidden while loading and shown again by
            // EndGameGatesClosing or CloseUI.
            if(TutorialUI.instance != null) TutorialUI.instance.SetSkipTutorialActive(false);
        }

        public void DoneInitialLoad() {

        }

        /// <summary>
        /// Does nothing unless the current coordinator is a BattleRelayGameCoordinator. The fade to
        /// black follows only a successful cancel, while both buttons are hidden whatever the
        /// result.
        /// </summary>
        public void CancelMatchmaking() {
            BattleRelayGameCoordinator bgc = GameCoordinator.instance as BattleRelayGameCoordinator;
            if(bgc != null) {
                if(bgc.CancelMatchmaking()) {
                    if(BattleTransitionUI.instance != null) BattleTransitionUI.instance.FadeToBlack();
                }
                battleABotButton.SetActive(false);
                cancelMatchButton.SetActive(false);
            }
        }

        void Update() {
            // Mirrors the rejoin flag every frame, so the reconnecting message shows exactly while
            // a rejoin is in progress.
            if (GameMaster.instance != null && GameMaster.instance.pmc != null)
            {
                reconnectingMsg.SetActive(GameMaster.instance.pmc.isReJoiningBattle);
            }

            BattleRelayGameCoordinator bgc = GameCoordinator.instance as BattleRelayGameCoordinator;
            // The switch runs only when the state changes, so its SetActive and text calls happen
            // once per transition. The bot button is hidden on every transition.
            if(bgc != null && lastConnectionState != bgc.battleRelayConnector.state) {
                battleABotButton.SetActive(false);
                switch(bgc.battleRelayConnector.state) {
                    case BattleRelayConnector.ConnectionState.Connecting:
                        // The cancel button appears only while the coordinator reports the join as
                        // cancelable.
                        cancelMatchButton.SetActive(BattleRelayGameCoordinator.BattleJoinIsCancelable());
                        disablerObject.enabled = true;
                        HideOpponentInfo();
                        connectionStatusValueText.text = I2.Loc.ScriptLocalization.Get("Connecting");
                        break;
                    case BattleRelayConnector.ConnectionState.WaitingForOpponent:
                        cancelMatchButton.SetActive(BattleRelayGameCoordinator.BattleJoinIsCancelable());
                        connectionStatusValueText.text = I2.Loc.ScriptLocalization.Get("Waiting for Opponent");
                        // While waiting, the percent label is replaced by the VS label and the bar
                        // is shown full.
                        loadingText.enabled = false;
                        vsText.enabled = true;
                        loadingFill.fillAmount = 1f;
                        StartCoroutine(DelayedShowBattleBotButton());
                        break;
                    case BattleRelayConnector.ConnectionState.Setup:
                        cancelMatchButton.SetActive(false);
                        connectionStatusValueText.text = I2.Loc.ScriptLocalization.Get("Setting Up");
                        break;
                    case BattleRelayConnector.ConnectionState.ReadyForBattle:
                        connectionStatusValueText.text = I2.Loc.ScriptLocalization.Get("Opponent Getting Ready");
                        break;
                    case BattleRelayConnector.ConnectionState.Battling:
                        // Once the battle runs or ends, the overlay is hidden and the rejoin flag
                        // is cleared. The next frame then also hides the reconnecting message.
                        disablerObject.enabled = false;
                        GameMaster.instance.pmc.isReJoiningBattle = false;
                        break;
                    case BattleRelayConnector.ConnectionState.BattleComplete:
                        disablerObject.enabled = false;
                        GameMaster.instance.pmc.isReJoiningBattle = false;
                        break;
                }
                // Recorded after the switch so the next frame compares against this state.
                lastConnectionState = bgc.battleRelayConnector.state;
            }
            if (disablerObject.enabled)
            {
                // A press stays latched. If the cancel button is not active yet, the request waits
                // and fires on the first later frame where the overlay is up and the button is
                // active.
                if (Input.GetKeyDown(KeyCode.Escape) || backbuttonhit)
                {
                    backbuttonhit = true;

                    if (cancelMatchButton.activeInHierarchy == true && backbuttonhit == true)
                    {
                        backbuttonhit = false;
                        CancelMatchmaking();
                    }
                }
            }


            if(bgc != null) {
                // In these coordinator states the overlay is recomputed every frame, overriding
                // the switch above. It stays up until the coordinator can display the battle, and
                // for as long as the gates animate.
                if(bgc.state == BattleRelayGameCoordinator.CoordinatorState.ReadyForBattle || bgc.state == BattleRelayGameCoordinator.CoordinatorState.Battling) {
                    disablerObject.enabled = !bgc.ReadyToDisplayBattle || gatesAnimating;
                }
            }

            // Progress and the energy animation run only while the overlay is shown.
            if(!disablerObject.enabled) return;


            loads = 0;
            totalProgress = 0f;
            for(int i = 0; i < asyncLoads.Count; i++) {
                if(asyncLoads[i] == null) continue;
                if(asyncLoads[i].isDone) continue;
                loads++;
                totalProgress += asyncLoads[i].progress;
            }

            // Once every entry is null or done, the list is emptied so later loads start from an
            // empty list.
            if(asyncLoads.Count > 0 && loads == 0) asyncLoads.Clear();

            if(loads > 0) {
                // Running progress is divided by 4 and added to the baseline, capped at 0.99 so
                // this path never shows 100%. For example, lastPercent 0.2 with two loads at 0.5
                // and 0.3 gives 0.8 / 4 = 0.2, so 0.4 and "40%".
                percent = totalProgress / 4f;
                percent = Mathf.Min(lastPercent + percent, 0.99f);
                // Max keeps the bar from shrinking when a load finishes and leaves the sum, though
                // the text can drop.
                loadingFill.fillAmount = Mathf.Max(loadingFill.fillAmount, percent);
                loadingText.text = percentStrings[Mathf.RoundToInt(percent * 100)];
            }

            for(int i = 0; i < loadingEnergy.Length; i++) {
                currentUV = loadingEnergy[i].uvRect;
                // Each strip samples the curve 1.5 s further along in time, so the strips' heights
                // pulse out of phase.
                yVal = animateCurve.Evaluate(Time.time + (i * 1.5f));
                currentScale = loadingEnergy[i].transform.localScale;

                loadingEnergy[i].transform.localScale = new Vector3(currentScale.x, yVal, currentScale.z);

                // Even and odd strips scroll at different speeds.
                if(i % 2 == 0) {
                    currentUV.x -= (Time.deltaTime * scrollspeed);
                }
                else {
                    currentUV.x -= (Time.deltaTime * scrollspeed2);
                }
               // C# % keeps the sign, so x stays within (-1, 1) as it decreases rather than
               // growing without bound.
               currentUV.x = currentUV.x % 1;

                loadingEnergy[i].uvRect = currentUV;
            }
        }

        public void StartGateClosingAnimation() {
            StartCoroutine(GameGatesClosing());
        }

        /// <summary>
        /// Each gate is pushed off screen by its own width, then tweened back by the same relative
        /// amount over 1.5 s, so both end where they started. The container shakes at the start.
        /// gatesAnimating keeps the overlay up in Update until EndGameGatesClosing runs.
        /// </summary>
        IEnumerator GameGatesClosing() {
            gatesAnimating = true;

            // start gates offscreen
            leftGate.anchoredPosition += Vector2.left * leftGate.rect.width;
            rightGate.anchoredPosition += Vector2.right * rightGate.rect.width;
            gates.gameObject.SetActive(true);

            AudioManager.instance.PlayUISound(gatesSfx);

            gates.DOShakeAnchorPos(0.3f, 12f, 25, 90f);

            leftGate.DOAnchorPos(new Vector3(leftGate.rect.width, 0f, 0f), 1.5f).SetEase(Ease.InQuad).SetRelative();
            rightGate.DOAnchorPos(new Vector3(-rightGate.rect.width, 0f, 0f), 1.5f).SetEase(Ease.InQuad).SetRelative();

            // This wait matches the tween length, so the end step runs as the gates arrive.
            yield return new WaitForSeconds(1.5f);

            EndGameGatesClosing();
        }

        /// <summary>
        /// Resets the container's anchored position to zero, which undoes any shake offset, then
        /// hides the gates and the overlay and marks the loading delay finished.
        /// </summary>
        public void EndGameGatesClosing() {
            gates.anchoredPosition = Vector2.zero;
            gates.gameObject.SetActive(false);
            gatesAnimating = false;

            // hide ui when animation is over
            disablerObject.enabled = false;

            HideOpponentInfo();
            loadingDelayFinished = true;
            if(TutorialUI.instance != null) TutorialUI.instance.SetSkipTutorialActive(true);
        }

        /// <summary>
        /// Fills the local panel from the live player model rather than from a profile. Without a
        /// clan, it uses the localized No Clan text and index 0 of each clan sprite table.
        /// </summary>
        public void DisplayMyLoadingScreen() {
            myName.text = GameMaster.instance.pmc.player.GetDisplayName();
            Clan playerClan = GameMaster.instance.pmc.playerClan;
            myVPText.text = GameMaster.instance.pmc.player.PlayerProgress.VictoryPoints.ToString();
            myLevelText.text = GameMaster.instance.pmc.player.DisplayLevel().ToString();
            if(playerClan != null) {
                myClan.text = GameMaster.instance.pmc.player.ClanName;
                myClanIcon.sprite = SpriteManager.instance.clanIcons[GameMaster.instance.pmc.playerClan.Icon];
                myClanBorder.sprite = SpriteManager.instance.clanBorders[GameMaster.instance.pmc.playerClan.Border];
                myClanBackground.sprite = SpriteManager.instance.clanBackgrounds[GameMaster.instance.pmc.playerClan.Background];
            }
            else {
                myClan.text = I2.Loc.ScriptLocalization.Get("No Clan");
                myClanIcon.sprite = SpriteManager.instance.clanIcons[0];
                myClanBorder.sprite = SpriteManager.instance.clanBorders[0];
                myClanBackground.sprite = SpriteManager.instance.clanBackgrounds[0];
            }
            // The kingdom enum value, cast to int, indexes the banner table.
            myKingdom.sprite = SpriteManager.instance.kingdomBanners[(int)GameMaster.instance.pmc.player.CurrentKingdom];
            // Tier is clamped into the icon table. With 5 icons, tier 7 gives index 4 and a
            // negative tier gives 0.
            int tierIndex = Mathf.Clamp(GameMaster.instance.pmc.player.PlayerProgress.Tier, 0, SpriteManager.instance.tierIcons.Count - 1);
            myTierIcon.sprite = SpriteManager.instance.tierIcons[tierIndex];

            // The opponent panel stays hidden until DisplayOpponent shows it.
            HideOpponentInfo();
        }

        /// <summary>
        /// playerIndex must be 0 or 1, because the opponent is taken as 1 - playerIndex; for
        /// example, 1 picks profile 0. In offline mode the name, clan, level and clan sprite fields
        /// are left untouched, and only kingdom and tier are set.
        /// </summary>
        public void DisplayOpponent(PlayerProfile[] playerProfiles, int playerIndex) {
            if(BattleTransitionUI.instance != null) BattleTransitionUI.instance.HideUI();

            PlayerProfile playerProfile = playerProfiles[playerIndex];
            PlayerProfile opponentProfile = playerProfiles[1 - playerIndex];

            if(!GameMaster.instance.offlineMode) {
                myName.text = playerProfile.GetDisplayName();
                myClan.text = string.IsNullOrEmpty(playerProfile.ClanID)
                ? I2.Loc.ScriptLocalization.Get("No Clan")
                : playerProfile.ClanName;
                myVPText.text = playerProfile.VictoryPoints.ToString();
                myLevelText.text = playerProfile.DisplayLevel().ToString();
                myClanIcon.sprite = SpriteManager.instance.clanIcons[playerProfile.ClanIcon];
                myClanBorder.sprite = SpriteManager.instance.clanBorders[playerProfile.ClanBorder];
                myClanBackground.sprite = SpriteManager.instance.clanBackgrounds[playerProfile.ClanBackground];
            }
            myKingdom.sprite = SpriteManager.instance.kingdomBanners[playerProfile.CurrentKingdom];
            // The local tier comes from the player model, not from playerProfile, whereas the
            // opponent's tier comes from its profile.
            int tierIndexMe = Mathf.Clamp(GameMaster.instance.pmc.player.PlayerProgress.Tier, 0, SpriteManager.instance.tierIcons.Count - 1);
            myTierIcon.sprite = SpriteManager.instance.tierIcons[tierIndexMe];

            ShowOpponentInfo();
            if(!GameMaster.instance.offlineMode) {
                opponentName.text = opponentProfile.GetDisplayName();
                opponentClan.text = string.IsNullOrEmpty(opponentProfile.ClanID)
                ? I2.Loc.ScriptLocalization.Get("No Clan")
                : opponentProfile.ClanName;
                opponentVPText.text = opponentProfile.VictoryPoints.ToString();
                opponentLevelText.text = opponentProfile.DisplayLevel().ToString();
                opponentClanIcon.sprite = SpriteManager.instance.clanIcons[opponentProfile.ClanIcon];
                opponentClanBorder.sprite = SpriteManager.instance.clanBorders[opponentProfile.ClanBorder];
                opponentClanBackground.sprite = SpriteManager.instance.clanBackgrounds[opponentProfile.ClanBackground];
            }
            opponentKingdom.sprite = SpriteManager.instance.kingdomBanners[opponentProfile.CurrentKingdom];
            int tierIndex = Mathf.Clamp(opponentProfile.Tier, 0, SpriteManager.instance.tierIcons.Count - 1);
            opponentTierIcon.sprite = SpriteManager.instance.tierIcons[tierIndex];
        }

        void ShowOpponentInfo() {
            for(int i = 0; i < opponentInfoObjects.Length; i++) opponentInfoObjects[i].SetActive(true);
        }

        void HideOpponentInfo() {
            for(int i = 0; i < opponentInfoObjects.Length; i++) opponentInfoObjects[i].SetActive(false);
        }

        IEnumerator DelayedShowBattleBotButton() {
            yield return new WaitForSeconds(0.5f);
        }

        public void BattleABotButtonClick() {
        }

        /// <summary>
        /// Hides the overlay at once, without the gate animation, and leaves loadingDelayFinished
        /// unchanged.
        /// </summary>
        public void CloseUI() {
            disablerObject.enabled = false;
            if(BattleTransitionUI.instance != null) BattleTransitionUI.instance.FadeOut();
            if(TutorialUI.instance != null) TutorialUI.instance.SetSkipTutorialActive(true);
       }
    }
}
