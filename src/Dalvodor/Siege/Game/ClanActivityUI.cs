/*
 * Renders two kinds of clan-feed rows for a virtual list. Each entry casts its data to the
 * matching entry-data type and fills its widgets from the SiegeMessage inside it.
 * Membership-change rows pick a background color and a localized sentence from the message's text
 * key. Chat rows show the sender's name, rank, message body and a relative timestamp. The
 * timestamp compares the message Date with GameMaster's client UTC clock, and UpdateTime can
 * recompute it later from the stored send time.
 */
using System;
using TMPro;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Carries the message for one membership-change row; ClanJoinLeaveMessageUI casts its data to
    /// this type.
    /// </summary>
    public class ClanActivityEntryData : VirtualEntryData
    {
        public SiegeMessage Message;
    }

    public class ClanJoinLeaveMessageUI : VirtualListEntry
    {
        public RectTransform tweenTransform;

        public Color leavingColor;
        public Color kickedColor;
        public Color promotedColor;
        public Color demotedColor;
        public Color joiningColor;

        public Text messageLabel;
        public Image background;

        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);

            ClanActivityEntryData entryData = data as ClanActivityEntryData;
            SiegeMessage clanMessage = entryData.Message;

            // Here MessageText holds a key, not display text. Each known key chooses a color and a
            // localized format string. Its placeholders receive player names and, for rank
            // changes, a rank name.
            switch (clanMessage.MessageText)
            {
                case "ClanLeavePlayerMsg":
                    background.color = leavingColor;
                    messageLabel.text = string.Format(ScriptLocalization.Get("ClanLeaveMessage"), clanMessage.affectedPlayerName);
                    break;
                case "ClanKickPlayerMsg":
                    background.color = kickedColor;
                    // The kick format gets the initiating player as {0} and the removed player as
                    // {1}.
                    messageLabel.text = string.Format(ScriptLocalization.Get("ClanKickedMessage"), clanMessage.PlayerName, clanMessage.affectedPlayerName);
                    break;
                case "ClanPromotePlayerMsg":
                    background.color = promotedColor;
                    // The rank name's key is built from the enum's integer value, e.g. a rank
                    // whose value is 2 reads key ClanRank2.
                    string promotedRank = ScriptLocalization.Get(string.Format("ClanRank{0}", (int)clanMessage.affectedPlayerRank));                   
                    messageLabel.text = string.Format(ScriptLocalization.Get("ClanPromotedMessage"), clanMessage.PlayerName, clanMessage.affectedPlayerName, promotedRank);
                    break;
                case "ClanDemotePlayerMsg":
                    background.color = demotedColor;
                    string demotedRank = ScriptLocalization.Get(string.Format("ClanRank{0}", (int)clanMessage.affectedPlayerRank));
                    messageLabel.text = string.Format(ScriptLocalization.Get("ClanDemotedMessage"), clanMessage.PlayerName, clanMessage.affectedPlayerName, demotedRank);
                    break;
                case "ClanJoinPlayerMsg":
                    background.color = joiningColor;
                    messageLabel.text = string.Format(ScriptLocalization.Get("ClanJoinedMessage"), clanMessage.affectedPlayerName);
                    break;
                // Unrecognized keys get the joining color and leave the label text unchanged.
                default:
                    background.color = joiningColor;
                    break;
            }
        }
    }

    public class ChatMessageEntryData : VirtualEntryData
    {
        public SiegeMessage Message;
    }

    public class ClanMessageUI : VirtualListEntry
    {
        public RectTransform tweenTransform;
        public Text nameLabel;
        public Text contentsLabel;
        public TextMeshProUGUI timeStampLabel;
        public TextMeshProUGUI rankLabel;

        /// <summary>
        /// The send time is kept so UpdateTime can recompute the age without the entry data.
        /// </summary>
        private DateTime timeSent;

        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);

            ChatMessageEntryData entryData = data as ChatMessageEntryData;
            nameLabel.text = entryData.Message.PlayerName;
            rankLabel.text = ScriptLocalization.Get(string.Format("ClanRank{0}", (int)entryData.Message.InitiatingPlayerRank));
            // The rank badge is shown for every rank except Member.
            rankLabel.gameObject.SetActive(entryData.Message.InitiatingPlayerRank != ClanRank.Member);

            contentsLabel.text = entryData.Message.MessageText;

            timeSent = entryData.Message.Date;
            UpdateTime();
        }

        /// <summary>
        /// Does nothing when GameMaster has no instance or no timestamp label is assigned.
        /// </summary>
        public void UpdateTime()
        {
            if (GameMaster.instance == null 
                || timeStampLabel == null)
            {
                return;
            }

            TimeSpan difference = GameMaster.instance.ClientTimeUTC() - timeSent;

            // True once the message is at least an hour old, e.g. 90 minutes gives true and 59
            // minutes false; it is passed as the third argument of TimeStringForSeconds.
            bool showSeconds = difference.TotalDays >= 1 || difference.TotalHours >= 1;
            timeStampLabel.text = UIStringUtils.TimeStringForSeconds(difference, true, showSeconds);
        }
    }
}
