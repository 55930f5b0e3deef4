/*
 * Builds and switches the challenge screen from the challenge list held by GameMaster. Awake
 * creates the progress page and info popup under the foreground container, and Start sizes that
 * container. RefreshUI rebuilds the standard and special-event lists, then shows one of three
 * pages. The locked page wins when the player's level is below the payload's minimum. The progress
 * page is shown when the player's current challenge id matches a listed rule, and the selection
 * page otherwise. checkForCompletedChallenge is set from outside and consumed once by RefreshUI.
 */
using System.Collections.Generic;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ChallengesUI : MonoBehaviour {
        /// <summary>
        /// Assigned in Awake, so it refers to whichever ChallengesUI woke last.
        /// </summary>
        public static ChallengesUI instance;

        [Header("Base Refs")]
        public Canvas canvas;
        public ChallengeProgressUI challengeProgressPagePrefab;
        public ChallengeInfoPopup challengeInfoPopupPrefab;
        public RectTransform foregroundContainer;

        [Header("Selection Page")]
        public GameObject challengeSelectionPage;
        public ChallengeEntryUI challengeEntryPrefab;
        public ScrollRect challengeScroll;
        public RectTransform challengeScrollContent;
        public RectTransform specialEventScrollContent;

        [Header("Locked Page")]
        public GameObject challengeLockedPage;
        public TMPro.TextMeshProUGUI lockedLabel;

        /// <summary>
        /// Used in Start: the footer's height is taken as the canvas width divided by this ratio.
        /// </summary>
        public float footerButtonsAspectRatio = 6.07f;
        
        public ChallengeProgressUI challengeProgressUI { get; private set; }
        public ChallengeInfoPopup infoPopup { get; private set; }
        /// <summary>
        /// Read once by RefreshUI as the reward-animation flag for the progress page, then cleared
        /// at the end of that call.
        /// </summary>
        public bool checkForCompletedChallenge {get;set;}
        
        private void Awake() {
            instance = this;
            // Created here, not in Start, so the progress page and popup exist before RefreshUI or
            // the Show methods call Hide, Show or read popupHandler on them.
            challengeProgressUI = Instantiate(challengeProgressPagePrefab, foregroundContainer);
            infoPopup = Instantiate(challengeInfoPopupPrefab, foregroundContainer);
        }

        private void Start() {
            Canvas canv = GetComponentInParent<Canvas>();
            RectTransform canvasRect = canv.gameObject.GetComponent<RectTransform>();
            // The container's height becomes the canvas height minus the footer height. For
            // example, a 1080x1920 parent canvas gives 1920 - 1080 / 6.07 ≈ 1742.1, and the
            // container's width is left unchanged.
            foregroundContainer.sizeDelta = new Vector2(foregroundContainer.sizeDelta.x, canvasRect.sizeDelta.y - canvasRect.sizeDelta.x / footerButtonsAspectRatio);
        }
        
        public void Initialize() {
            // Returns without building anything until the coordinator and player exist, because
            // RefreshUI reads both without checks.
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null) { return; }
            RefreshUI(GameMaster.instance.CurrentChallenges.Challenges);
        }
        
        public void ShowChallengeLockedScreen() {
            challengeLockedPage.SetActive(true);
            challengeSelectionPage.SetActive(false);
            challengeProgressUI.Hide();
        }

        public void ShowChallengeSelectionScreen() {
            challengeLockedPage.SetActive(false);
            challengeSelectionPage.SetActive(true);
            challengeProgressUI.Hide();
        }

        public void ShowChallengeProgress(bool showRewardAnimation = false) {
            // If the player's challenge id has no matching rule in the current payload, the page
            // is left as it is.
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null) { return; }
            string currentChallengeId = GameMaster.instance.pmc.player.ChallengeState.id;
            ChallengeRule currentChallenge = GameMaster.instance.CurrentChallenges.FindChallenge(currentChallengeId);
            
            if (currentChallenge != null) {
                challengeSelectionPage.SetActive(false);
                challengeProgressUI.Show(currentChallenge, showRewardAnimation);
            }
        }

        public void RefreshUI(List<ChallengeRule> challenges) {
            Player player = GameMaster.instance.pmc.player;
            CurrentChallengesPayload challengesPayload = GameMaster.instance.CurrentChallenges;
            string playerChallengeId = GameMaster.instance.pmc.player.ChallengeState.id;
            ChallengeRule playerChallenge = GameMaster.instance.CurrentChallenges.FindChallenge(playerChallengeId);
            
            // The label shows minPlayerLevel + 1; a payload minimum of 5 displays 6.
            lockedLabel.text = string.Format(ScriptLocalization.Get("UnlockChallenges"), challengesPayload.minPlayerLevel+1);
            
            // erase children
            foreach (Transform child in challengeScrollContent) {
                Destroy(child.gameObject);
            }
            
            // erase children
            foreach (Transform child in specialEventScrollContent) {
                Destroy(child.gameObject);
            }
            
            // create new children
            foreach (ChallengeRule challengeRule in challenges) {
                // A rule is dropped once client UTC time is past its EndDate.
                bool hasChallengeExpired = GameMaster.instance.ClientTimeUTC() > challengeRule.EndDate;
                // A rule that has not started is dropped only when it has no upcoming countdown,
                // so flagged future challenges are still listed.
                bool hasChallengeNotStarted = GameMaster.instance.ClientTimeUTC() < challengeRule.StartDate && !challengeRule.DisplayUpcomingCountdown;
                
                if (!hasChallengeExpired && !hasChallengeNotStarted) //Do not show the Challenges which finish already or not started.
                {  
                    // Standard rules go into the main scroll list and all other rules into the
                    // special-event list.
                    ChallengeEntryUI chalEntryUI = Instantiate(challengeEntryPrefab, (challengeRule.isStandard ? challengeScrollContent : specialEventScrollContent));
                    chalEntryUI.Initialize(challengeRule);
                    // no longer gray out test challenges until you play an official challenge
                    if (playerChallenge != null && challengeRule.Id != playerChallengeId) {    
                        chalEntryUI.SetDisabled(true);
                    } 
                }
            }

            //Do not show special event section if it is empty.
            specialEventScrollContent.parent.gameObject.SetActive(!(specialEventScrollContent.childCount == 0));
            
            // The order matters: the level lock is checked first, so a locked player never sees
            // the selection or progress page.
            if (challengesPayload.minPlayerLevel > player.PlayerProgress.Level) {
                ShowChallengeLockedScreen();
            }
            else if (playerChallenge == null) {
                ShowChallengeSelectionScreen();
            }
            else {
                ShowChallengeProgress(checkForCompletedChallenge);
            }

            // An open info popup is shown again with its own rule so its contents follow the
            // refreshed data.
            if (infoPopup.popupHandler.IsDisplayed) {
                infoPopup.Show(infoPopup.challengeRule);
            }
            
            // Cleared after use so the reward animation plays only on the refresh that follows
            // setting the flag.
            checkForCompletedChallenge = false;
        }
    }
}
