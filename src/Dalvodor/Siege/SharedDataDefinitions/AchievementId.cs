namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Values are explicit and grouped in threes per category, so each category begins at a
    /// multiple of three: 0, 3, 6, 9, 12.
    /// </summary>
    public enum AchievementId
    {
        WinA = 0,                   // WINS
        WinB = 1,
        WinC = 2,

        TierA = 3,                  // HIGHEST TIER
        TierB = 4,
        TierC = 5,

        UpgradeA = 6,               // NUMBER OF UPGRADES
        UpgradeB = 7,
        UpgradeC = 8,

        ChestsA = 9,                // NUMBER OF CHESTS
        ChestsB = 10,
        ChestsC = 11,

        LevelA = 12,                //  HIGHEST CARD LEVEL
        LevelB = 13,
        LevelC = 14,
    }
}
