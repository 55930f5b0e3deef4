/*
 * Describes a reward granted once for reaching a win count: gold, gems, chests and card amounts
 * keyed by CardId. WinsRequired defaults to 1, and both collections start empty rather than null.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class OneTimeChallengeRewardRule
    {
		public OneTimeChallengeRewardRule()
		{
			WinsRequired = 1;
			ChestAwards = new List<GenericChestAward>();
			CardAward = new Dictionary<CardId, int>();
		}

		public int WinsRequired { get; set; }
		public int GoldAward { get; set; }
		public int GemAward { get; set; }
		public List<GenericChestAward> ChestAwards { get; set; }
		public Dictionary<CardId, int> CardAward { get; set; }
    }
}
