/*
 * Holds clan settings: creation cost, member cap, per-tier card request and donation limits, and
 * per-rarity donation experience, gold and hours, plus a donation cooldown. The constructor
 * allocates each by-tier array with 18 zeroed slots, the same count as
 * SharedConstants.MaxGameTier. All other values start at 0 until set.
 */
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ClanRuleset
    {
        public ClanRuleset()
        {
            // Each array has 18 slots, so valid indexes are 0 to 17.
            commonCardRequestLimitByTier = new int[18];
            uncommonCardRequestLimitByTier = new int[18];
            rareCardRequestLimitByTier = new int[18];
            titanCardRequestLimitByTier = new int[18];
            donationLimitByTier = new int[18];
        }

        public int creationGoldCost { get; set; }
        public int maxMembers { get; set; }

        public int[] commonCardRequestLimitByTier { get; set; }
        public int[] uncommonCardRequestLimitByTier { get; set; }
        public int[] rareCardRequestLimitByTier { get; set; }
        public int[] titanCardRequestLimitByTier { get; set; }
        public int commonCardDonationExperienceReward { get; set; }
        public int uncommonCardDonationExperienceReward { get; set; }
        public int rareCardDonationExperienceReward { get; set; }
        public int titanCardDonationExperienceReward { get; set; }

        public int commonCardDonationGoldReward { get; set; }
        public int uncommonCardDonationGoldReward { get; set; }
        public int rareCardDonationGoldReward { get; set; }
        public int titanCardDonationGoldReward { get; set; }

        public int commonDonationHours { get; set; }
        public int uncommonDonationHours { get; set; }
        public int rareDonationHours { get; set; }
        public int titanDonationHours { get; set; }

        public int[] donationLimitByTier { get; set; }

        public int ClanChangeDonationCooldown { get; set; }
    }
}
