using I2.Loc;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Row data of the advanced search options, which BrowseClansUI appends below the clan rows.
    /// </summary>
    public class AdvancedOptionsEntry : VirtualEntryData
    {
        public BrowseClansUI BrowseClansUi { get; set; }
    }

    /// <summary>
    /// View of the advanced clan search options: recruitment filter, sort order, member and score
    /// ranges and location. The browser's option handlers write their new values into these
    /// widgets, so the view registers itself with the browser when it is bound.
    /// </summary>
    public class AdvancedOptionsUI : VirtualListEntry
    {
        public Text canJoinLabel;
        public Text sortLabel;
        public Text minMembersLabel;
        public InputField minMembersInput;
        public Text maxMembersLabel;
        public InputField maxMembersInput;
        public Text minScoreLabel;
        public InputField minScoreInput;
        public Text maxScoreLabel;
        public InputField maxScoreInput;
        public Text locationText;

        /// <summary>
        /// Shows the browser's current options, using the same localization keys and score table
        /// as its handlers.
        /// </summary>
        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);

            BrowseClansUI browser = (data as AdvancedOptionsEntry).BrowseClansUi;
            browser.advancedOptionsContainer = this;

            canJoinLabel.text = ScriptLocalization.Get(string.Format("RecruitmentSearch{0}", (int)browser.recruitmentSearch));
            sortLabel.text = ScriptLocalization.Get(string.Format("SortOrder{0}", (int)browser.sortOrder));
            minMembersLabel.text = browser.minMembers.ToString();
            minMembersInput.text = browser.minMembers.ToString();
            maxMembersLabel.text = browser.maxMembers.ToString();
            maxMembersInput.text = browser.maxMembers.ToString();
            minScoreLabel.text = SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[browser.minScoreIndex].ToString();
            minScoreInput.text = SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[browser.minScoreIndex].ToString();
            maxScoreLabel.text = SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[browser.maxScoreIndex].ToString();
            maxScoreInput.text = SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[browser.maxScoreIndex].ToString();
            locationText.text = ScriptLocalization.Get(browser.locationString);
        }
    }
}
