/*
 * Shows a shared battle replay as a clan feed row, from which the viewer can watch it or open its
 * details. Setup reads the replay id from the message and stores the send time for the relative
 * timestamp. It also deserializes the JSON in MessageText into a display payload holding names,
 * clan names and clan emblem indices. While the clan hub is waiting for a friendly battle, the
 * watch button is grayscale and refuses to start. Otherwise watching marks the replay as viewed
 * and starts playback. The info button fetches the battle header for the hub's replay popup.
 */
using System;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ReplayMessageEntryData : VirtualEntryData
    {
        public SiegeMessage Message;
    }

    public class ClanReplayMessageUI : VirtualListEntry
    {
        public Text shareMessageText;

        public Text p1NameText;
        public Text p1ClanText;

        public Text p2NameText;
        public Text p2ClanText;

        // Background, border, icon combination for Player 1 and Player 2
        public Image p1ClanBackground;
        public Image p1ClanBorder;
        public Image p1ClanIcon;

        public Image p2ClanBackground;
        public Image p2ClanBorder;
        public Image p2ClanIcon;

        public Image buttonImage;

        public TextMeshProUGUI timeStampLabel;

        private DateTime timeSent;
        private string matchGUID;

        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);

            ReplayMessageEntryData entryData = data as ReplayMessageEntryData;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            matchGUID = entryData.Message.ReplayID;
            // Empty MessageText skips the payload, leaving names and emblems untouched. The
            // timestamp and button state still update.
            if (!string.IsNullOrEmpty(entryData.Message.MessageText))
            {
                ReplayDisplayPayload payload = JsonConvert.DeserializeObject<ReplayDisplayPayload>(entryData.Message.MessageText);
                shareMessageText.text = payload.ShareMessage;
                p1NameText.text = payload.P1DisplayName;

                // A missing clan name shows the localized NoClan text.
                p1ClanText.text = string.IsNullOrEmpty(payload.P1ClanName) ? ScriptLocalization.Get("NoClan") : payload.P1ClanName;

                p2NameText.text = payload.P2DisplayName;

                p2ClanText.text = string.IsNullOrEmpty(payload.P2ClanName) ? ScriptLocalization.Get("NoClan") : payload.P2ClanName;

                // Payload emblem values are indices into the SpriteManager background, border and
                // icon lists.
                p1ClanBackground.sprite = SpriteManager.instance.clanBackgrounds[payload.P1ClanBackground];
                p1ClanBorder.sprite = SpriteManager.instance.clanBorders[payload.P1ClanBorder];
                p1ClanIcon.sprite = SpriteManager.instance.clanIcons[payload.P1ClanIcon];

                p2ClanBackground.sprite = SpriteManager.instance.clanBackgrounds[payload.P2ClanBackground];
                p2ClanBorder.sprite = SpriteManager.instance.clanBorders[payload.P2ClanBorder];
                p2ClanIcon.sprite = SpriteManager.instance.clanIcons[payload.P2ClanIcon];
                
            }

            timeSent = entryData.Message.Date;
            UpdateTime();

            // The grayscale state is taken at setup; SetButtonGreyscale changes it afterwards.
            buttonImage.material = pmc.mainMenu.clanScreen.clanHub.waitingForFriendlyBattle ? SpriteManager.instance.grayscaleMat : null;
        }

        public void OnWatchPress()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (pmc.mainMenu.clanScreen.clanHub.waitingForFriendlyBattle)
            {
                pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"), Color.white);
                return;
            }

            // Only the first watch records a time, and the viewed set is saved right after adding
            // it.
            if (!ReplayUI.viewedBattles.ContainsKey(matchGUID))
            {
                ReplayUI.viewedBattles.Add(matchGUID, GameMaster.instance.ClientTimeUTC());
                ReplayUI.SaveViewedBattles();
            }

            GameMaster.instance.PlayReplay(matchGUID, 0);
        }

        public void OnInfoPress()
        {
            // The replay popup's Show is passed as the request's callback, receiving the fetched
            // header.
            new GetBattleHeaderWebRequest().Send(matchGUID, GameMaster.instance.pmc.mainMenu.clanScreen.clanHub.replayPopup.Show);
        }

        public void UpdateTime()
        {
            if (GameMaster.instance == null 
                || timeStampLabel == null)
            {
                return;
            }

            TimeSpan difference = GameMaster.instance.ClientTimeUTC() - timeSent;

            bool showSeconds = difference.TotalDays >= 1 || difference.TotalHours >= 1;
            timeStampLabel.text = UIStringUtils.TimeStringForSeconds(difference, true, showSeconds);
        }

        public void SetButtonGreyscale(bool isGreyscale)
        {
            buttonImage.material = isGreyscale ? SpriteManager.instance.grayscaleMat : null;
        }
    }
}
