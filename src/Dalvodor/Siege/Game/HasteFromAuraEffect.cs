
/*
 * A HasteEffect subtype whose own type lets HasteAuraEffect find and remove only the haste it
 * granted.
 */
namespace Dalvodor.Siege.Game
{
	public class HasteFromAuraEffect : HasteEffect
	{
		public HasteFromAuraEffect()
		{
		}
	}
}
