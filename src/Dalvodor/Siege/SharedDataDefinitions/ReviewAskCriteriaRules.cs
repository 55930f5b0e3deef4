/*
 * Plain public threshold fields plus a contact string, with no constructor defaults, so the
 * numbers start at 0 and the string at null.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ReviewAskCriteriaRules
    {

		public int DaysSinceFirstLogin;
		public int DaysSinceLastReview;
		public int MinimumWins;
		public float MinWinRatio;
		public int MinimumDisplayTier;
		public int MinimumDisplayLevel;
		public int MinimumGames;
		public int MinimumWinStreak;
		public int MinimumWinsSession;
		public string supportEmail;

    }
}
