/*
 * Six gem package identifiers, Package1 through Package6 as values 0 to 5.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum GemId
	{
		Package1,
		Package2,
		Package3,
		Package4,
		Package5,
		Package6,
	}
}
