/*
 * Chest kinds numbered by position; Unused1 to Unused3 hold values 5 to 7, keeping Majestic and
 * later entries at fixed numbers.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum ChestRarity {
		None,
		Free,
		Silver,
		Gold,
		Magic,
		Unused1,
		Unused2,
		Unused3,
		Majestic,
		TutorialOne,
		TutorialTwo,
		Champion1,
		Champion2,
		Champion3,
		Champion4,
		Champion5,
		Champion6,
		Champion7,
		Giant,
		Challenge,
		Prestige,
		GuardianBattle3,
		GuardianBattle2,
		GuardianBattle1,
		ConquerorBattle3,
		ConquerorBattle2,
		ConquerorBattle1,
		LegendBattle3,
		LegendBattle2,
		LegendBattle1,
		ChallengeDraft,
		/// <summary>
		/// MAX is 31, the number of entries declared before it.
		/// </summary>
		MAX
	}
}
