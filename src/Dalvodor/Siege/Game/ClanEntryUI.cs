/*
 * Renders one clan row in a virtual list and opens that clan's details when clicked. SetupItemData
 * takes a ClanEntry, whose Clan supplies the name, member count, score, recruitment text and
 * emblem sprites. OnClick requests the clan's full info and hands the payload to the clan screen.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ClanEntryUI : VirtualListEntry
    {
        /// <summary>
        /// Shared by every row: while it is true, clicks on any row are ignored, so only one info
        /// request is in flight at a time.
        /// </summary>
        public static bool outstandingClanInfoRequest;

        public Text clanNameLabel;

        public Image background;
        public Image clanIcon;
        public Image clanBorder;
        public Image clanBackground;

        public TextMeshProUGUI membersLabel;
        public TextMeshProUGUI scoreLabel;

        public TextMeshProUGUI recruitmentText;

        public Color openColor;
        public Color privateColor;
        public Color closedColor;

        private Clan clanInfo;

        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);

            // The data must be a ClanEntry; any other type leaves entry null, and the next line
            // throws.
            ClanEntry entry = data as ClanEntry;
            clanInfo = entry.Clan;

            clanNameLabel.text = clanInfo.Name;

            // Capacity is a fixed 50 here, so 12 members reads 12/50.
            membersLabel.text = clanInfo.MemberCount + "/" + 50;
            recruitmentText.text = I2.Loc.ScriptLocalization.Get(string.Format("Recruitment{0}", (int)clanInfo.Recruitment));

            // The background is picked by the recruitment enum's numeric value, and the emblem
            // sprites use the stored indices without clamping, so each must fall within its sprite
            // list.
            background.sprite = SpriteManager.instance.clanSearchBackgrounds[(int)clanInfo.Recruitment];
            scoreLabel.text = clanInfo.Score.ToString("N0");
            clanIcon.sprite = SpriteManager.instance.clanIcons[clanInfo.Icon];
            clanBorder.sprite = SpriteManager.instance.clanBorders[clanInfo.Border];
            clanBackground.sprite = SpriteManager.instance.clanBackgrounds[clanInfo.Background];
        }

        public void OnClick()
        {
            if (outstandingClanInfoRequest) return;
            outstandingClanInfoRequest = true;
            var requestClanInfo = new ClanInfoWebRequest();
            requestClanInfo.Send(clanInfo.id, (ClanInfoPayload clanInfoPayload) =>
            {
                var main = GameMaster.instance.pmc.mainMenu;
                main.clanScreen.ShowClanInfo(clanInfoPayload);
            });
        }
    }

    /// <summary>
    /// Data item for one row; SetupItemData reads only Clan.
    /// </summary>
    public class ClanEntry : VirtualEntryData
    {
        public Clan Clan;
        public PlayerModelCoordinator Pmc;
    }
}
