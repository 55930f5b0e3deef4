/*
 * How an offer is paid for: gold, gems, or a SKU purchase.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum OfferPurchaseType
	{
		Gold, Gems, SKU
	}
}
