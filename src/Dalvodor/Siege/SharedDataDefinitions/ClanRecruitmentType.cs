/*
 * Clan recruitment modes; Closed comes after Private here, and MAX is 3.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum ClanRecruitmentType {
		Public,
		Private,
		Closed,
		MAX
	}
}
