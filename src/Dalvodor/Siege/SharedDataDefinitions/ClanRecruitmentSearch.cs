/*
 * Recruitment filter for clan searches; MAX is 4, counting the filters.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum ClanRecruitmentSearch {
		All,
		OnlyPublic,
		OnlyClosed,
		OnlyPrivate,
		MAX
	}
}
