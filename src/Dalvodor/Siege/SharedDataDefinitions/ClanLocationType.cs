/*
 * Geographic scope for clans: international, continent, country, or all.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum ClanLocationType
	{
		International,
		Continent,
		Country,
		All
	}
}
