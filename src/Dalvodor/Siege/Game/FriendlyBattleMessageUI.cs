/*
 * Fills one recycled entry of a virtual list with a friendly battle challenge. The entry's message
 * text is parsed as JSON to get the challenger's points, text and tier. The fight button is hidden
 * on the player's own challenges and greyed while the clan hub is already waiting for a friendly
 * battle. UpdateTime can be called again later to refresh the relative timestamp.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Carries the raw message into SetupItemData; the list passes entries as the base type.
    /// </summary>
    public class FriendlyBattleEntryData : VirtualEntryData {
        public SiegeMessage Message;
    }

    public class FriendlyBattleMessageUI : VirtualListEntry {
        public Text nameText;
        public TextMeshProUGUI timeStampLabel;
        public TextMeshProUGUI rankText;
        public TextMeshProUGUI victoryPointsText;
        public Text challengeText;
        public Image tierIcon;
        public GameObject battleButton;
        public Image buttonImage;

        /// <summary>
        /// Stored so UpdateTime can recompute the elapsed time without the data object.
        /// </summary>
        DateTime timeSent;
        private FriendlyBattleEntryData friendlyBattleData;

        public override void SetupItemData(VirtualEntryData data) {
            base.SetupItemData(data);
            // The cast yields null for any other entry type, so only FriendlyBattleEntryData
            // should reach this method.
            friendlyBattleData = data as FriendlyBattleEntryData;

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            // With empty message text, the name, rank, points, challenge and tier widgets are not
            // written and keep what a recycled entry showed before.
            if (!string.IsNullOrEmpty(friendlyBattleData.Message.MessageText)) {
                FriendlyBattleMessagePayload message = JsonConvert.DeserializeObject<FriendlyBattleMessagePayload>(friendlyBattleData.Message.MessageText);

                nameText.text = friendlyBattleData.Message.PlayerName;
                // The numeric rank picks the localization key, e.g. rank 2 looks up "ClanRank2".
                rankText.text = ScriptLocalization.Get(string.Format("ClanRank{0}", (int)friendlyBattleData.Message.InitiatingPlayerRank));
                victoryPointsText.text = message.InitiatorVictoryPoints.ToString("N0");
                challengeText.text = message.ChallengeText;

                // Keeps out-of-range tiers on a valid sprite: with 5 icons, tier 7 gives index 4
                // and tier -1 gives index 0.
                int tierIndex = Mathf.Clamp(message.InitiatorTier, 0, SpriteManager.instance.tierIcons.Count - 1);
                tierIcon.sprite = SpriteManager.instance.tierIcons[tierIndex];
            }

            // Players cannot accept a challenge they sent themselves.
            battleButton.SetActive(friendlyBattleData.Message.InitiatingPlayer != pmc.player.PublicProfileID);
            timeSent = friendlyBattleData.Message.Date;

            UpdateTime();

            //update val for button based on waiting for battle status
            buttonImage.material = pmc.mainMenu.clanScreen.clanHub.waitingForFriendlyBattle ? SpriteManager.instance.grayscaleMat : null;
        }

        public void OnBattlePress() {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // Joining is refused while the hub is already waiting for a friendly battle, matching
            // the greyed button.
            if (pmc.mainMenu.clanScreen.clanHub.waitingForFriendlyBattle) {
                pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"), Color.white);
                return;
            }

            pmc.JoinExistingFriendlyBattle(friendlyBattleData.Message);
        }

        public void OnInfoPress() {

        }
        
        public void UpdateTime() {
            // Allows calls during teardown or before the label is assigned.
            if (GameMaster.instance == null || timeStampLabel == null) { return; }

            TimeSpan timeSince = GameMaster.instance.ClientTimeUTC() - timeSent;
            // The last flag is true once at least one hour has passed, e.g. 90 minutes gives true
            // and 59 minutes gives false.
            timeStampLabel.text = UIStringUtils.TimeStringForSeconds(timeSince, true, (timeSince.TotalDays >= 1 || timeSince.TotalHours >= 1));
        }

        public void SetButtonGreyscale(bool isGreyscale) {
            buttonImage.material = isGreyscale ? SpriteManager.instance.grayscaleMat : null;
        }
    }
}
