/*
 * Fills one row of the clan member list from a ClanMemberEntry built by ClanInfoUI. The row shows
 * name, localized rank, level, donations, victory points, list position and online status.
 * Pressing the row opens the member's profile. If the viewer is a Leader or Moderator of the same
 * clan, it also adds the clan management buttons. The member, coordinator and clan payload are
 * kept from setup for the press handler.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;

namespace Dalvodor.Siege.Game
{
    public class ClanMemberEntryUI : VirtualListEntry
    {
        public Text memberName;
        public TextMeshProUGUI rankText;
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI donationsText;
        public TextMeshProUGUI victoryPointsText;
        public TextMeshProUGUI indexText;
        public TextMeshProUGUI onlineText;

        public Color onlineColor;
        public Color offlineColor;

        private PlayerProfile member;
        private PlayerModelCoordinator pmc;
        private ClanInfoPayload clanInfo;

        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);

            ClanMemberEntry entry = data as ClanMemberEntry;
            member = entry.Member;

            memberName.text = member.DisplayName;
            rankText.text = ScriptLocalization.Get(string.Format("ClanRank{0}", (int)entry.Rank));
            levelText.text = member.DisplayLevel().ToString();
            donationsText.text = member.Donations.ToString("N0");
            victoryPointsText.text = member.VictoryPoints.ToString("N0");
            indexText.text = entry.Index.ToString("N0");

            // A null online-id list counts every member as offline.
            bool isOnline = entry.ClanInfo.onlineMemberIds != null && entry.ClanInfo.onlineMemberIds.Contains(entry.Member.PlayerProfileID);
            if (isOnline)
            {
                onlineText.color = onlineColor;
                onlineText.text = ScriptLocalization.Get("Online");
            }
            else
            {
                onlineText.color = offlineColor;
                onlineText.text = ScriptLocalization.Get("Offline");
            }

            clanInfo = entry.ClanInfo;
            pmc = entry.Pmc;
        }

        public void OnPress()
        {
            pmc.mainMenu.playerProfileUI.Show(member);
            // The profile is shown for anyone. Clan buttons also need the displayed clan to be the
            // viewer's own, and the viewer's rank in it to be Leader or Moderator.
            if (pmc.playerClan != null && this.clanInfo.clan.id == pmc.playerClan.id)
            {
                ClanRank clanRank = clanInfo.clan.Members[pmc.player.PublicProfileID];
                if (clanRank == ClanRank.Leader || clanRank == ClanRank.Moderator)
                {
                    pmc.mainMenu.playerProfileUI.ShowClanButtons(pmc);
                }
            }
        }
    }

}
