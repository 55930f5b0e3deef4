/*
 * Sort orders for clan search results; MAX is 4, counting the orders.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum ClanSearchSortOrder
	{
		NameAZ,  // default sort
		NameZA,
		Members,
		Score,
		MAX
	}
}
