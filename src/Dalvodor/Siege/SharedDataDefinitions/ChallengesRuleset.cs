/*
 * Holds the minimum player level and the challenge list. FindChallenge scans the list in order and
 * returns the first rule whose Id matches by case-sensitive ordinal equality, or null. ToString
 * serializes the object to JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public  class ChallengesRuleset
    {
        public ChallengesRuleset()
	    {
		
	    }

        public int MinPlayerLevel { get; set; }
		public List<ChallengeRule> Challenges { get; set; }

        public ChallengeRule FindChallenge(string challengeID)
        {
            // Challenges is not set by the constructor; a null list throws here.
            foreach (var challenge in Challenges)
            {
                if (challenge.Id == challengeID)
                {
                    return challenge;
                }
            }
            return null;
        }

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this)
;		}
    }
}
