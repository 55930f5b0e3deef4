/*
 * Holds fifteen achievement ID strings as constants. Const values are copied into calling code at
 * compile time, so changing one means rebuilding those callers.
 */
namespace Dalvodor.Siege.Game
{
	public static class GPGSIds
	{
		/// <summary>
		/// The constants are not grouped by kind: upgrade, streak, chest, tier and level IDs are
		/// interleaved, so look them up by name rather than by position.
		/// </summary>
		public const string achievement_upgrade_cards_250_times = "ACHIEVEMENT_ID_UPGRADE_CARDS_250_TIMES";

		public const string achievement_win_3_matches_in_a_row = "ACHIEVEMENT_ID_WIN_3_MATCHES_IN_A_ROW";

		public const string achievement_open_150_chests = "ACHIEVEMENT_ID_OPEN_150_CHESTS";

		public const string achievement_reach_tier_3 = "ACHIEVEMENT_ID_REACH_TIER_3";

		public const string achievement_win_4_matches_in_a_row = "ACHIEVEMENT_ID_WIN_4_MATCHES_IN_A_ROW";

		public const string achievement_open_500_chests = "ACHIEVEMENT_ID_OPEN_500_CHESTS";

		public const string achievement_reach_tier_6 = "ACHIEVEMENT_ID_REACH_TIER_6";

		public const string achievement_upgrade_cards_10_times = "ACHIEVEMENT_ID_UPGRADE_CARDS_10_TIMES";

		/// <summary>
		/// Player level IDs cover levels 4, 7 and 10, and tier IDs cover tiers 3, 6 and 9.
		/// </summary>
		public const string achievement_reach_player_level_7 = "ACHIEVEMENT_ID_REACH_PLAYER_LEVEL_7";

		public const string achievement_reach_tier_9 = "ACHIEVEMENT_ID_REACH_TIER_9";

		public const string achievement_open_30_chests = "ACHIEVEMENT_ID_OPEN_30_CHESTS";

		public const string achievement_win_2_matches_in_a_row = "ACHIEVEMENT_ID_WIN_2_MATCHES_IN_A_ROW";

		public const string achievement_upgrade_cards_50_times = "ACHIEVEMENT_ID_UPGRADE_CARDS_50_TIMES";

		public const string achievement_reach_player_level_10 = "ACHIEVEMENT_ID_REACH_PLAYER_LEVEL_10";

		public const string achievement_reach_player_level_4 = "ACHIEVEMENT_ID_REACH_PLAYER_LEVEL_4";
	}
}
